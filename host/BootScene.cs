// The start (host): the "Boot" scene built in code: the persistent controllers, the message boxes and the lock screen.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
	internal static class BootScene
	{
		public const string Name = "Boot";

		public static void Build(GameOptions options)
		{
			B.Reset();
			// The GameController is made first, and the three options are copied onto it before
			// any other object exists.
			GameObject gc = B.Go("GameController", null, typeof(GameController));
			GameController controller = gc.GetComponent<GameController>();
			controller.showFps = options.ShowFps;
			controller.showConsole = options.ShowConsole;
			controller.useEasyPhysics = options.UseEasyPhysics;

			B.Go("User", null, typeof(User));
			B.Go("InternetReachabilityVerifier", null, typeof(InternetReachabilityVerifier));
			B.Go("AdsController", null, typeof(AdsController));
			B.Go("Purchaser", null, typeof(Purchaser));
			B.Go("TwitterController", null, typeof(TwitterController));
			B.Go("FacebookController", null, typeof(FacebookController));

			// The "UI" canvas holds the background, the screen lock and every message box.
			RectTransform ui = B.Canvas("UI");
			BuildMessageBoxes(ui);
			// This component reads the language on each frame and re-localizes all texts under
			// this canvas when the language changes.
			ui.gameObject.AddComponent<RelocalizeOnLanguageChange>();
			B.Go("LockScreen", null, typeof(UILockScreen));
		}

		static void BuildMessageBoxes(RectTransform ui)
		{
			// The AudioSource goes on the same object as the controller that gets the click clips
			// below.
			ui.gameObject.AddComponent<AudioSource>();
			UIMessageBoxController c = ui.gameObject.AddComponent<UIMessageBoxController>();
			c.buttonClickSound = B.Clip("ButtonClick", 0.2f);
			c.buttonClickSound2 = B.Clip("ButtonClick2", 0.2f);
			c.buttonClickSound3 = B.Clip("ButtonClick3", 0.2f);
			c.buttonBackClickSound = B.Clip("ButtonBackClick", 0.2f);
			c.buttonMarketSelectSound = B.Clip("MarketSelect", 0.2f);
			c.buttonMarketBuySound = B.Clip("MarketBuy", 0.2f);
			c.buttonSwitchSound = B.Clip("Switch", 0.2f);
			c.buttonChatterEditorClickSound = B.Clip("ChatterEditorClick", 0.2f);

			// A sorting order of 10 puts this canvas over canvases left at the default order of 0,
			// such as the arena's UI made by B.Canvas.
			ui.GetComponent<Canvas>().sortingOrder = 10;
			// The background is the canvas's first child, so it draws under every box, and it lets
			// clicks pass through.
			Image background = B.Img("Background", ui, 0, 0, Screen.width, Screen.height, B.Sprite("MenuBackground"));
			background.raycastTarget = false;
			c.backgroundScreen = background.rectTransform;
			// The screen lock covers the whole screen and keeps the Image's default raycast
			// target, so it catches taps and sends them to OnTapScreenLock.
			RectTransform screenLock = B.Img("ScreenLock", ui, 0, 0, Screen.width, Screen.height, B.Sprite("ScreenLock")).rectTransform;
			screenLock.gameObject.AddComponent<UITransition>();
			screenLock.gameObject.AddComponent<Button>().On(c, "OnTapScreenLock");
			c.screenLock = screenLock;

			// Plain boxes: a header, a message and one closing button.
			c.normal = Box<UIMessageBox>(ui, "normal");
			// In a default 800x560 box, rows start at 280 - 20 = 260. The header goes at y 235,
			// the 110-tall message at 149, and this OK button at 63.
			Close(c.normal, "OK");
			c.noInternet = Box<UIMessageBox>(ui, "noInternet");
			Close(c.noInternet, "OK");
			c.blocked = Box<UIMessageBox>(ui, "blocked");
			Close(c.blocked, "OK");
			// bank2 is not among the boxes HideAll hides: it starts hidden.
			c.bank2 = Box<UIMessageBox>(ui, "bank2");
			Close(c.bank2, "OK");
			c.bank2.gameObject.SetActive(false);

			UIFindMatchMessageBox findMatch = Box<UIFindMatchMessageBox>(ui, "findMatch");
			B.Btn("Cancel", findMatch.transform, "FindMatch.Cancel").On(findMatch, "OnCancel");
			// The spinner has a fixed position at (0, -10), so it does not take a stacked row.
			findMatch.activityIndicator = B.Activity(findMatch.transform);
			c.findMatch = findMatch;

			c.roundResult = Box<UIMessageBox>(ui, "roundResult");
			// LevelController belongs to the arena scene, so the lambda looks it up only when the
			// button is clicked.
			B.Btn("Continue", c.roundResult.transform, "Button.Continue").OnRun(() => LevelController.instance.ContinueMatch());

			UILeaderboardMessageBox leaderboard = Box<UILeaderboardMessageBox>(ui, "leaderboard");
			// The scroll view takes the next row: its centre is at 88 - 150 = -62, and the cursor
			// drops to -218, so the Close button below it sits at -243.
			leaderboard.content = ScrollContent(leaderboard.transform, 700, 300);
			leaderboard.rowPrefab = MenuScene.LeaderboardRowPrefab("LeaderboardBoxRow");
			Close(leaderboard, "Close");
			c.leaderboard = leaderboard;

			UITwitterPINMessageBox pin = Box<UITwitterPINMessageBox>(ui, "twitterPIN");
			pin.pinInputField = B.Field("pin", pin.transform, "TwitterLogin.Pin");
			pin.okButton = B.Btn("OK", pin.transform, "Button.OK").On(pin, "OnOk");
			Close(pin, "Close");
			pin.activityIndicator = B.Activity(pin.transform);
			c.twitterPIN = pin;

			UILoginMessageBox login = Box<UILoginMessageBox>(ui, "login");
			login.loginField = B.Field("login", login.transform, "Login.Login");
			// The final true makes this field a password field.
			login.passwordField = B.Field("password", login.transform, "Login.Password", true);
			login.loginButton = B.Btn("LogIn", login.transform, "Login.Button").On(login, "OnLogIn");
			B.Btn("SignUp", login.transform, "SignUp.Button").On(login, "OnSignUp");
			B.Btn("Back", login.transform, "Button.Back").On(login, "OnButtonBack");
			login.activityIndicator = B.Activity(login.transform);
			c.login = login;

			// Taller 800x700 boxes start their rows at 350 - 20 = 330.
			UISignUpMessageBox signup = Box<UISignUpMessageBox>(ui, "signup", 800, 700);
			signup.nickName = B.Field("nickName", signup.transform, "SignUp.Nickname");
			signup.userName = B.Field("userName", signup.transform, "SignUp.Login");
			signup.password = B.Field("password", signup.transform, "SignUp.Password", true);
			signup.confirmPassword = B.Field("confirmPassword", signup.transform, "SignUp.ConfirmPassword", true);
			signup.email = B.Field("email", signup.transform, "SignUp.Email");
			signup.signUpButton = B.Btn("SignUp", signup.transform, "SignUp.Button").On(signup, "OnSignUp");
			signup.backButton = B.Btn("Back", signup.transform, "Button.Back").On(signup, "OnButtonBack");
			signup.activityIndicator = B.Activity(signup.transform);
			c.signup = signup;

			UIProfileMessageBox profile = Box<UIProfileMessageBox>(ui, "profile", 800, 700);
			profile.avatar = B.Img("avatar", profile.transform, -330, 260, 80, 80);
			profile.login = Pair(profile.transform, "login", "Profile.Login");
			profile.played = Pair(profile.transform, "played", "Profile.Played");
			profile.wins = Pair(profile.transform, "wins", "Profile.Wins");
			profile.credits = Pair(profile.transform, "credits", "Profile.Credits");
			profile.userName = B.Field("nickName", profile.transform, "Profile.Nickname");
			profile.emailField = B.Field("email", profile.transform, "Profile.Email");
			profile.logoutButtonEn = B.Btn("LogOut", profile.transform, "Profile.Logout").On(profile, "OnLogOut");
			float y = profile.logoutButtonEn.GetComponent<RectTransform>().anchoredPosition.y;
			// Passing the English button's y places the second logout button on the same row. An
			// explicit y does not move the row cursor.
			profile.logoutButtonRu = B.Btn("LogOutRu", profile.transform, "Profile.Logout", 0, y).On(profile, "OnLogOut");
			// The key is not "OK" or "Close", so the button is named "Close" and keeps
			// "Profile.Apply" as its localization key.
			Close(profile, "Profile.Apply");
			profile.activityIndicator = B.Activity(profile.transform);
			c.profile = profile;

			UIGetUserDataMessageBox getuserdata = Box<UIGetUserDataMessageBox>(ui, "getuserdata");
			getuserdata.retryButton = B.Btn("Retry", getuserdata.transform, "GetUserData.Retry").On(getuserdata, "OnRetry");
			getuserdata.logoutButton = B.Btn("LogOut", getuserdata.transform, "GetUserData.Logout").On(getuserdata, "OnLogOut");
			getuserdata.activityIndicator = B.Activity(getuserdata.transform);
			c.getuserdata = getuserdata;

			c.outOfMoney = Box<UIMessageBox>(ui, "outOfMoney");
			B.Btn("Bank", c.outOfMoney.transform, "MainMenu.Bank").On(c, "ShowBank");
			Close(c.outOfMoney, "OK");

			c.privacyPolicy = Box<UIMessageBox>(ui, "privacyPolicy", 900, 680);
			TextAsset policy = Resources.Load("Localization/PrivacyPolicyEng") as TextAsset;
			// The "=" prefix makes the policy a literal text, not a localization key. If the
			// resource is missing, the text is empty.
			B.Label("Text", c.privacyPolicy.transform, "=" + (policy != null ? policy.text : string.Empty), 0, float.NaN, 850, 400);
			Close(c.privacyPolicy, "Close");

			UIBankMessageBox bank = Box<UIBankMessageBox>(ui, "bank", 800, 700);
			bank.credits = B.Label("credits", bank.transform, null);
			// The buy buttons pass 0, 1 and 2 to OnBuy. Their labels are created empty for the
			// code to fill, and LabelOf returns each one.
			bank.button1000 = B.Btn("Buy1000", bank.transform, null, 0, float.NaN, 700).On(bank, "OnBuy", 0);
			bank.textButton1000 = B.LabelOf(bank.button1000);
			bank.button5000 = B.Btn("Buy5000", bank.transform, null, 0, float.NaN, 700).On(bank, "OnBuy", 1);
			bank.textButton5000 = B.LabelOf(bank.button5000);
			bank.button15000 = B.Btn("Buy15000", bank.transform, null, 0, float.NaN, 700).On(bank, "OnBuy", 2);
			bank.textButton15000 = B.LabelOf(bank.button15000);
			bank.freeCredits = B.Btn("FreeCredits", bank.transform, "Bank.FreeCredits", 0, float.NaN, 700).On(bank, "OnFree");
			// The Google Play button takes a new row; reusing its y puts the App Store button next
			// to it on the same row.
			y = B.Btn("GooglePlay", bank.transform, "=Google Play", -180, float.NaN, 340).On(bank, "OnOpenGooglePlay").GetComponent<RectTransform>().anchoredPosition.y;
			B.Btn("AppStore", bank.transform, "=App Store", 180, y, 340).On(bank, "OnOpenAppStore");
			Close(bank, "Close");
			bank.activityIndicator = B.Activity(bank.transform);
			c.bank = bank;

			UIWelcomeMessageBox welcome = Box<UIWelcomeMessageBox>(ui, "welcome", 900, 700);
			welcome.loginButton = B.Btn("LogIn", welcome.transform, "Welcome.Login").On(c, "ShowLogin");
			welcome.signUpButton = B.Btn("SignUp", welcome.transform, "Welcome.SignUp").On(c, "ShowSignUp");
			welcome.facebookButton2 = B.Btn("Facebook", welcome.transform, "Welcome.Facebook").On(welcome, "OnFacebookLogin");
			welcome.twitterButton2 = B.Btn("Twitter", welcome.transform, "Welcome.Twitter").On(welcome, "OnTwitterLogin");
			welcome.facebookButton = B.Btn("FacebookSmall", welcome.transform, "=f", -390, 200, 60).On(welcome, "OnFacebookLogin");
			welcome.twitterButton = B.Btn("TwitterSmall", welcome.transform, "=t", 390, 200, 60).On(welcome, "OnTwitterLogin");
			welcome.socialNativeButton = B.Btn("Native", welcome.transform, "=Google").On(welcome, "OnNativeLogin");
			// With no press target given, the switch's Button calls the UISwitch's own OnSwitch.
			welcome.privacySwitch = B.Switch("PrivacySwitch", welcome.transform, null, null, -380, float.NaN);
			welcome.privacySwitch.onChanged.AddPersistentListener(welcome, "OnPrivacyChanged");
			y = welcome.privacySwitch.GetComponent<RectTransform>().anchoredPosition.y;
			// The English and Russian captions and their underlines all sit on the switch's row at
			// the same place. The underlines are 24 and 28 units below the captions.
			welcome.privacyTextEng = B.Label("PrivacyEng", welcome.transform, "=I accept the privacy policy", 60, y, 700);
			welcome.privacyTextRus = B.Label("PrivacyRus", welcome.transform, "=Я принимаю политику конфиденциальности", 60, y, 700);
			welcome.privacyEngUnderline = B.Img("PrivacyEngUnderline", welcome.transform, 60, y - 24, 600, 2);
			welcome.privacyRusUnderline = B.Img("PrivacyRusUnderline", welcome.transform, 60, y - 24, 600, 2);
			welcome.privacyRusUnderline2 = B.Img("PrivacyRusUnderline2", welcome.transform, 60, y - 28, 600, 2);
			B.Btn("PrivacyPolicy", welcome.transform, "PrivacyPolicy").On(welcome, "OnPrivacyPolicy");
			welcome.activityIndicator = B.Activity(welcome.transform);
			c.welcome = welcome;

			c.console = Box<UIMessageBox>(ui, "console", 1000, 680);
			// The message grows to 950x400 after Box has already moved the row cursor for a
			// 110-tall message. The test button and Close below therefore use fixed positions at y
			// -280.
			c.console.messageText.rectTransform.sizeDelta = new Vector2(950, 400);
			RectTransform test = B.UI("TestRandomize", c.console.transform, -220, -280, 400, 50, typeof(TestRandomize));
			B.Btn("Button", test, "=Test randomize", 0, 0).On(test.GetComponent<TestRandomize>(), "onClick");
			// With the name left null and the key "Close", the button is named "Close" and uses
			// the key "Button.Close".
			Close(c.console, "Close", null, 220, -280);

			UILoadVideoMessageBox loadVideo = Box<UILoadVideoMessageBox>(ui, "loadVideo");
			loadVideo.activityIndicator = B.Activity(loadVideo.transform);
			Close(loadVideo, "Close");
			c.loadVideo = loadVideo;

			UIBuyItemMessageBox buyItem = Box<UIBuyItemMessageBox>(ui, "buyItem");
			buyItem.buyButton = B.Btn("Buy", buyItem.transform, "BuyItem.Buy").On(buyItem, "OnBuy");
			Close(buyItem, "Close");
			buyItem.activityIndicator = B.Activity(buyItem.transform);
			c.buyItem = buyItem;

			c.matchExit = Box<UIMessageBox>(ui, "matchExit");
			B.Btn("Yes", c.matchExit.transform, "MatchExit.Leave").OnRun(() => LevelController.instance.OnLeaveMatch());
			// An explicit name of "No" overrides the default; the key "MatchExit.Stay" is used as
			// it is.
			Close(c.matchExit, "MatchExit.Stay", "No");

			UIRoundResultMessageBox matchResult = Box<UIRoundResultMessageBox>(ui, "matchResult", 800, 640);
			B.Btn("Restart", matchResult.transform, "Round.Restart").On(matchResult, "OnRestart");
			// The Exit label is created empty and handed to the box, which sets its text.
			matchResult.exitButtonText = B.LabelOf(B.Btn("Exit", matchResult.transform, null).On(matchResult, "OnExit"));
			c.matchResult = matchResult;

			UIRoundResultMessageBox finalMatchResult = Box<UIRoundResultMessageBox>(ui, "finalMatchResult", 800, 640);
			// Unlike matchResult, this box has no Restart button, only Exit.
			finalMatchResult.exitButtonText = B.LabelOf(B.Btn("Exit", finalMatchResult.transform, null).On(finalMatchResult, "OnExit"));
			c.finalMatchResult = finalMatchResult;

			c.weeklyAward = Box<UIWeeklyAwardMessageBox>(ui, "weeklyAward");
			Close(c.weeklyAward, "OK");

			c.rateReminder = Box<UIMessageBox>(ui, "rateReminder");
			// MainMenu lives in another scene, so both lambdas look it up only when clicked. This
			// box has no Close button.
			B.Btn("RateUs", c.rateReminder.transform, "RateReminder.RateUs").OnRun(() => MainMenu.instance.mainMenu.OnRateUs());
			B.Btn("Later", c.rateReminder.transform, "RateReminder.Later").OnRun(() => MainMenu.instance.mainMenu.OnCloseRateReminder());
		}

		/// <summary>
		/// The options tab re-reads the UILocalizedTexts of its own scene root only; this re-reads
		/// those of the persistent boxes when the language changes, so every text follows it.
		/// </summary>
		internal class RelocalizeOnLanguageChange : MonoBehaviour
		{
			/// <summary>
			/// The language in use at the last check; the texts are re-read only when it changes.
			/// </summary>
			string language;

			void Start()
			{
				language = LocalizationController.GetLanguage();
			}

			void Update()
			{
				string now = LocalizationController.GetLanguage();
				if (now == language)
				{
					return;
				}
				language = now;
				// Passing true includes inactive objects, so boxes that are hidden still get the
				// new language.
				foreach (UILocalizedText t in GetComponentsInChildren<UILocalizedText>(true))
				{
					t.UpdateTextLocalization();
				}
			}
		}

		/// <summary>A message box: a panel with a UITransition, a header and a message text.</summary>
		static T Box<T>(RectTransform ui, string name, float w = 800, float h = 560) where T : UIMessageBox
		{
			// The header and message take the first two stacked rows of the new panel, each w - 60
			// wide.
			RectTransform r = B.UI(name, ui, 0, 0, w, h, typeof(Image), typeof(UITransition), typeof(T));
			T box = r.GetComponent<T>();
			box.headerText = B.Label("Header", r, null, 0, float.NaN, w - 60);
			box.messageText = B.Label("Message", r, null, 0, float.NaN, w - 60, 110);
			return box;
		}

		/// <summary>The button that closes a box (its OnButonClose, which boxes override).</summary>
		static Button Close(UIMessageBox box, string key, string name = null, float x = 0, float y = float.NaN)
		{
			// A null name becomes "OK" for the key "OK" and "Close" for any other key. Only "OK"
			// and "Close" get the "Button." prefix; "MatchExit.Stay", for example, stays as it is.
			name = name ?? (key == "OK" ? "OK" : "Close");
			key = key == "OK" || key == "Close" ? "Button." + key : key;
			// The method name must keep exactly the spelling OnButonClose.
			return B.Btn(name, box.transform, key, x, y).On(box, "OnButonClose");
		}

		/// <summary>A caption and, right of it, the value text the code fills; returns the value.</summary>
		static Text Pair(Transform parent, string name, string captionKey)
		{
			Text caption = B.Label(name + "Caption", parent, captionKey, -150, float.NaN, 300);
			// The value reuses the caption's y, so each pair uses a single row: the caption sits
			// at x -150 and the value at x 200.
			return B.Label(name, parent, null, 200, caption.rectTransform.anchoredPosition.y, 300);
		}

		/// <summary>A vertical scroll view; returns its content (rows go there).</summary>
		public static RectTransform ScrollContent(Transform parent, float w, float h)
		{
			RectTransform scroll = B.UI("Scroll", parent, 0, float.NaN, w, h, typeof(Image), typeof(ScrollRect));
			// The content's centre is placed at h / 2, the scroll view's top edge. With a top
			// pivot and zero height, it starts as an empty strip hanging from that edge.
			RectTransform content = B.UI("Content", scroll, 0, h / 2f, w, 0);
			content.pivot = new Vector2(0.5f, 1f);
			scroll.GetComponent<ScrollRect>().content = content;
			return content;
		}
	}
}
