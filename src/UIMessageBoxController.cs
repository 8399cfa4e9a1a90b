/*
 * Singleton that shows one message box at a time and plays UI sounds. Showing locks input and
 * fades out the current box or the main menu panel, or for overLock boxes fades the screen lock in
 * over the panel. After the fade, a coroutine hides the old box, raises the screen lock, fades the
 * new box in and reopens input. Closing runs in reverse: the box fades out and is hidden, then
 * either the panel fades back in or the lock fades away. The static currentMessageBox and the
 * overLock parameter key tie these steps together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UIMessageBoxController : MonoBehaviour {

    public static UIMessageBoxController instance = null;

    public AudioClip buttonClickSound;
    public AudioClip buttonClickSound2;
    public AudioClip buttonClickSound3;
	public AudioClip buttonBackClickSound;
    public AudioClip buttonMarketSelectSound;
    public AudioClip buttonMarketBuySound;
    public AudioClip buttonSwitchSound;
    public AudioClip buttonChatterEditorClickSound;

	public RectTransform screenLock;
    public RectTransform backgroundScreen;

    public UIMessageBox normal;
	public UIMessageBox findMatch;
	public UIMessageBox roundResult;
	public UILeaderboardMessageBox leaderboard;
    public UIMessageBox twitterPIN;
    public UIMessageBox login;
	public UISignUpMessageBox signup;
	public UIProfileMessageBox profile;
    public UIMessageBox getuserdata;
    public UIMessageBox outOfMoney;
    public UIMessageBox privacyPolicy;
    public UIBankMessageBox bank;
    public UIMessageBox noInternet;
	public UIMessageBox welcome;
    public UIMessageBox console;
    public UIMessageBox loadVideo;
    public UIMessageBox buyItem;
	public UIMessageBox blocked;
	public UIMessageBox matchExit;
	public UIRoundResultMessageBox matchResult;
	public UIRoundResultMessageBox finalMatchResult;
	public UIMessageBox weeklyAward;
    public UIMessageBox bank2;
    public UIMessageBox rateReminder;

	/// <summary>
	/// The box that ShowMessageBox last raised, or null when there is none. It changes only after
	/// the fade delay, so while a show is pending the old box is still current.
	/// </summary>
	public static UIMessageBox currentMessageBox;

	/// <summary>
	/// Fader on screenLock, initialised in Awake; it is null when screenLock is unset or has no
	/// UITransition, so every use checks it.
	/// </summary>
	private UITransition screenLockTransition;

	private AudioSource audio;

	void Awake () {
		instance = this;

        audio = GetComponent<AudioSource>();

        if (screenLock != null) {
			screenLockTransition = screenLock.GetComponent<UITransition>();
			if (screenLockTransition != null) {
				screenLockTransition.Init();
			}
		}

        // Starts with every listed box inactive and the screen lock down, whatever state the scene
        // was saved in.
        HideAll();
    }

    public void HideAll() {
        Hide();

        HideMessageBox(normal);
        HideMessageBox(findMatch);
		HideMessageBox(roundResult);
		HideMessageBox(leaderboard);
        HideMessageBox(twitterPIN);
        HideMessageBox(login);
		HideMessageBox(signup);
		HideMessageBox(profile);
        HideMessageBox(getuserdata);
        HideMessageBox(outOfMoney);
        HideMessageBox(privacyPolicy);
        HideMessageBox(bank);
        HideMessageBox(noInternet);
		HideMessageBox(welcome);
        HideMessageBox(console);
        HideMessageBox(loadVideo);
        HideMessageBox(buyItem);
		HideMessageBox(blocked);
		HideMessageBox(matchExit);
		HideMessageBox(matchResult);
		HideMessageBox(finalMatchResult);
        HideMessageBox(weeklyAward);
        HideMessageBox(rateReminder);
    }

    public void OnTapScreenLock() {
    }

    /// <summary>
    /// First stage of every Show* method; the actual switch happens in ShowMessageBox after
    /// fadeOutTime + 0.1 s, which gives the outgoing fade time to finish.
    /// </summary>
    private void Show(UIMessageBox messageBox, string header, string text, UnityEvent onCloseEvent, Dictionary<string, object> param) {
		float fadeOutTime = Utils.MESSAGEBOX_FADE_OUT_TIME;

		// Puts the lock fader at Fade(1f) first; only the overLock branch below changes it, with
		// Fade(0f) followed by FadeIn.
		if (screenLockTransition != null) {
			screenLockTransition.Fade(1f);
		}

		// A box that replaces another fades out only that box. With no box up in the main menu, an
		// overLock box fades the lock in and leaves the panel visible under it; any other box
		// fades the panel out, using the panel time instead.
		if (currentMessageBox != null) {
			currentMessageBox.FadeOut(fadeOutTime);
		} else if (MainMenu.instance != null){
            if (param != null && param.ContainsKey("overLock")) {
                if (screenLockTransition != null) {
                    screenLockTransition.Fade(0f);
                    screenLock.gameObject.SetActive(true);
                    screenLockTransition.FadeIn(fadeOutTime);
                }
            } else {
                fadeOutTime = Utils.PANEL_TO_MESSAGEBOX_FADE_OUT_TIME;
                MainMenu.instance.FadeOutPanel(fadeOutTime);
            }
		}
        
        // Input stays off until ShowMessageBox schedules it back on after the fade-in.
        UILockScreen.instance.EnableInput(false);
		StartCoroutine(ShowMessageBox(messageBox, fadeOutTime + 0.1f, header, text, onCloseEvent, param));
	}

	private IEnumerator ShowMessageBox(UIMessageBox messageBox, float pauseTime, string header, string text, UnityEvent onCloseEvent, Dictionary<string, object> param) {
		yield return new WaitForSeconds(pauseTime);

		// Carries overLock forward: a box that replaces an overLock box inherits the key, so
		// closing it later restores the lock state instead of fading the panel in. A dictionary
		// passed by the caller is written to directly.
		if (currentMessageBox != null) {
            if (currentMessageBox.IsOverLock()) {
                if (param == null) {
                    param = new Dictionary<string, object>();
                }
                param["overLock"] = true;
            }
            // For a box without overLock this calls Hide and drops the screen lock, which the next
            // block raises again.
            HideMessageBox(currentMessageBox);
		}

		if (screenLock != null) {
			if (screenLockTransition != null) {
				screenLockTransition.Fade(1f);
			}
			// While a box is up, the lock is active and the background is hidden;
			// IsMessageBoxShowed reads this state.
			screenLock.gameObject.SetActive(true);
            if (backgroundScreen != null) {
                backgroundScreen.gameObject.SetActive(false);
            }
        }
        
		currentMessageBox = messageBox;

		float fadeInTime = Utils.MESSAGEBOX_FADE_IN_TIME;
		// Scheduled before the box appears; fade-in time + 0.1 s gives the fade room to finish
		// before clicks reach the box.
		UILockScreen.instance.EnableInputAfterPause(fadeInTime + 0.1f, true);

        // Params are set before activation so that IsOverLock is correct from the start.
        messageBox.SetParam(param);

        // Activation comes before FadeIn because the box's Awake, which runs on first activation,
        // is what finds its UITransition; FadeIn on a box that was never activated would find
        // none.
        messageBox.gameObject.SetActive(true);
        messageBox.FadeIn(fadeInTime);
        messageBox.onClosed = onCloseEvent;
        // Runs last, so a subclass Show override runs with onClosed and params already set.
        messageBox.Show(header, text);
    }

    /// <summary>
    /// Takes down the screen lock and restores the background; does nothing when screenLock is
    /// unset.
    /// </summary>
    public void Hide() {
        if (screenLock != null) {
            if (backgroundScreen != null) {
                backgroundScreen.gameObject.SetActive(true);
            }
            screenLock.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Null boxes are ignored, which lets HideAll pass unassigned fields.
	/// </summary>
	public void HideMessageBox(UIMessageBox messageBox) {
		if (messageBox == null) {
			return;
        }

        // Any component on the box may handle OnClose before the box is deactivated; none is
        // required.
        messageBox.SendMessage("OnClose", SendMessageOptions.DontRequireReceiver);
        messageBox.gameObject.SetActive(false);

        // An overLock box keeps the screen lock up so that the close path can fade it out.
        if (!messageBox.IsOverLock()) {
            Hide();
        }
    }

	public void FadeOutCurrentMessageBox() {
        FadeOutCurrentMessageBox(true);
	}

    /// <summary>
    /// Does nothing when no box is current. Otherwise it locks input, then either fades the box and
    /// waits the fade time + 0.1 s before hiding it, or hides it at once when the box has no
    /// transition.
    /// </summary>
    public void FadeOutCurrentMessageBox(bool showFadeInPanel) {
		if (currentMessageBox == null) {
			return;
		}

		UILockScreen.instance.EnableInput(false);

		if (currentMessageBox.transition != null) {
			currentMessageBox.FadeOut(Utils.MESSAGEBOX_FADE_OUT_TIME);
			StartCoroutine(FadeOut(Utils.MESSAGEBOX_FADE_OUT_TIME + 0.1f, showFadeInPanel));
		} else {
			HideCurrentMessageBox(showFadeInPanel);
		}
	}

	private IEnumerator FadeOut(float pauseTime, bool showFadeInPanel) {
		yield return new WaitForSeconds(pauseTime);
        HideCurrentMessageBox(showFadeInPanel);
    }

    private void HideCurrentMessageBox(bool showFadeInPanel) {
        // overLock is read first because currentMessageBox is cleared right after the box is
        // hidden.
        bool isCurrentMessageBoxOverLocked = currentMessageBox != null && currentMessageBox.IsOverLock();

        HideMessageBox(currentMessageBox);
        currentMessageBox = null;
        // Outside the main menu, input comes back at once. In the menu with showFadeInPanel false,
        // nothing in this path turns input back on.
        if (MainMenu.instance != null) {
            if (showFadeInPanel) {
                UILockScreen.instance.EnableInputAfterPause(Utils.PANEL_TO_MESSAGEBOX_FADE_OUT_TIME, true);
                // A normal box fades the panel back in; an overLock box instead restores the
                // background and fades the lock away, leaving the panel as it was.
                if (!isCurrentMessageBoxOverLocked) {
                    MainMenu.instance.FadeInPanel(Utils.PANEL_TO_MESSAGEBOX_FADE_OUT_TIME);
                } else if (screenLockTransition != null) {
                    if (backgroundScreen != null) {
                        backgroundScreen.gameObject.SetActive(true);
                    }
                    screenLockTransition.FadeOut(Utils.PANEL_TO_MESSAGEBOX_FADE_OUT_TIME);
                    StartCoroutine(UnlockOverLock(Utils.PANEL_TO_MESSAGEBOX_FADE_OUT_TIME));
                }
            }
		} else {
			UILockScreen.instance.EnableInput(true);
		}
	}

    /// <summary>
    /// Once the lock has faded, Hide deactivates it and Fade(1f) resets the fader for the next
    /// normal show.
    /// </summary>
    private IEnumerator UnlockOverLock(float pauseTime) {
        yield return new WaitForSeconds(pauseTime);
        Hide();
        screenLockTransition.Fade(1f);
    }

	/// <summary>
	/// An active screen lock means a box is up; screenLock must be assigned, because it is not
	/// null-checked here.
	/// </summary>
	public bool IsMessageBoxShowed() {
		return screenLock.gameObject.activeSelf;
	}

    public bool IsCurrentMessageBoxIsOverlocked() {
        return currentMessageBox != null && currentMessageBox.IsOverLock();
    }

    public void ShowStandart(string header, string message) {
		Show(normal, header, message, null, null);
	}

	public void ShowStandart(string header, string text, UnityEvent onCloseEvent) {
		Show(normal, header, text, onCloseEvent, null);
    }

    /// <summary>
    /// Any status other than NetVerified counts as offline: the standard notice opens with
    /// onCloseEvent as its close callback, and the method returns true so the caller stops.
    /// </summary>
    public bool ShowMessageBoxIfInternetIsNotReachable(UnityEvent onCloseEvent) {
        if (InternetReachabilityVerifier.Instance.status != InternetReachabilityVerifier.Status.NetVerified) {
            instance.ShowStandart(LocalizationController.GetText("Message"), LocalizationController.GetText("NoInternet"), onCloseEvent);
            return true;
        }
        return false;
    }

	public void ShowFindMatchMessageBox() {
		GameController.instance.SendScreenMetric("Popup.FindMatch");
		// The message is the localized text and the please-wait line, joined by a newline.
		Show(findMatch, LocalizationController.GetText("FindMatch.MessageBox.Header"), string.Format("{0}\n{1}", LocalizationController.GetText("FindMatch.MessageBox.Message"), LocalizationController.GetText("PleaseWait")), null, null);
	}

	public void ShowRoundResult(string text) {
		Show(roundResult, LocalizationController.GetText("Round.Header"), text, null, null);
	}

	public void ShowMatchResult(string header, string text) {
		GameController.instance.SendScreenMetric("Popup.MatchResult");
		Show(matchResult, header, text, null, null);
	}

	public void ShowFinalMatchResult(string header, string text) {
		GameController.instance.SendScreenMetric("Popup.FinalMatchResult");
		Show(finalMatchResult, header, text, null, null);
	}

    public void ShowTwitterPIN() {
        Show(twitterPIN, LocalizationController.GetText("TwitterLogin.MessageBox.Header"), LocalizationController.GetText("TwitterLogin.MessageBox.Message"), null, null);
    }

    public void ShowLogin() {
        Show(login, LocalizationController.GetText("Login.MessageBox.Header"), "", null, null);
    }

    public void ShowSignUp() {
		Show(signup, LocalizationController.GetText("SignUp.MessageBox.SignUp"), "", null, null);
	}

    public void ShowProfile() {
        Show(profile, LocalizationController.GetText("Profile"), "", null, null);
    }

    public void ShowGetUserData() {
        Show(getuserdata, LocalizationController.GetText("GetUserData.MessageBox.Header"), LocalizationController.GetText("GetUserData.MessageBox.Message"), null, null);
    }

    public void ShowOutOfMoney(string message) {
		GameController.instance.SendScreenMetric("Popup.OutOfMoney");
		Show(outOfMoney, LocalizationController.GetText("NotEnoughMoney.MessageBox.Header"), message, null, null);
    }

    public void ShowPrivacyPolicy(UnityEvent onCloseEvent) {
        Show(privacyPolicy, LocalizationController.GetText("PrivacyPolicy"), "", onCloseEvent, null);
    }

    public void ShowBank() {
        GameController.instance.SendScreenMetric("Popup.Bank");
        Show(bank, LocalizationController.GetText("Bank.Header"), "", null, null);
    }

    public void ShowNoInternet() {
        Show(noInternet, LocalizationController.GetText("NoInternet"), LocalizationController.GetText("NoInternetDesc"), null, null);
    }

	public void ShowWelcome() {
		GameController.instance.SendScreenMetric("Popup.Welcome");
		Show(welcome, LocalizationController.GetText("Welcome"), "", null, null);
	}

    public void ShowConsole(string text) {
        Show(console, "Console", text, null, null);
    }

    public void ShowLoadVideoAds() {
        Show(loadVideo, LocalizationController.GetText("LoadVideoAds.Header"), LocalizationController.GetText("LoadVideoAds.Message"), null, null);
    }

    /// <summary>
    /// itemCode is for the buy box to read; overLock makes the box appear over the panel instead of
    /// replacing it.
    /// </summary>
    public void ShowBuyItem(string code) {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("itemCode", code);
        dic.Add("overLock", true);
        Show(buyItem, LocalizationController.GetText("BuyItem.MessageBox.Header"), "", null, dic);
    }

    public void ShowBlocked() {
        Show(blocked, LocalizationController.GetText("Blocked.MessageBox.Header"), LocalizationController.GetText("Blocked.MessageBox.Message"), null, null);
    }

	public void ShowMatchExit() {
		GameController.instance.SendScreenMetric("Popup.MatchExit");
		Show(matchExit, LocalizationController.GetText("MatchExit.MessageBox.Header"), LocalizationController.GetText("MatchExit.MessageBox.Message"), null, null);
	}

	public void ShowWeeklyAward(string header, string message) {
        Show(weeklyAward, header, message, null, null);
    }

    public void ShowRateReminder() {
        string s = LocalizationController.GetText("RateReminder.MessageBox.Text2");
        Show(rateReminder, LocalizationController.GetText("About.RateUs"), s, null, null);
    }

    /// <summary>
    /// Each sound sets the volume from the user's setting just before playing. This sound, the
    /// market-select sound and the switch sound play without checking for a null clip.
    /// </summary>
    public void PlayButtonClickSound() {
        audio.volume = User.instance.GetSoundVolume();
        audio.PlayOneShot(buttonClickSound);
    }

    public void PlayButtonClickSound2() {
        if (buttonClickSound2 != null) {
            audio.volume = User.instance.GetSoundVolume();
            audio.PlayOneShot(buttonClickSound2);
        }
    }

    public void PlayButtonClickSound3() {
        if (buttonClickSound3 != null) {
            audio.volume = User.instance.GetSoundVolume();
            audio.PlayOneShot(buttonClickSound3);
        }
    }

    public void PlayButtonBackClickSound() {
        if (buttonBackClickSound != null) {
            audio.volume = User.instance.GetSoundVolume();
            audio.PlayOneShot(buttonBackClickSound);
        }
    }

    public void PlayButtonMarketSelectSound() {
        audio.volume = User.instance.GetSoundVolume();
        audio.PlayOneShot(buttonMarketSelectSound);
    }

    public void PlayButtonMarketBuySound() {
        if (buttonMarketBuySound != null) {
            audio.volume = User.instance.GetSoundVolume();
            audio.PlayOneShot(buttonMarketBuySound);
        }
    }

    public void PlaySwitchSound() {
        audio.volume = User.instance.GetSoundVolume();
        audio.PlayOneShot(buttonSwitchSound);
    }

    public void PlayButtonChatterEditorClickSound() {
        if (buttonChatterEditorClickSound != null) {
            audio.volume = User.instance.GetSoundVolume();
            audio.PlayOneShot(buttonChatterEditorClickSound);
        }
    }
}
