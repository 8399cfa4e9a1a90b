/*
 * Dialog for fetching user data: Retry requests it again with both buttons disabled and the
 * activity indicator on, Log Out logs the user out, and Escape quits the application.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGetUserDataMessageBox : UIMessageBox {
    public Button retryButton;
    public Button logoutButton;

    public void OnRetry() {
        // With no verified internet a notice opens instead, and closing that notice reopens the
        // sign-up box.
        if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable(showSignUpEvent)) {
            ShowActivityIndicator(true);
            User.instance.GetUserData(true);
        }
    }

    public void OnLogOut() {
        User.instance.Logout();
    }

    protected override void ShowActivityIndicator(bool state) {
        base.ShowActivityIndicator(state);
        retryButton.interactable = !state;
        logoutButton.interactable = !state;
        activityIndicator.gameObject.SetActive(state);
    }

    public override void CancelMessageBox() {
        Application.Quit();
    }
}
