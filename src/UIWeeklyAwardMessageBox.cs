using UnityEngine;

/// <summary>
/// Weekly award message box.
/// </summary>
public class UIWeeklyAwardMessageBox : UIMessageBox 
{
	/// <summary>
	/// Button close is pressed
	/// </summary>
	public override void OnButonClose()
	{
		// Sends user data with the weekly award cleared before the box closes.
		User.instance.SendUserData (false, false, string.Empty, "none");
		base.OnButonClose();
	}
}
