/*
 * Waiting box shown during matchmaking. It opens with the activity indicator on, and Close, Escape
 * and Cancel each leave the queue through User.MatchExit.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

public class UIFindMatchMessageBox : UIMessageBox {

	public override void Close () {
		User.instance.MatchExit();
	}

	protected override void Show() {
		base.Show();
		ShowActivityIndicator(true);
	}
	
	public override void Think() {
		// Escape is ignored while the lock screen is active.
		if (Input.GetKey(KeyCode.Escape) && !UILockScreen.instance.IsLocked()) {
			ShowActivityIndicator(false);
			User.instance.MatchExit();
			UIMessageBoxController.instance.FadeOutCurrentMessageBox();
		}
	}

	public void OnCancel() {
		ShowActivityIndicator(false);
		User.instance.MatchExit();
		UIMessageBoxController.instance.FadeOutCurrentMessageBox();
	}
}
