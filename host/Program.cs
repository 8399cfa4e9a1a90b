// The start (host): the console program that does the Unity player's part. It starts the game server stand-in
// when nothing listens at --server, builds the scenes, loads "Boot" and reads commands from standard input.
using System;
using System.Globalization;
using System.Net.Sockets;

namespace Host
{
	public static class Program
	{
		const string Usage =
			"usage: Host [--server ADDR] [--data DIR] [--showFps] [--showConsole] [--useEasyPhysics] [--speed N]\n" +
			"            [--facebook-user NAME] [--twitter-user NAME]\n" +
			"commands: wait S | screen | send OBJ METHOD [ARG] | type OBJ VALUE | tap X Y [TOX TOY [X2 Y2 TOX2 TOY2]] | key NAME | quit";

		public static int Main(string[] args)
		{
			GameOptions o = new GameOptions();
			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				// The lambda advances the loop's i through the closure, so the value it consumes
				// is skipped on the next pass. A flag given last with no value throws; for
				// example, a lone "--speed" prints "missing value for --speed" plus the usage
				// text, and Main returns 2.
				Func<string> next = () =>
				{
					if (i + 1 >= args.Length)
					{
						throw new ArgumentException("missing value for " + a);
					}
					return args[++i];
				};
				try
				{
					switch (a)
					{
						case "--server": o.Server = next(); break;
						case "--data": o.DataPath = next(); break;
						case "--showFps": o.ShowFps = true; break;
						case "--showConsole": o.ShowConsole = true; break;
						case "--useEasyPhysics": o.UseEasyPhysics = true; break;
						// InvariantCulture makes "1.5" parse the same on any locale. Malformed
						// text throws FormatException, which the filter below also catches.
						case "--speed": o.Speed = double.Parse(next(), CultureInfo.InvariantCulture); break;
						case "--facebook-user": o.FacebookUser = next(); break;
						case "--twitter-user": o.TwitterUser = next(); break;
						case "--help":
						case "-h":
							Console.WriteLine(Usage);
							return 0;
						default:
							throw new ArgumentException("unknown option " + a);
					}
				}
				catch (Exception e) when (e is ArgumentException || e is FormatException)
				{
					Console.Error.WriteLine(e.Message);
					Console.Error.WriteLine(Usage);
					return 2;
				}
			}

			GameServer.Server server = null;
			if (!Listening(o.Server))
			{
				// A speed of zero or less is passed as 1.
				server = GameServer.Server.Start(o.Server, o.Speed > 0 ? o.Speed : 1);
				// Port 0 picks a free port: the game connects to the one taken.
				o.Server = o.Server.Substring(0, o.Server.LastIndexOf(':') + 1) + server.Port;
				Console.WriteLine("game server stand-in started on " + o.Server);
			}

			Game game = new Game(o);
			string line;
			// Each input line is one command. The loop stops at end of input or once a command
			// sets QuitRequested.
			while (!game.QuitRequested && (line = Console.ReadLine()) != null)
			{
				string output = game.Run(line);
				if (output.Length > 0)
				{
					Console.WriteLine(output);
				}
				// Flushing after every command lets a process driving standard input read each
				// answer before it sends the next line.
				Console.Out.Flush();
			}
			if (server != null)
			{
				server.Stop();
			}
			return 0;
		}

		/// <summary>Whether something accepts connections at host:port.</summary>
		static bool Listening(string address)
		{
			int colon = address.LastIndexOf(':');
			int port;
			// Port 0 counts as not listening, so Main starts a server that picks its own port.
			if (colon < 0 || !int.TryParse(address.Substring(colon + 1), out port) || port == 0)
			{
				return false;
			}
			try
			{
				using (TcpClient c = new TcpClient())
				{
					// The wait lasts at most 500 ms. A timeout gives false, and a refused connect
					// or bad host lands in the catch below, which also gives false.
					return c.ConnectAsync(address.Substring(0, colon), port).Wait(500) && c.Connected;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
