// The main menu and its tabs, through the host's MainMenu scene and the game server stand-in.
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Walks a signed-up player through the main menu's tabs and boxes, checking the text each
	/// screen shows and its link to the server's state. SignUpAndQuit creates an account in one
	/// session and hands back the saved data, so later sessions started with that data log back
	/// into the same account. Tests change the server through Play.Server.Operator between
	/// sessions, or during one, and then check what the menu shows. Open presses a button, waits
	/// out the tab fade, and only then reads the screen.
	/// </summary>
	public class MenuTests
	{
		static string SignUpAndQuit(string prefix, out string data)
		{
			string login = Play.NewLogin(prefix);
			using (Play p = new Play())
			{
				p.SignUp(login);
				p.WaitFor("mainMenu/credits");
				// The saved data is read before the session is disposed, so it holds the new
				// account's login.
				data = p.Data;
			}
			return login;
		}

		static void Open(Play p, string button, string shown)
		{
			// 1.5 seconds covers the fade between tabs, during which input is locked.
			p.Do("send " + button + " OnClick", "wait 1.5");
			p.WaitFor(shown);
		}

		[Fact]
		public void MainMenuShowsCreditsAndSwitchesTabsWithFadeAndInputLock()
		{
			using (Play p = new Play())
			{
				p.SignUp(Play.NewLogin("menu"));
				string screen = p.WaitFor("text mainMenu/credits \"Credits: | 100\"");
				Assert.Contains("button mainMenu/Avatar \"avatar 128x128", screen);
				Assert.DoesNotContain("mainMenu/Console", screen);

				// 0.2 seconds is inside the fade, so the lock screen is still up and other buttons
				// are refused.
				p.Do("send mainMenu/Rules OnClick", "wait 0.2");
				Assert.True(UILockScreen.instance.IsLocked());
				Assert.Contains("cannot be pressed", p.Do("send mainMenu/Options OnClick"));
				p.Do("wait 1.5");
				screen = p.Screen();
				Assert.Contains("text rules/Title \"Rules\"", screen);
				Assert.DoesNotContain("settingsMenu", screen);
				Assert.DoesNotContain("mainMenu/credits", screen);
				Assert.False(UILockScreen.instance.IsLocked());

				Open(p, "playMenu/Play", "button play/Bet1 \"Bet: 5\"");
				Assert.False(UILockScreen.instance.IsLocked());
				// Escape on a tab returns to the main menu. Escape on the main menu itself
				// requests quitting the app.
				p.Do("key Escape", "wait 1.5");
				Assert.Contains("mainMenu/credits", p.Screen());
				Assert.False(p.Game.QuitRequested);
				p.Do("key Escape", "wait 0.2");
				Assert.True(p.Game.QuitRequested);
			}
		}

		[Fact]
		public void MenuMusicPlaysAtTheMusicVolume()
		{
			using (Play p = new Play())
			{
				p.SignUp(Play.NewLogin("music"));
				p.WaitFor("mainMenu/credits");
				p.Do("wait 0.5");
				AudioSource music = MusicController.instance.GetComponent<AudioSource>();
				Assert.True(music.isPlaying);
				Assert.True(music.volume > 0f);
				// The source's volume must equal the saved music volume, not just be above zero.
				Assert.Equal(User.instance.GetMusicVolume(), music.volume);
			}
		}

		[Fact]
		public void ConsoleButtonShowsTheGameLog()
		{
			using (Play p = new Play(showConsole: true))
			{
				p.SignUp(Play.NewLogin("console"));
				p.WaitFor("button mainMenu/Console");
				p.Do("send mainMenu/Console OnClick", "wait 1");
				Assert.Contains("text console/Message \"Loading scene MainMenu", p.Screen());
			}
		}

		[Fact]
		public void OptionsAreKeptAcrossRuns()
		{
			string data;
			SignUpAndQuit("options", out data);
			using (Play p = new Play(data))
			{
				p.WaitFor("mainMenu/credits");
				Open(p, "mainMenu/Options", "switch options/HighDetails on");
				// HighDetails starts on, so this send turns it off. The second session expects the
				// switch to read off.
				p.Do("send options/Russian OnClick", "type options/SoundVolume 0.3", "type options/MusicVolume 0.4",
					"send options/HighDetails OnClick", "wait 0.5");
				// The music volume changes at once, before the options are left, to 0.4 within
				// three decimals.
				Assert.Equal(0.4f, MusicController.instance.GetComponent<AudioSource>().volume, 3);
				p.Do("key Escape", "wait 1.5");
				// The credits label is now in Russian, so the language change reached the main
				// menu too.
				Assert.Contains("text mainMenu/credits \"Кредиты: | 100\"", p.Screen());
			}
			using (Play p = new Play(data))
			{
				p.WaitFor("mainMenu/credits");
				Open(p, "mainMenu/Options", "button options/Russian \"Русский\" (selected)");
				string screen = p.Screen();
				Assert.Contains("slider options/SoundVolume 0.30", screen);
				Assert.Contains("slider options/MusicVolume 0.40", screen);
				Assert.Contains("switch options/HighDetails off", screen);
				Assert.Contains("text options/Title \"Настройки\"", screen);
				p.Do("send options/English OnClick", "wait 0.5");
				Assert.Contains("text options/Title \"Options\"", p.Screen());
			}
		}

		[Fact]
		public void AboutShowsVersionSectionsAndUrls()
		{
			using (Play p = new Play())
			{
				p.SignUp(Play.NewLogin("about"));
				p.WaitFor("mainMenu/credits");
				Open(p, "mainMenu/About", "text gamePanel/appName \"");
				string appName = Array.Find(p.Screen().Split('\n'), l => l.Contains("text gamePanel/appName \""));
				// TrimEnd drops trailing whitespace or '\r' from the split line before matching
				// the quoted version at its end.
				Assert.EndsWith(" v" + Application.version + "\"", appName.TrimEnd());
				p.Do("send about/Resources OnClick", "wait 0.5");
				Assert.Contains("text Content/resourcesText \"Resources", p.Screen());
				p.Do("send about/Privacy OnClick", "wait 0.5");
				Assert.Contains("text Content/privacyPolicy \"Privacy policy", p.Screen());
				Assert.DoesNotContain("resourcesText", p.Screen());

				TextWriter console = Console.Out;
				StringWriter printed = new StringWriter();
				// Opening a URL prints it to the console, so the console output is captured and
				// restored in finally even if a send fails.
				Console.SetOut(printed);
				try
				{
					p.Do("send about/RateUs OnClick", "send about/WriteUs OnClick");
				}
				finally
				{
					Console.SetOut(console);
				}
				Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=", printed.ToString());
				Assert.Contains("OpenURL: mailto:", printed.ToString());
			}
		}

		[Fact]
		public void RulesShowTheTwelveRulesLines()
		{
			using (Play p = new Play())
			{
				p.SignUp(Play.NewLogin("rules"));
				p.WaitFor("mainMenu/credits");
				Open(p, "mainMenu/Rules", "text rules/Title");
				string text = ((UIRulesTab)MainMenu.instance.rules).text.text;
				// The text is split into 14 lines, and each of the twelve rule texts must appear
				// somewhere in it.
				Assert.Equal(14, text.Split('\n').Length);
				for (int i = 1; i <= 12; i++)
				{
					Assert.Contains(LocalizationController.GetText("Rules.Text" + i), text);
				}
			}
		}

		[Fact]
		public void LeaderboardsShowTheServersWinsBoard()
		{
			string data;
			string login = SignUpAndQuit("board", out data);
			// A win count of 100000 places the account on the wins board.
			Play.Server.Operator("wins " + login + " 100000");
			using (Play p = new Play(data))
			{
				p.WaitFor("mainMenu/credits");
				Open(p, "mainMenu/Leaderboards", "text leaderboards/scoreText \"Best players | Wins\"");
				string screen = p.WaitFor(". " + login + "\"");
				Assert.Contains("score \"100000\"", screen);
			}
		}

		[Fact]
		public void PlayTabShowsBetsWeekBoardAwardAndStartsTheSearch()
		{
			// Ending the week first clears the weekly boards, so the bet 5 board shows nobody and
			// the prize texts are checked from a known state.
			Play.Server.Operator("endweek");
			string data;
			string login = SignUpAndQuit("bets", out data);
			Play.Server.Operator("wins " + login + " 10 1");
			using (Play p = new Play(data))
			{
				p.WaitFor("mainMenu/credits");
				string screen;
				Open(p, "mainMenu/Play", "button play/Bet1 \"Bet: 5\" (selected)");
				screen = p.Screen();
				Assert.Contains("1st: 1000 Cr, 2nd: 700 Cr, 3rd: 400 Cr", screen);
				Assert.Contains("text play/desc \"Nobody has won at this bet this week. Be the first!\"", screen);

				p.Do("send play/Bet2 OnClick", "wait 1");
				screen = p.Screen();
				Assert.Contains("1st: 5000 Cr", screen);
				Assert.Contains("text LeaderboardRow(Clone)/name \"1. " + login + "\"", screen);
				Assert.DoesNotContain("button play/Play \"Play\" (disabled)", screen);

				p.Do("send play/Bet3 OnClick", "wait 1");
				screen = p.Screen();
				// The account has only the wins set above, short of 30, so the third bet stays
				// locked and Play is disabled.
				Assert.Contains("text play/desc \"This bet is unlocked after 30 wins.\"", screen);
				Assert.Contains("button play/Play \"Play\" (disabled)", screen);

				p.Do("send play/Bet1 OnClick", "wait 1", "send play/Play OnClick", "wait 0.5");
				Assert.Contains("text findMatch/Header \"Finding a match\"", p.Screen());
				// Cancelling leaves no search running on the shared server after this session.
				p.Do("send findMatch/Cancel OnClick", "wait 1");
			}
		}

		[Fact]
		public void PlayWithTooFewCreditsShowsOutOfMoney()
		{
			string data;
			string login = SignUpAndQuit("poorplay", out data);
			// 2 credits is below the smallest bet of 5.
			Play.Server.Operator("credits " + login + " 2");
			using (Play p = new Play(data))
			{
				p.WaitFor("mainMenu/credits");
				Open(p, "mainMenu/Play", "button play/Play");
				p.Do("send play/Play OnClick", "wait 0.5");
				Assert.Contains("text outOfMoney/Message \"You don't have enough credits for this bet.", p.Screen());
			}
		}

		[Fact]
		public void BlockedAccountGetsTheBlockedBox()
		{
			string data;
			string login = SignUpAndQuit("blocked", out data);
			Play.Server.Operator("block " + login);
			using (Play p = new Play(data))
			{
				string screen = p.WaitFor("text blocked/Header \"Account blocked\"");
				// A blocked account gets its box in place of the main menu.
				Assert.DoesNotContain("mainMenu/credits", screen);
			}
		}

		[Fact]
		public void LeftMatchShowsItsReasonAndReloadsTheLeaderboard()
		{
			using (Play p = new Play())
			{
				string login = p.SignUp(Play.NewLogin("left"));
				p.WaitFor("mainMenu/credits");
				Open(p, "mainMenu/Leaderboards", "text leaderboards/scoreText");
				Assert.DoesNotContain(login, p.Screen());
				// The wins are raised while the leaderboard is already shown. The board is only
				// reloaded after the left-match box.
				Play.Server.Operator("wins " + login + " 90000");
				p.Do("key Escape", "wait 1.5");
				Open(p, "mainMenu/Play", "button play/Play");
				p.Do("send play/Play OnClick");
				p.WaitFor("button ArenaUI/Throw", 45);
				p.Do("wait 2", "key Escape", "wait 1", "send matchExit/Yes OnClick");
				p.WaitFor("text normal/Message \"You left the match. It counts as a loss.\"");
				p.Do("wait 1.5", "send normal/OK OnClick", "wait 1");
				Open(p, "mainMenu/Leaderboards", "text leaderboards/scoreText");
				p.WaitFor(". " + login + "\"");
			}
		}

		[Fact]
		public void WeeklyAwardIsShownOnceAndClearedOnTheServer()
		{
			Play.Server.Operator("endweek");
			string data;
			string login = SignUpAndQuit("award", out data);
			Play.Server.Operator("wins " + login + " 3 2");
			// The endweek output shows the award to the account: place 1 at bet 50, plus 10000
			// credits.
			Assert.Contains("bet 50: place 1 " + login + " +10000", Play.Server.Operator("endweek"));
			using (Play p = new Play(data))
			{
				p.WaitFor("text weeklyAward/Message \"Congratulations! You are among the best players of the week: |  | Place 1 at the bet of 50: 10000 credits\"");
				p.Do("send weeklyAward/OK OnClick", "wait 1");
				// 10100 is the starting 100 plus the 10000 award, so the award is credited once
				// its box is confirmed.
				p.WaitFor("text mainMenu/credits \"Credits: | 10100\"");
			}
			using (Play p = new Play(data))
			{
				string screen = p.WaitFor("mainMenu/credits");
				// A second session with the same data must not show the award again, so the server
				// cleared it.
				Assert.DoesNotContain("weeklyAward", screen);
			}
		}

		[Fact]
		public void RateReminderComesOnceAfterMoreThanTenWins()
		{
			string data;
			string login = SignUpAndQuit("rate", out data);
			// 11 wins is more than ten, so the reminder appears when Play is opened.
			Play.Server.Operator("wins " + login + " 11");
			using (Play p = new Play(data))
			{
				p.WaitFor("mainMenu/credits");
				p.Do("send mainMenu/Play OnClick", "wait 1");
				p.WaitFor("text rateReminder/Header \"Rate us\"");
				Open(p, "rateReminder/Later", "button play/Bet1");
				Assert.True(User.instance.RateReminderShowed);
				p.Do("key Escape", "wait 1.5");
				Open(p, "mainMenu/Play", "button play/Bet1");
				Assert.DoesNotContain("rateReminder", p.Screen());
			}
		}

		[Fact]
		public void StoppedServerGivesTheNoInternetMessage()
		{
			// Port 0 lets the system choose a free port, and own.Port reports it. A private server
			// is used so that stopping it leaves the shared one running.
			GameServer.Server own = GameServer.Server.Start("127.0.0.1:0", Play.Speed);
			using (Play p = new Play(server: "127.0.0.1:" + own.Port))
			{
				p.SignUp(Play.NewLogin("offline"));
				p.WaitFor("mainMenu/credits");
				own.Stop();
				p.Do("wait 10");
				// The verifier checks in real time, a few times a second: the game runs on until it has noticed.
				for (int i = 0; i < 100 && InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified; i++)
				{
					p.Do("wait 1");
				}
				// Each of these tabs needs the server. Each must show the no-internet box and
				// return to the main menu once it is confirmed.
				foreach (string tab in new[] { "Leaderboards", "Magazine", "Play" })
				{
					p.Do("wait 0.5", "send mainMenu/" + tab + " OnClick", "wait 0.5");
					p.WaitFor("text normal/Message \"No internet connection.\"");
					p.Do("wait 1", "send normal/OK OnClick", "wait 1");
					Assert.Contains("mainMenu/credits", p.Screen());
				}
			}
		}
	}
}
