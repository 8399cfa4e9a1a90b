using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

/// <summary>
/// Message box for player profile.
/// </summary>
public class UIProfileMessageBox : UIMessageBox 
{
	/// <summary>
	/// Player's avatar image.
	/// </summary>
	public Image avatar;

	/// <summary>
	/// Login text field.
	/// </summary>
	public Text login;

	/// <summary>
	/// Credits count.
	/// </summary>
	public Text credits;

	/// <summary>
	/// Played matches count.
	/// </summary>
	public Text played;

	/// <summary>
	/// Wins count.
	/// </summary>
	public Text wins;

	/// <summary>
	/// Nickname input.
	/// </summary>
	public InputField userName;

	/// <summary>
	/// Email input.
	/// </summary>
	public InputField emailField;

	public Button logoutButtonEn;
	public Button logoutButtonRu;

	/// <summary>
	/// Logs out with no confirmation and no activity indicator.
	/// </summary>
	public void OnLogOut()
	{
		User.instance.Logout();
	}

	/// <summary>
	/// Presumably the indicator starts hidden so the logout buttons begin interactable.
	/// </summary>
	private void Start()
	{
		ShowActivityIndicator(false);
	}

	/// <summary>
	/// Show!
	/// </summary>
	protected override void Show()
	{
		base.Show();

		// Fields are refilled from User on every Show, so edits that were never applied are
		// discarded when the box reopens.
		login.text = User.instance.GetUserName();

		played.text = string.Format("{0}", User.instance.GetMatchPlayed());
		wins.text = string.Format("{0}", User.instance.GetWins());
		credits.text = string.Format("{0}", User.instance.GetCredits());

		userName.text = User.instance.owner.name;
		emailField.text = User.instance.GetEmail();

		// Copies the sprite already shown in the main menu rather than loading it again.
		avatar.sprite = MainMenu.instance.playerAvatar.image.sprite;

		// Any language other than English shows the Russian logout button.
		if(LocalizationController.GetLanguage() == LocalizationController.ENGLISH)
        {
            logoutButtonRu.gameObject.SetActive(false);
            logoutButtonEn.gameObject.SetActive(true);
        }
        else
        {
			logoutButtonRu.gameObject.SetActive(true);
			logoutButtonEn.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Show/hide network activity indicator.
	/// </summary>
	/// <param name="state">State.</param>
	protected override void ShowActivityIndicator(bool state)
	{
		base.ShowActivityIndicator(state);

		logoutButtonEn.interactable = !state;
		logoutButtonRu.interactable = !state;
	}

	/// <summary>
	/// Determines whether this instance is user data changed.
	/// </summary>
	/// <returns><c>true</c> if this instance is user data changed; otherwise, <c>false</c>.</returns>
	private bool IsDataChanged()
	{
		// An empty nickname counts as unchanged, so closing with a blank name neither validates
		// nor sends anything.
		return !string.IsNullOrEmpty(userName.text) &&
				(userName.text != User.instance.owner.name || emailField.text != User.instance.GetEmail());
	}

	/// <summary>
	/// Called on the apply change request failed.
	/// </summary>
	public void OnApplyFailed(int error)
	{
		ShowActivityIndicator(false);

		string message = LocalizationController.GetText ("Profile.MessageBox.ApplyError");
		// Error code 1 is reported as an email already in use; any other code shows the generic
		// apply error.
		if (error == 1)
		{
			message = LocalizationController.GetText ("SignUp.MessageBox.ErrorEmailAlreadyUsed");
		}

		UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), message);
	}

	/// <summary>
	/// Determines whether this instance is user data valid.
	/// </summary>
	/// <returns><c>true</c> if this instance is user data valid; otherwise, <c>false</c>.</returns>
	private bool IsUserDataValid()
	{
		// is nickname empty?
		string temp = userName.text.Trim();
		// A nickname made only of whitespace is rejected, although the untrimmed text is what gets
		// sent.
		if (string.IsNullOrEmpty(temp))
		{
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Profile.MessageBox.ErrorEmptyName"), showProfileEvent);

			return false;
		}
			
		// is email valid?
		if (Utils.IsValidEmail(emailField.text) == Utils.EMAIL_VALIDATION_STATE.INVALID)
		{
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("SignUp.MessageBox.ErrorInvalidEmail"), showProfileEvent);

			return false;
		}

		return true;
	}

	/// <summary>
	/// Button close is pressed
	/// </summary>
	public override void OnButonClose()
	{
		// send request
		bool data_changed = true;
		if (IsDataChanged())
		{
			if (IsUserDataValid())
			{
				// When offline, a message box is shown and this box stays open, so the edits are
				// not lost.
				if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable(null))
				{
					// The request is sent and the box closes without waiting for the result;
					// failures come back later through OnApplyFailed.
					User.instance.SetUserData (userName.text, emailField.text, true, false);
				}
				else
				{
					data_changed = false;
				}
			}
			else
			{
				data_changed = false;
			}
		}

		if (data_changed)
		{
			base.OnButonClose();
		}
	}
}
