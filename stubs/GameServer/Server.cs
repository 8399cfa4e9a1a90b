// Stand-in for the game's GameSparks backend (its cloud code and services): the game server stand-in,
// in memory, on one loopback port served by HttpListener.
// Wire protocol: a WebSocket at /ws carries JSON text messages. The client opens with
// {"@class":".Connect","authToken":T} and hears {"@class":".Connected","userId":ID} (empty when signed
// out); then requests {"@class":".XxxRequest","requestId":N,...} get one reply with the same requestId
// ({"error":{...}} on failure, "scriptData" for cloud code answers); a running game's
// {"@class":".KeepAlive"} gets none, it only shows the player is there; pushes are
// {"@class":".ScriptMessage","extCode":C,"data":{...}} and {"@class":".UploadCompleteMessage",...}.
// Plain HTTP on the same port: POST /upload/KEY (multipart, field "file"), GET /download/ID,
// GET /operator?cmd=COMMAND, and GET /photo/NAME (a generated picture standing in for a social
// network's photo URL).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GameServer
{
	public partial class Server
	{
		class Connection
		{
			public WebSocket socket;
			public Player player;
			public readonly Channel<string> outgoing = Channel.CreateUnbounded<string>();
		}

		readonly object sync = new object();
		readonly double speed;
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly Random random = new Random();
		readonly List<Connection> connections = new List<Connection>();
		HttpListener listener;
		string host;
		volatile bool stopped;

		public int Port { get; private set; }

		Server(double speed)
		{
			this.speed = speed > 0 ? speed : 1;
			InitGoods();
		}

		/// <summary>Game seconds since the start: real time times the speed.</summary>
		double Now { get { return clock.Elapsed.TotalSeconds * speed; } }

		string BaseUrl { get { return "http://" + host + ":" + Port + "/"; } }

		/// <summary>Starts listening on address ("host:port"; port 0 picks a free one).</summary>
		public static Server Start(string address, double speed = 1)
		{
			Server server = new Server(speed);
			int colon = address.LastIndexOf(':');
			server.host = colon > 0 ? address.Substring(0, colon) : address;
			int port = colon > 0 ? int.Parse(address.Substring(colon + 1)) : 7070;
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			server.Port = port;
			server.listener = new HttpListener();
			server.listener.Prefixes.Add(server.BaseUrl);
			server.listener.Start();
			Task.Run(server.Accept);
			return server;
		}

		public void Stop()
		{
			stopped = true;
			lock (sync)
			{
				foreach (Connection c in connections)
				{
					c.outgoing.Writer.TryComplete();
					c.socket.Abort();
				}
				connections.Clear();
			}
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (Exception)
			{
			}
		}

		async Task Accept()
		{
			while (!stopped)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				Task t = Task.Run(() => Serve(context));
			}
		}

		async Task Serve(HttpListenerContext context)
		{
			try
			{
				string path = context.Request.Url.AbsolutePath;
				if (path == "/ws" && context.Request.IsWebSocketRequest)
				{
					HttpListenerWebSocketContext ws = await context.AcceptWebSocketAsync(null);
					await RunConnection(ws.WebSocket);
					return;
				}
				int status = 200;
				byte[] body;
				string type = "text/plain; charset=utf-8";
				if (path == "/operator")
				{
					body = Encoding.UTF8.GetBytes(Operator(context.Request.QueryString["cmd"] ?? string.Empty) + "\n");
				}
				else if (path.StartsWith("/upload/") && context.Request.HttpMethod == "POST")
				{
					MemoryStream data = new MemoryStream();
					context.Request.InputStream.CopyTo(data);
					string error = Upload(path.Substring(8), context.Request.ContentType, data.ToArray());
					status = error == null ? 200 : 400;
					body = Encoding.UTF8.GetBytes(error ?? "OK");
				}
				else if (path.StartsWith("/download/"))
				{
					body = Download(path.Substring(10));
					type = "image/jpeg";
					if (body == null)
					{
						status = 404;
						body = Encoding.UTF8.GetBytes("not found");
						type = "text/plain";
					}
				}
				else if (path.StartsWith("/photo/"))
				{
					body = Photo(path.Substring(7), 64);
					type = "image/bmp";
				}
				else
				{
					status = 404;
					body = Encoding.UTF8.GetBytes("not found");
				}
				context.Response.StatusCode = status;
				context.Response.ContentType = type;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				try
				{
					context.Response.Abort();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>Stand-in for a social network's photo host (/photo/NAME): a size x size BMP whose
		/// colours follow NAME, for sign-ups with a photo URL.</summary>
		static byte[] Photo(string name, int size)
		{
			int hash = 17;
			foreach (char ch in name)
			{
				hash = hash * 31 + ch;
			}
			int row = (size * 3 + 3) / 4 * 4;
			byte[] bmp = new byte[54 + row * size];
			bmp[0] = (byte)'B';
			bmp[1] = (byte)'M';
			BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
			BitConverter.GetBytes(54).CopyTo(bmp, 10);
			BitConverter.GetBytes(40).CopyTo(bmp, 14);
			BitConverter.GetBytes(size).CopyTo(bmp, 18);
			BitConverter.GetBytes(size).CopyTo(bmp, 22);
			BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
			BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
			BitConverter.GetBytes(row * size).CopyTo(bmp, 34);
			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					int i = 54 + y * row + x * 3;
					bmp[i] = (byte)(hash + x * 4);
					bmp[i + 1] = (byte)((hash >> 8) + y * 4);
					bmp[i + 2] = (byte)(hash >> 16);
				}
			}
			return bmp;
		}

		async Task RunConnection(WebSocket socket)
		{
			Connection c = new Connection();
			c.socket = socket;
			lock (sync)
			{
				connections.Add(c);
			}
			Task writer = Task.Run(async () =>
			{
				try
				{
					await foreach (string text in c.outgoing.Reader.ReadAllAsync())
					{
						byte[] bytes = Encoding.UTF8.GetBytes(text);
						await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
					}
				}
				catch (Exception)
				{
				}
			});
			byte[] buffer = new byte[65536];
			MemoryStream message = new MemoryStream();
			try
			{
				while (!stopped && socket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						break;
					}
					message.Write(buffer, 0, r.Count);
					if (r.EndOfMessage)
					{
						string text = Encoding.UTF8.GetString(message.ToArray());
						message.SetLength(0);
						lock (sync)
						{
							Receive(c, text);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			lock (sync)
			{
				connections.Remove(c);
				c.outgoing.Writer.TryComplete();
				Unbind(c);
			}
			try
			{
				socket.Abort();
			}
			catch (Exception)
			{
			}
		}

		static void Send(Connection c, JsonObject message)
		{
			if (c != null)
			{
				c.outgoing.Writer.TryWrite(message.ToJsonString());
			}
		}

		/// <summary>Pushes a script message to a player, if connected.</summary>
		void Push(Player p, string extCode, JsonObject data)
		{
			if (p == null || p.connection == null)
			{
				return;
			}
			JsonObject m = new JsonObject();
			m["@class"] = ".ScriptMessage";
			m["extCode"] = extCode;
			m["messageId"] = Guid.NewGuid().ToString("N");
			m["data"] = data;
			Send(p.connection, m);
		}

		void Receive(Connection c, string text)
		{
			JsonObject request;
			try
			{
				request = (JsonObject)JsonNode.Parse(text);
			}
			catch (Exception)
			{
				return;
			}
			string type = Str(request, "@class");
			if (c.player != null)
			{
				c.player.lastActive = Now;
			}
			if (type == ".Connect")
			{
				Player p;
				string token = Str(request, "authToken");
				if (token != string.Empty && tokens.TryGetValue(token, out p))
				{
					Bind(c, p);
				}
				JsonObject reply = new JsonObject();
				reply["@class"] = ".Connected";
				reply["userId"] = c.player != null ? c.player.id : string.Empty;
				Send(c, reply);
				return;
			}
			if (type == ".Logout")
			{
				Unbind(c);
				return;
			}
			if (type == ".KeepAlive")
			{
				return;
			}
			JsonObject response = new JsonObject();
			response["@class"] = type.Replace("Request", "Response");
			response["requestId"] = request["requestId"] != null ? request["requestId"].DeepClone() : null;
			JsonObject error = null;
			try
			{
				error = Handle(c, type, request, response);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + type + " failed: " + e);
				error = Error("error", "SERVER_ERROR");
			}
			if (error != null)
			{
				response["error"] = error;
			}
			Send(c, response);
		}

		/// <summary>Answers one request by filling response; returns the errors, if any.</summary>
		JsonObject Handle(Connection c, string type, JsonObject q, JsonObject r)
		{
			switch (type)
			{
				case ".RegistrationRequest":
					return Register(c, q, r);
				case ".AuthenticationRequest":
					return Authenticate(c, q, r);
				case ".FacebookConnectRequest":
					return SocialConnect(c, Str(q, "accessToken"), "fb:", r);
				case ".TwitterConnectRequest":
					return SocialConnect(c, Str(q, "accessToken"), "tw:", r);
				case ".LeaderboardDataRequest":
					return LeaderboardData(q, r);
				case ".ListVirtualGoodsRequest":
					return ListGoods(r);
				case ".GetUploadedRequest":
					return GetUploaded(q, r);
			}
			Player p = c.player;
			if (p == null)
			{
				return Error("authentication", "NOTAUTHORIZED");
			}
			switch (type)
			{
				case ".AccountDetailsRequest":
					return AccountDetails(p, r);
				case ".EndSessionRequest":
					LeaveMatch(p);
					return null;
				case ".BuyVirtualGoodsRequest":
					r["@class"] = ".BuyVirtualGoodResponse";
					return BuyGoods(p, Str(q, "shortCode"), r);
				case ".GooglePlayBuyGoodsRequest":
					r["@class"] = ".BuyVirtualGoodResponse";
					return StoreBuy(p, Str(q, "signature"), Str(q, "signedData"), r);
				case ".GetUploadUrlRequest":
					return GetUploadUrl(p, r);
				case ".LogEventRequest":
					return LogEvent(p, Str(q, "eventKey"), q, r);
			}
			return Error("@class", "UNKNOWN");
		}

		JsonObject LogEvent(Player p, string key, JsonObject q, JsonObject r)
		{
			JsonObject s = new JsonObject();
			JsonObject error = null;
			switch (key)
			{
				case "UPDATE_USER_DATA": s = UpdateUserData(p, q); break;
				case "UPDATE_AVATAR": s = UpdateAvatar(p, Str(q, "IMAGE_ID")); break;
				case "VIDEO_REWARD": s = VideoReward(p); break;
				case "REMOVE_MY_MATCH": LeaveMatch(p); break;
				case "FIND_MATCH": s = FindMatch(p, (int)Num(q, "BET_INDEX"), Num(q, "VERSION")); break;
				case "CONFIRM_MATCH": s = ConfirmMatch(p, Str(q, "MATCH_ID")); break;
				case "MAKE_MATCH": s = MakeMatch(p, (int)Num(q, "BET_INDEX"), Str(q, "ARENA")); break;
				case "SEARCH_MATCH_END": s = SearchMatchEnd(p, Str(q, "MATCH_ID")); break;
				case "MAKE_FAST_MATCH": s = MakeFastMatch(p, Str(q, "MATCH_ID")); break;
				case "UPDATE_PLAYER_STATE": s = UpdatePlayerState(p, Str(q, "MATCH_ID"), (int)Num(q, "STATE")); break;
				case "THROW_DICE": s = ThrowDice(p, Str(q, "MATCH_ID"), q); break;
				case "PLAY_DICE_THROW": s = PlayDiceThrow(p, Str(q, "MATCH_ID")); break;
				case "END_FAST_MOVE": s = EndFastMove(p, Str(q, "MATCH_ID")); break;
				case "CHAT_WITH_OPPONENT": s = Chat(p, Str(q, "OPPONENT_ID"), q["MESSAGE"] as JsonObject); break;
				case "CHECK_OPPONENT_CONNECTION": s = CheckOpponentConnection(p, Str(q, "MATCH_ID")); break;
				default: error = Error("eventKey", "INVALID"); break;
			}
			// No script data at all is an answer of its own for some events (nothing found).
			if (s != null)
			{
				r["scriptData"] = s;
			}
			return error;
		}

		void Bind(Connection c, Player p)
		{
			if (c.player == p)
			{
				return;
			}
			Unbind(c);
			if (p.connection != null && p.connection != c)
			{
				p.connection.player = null;
			}
			c.player = p;
			p.connection = c;
			p.lastActive = Now;
		}

		/// <summary>The connection no longer speaks for its player: a running match counts as left.</summary>
		void Unbind(Connection c)
		{
			Player p = c.player;
			c.player = null;
			if (p != null && p.connection == c)
			{
				p.connection = null;
				LeaveMatch(p, 1);
			}
		}

		static JsonObject Error(string key, string value)
		{
			JsonObject e = new JsonObject();
			e[key] = value;
			return e;
		}

		static string Str(JsonObject o, string key)
		{
			JsonNode n = o[key];
			if (n == null)
			{
				return string.Empty;
			}
			string s;
			if (n is JsonValue && ((JsonValue)n).TryGetValue(out s))
			{
				return s;
			}
			return n.ToJsonString().Trim('"');
		}

		static long Num(JsonObject o, string key)
		{
			JsonValue v = o[key] as JsonValue;
			long l;
			double d;
			string s;
			if (v == null)
			{
				return 0;
			}
			if (v.TryGetValue(out l))
			{
				return l;
			}
			if (v.TryGetValue(out d))
			{
				return (long)d;
			}
			if (v.TryGetValue(out s) && long.TryParse(s, out l))
			{
				return l;
			}
			return 0;
		}

		static JsonArray IntArray(IEnumerable<int> values)
		{
			JsonArray a = new JsonArray();
			foreach (int v in values)
			{
				a.Add(v);
			}
			return a;
		}

		/// <summary>An operator command; returns what it did.</summary>
		public string Operator(string command)
		{
			string[] w = command.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			lock (sync)
			{
				string verb = w.Length > 0 ? w[0] : "help";
				Player p = w.Length > 1 ? FindByLogin(w[1]) : null;
				long n = 0;
				bool number = w.Length > 2 && long.TryParse(w[2], out n);
				if (verb == "minversion" && w.Length > 1 && int.TryParse(w[1], out minApiVersion))
				{
					return "the minimum api version is " + minApiVersion;
				}
				if (w.Length > 1 && p == null)
				{
					return "no such player: " + w[1];
				}
				if (verb == "endweek")
				{
					return EndWeek();
				}
				if (verb == "newday")
				{
					foreach (Player x in players.Values)
					{
						x.videoDay = string.Empty;
					}
					return "video rewards reset";
				}
				if (verb == "matches")
				{
					return ListMatches();
				}
				if (verb == "players")
				{
					StringBuilder sb = new StringBuilder();
					foreach (Player x in players.Values)
					{
						sb.AppendFormat("{0} ({1}) credits {2} wins {3} played {4}{5}{6}\n", x.userName, x.displayName, x.credits, x.wins,
							x.matchPlayed, x.blocked ? " blocked" : "", x.connection != null ? " online" : "");
					}
					return sb.ToString().TrimEnd();
				}
				if (p != null && (verb == "block" || verb == "unblock"))
				{
					p.blocked = verb == "block";
					if (p.blocked)
					{
						LeaveMatch(p);
					}
					return p.userName + " " + verb + "ed";
				}
				if (p != null && verb == "unlock")
				{
					p.failedLogins = 0;
					p.lockedUntil = 0;
					return p.userName + " unlocked";
				}
				if (p != null && number && verb == "credits")
				{
					p.credits = n;
					return p.userName + " has " + n + " credits";
				}
				if (p != null && number && verb == "wins")
				{
					p.wins = n;
					int bet;
					if (w.Length > 3 && int.TryParse(w[3], out bet) && bet >= 0 && bet < 3)
					{
						p.weekWins[bet] = n;
					}
					return p.userName + " has " + n + " wins";
				}
				if (p != null && verb == "drop" && p.connection != null)
				{
					Connection c = p.connection;
					Unbind(c);
					Task t = c.socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "dropped", CancellationToken.None);
					return p.userName + "'s connection dropped";
				}
				if (p != null && verb == "dice")
				{
					// Stand-in only: every first throw of the player (and of the bot facing them) shows these values
					// (none: random again).
					fixedDice.Remove(p);
					string faces = string.Join(string.Empty, w, 2, w.Length - 2);
					if (number && faces.Length % 5 == 0)
					{
						fixedDice[p] = Array.ConvertAll(faces.ToCharArray(), c => Math.Max(1, Math.Min(6, c - '0')));
					}
					return p.userName + " throws " + (fixedDice.ContainsKey(p) ? faces : "at random");
				}
				if (p != null && number && verb == "failaccount")
				{
					p.failAccountDetails = (int)n;
					return "the next " + n + " account loads of " + p.userName + " fail";
				}
				return "commands: endweek | block LOGIN | unblock LOGIN | unlock LOGIN | credits LOGIN N | wins LOGIN N [BET] | "
					+ "failaccount LOGIN N | drop LOGIN | newday | players | matches | minversion N | dice LOGIN [12345 [BOT]]";
			}
		}

		public static void Main(string[] args)
		{
			// The server listens on a local loopback port by default and keeps all of its state in
			// this process's memory. GameSparks is a hosted service reached over the internet.
			string address = "127.0.0.1:7070";
			double speed = 1;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--address")
				{
					address = args[i + 1];
				}
				else if (args[i] == "--speed")
				{
					speed = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			Server server = Start(address, speed);
			Console.WriteLine("Game server stand-in on http://" + server.host + ":" + server.Port + "/ (operator commands on stdin; 'help')");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				Console.WriteLine(server.Operator(line));
			}
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
