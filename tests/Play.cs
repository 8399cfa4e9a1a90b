// Test helpers: one game server stand-in for the whole run, and a game built by the host's own
// scene code and driven by the host's commands, as a player types them.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public sealed class Play : IDisposable
	{
		/// <summary>Game time and the server's timers run this many times real time.</summary>
		public const double Speed = 10;

		static readonly object gate = new object();
		static GameServer.Server server;
		static int counter;

		public readonly Game Game;
		public readonly string Data;

		public static GameServer.Server Server
		{
			get
			{
				lock (gate)
				{
					if (server == null)
					{
						server = GameServer.Server.Start("127.0.0.1:0", Speed);
					}
					return server;
				}
			}
		}

		public Play(string data = null, bool easyPhysics = false, bool showConsole = false, bool showFps = false, string server = null)
		{
			// Purchaser keeps the store in statics, which a real run sets up once per process: each
			// game here starts with them cleared, as a fresh process would.
			foreach (string field in new[] { "m_StoreController", "m_StoreExtensionProvider" })
			{
				typeof(Purchaser).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
			Data = data ?? Path.Combine(Path.GetTempPath(), "dice-tests", Guid.NewGuid().ToString("N"));
			Game = new Game(new GameOptions
			{
				Server = server ?? "127.0.0.1:" + Server.Port,
				DataPath = Data,
				Speed = Speed,
				UseEasyPhysics = easyPhysics,
				ShowConsole = showConsole,
				ShowFps = showFps,
			});
		}

		/// <summary>A login no other test uses.</summary>
		public static string NewLogin(string prefix)
		{
			return prefix + Interlocked.Increment(ref counter) + "x" + (DateTime.UtcNow.Ticks % 1000000);
		}

		/// <summary>Runs the commands in order and returns what they printed.</summary>
		public string Do(params string[] commands)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string c in commands)
			{
				string output = Game.Run(c);
				if (output.Length > 0)
				{
					sb.AppendLine(output);
				}
			}
			return sb.ToString();
		}

		public string Screen()
		{
			return Game.Screen();
		}

		/// <summary>Waits (in game time, up to limit seconds) until the screen shows the text and takes input, as a
		/// player waits for a fade to end.</summary>
		public string WaitFor(string text, float limit = 30)
		{
			string screen = Screen();
			for (float t = 0; t < limit && (!screen.Contains(text) || screen.StartsWith("(input locked)")); t += 0.5f)
			{
				Game.Wait(0.5f);
				screen = Screen();
			}
			Assert.Contains(text, screen);
			return screen;
		}

		/// <summary>Presses the button as soon as it can be pressed (fades lock input for a moment).</summary>
		public void Press(string button, float limit = 10)
		{
			string output = Game.Run("send " + button + " OnClick");
			for (float t = 0; t < limit && output.Length > 0 && !output.StartsWith("error"); t += 0.2f)
			{
				Game.Wait(0.2f);
				output = Game.Run("send " + button + " OnClick");
			}
			Assert.Equal(string.Empty, output);
		}

		/// <summary>Signs a new player up through the welcome and sign-up boxes; waits for the main menu.</summary>
		public string SignUp(string login, string email = "")
		{
			WaitFor("welcome/SignUp");
			Press("welcome/SignUp");
			Do("wait 1", "type signup/nickName " + login, "type signup/userName " + login,
				"type signup/password pw" + login, "type signup/confirmPassword pw" + login);
			if (email.Length > 0)
			{
				Do("type signup/email " + email);
			}
			Press("signup/SignUp");
			return login;
		}

		public void Dispose()
		{
			Game.Run("quit");
			EngineHost.Reset();
		}
	}
}
