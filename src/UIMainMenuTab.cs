/*
 * Main menu tab that shows credits and routes its buttons to MainMenu. On Escape it quits the
 * application instead of going back, unless a message box is open or the screen is locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMainMenuTab : UIBaseTab
{
    public Text credits;

    protected override void Update()
    {
        if (UnityEngine.Input.GetKeyUp(KeyCode.Escape) && UIMessageBoxController.instance.IsMessageBoxShowed() == false && UILockScreen.instance.IsLocked() == false)
            Application.Quit();
    }

    public override void OnBecomeActive()
    {
       base.OnBecomeActive();
       GameController.instance.SendScreenMetric("Panel.MainMenu");
       UpdateUI();
    }    

    public void OnPlay()
    {
        // After more than 10 wins, for example at 11, the first Play press shows a rate reminder
        // instead of starting. It saves the flag so the reminder appears only once; closing or
        // rating then opens play.
        if ((User.instance.GetWins() > 10) && !User.instance.RateReminderShowed)
        {
            User.instance.RateReminderShowed = true;
            User.instance.SendUserData();
            UIMessageBoxController.instance.ShowRateReminder();
        }
        else
        {
            mainMenu.OpenPlay();
        }
    }

    public void OnLeaderboards()
    {
        mainMenu.OpenLeaderboards();
    }

    public void OnWorkshop()
    {
        mainMenu.OpenWorkshop();
    }

    public void UpdateUI()
    {
        credits.text = string.Format("{0}:\n{1}", LocalizationController.GetText("Credits"), User.instance.GetCredits());
    }

    public void OnRateUs()
    {
        OnCloseRateReminder();
        Utils.RateUs();
    }

    public void OnCloseRateReminder()
    {
        mainMenu.OpenPlay();
    }
}
