using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Win/Lose/Draw message box.
/// </summary>
public class UIRoundResultMessageBox : UIMessageBox 
{
    /// <summary>
    /// Text with exit button.
    /// </summary>
    public Text exitButtonText;

    /// <summary>
    /// Called on restart button pressed.
    /// </summary>
    public void OnRestart()
    {
        UIMessageBoxController.instance.FadeOutCurrentMessageBox();
        LevelController.instance.RestartMatch();
    }

    /// <summary>
    /// Called on exit button pressed.
    /// </summary>
    public void OnExit()
    {
        // The disconnect reason is cleared before leaving, so the menu does not treat this exit as
        // a disconnect.
        GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.NONE);
        UIMessageBoxController.instance.FadeOutCurrentMessageBox();
        LevelController.instance.ExitToMenu();
    }
}
