using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Welcome message box.
/// </summary>
public class UIWelcomeMessageBox : UIMessageBox 
{
	/// <summary>
	/// English version of privacy text.
	/// </summary>
	public Text privacyTextEng;

	/// <summary>
	/// Russian version of privacy text.
	/// </summary>
	public Text privacyTextRus;

	public Image privacyEngUnderline;
	public Image privacyRusUnderline;
	public Image privacyRusUnderline2;

	/// <summary>
	/// Privacy switcher.
	/// </summary>
	public UISwitch privacySwitch;

	/// <summary>
	/// Login button.
	/// </summary>
	public Button loginButton;

	/// <summary>
	/// Sign up button.
	/// </summary>
	public Button signUpButton;

	public Button socialNativeButton;
	public Button facebookButton;
	public Button twitterButton;
	public Button facebookButton2;
	public Button twitterButton2;

	/// <summary>
	/// Show!
	/// </summary>
	protected override void Show()
	{
		base.Show();

		ShowActivityIndicator (false);

		// localize privacy text
		string lang = LocalizationController.GetLanguage();
		bool engLang = lang == LocalizationController.ENGLISH;
		privacyTextEng.gameObject.SetActive(engLang);
		privacyTextRus.gameObject.SetActive(!engLang);

		privacyEngUnderline.gameObject.SetActive(engLang);
		privacyRusUnderline.gameObject.SetActive(!engLang);
		privacyRusUnderline2.gameObject.SetActive(!engLang);

		// The first Facebook and Twitter buttons and the native button are always hidden here, and
		// only the second pair is shown.
		facebookButton.gameObject.SetActive(false);
		twitterButton.gameObject.SetActive(false);

		socialNativeButton.gameObject.SetActive(false);

		facebookButton2.gameObject.SetActive(true);
		twitterButton2.gameObject.SetActive(true);
	}

	/// <summary>
	/// On privacy state changed
	/// </summary>
	public void OnPrivacyChanged()
	{
		// Every login route needs the privacy switch on.
		EnableButtons(privacySwitch.stateOn);
	}

	/// <summary>
	/// Enable-disable buttons
	/// </summary>
	/// <param name="state"></param>
	private void EnableButtons(bool state)
	{
		loginButton.interactable = state;
		signUpButton.interactable = state;

		socialNativeButton.interactable = state;
		facebookButton.interactable = state;
		twitterButton.interactable = state;
		facebookButton2.interactable = state;
		twitterButton2.interactable = state;
	}

	/// <summary>
	/// Privacy policy button is pressed
	/// </summary>
	public void OnPrivacyPolicy()
	{
		UIMessageBoxController.instance.ShowPrivacyPolicy(showWelcomeEvent);
	}

	public void OnFacebookLogin()
	{
		if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable (showWelcomeEvent)) 
		{
			User.instance.FacebookLogin ();
		}
	}

	public void OnTwitterLogin()
	{
		if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable (showWelcomeEvent)) 
		{
			User.instance.TwitterLogin ();
		}
	}

	public void OnNativeLogin()
	{
		if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable (showWelcomeEvent)) 
		{
			ShowActivityIndicator (true);
			User.instance.GoogleLogin ();
		}
	}

	public void NativeLoginFinished()
	{
		EnableButtons (true);
	}

	public override void CancelMessageBox()
	{
		// Cancelling the welcome box quits the application.
		Application.Quit();
	}
}
