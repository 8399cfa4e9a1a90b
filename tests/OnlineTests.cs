// An online match between two games on one game server stand-in. The first game runs in-process
// (Play); the second is the host program (Host.dll) run as a process of its own,
// driven by the same commands on its standard input.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
	public class OnlineTests
	{
		/// <summary>The second game: Host.dll in its own process, on the tests' game server stand-in.</summary>
		sealed class Second : IDisposable
		{
			readonly Process process;
			readonly StringBuilder output = new StringBuilder();
			int marks;

			public Second()
			{
				ProcessStartInfo si = new ProcessStartInfo("dotnet");
				foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--server", "127.0.0.1:" + Play.Server.Port,
					"--data", Path.Combine(Path.GetTempPath(), "dice-tests", Guid.NewGuid().ToString("N")), "--speed", Play.Speed.ToString() })
				{
					si.ArgumentList.Add(a);
				}
				si.RedirectStandardInput = si.RedirectStandardOutput = true;
				process = Process.Start(si);
				process.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
				process.BeginOutputReadLine();
			}

			/// <summary>Sends the commands; End(mark) waits for them, so both games can run at once.</summary>
			public string Start(params string[] commands)
			{
				string mark = "mark" + ++marks;
				foreach (string c in commands)
				{
					process.StandardInput.WriteLine(c);
				}
				process.StandardInput.WriteLine(mark);
				return mark;
			}

			public string End(string mark)
			{
				string end = "unknown command: " + mark + " ";
				for (int i = 0; i < 6000; i++)
				{
					lock (output)
					{
						string text = output.ToString();
						int at = text.IndexOf(end);
						if (at >= 0)
						{
							output.Remove(0, text.IndexOf('\n', at) + 1);
							return text.Substring(0, at);
						}
					}
					Thread.Sleep(10);
				}
				throw new TimeoutException("the second game did not answer " + mark);
			}

			public string Do(params string[] commands)
			{
				return End(Start(commands));
			}

			public string WaitFor(string text, float limit = 30)
			{
				string screen = Do("screen");
				for (float t = 0; t < limit && !screen.Contains(text); t += 0.5f)
				{
					screen = Do("wait 0.5", "screen");
				}
				Assert.Contains(text, screen);
				return screen;
			}

			public void Dispose()
			{
				try
				{
					process.StandardInput.WriteLine("quit");
					if (!process.WaitForExit(5000))
					{
						process.Kill();
					}
				}
				catch (Exception)
				{
				}
				process.Dispose();
			}
		}

		static readonly string[] SignUp = { "wait 2", "send welcome/SignUp OnClick", "wait 1", "type signup/nickName {0}", "type signup/userName {0}",
			"type signup/password pw{0}", "type signup/confirmPassword pw{0}", "send signup/SignUp OnClick", "wait 3", "send mainMenu/Play OnClick", "wait 1" };

		/// <summary>Both games sign up; the first (p) creates the match, the second finds and confirms it;
		/// both are in the arena and the first player (p) is to throw.</summary>
		static void Matched(Play p, Second q, string login1, string login2)
		{
			string mark = q.Start(Array.ConvertAll(SignUp, c => string.Format(c, login2)));
			p.SignUp(login1);
			p.WaitFor("button mainMenu/Play");
			p.Do("send mainMenu/Play OnClick", "wait 1", "send play/Play OnClick", "wait 1");
			q.End(mark);
			q.Do("send play/Play OnClick");
			for (int i = 0; i < 60 && !p.Screen().Contains("button ArenaUI/Throw"); i++)
			{
				Both(p, q);
			}
			Assert.Contains("Player2/Name \"" + login2 + "\"", p.Screen());
			Assert.Contains("Player2/Name \"" + login1 + "\"", q.Do("screen"));
		}

		/// <summary>Both games run half a second at once; returns the second's screen.</summary>
		static string Both(Play p, Second q)
		{
			string mark = q.Start("wait 0.5", "screen");
			p.Do("wait 0.5");
			return q.End(mark);
		}

		/// <summary>Presses what the screen offers a player: throw, skip the rethrow, continue.</summary>
		static void Act(Func<string, string> run, string screen)
		{
			foreach (string b in new[] { "ArenaUI/Throw", "ArenaUI/Skip", "roundResult/Continue" })
			{
				if (screen.Contains("button " + b + " "))
				{
					run("send " + b + " OnClick");
					return;
				}
			}
		}

		/// <summary>Presses a button once the screen lets it be pressed.</summary>
		static void Press(Func<string, string> run, string button)
		{
			for (int i = 0; i < 20 && run("send " + button + " OnClick").Length > 0; i++)
			{
				run("wait 0.5");
			}
		}

		static string MatchOf(string login)
		{
			foreach (string line in Play.Server.Operator("matches").Split('\n'))
			{
				if (line.Contains("| " + login + " "))
				{
					return line;
				}
			}
			return string.Empty;
		}

		static string Credits(string login)
		{
			string players = Play.Server.Operator("players");
			int at = players.IndexOf(login + " (");
			return players.Substring(at).Split(' ')[3];
		}

		[Fact]
		public void TwoGamesPlayAWholeMatchWithChatAndAgreeOnTheResult()
		{
			string a = Play.NewLogin("onA"), b = Play.NewLogin("onB");
			using (Play p = new Play())
			using (Second q = new Second())
			{
				Matched(p, q, a, b);
				p.Do("send Player1/Avatar OnClick", "wait 0.5", "send ChatSelector/Phrase1 OnClick", "wait 1");
				Assert.Contains("Chat1/Text \"Hello!\"", p.Screen());
				q.WaitFor("Chat2/Text \"Hello!\"", 3);

				string s1 = p.Screen(), s2 = string.Empty;
				bool replayed = false;
				for (int i = 0; i < 300 && !(s1.Contains("matchResult/Header") && s2.Contains("matchResult/Header")); i++)
				{
					// The first game rethrows its first die; the second skips.
					Match die = Regex.Match(s1, @"die own 1: \d at \((\d+), (\d+)\)$", RegexOptions.Multiline);
					if (s1.Contains("button ArenaUI/Skip ") && die.Success)
					{
						p.Do("tap " + die.Groups[1] + " " + die.Groups[2]);
					}
					else
					{
						Act(c => p.Do(c), s1);
					}
					Act(c => q.Do(c), s2);
					s2 = Both(p, q);
					s1 = p.Screen();
					// When the second game may rethrow, it has replayed the first's dice with the server's values.
					if (s2.Contains("button ArenaUI/Skip "))
					{
						PlayerData first = User.instance.owner;
						for (int d = 0; d < 5; d++)
						{
							int face = first.rethrowDices[d] > 0 ? first.rethrowDices[d] : first.dicesValues[d];
							Assert.Contains("die opponent " + (d + 1) + ": " + face + " ", s2);
						}
						replayed |= first.rethrowDices[0] > 0;
					}
				}
				Assert.True(replayed);
				Assert.Contains(s1.Contains("Victory") ? "Defeat" : "Victory", s2);
				Assert.Contains("Pool: 10 Cr | Your credits: " + Credits(a) + " ", s1);
				Assert.Contains("Pool: 10 Cr | Your credits: " + Credits(b) + " ", s2);

				// Another match needs both players.
				Press(c => p.Do(c), "matchResult/Restart");
				p.Do("wait 2");
				Assert.Contains(" x1 pool 10 ", MatchOf(a));
				Press(c => q.Do(c), "matchResult/Restart");
				q.Do("wait 2");
				p.Do("wait 2");
				Assert.Contains(" x2 pool 20 ", MatchOf(a));
			}
		}

		[Fact]
		public void AFinderThatNeverConfirmsLeavesTheOwnerToSearchAgain()
		{
			string a = Play.NewLogin("onG"), b = Play.NewLogin("onH"), found;
			using (Play p = new Play())
			{
				using (Second q = new Second())
				{
					string mark = q.Start(Array.ConvertAll(SignUp, c => string.Format(c, b)));
					p.SignUp(a);
					p.WaitFor("button mainMenu/Play");
					p.Do("send mainMenu/Play OnClick", "wait 1", "send play/Play OnClick", "wait 1");
					q.End(mark);
					q.Do("send play/Play OnClick");
					for (int i = 0; i < 15 && !MatchOf(a).Contains(" Found "); i++)
					{
						q.Do("wait 0.1");
					}
					found = MatchOf(a);
					Assert.Contains(" Found ", found);
					p.Do("wait 1");
				}
				// The second game quit before its confirm: after 10 s the first searches again (a new
				// match) and, alone, gets the server's bot.
				p.WaitFor("button ArenaUI/Throw", 60);
				Assert.True(User.instance.IsFastMatch());
				Assert.NotEqual(found.Split(' ')[0], MatchOf(a).Split(' ')[0]);
			}
		}

		[Fact]
		public void CancellingInTheWaitBeforeTheConfirmEndsTheSearch()
		{
			string a = Play.NewLogin("onK"), b = Play.NewLogin("onL");
			using (Play p = new Play())
			{
				using (Second q = new Second())
				{
					string mark = q.Start(Array.ConvertAll(SignUp, c => string.Format(c, b)));
					p.SignUp(a);
					p.WaitFor("button mainMenu/Play");
					p.Do("send mainMenu/Play OnClick", "wait 1");
					q.End(mark);
					q.Do("send play/Play OnClick", "wait 1");
					Assert.Contains(" Waiting ", MatchOf(b));
					p.Do("send play/Play OnClick", "wait 1");
					Assert.Contains(" Found ", MatchOf(b));
					// The player cancels within the two seconds before the confirm: no confirm is sent.
					p.Press("findMatch/Cancel");
					p.Do("wait 5");
					string screen = p.Screen();
					Assert.Contains("button play/Play", screen);
					Assert.DoesNotContain("ArenaUI", screen);
					Assert.Contains(" Waiting ", MatchOf(b));
				}
			}
		}

		[Fact]
		public void AnOpponentQuietFor90SecondsLosesThroughTheConnectionCheck()
		{
			using (Play p = new Play())
			using (Second q = new Second())
			{
				Matched(p, q, Play.NewLogin("onC"), Play.NewLogin("onD"));
				p.Do("send ArenaUI/Throw OnClick");
				// The second game runs no frames: its player is silent while it is its move.
				p.WaitFor("Your opponent left the match. You win!", 120);
				Assert.Contains("You did not move in time.", q.Do("wait 2", "screen"));
			}
		}

		[Fact]
		public void APlayerWaitingOnTheRoundResultPast90SecondsIsNotTimedOut()
		{
			using (Play p = new Play())
			using (Second q = new Second())
			{
				Matched(p, q, Play.NewLogin("onI"), Play.NewLogin("onJ"));
				string s1 = p.Screen(), s2 = string.Empty;
				// Both play round 1 up to its result box.
				for (int i = 0; i < 100 && !(s1.Contains("roundResult/Continue") && s2.Contains("roundResult/Continue")); i++)
				{
					Act(c => p.Do(c), s1.Replace("roundResult/Continue", ""));
					Act(c => q.Do(c), s2.Replace("roundResult/Continue", ""));
					s2 = Both(p, q);
					s1 = p.Screen();
				}
				// The second game, whose move starts round 2, goes on and waits; the first leaves its box open.
				Press(c => q.Do(c), "roundResult/Continue");
				string mark = q.Start("wait 100", "screen");
				p.Do("wait 100");
				Assert.DoesNotContain("You win!", q.End(mark) + p.Screen());
				Press(c => p.Do(c), "roundResult/Continue");
				for (int i = 0; i < 20 && !s2.Contains("button ArenaUI/Throw"); i++)
				{
					s2 = Both(p, q);
				}
				Assert.Contains("button ArenaUI/Throw", s2);
			}
		}

		[Fact]
		public void ADroppedConnectionEndsTheMatchOnBothSides()
		{
			string a = Play.NewLogin("onE");
			using (Play p = new Play())
			using (Second q = new Second())
			{
				Matched(p, q, a, Play.NewLogin("onF"));
				Assert.Contains("connection dropped", Play.Server.Operator("drop " + a));
				q.WaitFor("Your opponent left the match. You win!");
				p.Do("wait 1", "send ArenaUI/Throw OnClick");
				p.WaitFor("The connection to the server was lost.");
			}
		}
	}
}
