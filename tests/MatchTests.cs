// Matchmaking, the fast match against the server's bot, rounds, match end and
// chat, through the host's scenes and the game server stand-in; the hand categories on both sides.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Plays fast matches against the server's bot through the real scenes and checks matchmaking,
	/// rounds, results, payouts and chat against what the server reports. Op sends an operator
	/// command to the shared server and returns its text reply, which tests use to fix dice,
	/// credits, blocks and versions, and to read back the server's view. FastMatch signs up,
	/// optionally fixes the first throws through Op, and starts the search. ThrowAndSkip then plays
	/// one turn at a time up to a result screen. Hands supplies the same hand table to a client
	/// test and a server test, so both sides must score each hand the same way.
	/// </summary>
	public class MatchTests
	{
		static string Op(string command)
		{
			return Play.Server.Operator(command);
		}

		/// <summary>Signs up, presses Play on the play tab and waits for the bot's arena; dice: the player's
		/// and the bot's first throws (the server's operator command).</summary>
		static string FastMatch(Play p, string login, string dice = null)
		{
			p.SignUp(login);
			p.WaitFor("mainMenu/credits");
			if (dice != null)
			{
				// The dice are fixed after sign-up but before the search, because the command
				// names the login and must be in place when the match deals its first throws.
				Op("dice " + login + " " + dice);
			}
			p.Do("send mainMenu/Play OnClick", "wait 1", "send play/Play OnClick");
			return p.WaitFor("button ArenaUI/Throw", 60);
		}

		/// <summary>Throws, skips the rethrow and waits for the round's or the match's result.</summary>
		static string ThrowAndSkip(Play p, string result = "Result/")
		{
			p.WaitFor("button ArenaUI/Throw");
			// Throw and Skip are sent by bare name once their ArenaUI buttons are visible, so each
			// wait guards the send that follows it.
			p.Do("send Throw OnClick");
			p.WaitFor("button ArenaUI/Skip");
			p.Do("send Skip OnClick");
			string screen = p.WaitFor(result);
			// The extra second lets the result box finish appearing before the caller presses its
			// buttons.
			p.Do("wait 1");
			return screen;
		}

		[Theory]
		[InlineData("credits {0} 2", "Not enough credits")]
		[InlineData("block {0}", "Account blocked")]
		[InlineData("minversion 2", "out of date")]
		public void RefusedSearchShowsItsBox(string command, string message)
		{
			using (Play p = new Play())
			{
				string login = p.SignUp(Play.NewLogin("refused"));
				p.WaitFor("mainMenu/credits");
				p.Do("send mainMenu/Play OnClick", "wait 1");
				// The command takes effect after the play tab is open but before Play is pressed,
				// so the refusal comes from the search request itself.
				Op(string.Format(command, login));
				try
				{
					p.Do("send play/Play OnClick", "wait 2");
					Assert.Contains(message, p.Screen());
					// A refused search must leave no match entry for the login on the server.
					Assert.DoesNotContain(login, Op("matches"));
				}
				finally
				{
					// The version floor applies server-wide through Play.Server. It is put back to
					// 1 even when an assert fails, so later sessions are not refused.
					Op("minversion 1");
				}
			}
		}

		[Fact]
		public void CancellingTheSearchRemovesTheMatch()
		{
			using (Play p = new Play())
			{
				string login = p.SignUp(Play.NewLogin("cancel"));
				p.WaitFor("mainMenu/credits");
				p.Do("send mainMenu/Play OnClick", "wait 1", "send play/Play OnClick", "wait 3");
				Assert.Contains("findMatch/Cancel", p.Screen());
				// While the search runs, the server lists the login's match in state 0.
				Assert.Contains(login + " state 0", Op("matches"));
				p.Do("send findMatch/Cancel OnClick", "wait 2");
				Assert.DoesNotContain(login, Op("matches"));
				Assert.Contains("button play/Play", p.Screen());
			}
		}

		[Fact]
		public void FastMatchAgainstTheBotRunsToTheMatchResult()
		{
			using (Play p = new Play())
			{
				string login = Play.NewLogin("fast");
				string screen = FastMatch(p, login, "66666 12346");
				Assert.Equal(GameController.DEFAULT_ARENA, SceneManager.GetActiveScene().name);
				Assert.True(User.instance.IsFastMatch());
				Assert.Contains("Player1/Name \"" + login + "\"", screen);
				Assert.Contains("Player2/Name \"" + User.instance.opponent.name + "\"", screen);
				// Five sixes against the bot's 12346 win the first round.
				Assert.Contains("You won the round!", ThrowAndSkip(p));
				// The bot's hand is the server's: its score and category as the server counted them.
				Assert.Contains("Player2/Score \"Score: " + User.instance.opponent.score, p.Screen());
				p.Do("send roundResult/Continue OnClick");
				screen = ThrowAndSkip(p, "matchResult/");
				Assert.Contains("Victory", screen);
				// Both players bet 5, making a pool of 10. A win takes the starting 100 credits to
				// 105.
				Assert.Contains("Pool: 10 Cr | Your credits: 105", screen);
			}
		}

		[Fact]
		public void RoundThrowTapRethrowResultAndContinue()
		{
			using (Play p = new Play())
			{
				FastMatch(p, Play.NewLogin("round"));
				p.Do("send Throw OnClick");
				p.WaitFor("button ArenaUI/Skip");
				// The two-second wait lets the dice come to rest, so GetScore reads their final
				// faces.
				p.Do("wait 2");
				List<Dice> dice = Owner().GetDices();
				for (int i = 0; i < 5; i++)
				{
					Assert.Equal(User.instance.owner.dicesValues[i], dice[i].GetScore());
				}
				// A tap on the first die (where the screen shows it) selects it for the rethrow.
				Vector3 at = Camera.main.WorldToScreenPoint(dice[0].transform.position);
				p.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", at.x, at.y), "wait 1");
				// The regex pins the die's value, accepts any screen position, and requires the
				// selected mark.
				Assert.Matches("die own 1: " + dice[0].GetScore() + " at \\(\\d+, \\d+\\) \\(selected\\)", p.Screen());
				p.Do("send Throw OnClick");
				string screen = p.WaitFor("roundResult/Continue");
				Assert.Equal(User.instance.owner.rethrowDices[0], dice[0].GetScore());
				Assert.Contains("roundResult/Message", screen);
				p.Do("wait 1", "send roundResult/Continue OnClick");
				p.WaitFor("button ArenaUI/Throw");
				// A new round begins with the score display reset to zero.
				Assert.Contains("Score: 0", p.Screen());
			}
		}

		[Fact]
		public void IdleTurnsThrowAndSkipThemselvesAfter35Seconds()
		{
			using (Play p = new Play())
			{
				FastMatch(p, Play.NewLogin("idle"));
				// No input is given. Each timeout warns five seconds ahead, then throws or skips
				// for the player, and each wait allows up to 35 or 40 seconds for that.
				p.WaitFor("throw the dice! (5 s)", 35);
				p.WaitFor("button ArenaUI/Skip", 40);
				p.WaitFor("or skip. (5 s)", 35);
				p.WaitFor("roundResult/Continue", 30);
				Assert.Equal(5, User.instance.owner.state);
			}
		}

		[Fact]
		public void FiveWonMatchesEndInTheFinalResultAndTakePaysOut()
		{
			using (Play p = new Play())
			{
				string login = Play.NewLogin("final");
				FastMatch(p, login, "66666 12346");
				string screen = null;
				// Each won match offers another at 5 times the next multiplier: 10, 15, 20, then
				// 25. Only the fifth win leads to the final result instead of the restart box.
				for (int multiplier = 1; multiplier <= 5; multiplier++)
				{
					ThrowAndSkip(p, "roundResult/Continue");
					p.Do("send roundResult/Continue OnClick");
					screen = ThrowAndSkip(p, multiplier < 5 ? "matchResult/Restart" : "finalMatchResult/");
					if (multiplier < 5)
					{
						Assert.Contains("Another match for " + 5 * (multiplier + 1) + " Cr", screen);
						p.Do("send matchResult/Restart OnClick");
					}
				}
				// The fifth match at 25 a side makes a pool of 50.
				Assert.Contains("You won the match! | Pool: 50 Cr", screen);
				Assert.Contains("button finalMatchResult/Exit \"Take\"", screen);
				p.Do("send finalMatchResult/Exit OnClick");
				// 175 is the starting 100 plus the five bets won, 5+10+15+20+25 = 75.
				p.WaitFor("mainMenu/credits \"Credits: | 175\"");
				Assert.Contains(login + " (" + login + ") credits 175 wins 5 played 5", Op("players"));
				p.Do("send mainMenu/Leaderboards OnClick", "wait 3");
				Assert.Contains(login, p.Screen());
			}
		}

		[Fact]
		public void ASecondMatchShowsItsResultBoxes()
		{
			using (Play p = new Play())
			{
				string login = Play.NewLogin("again");
				FastMatch(p, login, "66666 12346");
				ThrowAndSkip(p, "roundResult/Continue");
				p.Do("send roundResult/Continue OnClick");
				ThrowAndSkip(p, "matchResult/Exit");
				p.Do("send matchResult/Exit OnClick");
				p.WaitFor("mainMenu/credits");
				// The dice must be fixed again before the second search, so the second match plays
				// out the same way as the first.
				Op("dice " + login + " 66666 12346");
				p.Do("send mainMenu/Play OnClick", "wait 1", "send play/Play OnClick");
				p.WaitFor("button ArenaUI/Throw", 60);
				// The second game's dice take the first game's layers again: the owner's 8.
				Assert.Equal(8, Owner().GetDices()[0].gameObject.layer);
				ThrowAndSkip(p, "roundResult/Continue");
				p.Do("send roundResult/Continue OnClick");
				ThrowAndSkip(p, "matchResult/Exit");
			}
		}

		[Fact]
		public void LeavingMidMatchByEscapeCountsAsALoss()
		{
			using (Play p = new Play())
			{
				string login = Play.NewLogin("leave");
				FastMatch(p, login);
				// Waiting two seconds lets the arena finish starting before Escape opens the exit
				// box.
				p.Do("wait 2", "key Escape", "wait 1");
				Assert.Contains("matchExit/Yes", p.Screen());
				p.Do("send matchExit/Yes OnClick");
				p.WaitFor("You left the match. It counts as a loss.");
				Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
				// Leaving loses the 5 credit bet, 100 to 95, and counts as a played match with no
				// win.
				Assert.Contains(login + " (" + login + ") credits 95 wins 0 played 1", Op("players"));
			}
		}

		[Fact]
		public void ChatSelectorOwnBubbleAndTheBotsWords()
		{
			using (Play p = new Play())
			{
				string login = p.SignUp(Play.NewLogin("chat"));
				p.WaitFor("mainMenu/credits");
				Op("dice " + login + " 66666 12346");
				p.Do("send mainMenu/Play OnClick", "wait 1", "send play/Play OnClick");
				// Polls for up to 90 seconds (900 tenths) until the arena's LevelController
				// exists. The flags below live on that instance.
				for (int i = 0; i < 900 && LevelController.instance == null; i++)
				{
					p.Game.Wait(0.1f);
				}
				// Arm the bot's greeting, threat and reaction (armed at random; they start when the arena's cover fades).
				foreach (string flag in new[] { "fastfirstHelloWordUsed", "fastThreatWordUsed", "fastResultReactionWordUsed" })
				{
					// Setting the private flags to false through reflection re-arms all three
					// lines before the cover fades.
					typeof(LevelController).GetField(flag, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(LevelController.instance, false);
				}
				// The bot's words are heard from here on, each frame.
				HashSet<string> said = new HashSet<string>();
				System.Action listen = () =>
				{
					if (LevelController.instance != null && LevelController.instance.player2ChatControl.gameObject.activeInHierarchy)
					{
						said.Add(LevelController.instance.player2ChatControl.chatText.text);
					}
				};
				// The listener runs at the start of each frame, because bot lines show only
				// briefly. It is removed before the asserts read the set.
				EngineHost.FrameStarted += listen;
				p.WaitFor("button ArenaUI/Throw");
				p.Do("send Player1/Avatar OnClick", "wait 1");
				List<int> chatter = User.instance.GetChatterList();
				string screen = p.Screen();
				Assert.Contains("ChatSelector/Phrase1 \"" + LocalizationController.GetText("Chatter." + chatter[0]) + "\"", screen);
				Assert.Contains("ChatSelector/Phrase5 \"" + LocalizationController.GetText("Chatter." + chatter[4]) + "\"", screen);
				// An empty reply shows the phrase was sent without an error.
				Assert.Equal("", p.Do("send Phrase2 OnClick", "wait 1.5"));
				Assert.Contains("Chat1/Text \"" + LocalizationController.GetText("Chatter." + chatter[1]) + "\"", p.Screen());
				// Five of a kind against the bot's nothing: the bot reacts to its bad result.
				p.Do("send Throw OnClick", "wait 55");
				EngineHost.FrameStarted -= listen;
				// Each assert needs at least one line from its group to have been heard. One group
				// is checked for each armed line.
				Assert.Contains(said, s => Words(1, 6, 7).Contains(s));
				Assert.Contains(said, s => Words(2, 3, 17, 10, 13).Contains(s));
				Assert.Contains(said, s => Words(4, 11, 14, 15, 18, 24).Contains(s));
			}
		}

		static List<string> Words(params int[] ids)
		{
			// Maps chatter ids to the localized lines as the chat bubble shows them.
			return new List<int>(ids).ConvertAll(id => LocalizationController.GetText("Chatter." + id));
		}

		static Player Owner()
		{
			foreach (Player player in Object.FindObjectsOfType<Player>())
			{
				if (player.IsOwner())
				{
					return player;
				}
			}
			// Unlike Side in the arena tests, this returns null rather than throwing when no owner
			// Player exists yet.
			return null;
		}

		[Fact]
		public void HandCategoriesOnTheClient()
		{
			using (Play p = new Play())
			{
				FastMatch(p, Play.NewLogin("hands"));
				List<Dice> dice = Owner().GetDices();
				foreach (object[] row in Hands())
				{
					string hand = (string)row[0];
					for (int i = 0; i < 5; i++)
					{
						// Subtracting '0' turns each digit character into its face value, such as
						// '6' - '0' = 6.
						dice[i].RotateToScore(hand[i] - '0');
					}
					// Scores are recounted from the dice's new faces, not taken from the server,
					// so the displayed text follows the rotated dice.
					LevelController.instance.RecalculatePlayerScores();
					string category = LocalizationController.GetText("Round.Dice.Category" + row[2]);
					Assert.Equal("Score: " + row[1] + " (" + category + ")", LevelController.instance.player1Score.text);
				}
			}
		}

		public static IEnumerable<object[]> Hands()
		{
			yield return new object[] { "11234", 19, 1 };
			yield return new object[] { "21213", 33, 2 };
			yield return new object[] { "11123", 45, 3 };
			yield return new object[] { "52314", 60, 4 };
			yield return new object[] { "23456", 70, 5 };
			yield return new object[] { "12121", 80, 6 };
			yield return new object[] { "11112", 92, 7 };
			yield return new object[] { "66666", 100, 8 };
		}

		[Theory]
		[MemberData(nameof(Hands))]
		public void HandCategoriesOnTheServer(string hand, int score, int category)
		{
			int counted;
			// The hand string is turned into an int array one digit per die, for example "11234"
			// becomes {1,1,2,3,4}, which must score 19 in category 1.
			Assert.Equal(score, GameServer.Server.HandScore(new List<char>(hand).ConvertAll(c => c - '0').ToArray(), out counted));
			Assert.Equal(category, counted);
		}
	}
}
