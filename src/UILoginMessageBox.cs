/*
 * Login dialog: Log In requires a name and a password that are not empty once trimmed, then checks
 * the internet, disables the form, shows the activity indicator and calls User.Login;
 * OnLoginFailed re-enables the form. Error boxes and the offline notice reopen this box when they
 * close, and Back or Escape return to the welcome box.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoginMessageBox : UIMessageBox {

	public InputField			loginField;
	public InputField			passwordField;
	public Button				loginButton;

	public void OnLogIn() {
		if (!IsUserDataValid()) {
			return;
		}
		if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable(showLoginEvent)) {
			ShowActivityIndicator(true);
			// Passes the untrimmed field text; trimming only decides whether a field counts as
			// empty.
			User.instance.Login(loginField.text, passwordField.text);
		}
	}

	public void OnSignUp() {
		if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable(showLoginEvent)) {
			UIMessageBoxController.instance.ShowSignUp();
		}
	}

	public void OnLoginFailed() {
		ShowActivityIndicator(false);
	}

	private bool IsUserDataValid() {
		string str = loginField.text.Trim();
		if (string.IsNullOrEmpty(str)) {
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.ErrorEmptyUserName"), showLoginEvent);
			return false;
		}
		str = passwordField.text.Trim();
		if (string.IsNullOrEmpty(str)) {
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.ErrorEmptyPassword"), showLoginEvent);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Locks all three inputs while a request runs.
	/// </summary>
	protected override void ShowActivityIndicator(bool state) {
		base.ShowActivityIndicator(state);
		loginButton.interactable = !state;
		loginField.interactable = !state;
		passwordField.interactable = !state;
	}

    public override void CancelMessageBox() {
        UIMessageBoxController.instance.ShowWelcome();
    }

    public void OnButtonBack() {
        UIMessageBoxController.instance.ShowWelcome();
    }
}
