/*
 * Runs the main menu's tab panels, keeping one of them as the current tab and switching between
 * tabs with timed fades. Awake publishes the instance, and Start initialises and hides every tab.
 * Start then shows the welcome box to an unauthorised user, or otherwise opens the main tab. Each
 * Open method may check internet reachability or preset the tab's sub-panel before calling
 * ShowPanel. ShowPanel locks input, hides or fades the current tab and starts ChangePanel. After a
 * pause, ChangePanel swaps in the new tab and restores input once the fade-in ends. The remaining
 * methods pass fades and messages on to whichever tab is current.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Api.Responses;

public class MainMenu : MonoBehaviour
{
	public UIMainMenuTab mainMenu; //set in inspector
	public UIBaseTab play; //set in inspector
	public UILeaderboardsTab leaderboards; //set in inspector
	public UIWorkshopTab workshop; //set in inspector
	public UIMagazineTab magazine; //set in inspector
	public UIChatterWorkshop chatterWorkshop; //set in inspector
	public UIBaseTab rules; //set in inspector
	public UIBaseTab options; //set in inspector
	public UIBaseTab about; //set in inspector
	
	public RectTransform canvas; //set in inspector
	
	public UIImageMask playerAvatar; //set in inspector
	
	public Button consoleButton; //set in inspector
	
	public GameObject pageDotPrefab; //set in inspector
	public Sprite pageDot; //set in inspector
	public Sprite pageDotSelected; //set in inspector
	public Sprite[] dicesImages; //set in inspector
	
	/// <summary>
	/// Null until a tab is first shown; ShowPanel compares against it to skip reopening the same
	/// tab.
	/// </summary>
	private UIBaseTab currentTab;
	
	public static MainMenu instance  = null;
	
	void Awake()
	{
		// Cleared again in OnDestroy; other scripts such as ScrollResize read the canvas through
		// this instance.
		instance = this;
	}

	void Start ()
	{
		InitAll();
		consoleButton.gameObject.SetActive(GameController.instance.showConsole);
		
		//show auth panel
		if (!User.instance.IsAuthorized())
		{
			UIMessageBoxController.instance.ShowWelcome();
			// Leaves every tab hidden and currentTab null, so no tab is open behind the welcome
			// box.
			return;
		}
		
		//show avatar
		if (User.instance.owner.avatar != null)
			UpdateUserAvatar(User.instance.owner);
		
		// Instant show makes the pause before the swap zero, since there is no fade-out to wait
		// for.
		OpenMainMenu(true);
		UpdateUserInfo();
	}

	void OnDestroy()
	{
		instance = null;
	}
	
	private void InitAll()
	{
		mainMenu.Init();
		play.Init();
		leaderboards.Init();
		workshop.Init();
		magazine.Init();
		rules.Init();
		options.Init();
		about.Init();
		chatterWorkshop.Init();
		
		// Hiding runs after every Init, so OnBecomeInactive is called on each tab even though none
		// was shown yet.
		HideAll();
	}

	public void HideAll()
	{
		HidePanel(mainMenu);
		HidePanel(play);
		HidePanel(leaderboards);
		HidePanel(workshop);
		HidePanel(magazine);
		HidePanel(rules);
		HidePanel(options);
		HidePanel(about);
		HidePanel(chatterWorkshop);
	}

	private void HidePanel(UIBaseTab panel)
	{
		// The tab's inactive handler runs before the object is disabled, while it is still active.
		panel.OnBecomeInactive();
		panel.gameObject.SetActive(false);
	}

	private void ShowPanel(UIBaseTab panel)
	{
		// A sub-panel index of -1 is passed to the fades when no sub-panel is chosen.
		ShowPanel(panel, false, -1);
	}

	private void ShowPanel(UIBaseTab panel, int subPanel)
	{
		ShowPanel(panel, false, subPanel);
	}

	/*
	 * transition stage: fadeOut ->
	 * 					 change panel ->
	 * 					 fadeToInActive and enable input ->
	 * 					 fadeIn
	 */
	private void ShowPanel(UIBaseTab panel, bool instantShow, int subPanel)
	{
		//is message box is lock
		bool isVisibleMessateBox = UIMessageBoxController.instance.IsMessageBoxShowed();
		// Stays false without a message box; ChangePanel uses it to hide the box only after the
		// pause.
		bool overlocked = false;
		
		//disable fading on stage change panel if message box showed
		float stageChangePanelFade = (instantShow)?0:Utils.PANEL_FADE_OUT_TIME;
		// With a message box up, the swap waits for the box's fade-out plus 0.1 s instead of the
		// tab's fade-out time, and the current tab is hidden at once rather than faded.
		if (isVisibleMessateBox)
		{
			overlocked = UIMessageBoxController.instance.IsCurrentMessageBoxIsOverlocked();
			
			// Passes whether the requested tab is already current, so the box is faded even when
			// no switch follows.
			UIMessageBoxController.instance.FadeOutCurrentMessageBox(currentTab == panel);
			stageChangePanelFade = Utils.PANEL_TO_MESSAGEBOX_FADE_OUT_TIME + 0.1f;
		}

		// The early return comes after the message box handling, so asking for the open tab only
		// dismisses the box.
		if (currentTab == panel)
			return;

		// Input stays off until ChangePanel calls EnableInputAfterPause.
		UILockScreen.instance.EnableInput(false);
		
		//fading when need or unlock message box fade panel
		if (isVisibleMessateBox)
		{
			if (currentTab != null)
				HidePanel(currentTab);
		}
		else if (currentTab != null && currentTab.transition != null)
			currentTab.FadeOut(Utils.PANEL_FADE_OUT_TIME, subPanel);

		// With no message box and no instant show, the pause equals PANEL_FADE_OUT_TIME, so the
		// swap happens as the fade-out ends.
		StartCoroutine(ChangePanel(panel, stageChangePanelFade, subPanel, overlocked));
	}

	private IEnumerator ChangePanel(UIBaseTab panel, float pauseTime, int subPanel, bool overlocked)
	{
		yield return new WaitForSeconds(pauseTime);
		
		//hide previos panel
		if (currentTab != null)
			HidePanel(currentTab);

		//hide overlock message box
		if (overlocked)
			UIMessageBoxController.instance.Hide();
		
		//add new panel and fading
		panel.gameObject.SetActive(true);
		// Activation comes first, then OnBecomeActive, then the fade-in, which is the reverse of
		// HidePanel's order.
		panel.OnBecomeActive();
		panel.FadeIn(Utils.PANEL_FADE_IN_TIME, subPanel);

		// Until this point currentTab still refers to the previous tab.
		currentTab = panel;
		
		UILockScreen.instance.EnableInputAfterPause(Utils.PANEL_FADE_IN_TIME, true);
	}
	
	public void FadeOutPanel(float fadeTime)
	{
		// Only an active current tab with a transition is faded; otherwise nothing happens.
		if (currentTab != null && currentTab.gameObject.activeSelf && currentTab.transition != null)
			currentTab.FadeOut(fadeTime, -1);
	}
	
	public void FadeInPanel(float fadeTime)
	{
		if (currentTab != null && currentTab.gameObject.activeSelf && currentTab.transition != null)
			currentTab.FadeInElements(fadeTime, -1);
	}

	public void SendMessageToPanel(string messageName, object value)
	{
		// DontRequireReceiver lets tabs without a matching method ignore the message; nothing is
		// sent when no tab is current.
		if (currentTab != null)
			currentTab.SendMessage(messageName, value, SendMessageOptions.DontRequireReceiver);
	}

	public void SendMessageToPanel(string messageName)
	{
		if (currentTab != null)
			currentTab.SendMessage(messageName, SendMessageOptions.DontRequireReceiver);
	}

	public void OpenMainMenu(bool istantShow)
	{
		// Read here because it is reset to NONE at the end of this method.
		MATCH_DISCONNECT_REASON reason = GameController.instance.GetMatchDisconnectReason();
		string weeklyWinner = User.instance.GetWeeklyWinner();
		
		// A blocked user takes precedence, then a disconnect reason, then a weekly winner, and
		// only then the plain faded switch.
		if (User.instance.IsAuthorized() && User.instance.IsUserBlocked())
			UIMessageBoxController.instance.ShowBlocked();
		else if (reason != MATCH_DISCONNECT_REASON.NONE)
		{
			// In this and the next branch the main tab is activated at once under the message box,
			// without ChangePanel's pause or input lock.
			currentTab = mainMenu;
			
			// The text key is built from the enum's integer value; a reason with value 2 gives
			// "MatchDisconnect.Reason2".
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Message"), LocalizationController.GetText(string.Format("MatchDisconnect.Reason{0}", (int)reason)));
			
			currentTab.OnBecomeActive();
			currentTab.gameObject.SetActive(true);
		}
		else if (weeklyWinner != string.Empty)
		{
			currentTab = mainMenu;
			
			UIMessageBoxController.instance.ShowWeeklyAward(LocalizationController.GetText("WeeklyReward.Header"), weeklyWinner);
			
			currentTab.OnBecomeActive();
			currentTab.gameObject.SetActive(true);
		}
		else
			ShowPanel(mainMenu, istantShow, -1);
		
		// Reset in every branch, so a disconnect message shows only once.
		GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.NONE);
	}

	public void OpenLeaderboards()
	{
		// When the check returns true, the panel does not open.
		if (UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable(null))
			return;

		ShowPanel(leaderboards);
	}

	public void OpenSubPanelWorkshop()
	{
		// The sub-panel index goes to the tab's FadeIn and FadeOut calls; each OpenSubPanel method
		// fixes its own index.
		ShowPanel(workshop, 0);
	}
	
	public void OpenSubPanelMagazine()
	{
		ShowPanel(magazine, 1);
	}
	
	public void OpenSubPanelChatterWorkshop()
	{
		ShowPanel(chatterWorkshop, 2);
	}
	
	public void OpenSubPanelAbout()
	{
		ShowPanel(about, 1);
	}
	
	public void OpenSubPanelOptions()
	{
		ShowPanel(options, 0);
	}
	
	public void OpenSubPanelPlay()
	{
		ShowPanel(play, 0);
	}
	
	public void OpenSubPanelRules()
	{
		ShowPanel(rules, 1);
	}
	
	public void OnOpenBank()
	{
		UIMessageBoxController.instance.ShowBank();
	}
	
	public void OpenWorkshop()
	{
		// Unlike the OpenSubPanel methods, these set the sub-panel on the tab's panelMenu and then
		// fade with -1.
		workshop.panelMenu.SetSubPanel(0);
		ShowPanel(workshop);
	}
	
	public void OpenMagazine()
	{
		if (UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable(null))
			return;

		magazine.panelMenu.SetSubPanel(1);
		ShowPanel(magazine);
	}
	
	public void OpenPlay()
	{
		if (UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable(null))
			return;

		play.panelMenu.SetSubPanel(0);
		ShowPanel(play);
	}
	
	public void OpenRules()
	{
		rules.panelMenu.SetSubPanel(1);
		ShowPanel(rules);
	}
	
	public void OpenOptions()
	{
		options.panelMenu.SetSubPanel(0);
		ShowPanel(options);
	}
	
	public void OpenAbout()
	{
		about.panelMenu.SetSubPanel(1);
		ShowPanel(about);
	}

	public void OnShowProfile()
	{
		UIMessageBoxController.instance.ShowProfile();
	}
	
	public void UpdateUserAvatar(PlayerData playerData)
	{
		// A null player clears the avatar by passing null to the image.
		if (playerData == null)
			playerAvatar.UpdateImage(null);
		else
			playerAvatar.UpdateImage(playerData.avatar);
	}

	private void UpdateUserInfo()
	{
		
	}

	public void UpdateLeaderboardUI(List<LeaderboardDataResponse._LeaderboardData> leaderboard)
	{
		// Only the current tab receives the data; a tab without OnUpdateLeaderboard ignores it.
		currentTab.SendMessage("OnUpdateLeaderboard", leaderboard, SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnSelectDice(int type)
	{
	}
	
	public void OnSetTavern()
	{
	}
	
	public void OnSetHome()
	{
	}

	public void OnShowConsole()
	{
		// The console text is taken at the moment the box opens.
		UIMessageBoxController.instance.ShowConsole(GameController.instance.GetConsoleText());
	}
}
