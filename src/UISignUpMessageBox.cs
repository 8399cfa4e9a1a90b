using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// SignUp message box.
/// </summary>
public class UISignUpMessageBox : UIMessageBox 
{
	/// <summary>
	/// Back button.
	/// </summary>
	public Button backButton;

	/// <summary>
	/// Create new account button.
	/// </summary>
	public Button signUpButton;

	/// <summary>
	/// Nickname field.
	/// </summary>
	public InputField nickName;

	/// <summary>
	/// Login field.
	/// </summary>
	public InputField userName;

	/// <summary>
	/// Password field.
	/// </summary>
	public InputField password;

	/// <summary>
	/// Password confirmation field.
	/// </summary>
	public InputField confirmPassword;

	/// <summary>
	/// Email field.
	/// </summary>
	public InputField email;

	/// <summary>
	/// Button close is pressed
	/// </summary>
	public override void OnButonClose()
	{
		// onClosed is set to reopen the sign-up box, so closing the box returns to sign-up.
		onClosed = showSignUpEvent;
		base.OnButonClose();
	}

	/// <summary>
	/// Button back is pressed.
	/// </summary>
	public void OnButtonBack()
	{
		UIMessageBoxController.instance.ShowWelcome();
	}

	/// <summary>
	/// New user registration is pressed.
	/// </summary>
	public void OnSignUp()
	{
		if (!IsUserDataValid())
		{
			return;
		}

		if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable (showSignUpEvent)) 
		{
			ShowActivityIndicator (true);
			// The indicator stays on until OnSignUpFailed or some other handler turns it off.
			User.instance.RegisterUser (nickName.text, userName.text, password.text, email.text, string.Empty);	
		}
	}

	/// <summary>
	/// Determines whether the entered user data is valid.
	/// </summary>
	/// <returns><c>true</c> if the entered user data is valid; otherwise, <c>false</c>.</returns>
	private bool IsUserDataValid()
	{
		// is nickname empty?
		string temp = nickName.text.Trim();
		if (string.IsNullOrEmpty(temp))
		{
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.ErrorEmptyNickname"), showSignUpEvent);

			return false;
		}

		// is username empty?
		temp = userName.text.Trim();
		if (string.IsNullOrEmpty(temp))
		{
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.ErrorEmptyUserName"), showSignUpEvent);

			return false;
		}

		// is password empty?
		temp = password.text.Trim();
		// Trimming is only for the emptiness check; the match check and the request use the raw
		// password, spaces included.
		if (string.IsNullOrEmpty(temp))
		{
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.ErrorEmptyPassword"), showSignUpEvent);

			return false;
		}

		// do passwords match?
		temp = password.text;
		string confirmTemp = confirmPassword.text;
		// An exact, case-sensitive comparison is made before the email is checked, so a mismatch
		// is reported first.
		if (temp != confirmTemp)
		{
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("SignUp.MessageBox.ErrorPasswordNotEq"), showSignUpEvent);

			return false;
		}

		// is email valid?
		if (Utils.IsValidEmail(email.text) == Utils.EMAIL_VALIDATION_STATE.INVALID)
		{
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("SignUp.MessageBox.ErrorInvalidEmail"), showSignUpEvent);

			return false;
		}

		return true;
	}

	/// <summary>
	/// Called on sign up failed.
	/// </summary>
	public void OnSignUpFailed()
	{
		ShowActivityIndicator(false);
	}

	protected override void ShowActivityIndicator(bool state)
	{
		base.ShowActivityIndicator(state);

		signUpButton.interactable = !state;
	}

	/// <summary>
	/// Cancelling goes back to the welcome box instead of closing it.
	/// </summary>
	public override void CancelMessageBox()
	{
		UIMessageBoxController.instance.ShowWelcome();
	}
}
