/*
 * Takes a Twitter PIN from the player and passes it to TwitterController, locking the field and OK
 * button while the request runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITwitterPINMessageBox : UIMessageBox 
{
	/// <summary>
	/// PIN code input field.
	/// </summary>
	public InputField pinInputField;

	/// <summary>
	/// Confirm button.
	/// </summary>
	public Button okButton;

	protected override void Show()
	{
		base.Show ();
		// Each show clears the field, so an earlier PIN is not resent.
		pinInputField.text = String.Empty;
	}
		
	public void OnOk()
	{
		if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable (showSignUpEvent)) 
		{
			ShowActivityIndicator (true);
			TwitterController.instance.ProcessPIN (pinInputField.text);
		}
	}

	protected override void ShowActivityIndicator(bool state)
	{
		base.ShowActivityIndicator(state);

		pinInputField.interactable = !state;
		okButton.interactable = !state;
	}

	/// <summary>
	/// Button close is pressed
	/// </summary>
	public override void OnButonClose()
	{
		// Closing returns to the welcome box through this callback.
		onClosed = showWelcomeEvent;
		base.OnButonClose();
	}
}
