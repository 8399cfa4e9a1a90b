// The start (host): the "MainMenu" scene built in code: MainMenu, its nine tabs, the panel menus, the row/cell/dot prefabs, music.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Host
{
	/// <summary>
	/// Build makes the main menu's objects in code: music, the MainMenu canvas with its sprites and
	/// prefabs, the tabs, and three panel menus that each serve a group of tabs.
	/// </summary>
	internal static class MenuScene
	{
		public const string Name = "MainMenu";
		/// <summary>
		/// Tabs are 1000 by 660 and sit at x 120; the panel menus sit at x -520, to the left of
		/// them.
		/// </summary>
		const float TabX = 120f, TabW = 1000f, TabH = 660f, MenuX = -520f;

		public static void Build()
		{
			B.Reset();
			// Music first: the options tab sets its sliders in Awake, which updates the music volume.
			GameObject music = B.Go("Music", null, typeof(AudioSource), typeof(MusicController));
			MusicController mc = music.GetComponent<MusicController>();
			mc.onMainMenu = true;
			mc.tracks = new AudioClip[] { B.Clip("MenuTrack", 120f) };
			music.GetComponent<AudioSource>().loop = true;
			// The first (and only) track is also put on the AudioSource as its looping clip.
			music.GetComponent<AudioSource>().clip = mc.tracks[0];

			// MainMenu wakes before the tabs (the about tab reads MainMenu.instance in its Init).
			RectTransform canvas = B.Canvas("MainMenu");
			MainMenu m = canvas.gameObject.AddComponent<MainMenu>();
			m.canvas = canvas;
			m.pageDot = B.Sprite("PageDot");
			m.pageDotSelected = B.Sprite("PageDotSelected");
			m.pageDotPrefab = PageDotPrefab();
			// Ten dice sprites, indexed so that dicesImages[i] is the sprite named "Dice" + i.
			m.dicesImages = new Sprite[10];
			for (int i = 0; i < m.dicesImages.Length; i++)
			{
				m.dicesImages[i] = B.Sprite("Dice" + i);
			}

			m.mainMenu = MainTab(canvas, m);
			m.play = PlayTab(canvas, m);
			m.leaderboards = LeaderboardsTab(canvas);
			m.workshop = PageTab<UIWorkshopTab>(canvas, "workshop", "Workshop.Header");
			m.workshop.normalCellBackground = B.Sprite("Cell");
			m.workshop.selectedCellBackground = B.Sprite("CellSelected");
			m.magazine = PageTab<UIMagazineTab>(canvas, "magazine", "Magazine.Header");
			// The magazine tab gets its credits label and Bank button after the shared page-tab
			// layout is built.
			m.magazine.credits = B.Label("credits", m.magazine.transform, null, -300, 290, 300, 60);
			B.Btn("Bank", m.magazine.transform, "MainMenu.Bank", 300, 290, 260).On(m, "OnOpenBank");
			m.chatterWorkshop = ChatterTab(canvas);
			m.rules = RulesTab(canvas);
			m.options = OptionsTab(canvas);
			m.about = AboutTab(canvas);

			// Panel menus, each shared by the tabs it switches between.
			UIPanelMenu shop = PanelMenu(canvas, "shopMenu", m);
			// Each panel button's image is kept on the menu; the number passed with the handler
			// goes 0 for Workshop and 1 for Magazine, matching the order of the buttons.
			shop.workshopButton = B.Btn("Workshop", shop.transform, "Menu.Workshop", 0, float.NaN, 200).On(shop, "OpenMyPanelSubMenu", 0).image;
			shop.magazineButton = B.Btn("Magazine", shop.transform, "Menu.Magazine", 0, float.NaN, 200).On(shop, "OpenMyPanelSubMenu", 1).image;
			// One shop menu object is shared by the workshop and magazine tabs; the settings and
			// play menus below are shared the same way.
			m.workshop.panelMenu = shop;
			m.magazine.panelMenu = shop;

			UIPanelMenu settings = PanelMenu(canvas, "settingsMenu", m);
			settings.optionsButton = B.Btn("Options", settings.transform, "Menu.Options", 0, float.NaN, 200).On(settings, "OpenSettingsSubMenu", 0).image;
			settings.aboutButton = B.Btn("About", settings.transform, "Menu.About", 0, float.NaN, 200).On(settings, "OpenSettingsSubMenu", 1).image;
			settings.chatterWorkshopButton = B.Btn("Chatter", settings.transform, "Menu.ChatterWorkshop", 0, float.NaN, 200).On(settings, "OpenSettingsSubMenu", 2).image;
			m.options.panelMenu = settings;
			m.about.panelMenu = settings;
			m.chatterWorkshop.panelMenu = settings;

			UIPanelMenu playMenu = PanelMenu(canvas, "playMenu", m);
			playMenu.playButton = B.Btn("Play", playMenu.transform, "Menu.Play", 0, float.NaN, 200).On(playMenu, "OpenPlaySubMenu", 0).image;
			playMenu.rulesButton = B.Btn("Rules", playMenu.transform, "Menu.Rules", 0, float.NaN, 200).On(playMenu, "OpenPlaySubMenu", 1).image;
			m.play.panelMenu = playMenu;
			m.rules.panelMenu = playMenu;
		}

		static T Tab<T>(RectTransform canvas, string name, string titleKey) where T : UIBaseTab
		{
			// Every tab root carries a UITransition and the tab script T, at TabX with tab size.
			RectTransform r = B.UI(name, canvas, TabX, 0, TabW, TabH, typeof(UITransition), typeof(T));
			if (titleKey != null)
			{
				// The title appears only when a key is given; the main tab passes null and gets
				// none.
				B.Label("Title", r, titleKey, 0, TabH / 2f - 30f, 400);
			}
			B.RowAt(r, TabH / 2f - 70f);
			T tab = r.GetComponent<T>();
			// The spinner starts hidden; the tabs that wait for the server show it.
			tab.activityIndicator = B.Activity(r);
			tab.activityIndicator.gameObject.SetActive(false);
			return tab;
		}

		static UIPanelMenu PanelMenu(RectTransform canvas, string name, MainMenu m)
		{
			// Each panel menu is 220 wide at MenuX, and its first button is Back, wired to
			// MainMenu.OpenMainMenu with false.
			RectTransform r = B.UI(name, canvas, MenuX, 0, 220, TabH, typeof(Image), typeof(UITransition), typeof(UIPanelMenu));
			B.Btn("Back", r, "Menu.Back", 0, float.NaN, 200).On(m, "OpenMainMenu", false);
			return r.GetComponent<UIPanelMenu>();
		}

		static UIMainMenuTab MainTab(RectTransform canvas, MainMenu m)
		{
			UIMainMenuTab t = Tab<UIMainMenuTab>(canvas, "mainMenu", null);
			// The main tab is moved to the centre and widened to 1200 after Tab placed it at the
			// standard tab position and size.
			t.transform.localPosition = Vector3.zero;
			t.GetComponent<RectTransform>().sizeDelta = new Vector2(1200, TabH);
			Transform r = t.transform;
			m.playerAvatar = B.Avatar("Avatar", r, -500, 260, 100);
			// The avatar becomes tappable by giving it a Button that uses the avatar's own image,
			// wired to MainMenu.OnShowProfile.
			Button profile = m.playerAvatar.gameObject.AddComponent<Button>();
			profile.image = m.playerAvatar.image;
			profile.On(m, "OnShowProfile");
			t.credits = B.Label("credits", r, null, 420, 260, 300, 80);
			B.Btn("Bank", r, "MainMenu.Bank", 420, 190, 260).On(m, "OnOpenBank");
			B.RowAt(r, 200);
			B.Btn("Play", r, "MainMenu.Play").On(t, "OnPlay");
			B.Btn("Leaderboards", r, "MainMenu.Leaderboards").On(t, "OnLeaderboards");
			B.Btn("Workshop", r, "MainMenu.Workshop").On(t, "OnWorkshop");
			B.Btn("Magazine", r, "Menu.Magazine").On(m, "OpenMagazine");
			B.Btn("Options", r, "Menu.Options").On(m, "OpenOptions");
			B.Btn("Rules", r, "Menu.Rules").On(m, "OpenRules");
			B.Btn("About", r, "Menu.About").On(m, "OpenAbout");
			m.consoleButton = B.Btn("Console", r, "MainMenu.Console", 500, -280, 160).On(m, "OnShowConsole");
			return t;
		}

		static UIPlayTab PlayTab(RectTransform canvas, MainMenu m)
		{
			UIPlayTab t = Tab<UIPlayTab>(canvas, "play", "PlayMenu.Header");
			Transform r = t.transform;
			t.credits = B.Label("credits", r, null, 380, 290, 220, 80);
			// The three bet buttons pass 0, 1 and 2 to SelectBet, left to right.
			t.bet1Button = B.Btn("Bet1", r, null, -320, 220, 280).On(t, "SelectBet", 0);
			t.bet2Button = B.Btn("Bet2", r, null, 0, 220, 280).On(t, "SelectBet", 1);
			t.bet3Button = B.Btn("Bet3", r, null, 320, 220, 280).On(t, "SelectBet", 2);
			t.bet1ButtonText = B.LabelOf(t.bet1Button);
			t.bet2ButtonText = B.LabelOf(t.bet2Button);
			t.bet3ButtonText = B.LabelOf(t.bet3Button);
			t.award = B.Label("award", r, null, -250, 120, 460, 110);
			// The award and description labels each get their own UITransition, apart from the
			// tab's.
			t.award.gameObject.AddComponent<UITransition>();
			t.desc = B.Label("desc", r, null, 250, 120, 460, 110);
			t.desc.gameObject.AddComponent<UITransition>();
			B.Label("WeekCaption", r, "PlayMenu.WeekLeaderboard", 0, 40, 600, 40);
			B.RowAt(r, 20);
			t.content = BootScene.ScrollContent(r, 800, 300);
			// The play and leaderboards tabs each get their own row prefab object, both named
			// "LeaderboardRow".
			t.rowPrefab = LeaderboardRowPrefab("LeaderboardRow");
			t.playButton = B.Btn("Play", r, "PlayMenu.Play", 0, -290).On(t, "OnPlay");
			return t;
		}

		static UILeaderboardsTab LeaderboardsTab(RectTransform canvas)
		{
			UILeaderboardsTab t = Tab<UILeaderboardsTab>(canvas, "leaderboards", "Leaderboards.Header");
			Transform r = t.transform;
			t.scoreText = B.Label("scoreText", r, null, 0, float.NaN, 800, 80);
			t.content = BootScene.ScrollContent(r, 800, 420);
			t.rowPrefab = LeaderboardRowPrefab("LeaderboardRow");
			B.Btn("Back", r, "Button.Back", 0, -300).On(t, "OnButtonBack");
			return t;
		}

		static T PageTab<T>(RectTransform canvas, string name, string titleKey) where T : UIPageView
		{
			T t = Tab<T>(canvas, name, titleKey);
			Transform r = t.transform;
			// The pages go side by side in the content of a snapping scroll view; cells are laid out
			// from each page's centre, so a page one cell big puts the 3 x 2 grid in the view's middle.
			RectTransform scroll = B.UI("Pages", r, 0, -10, 900, 620, typeof(Image), typeof(RectMask2D), typeof(ScrollRect), typeof(HorizontalScrollSnap));
			// The content starts the same size as the viewport, and the pages are placed inside
			// it.
			RectTransform content = B.UI("Content", scroll, 0, 0, 900, 620);
			scroll.GetComponent<ScrollRect>().content = content;
			t.content = content;
			t.scroll = scroll.GetComponent<HorizontalScrollSnap>();
			t.pageDotParent = B.UI("PageDots", r, 0, -310, 400, 30);
			GameObject page = EngineHost.NewPrefab("Page");
			// A page is an empty 250 by 300 RectTransform, the same size as a cell from
			// CellPrefab.
			page.AddComponent<RectTransform>().sizeDelta = new Vector2(250, 300);
			t.pagePrefab = page.transform;
			t.rowPrefab = CellPrefab();
			return t;
		}

		static UIChatterWorkshop ChatterTab(RectTransform canvas)
		{
			UIChatterWorkshop t = Tab<UIChatterWorkshop>(canvas, "chatterWorkshop", "ChatterWorkshop.Header");
			B.Label("Help", t.transform, "ChatterWorkshop.Help", 0, float.NaN, 800);
			t.content = BootScene.ScrollContent(t.transform, 700, 500);
			t.rowPrefab = ChatterRowPrefab();
			return t;
		}

		static UIRulesTab RulesTab(RectTransform canvas)
		{
			UIRulesTab t = Tab<UIRulesTab>(canvas, "rules", "Menu.Rules");
			// The rules and about tabs both carry a UIAutoScrollUp component.
			t.gameObject.AddComponent<UIAutoScrollUp>();
			RectTransform content = BootScene.ScrollContent(t.transform, 900, 560);
			t.text = B.Label("text", content, null, 0, -280, 880, 560);
			return t;
		}

		static UIOptionsTab OptionsTab(RectTransform canvas)
		{
			UIOptionsTab t = Tab<UIOptionsTab>(canvas, "options", "Menu.Options");
			Transform r = t.transform;
			B.Label("LanguageCaption", r, "Options.Language");
			// English passes 1 and Russian 0 to OnSelectLanguage; the Russian button reuses the
			// English one's y so both share one row.
			t.englishButton = B.Btn("English", r, "Options.English", -160, float.NaN, 280).On(t, "OnSelectLanguage", 1);
			float y = t.englishButton.GetComponent<RectTransform>().anchoredPosition.y;
			t.russianButton = B.Btn("Russian", r, "Options.Russian", 160, y, 280).On(t, "OnSelectLanguage", 0);
			B.Label("SoundCaption", r, "Options.Sound");
			t.soundVolumeSlider = B.Slide("SoundVolume", r, t, "OnSoundVolumeChanged");
			B.Label("MusicCaption", r, "Options.Music");
			t.musicVolumeSlider = B.Slide("MusicVolume", r, t, "OnMusicVolumeChanged");
			t.highDetailsText = B.Label("HighDetailsCaption", r, "Options.HighDetails", -100, float.NaN, 400);
			y = t.highDetailsText.rectTransform.anchoredPosition.y;
			// The switch is aligned to its caption's y, 300 units to the right of it.
			t.highDetails = B.Switch("HighDetails", r, t, "OnChangeHighDetails", 200, y);
			// Rate Us runs Utils.RateUs directly; the Share button gets no handler here.
			t.rateUsButton = B.Btn("RateUs", r, "Options.RateUs").OnRun(Utils.RateUs);
			t.shareButton = B.Btn("Share", r, "Options.Share");
			return t;
		}

		static UIAboutTab AboutTab(RectTransform canvas)
		{
			UIAboutTab t = Tab<UIAboutTab>(canvas, "about", "Menu.About");
			Transform r = t.transform;
			t.gameObject.AddComponent<UIAutoScrollUp>();
			t.button1Button = B.Btn("Game", r, "About.Game", -300, float.NaN, 280).On(t, "SelectItem", 0);
			// The second and third About buttons reuse the first's y, so all three share one row.
			float y = t.button1Button.GetComponent<RectTransform>().anchoredPosition.y;
			t.button2Button = B.Btn("Resources", r, "About.Resources", 0, y, 280).On(t, "SelectItem", 1);
			t.button3Button = B.Btn("Privacy", r, "About.Privacy", 300, y, 280).On(t, "SelectItem", 2);
			RectTransform content = BootScene.ScrollContent(r, 900, 420);
			// The tab's ScrollRect is taken from the parent of the content returned by
			// ScrollContent.
			t.scroll = content.parent.GetComponent<ScrollRect>();
			// The game panel, resources text and privacy policy all occupy the same 880 by 420
			// rectangle in the content.
			t.gamePanel = B.UI("gamePanel", content, 0, -210, 880, 420);
			t.appName = B.Label("appName", t.gamePanel, null);
			B.Label("Description", t.gamePanel, "About.GameText", 0, float.NaN, 860, 200);
			t.resourcesText = B.Label("resourcesText", content, null, 0, -210, 880, 420);
			t.privacyPolicy = B.Label("privacyPolicy", content, null, 0, -210, 880, 420);
			B.Btn("RateUs", r, "Options.RateUs", -200, -300, 360).On(t, "OnRateUs");
			B.Btn("WriteUs", r, "About.WriteUs", 200, -300, 360).On(t, "OnWriteUs");
			return t;
		}

		// ---- prefabs ------------------------------------------------------------------------------

		/// <summary>A leaderboard row: "rank. name" and the score, fading with its own transition.</summary>
		public static GameObject LeaderboardRowPrefab(string name)
		{
			GameObject p = EngineHost.NewPrefab(name);
			RectTransform r = p.AddComponent<RectTransform>() as RectTransform;
			r.sizeDelta = new Vector2(760, 46);
			UILeaderboardRow row = p.AddComponent<UILeaderboardRow>();
			row.nameText = B.Label("name", r, null, -120, 0, 500, 46);
			row.scoreText = B.Label("score", r, null, 280, 0, 160, 46);
			// The transition sits on the row root next to UILeaderboardRow.
			row.transition = p.AddComponent<UITransition>();
			return p;
		}

		/// <summary>A shop/workshop cell: background, dice image, name and price; tapping it buys or picks.</summary>
		static GameObject CellPrefab()
		{
			GameObject p = EngineHost.NewPrefab("Cell");
			RectTransform r = p.AddComponent<RectTransform>() as RectTransform;
			r.sizeDelta = new Vector2(250, 300);
			Image bg = p.AddComponent<Image>();
			Button b = p.AddComponent<Button>();
			// The background image is both the button's graphic and the row's background, which
			// Game.Describe compares with the selected cell sprite to print "(selected)".
			b.image = bg;
			UIWorkshopRow row = p.AddComponent<UIWorkshopRow>();
			b.On(row, "OnTap");
			row.backgroundImage = bg;
			row.image = B.Img("image", r, 0, 40, 160, 160);
			// The dice image ignores raycasts, so a tap on it reaches the cell's button.
			row.image.raycastTarget = false;
			row.nameText = B.Label("name", r, null, 0, -80, 240, 40);
			row.priceText = B.Label("price", r, null, 0, -120, 240, 40);
			row.transition = p.AddComponent<UITransition>();
			row.scrollElement = p.AddComponent<ScrollResize>();
			return p;
		}

		/// <summary>A chat phrase row: tapping it (or its name) selects or drops the phrase.</summary>
		static GameObject ChatterRowPrefab()
		{
			GameObject p = EngineHost.NewPrefab("ChatterRow");
			RectTransform r = p.AddComponent<RectTransform>() as RectTransform;
			r.sizeDelta = new Vector2(660, 46);
			Image bg = p.AddComponent<Image>();
			Button b = p.AddComponent<Button>();
			b.image = bg;
			UIChatterWordRow row = p.AddComponent<UIChatterWordRow>();
			b.On(row, "OnSelectWord");
			row.nameText = B.Label("name", r, null, -20, 0, 560, 46);
			// The name label takes raycasts and has its own Button, so a tap on the name goes to
			// UIChatterWorkshopNameTap.OnTap, which holds the row as parentRow, instead of the
			// row's OnSelectWord; Game.Describe skips this nested button.
			row.nameText.raycastTarget = true;
			UIChatterWorkshopNameTap tap = row.nameText.gameObject.AddComponent<UIChatterWorkshopNameTap>();
			tap.parentRow = row;
			Button nameButton = row.nameText.gameObject.AddComponent<Button>();
			nameButton.targetGraphic = row.nameText;
			nameButton.On(tap, "OnTap");
			// The icon is named "Selected", the child name Game.Describe checks when marking a
			// button "(selected)".
			row.selectedIcon = B.Img("Selected", r, 300, 0, 40, 40);
			row.transition = p.AddComponent<UITransition>();
			return p;
		}

		static GameObject PageDotPrefab()
		{
			GameObject p = EngineHost.NewPrefab("PageDot");
			RectTransform r = p.AddComponent<RectTransform>() as RectTransform;
			r.sizeDelta = new Vector2(20, 20);
			UIPageDot dot = p.AddComponent<UIPageDot>();
			// The dot's image is on the prefab root, so its sprite is what Game.Describe compares
			// with the selected page dot sprite.
			dot.image = p.AddComponent<Image>();
			dot.transition = p.AddComponent<UITransition>();
			return p;
		}
	}
}
