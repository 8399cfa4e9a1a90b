// Stand-in for the GameSparks client SDK (GameSparks.Core.GS): the connection to the game server
// stand-in. A network thread connects (and reconnects) over a loopback WebSocket and queues replies
// and pushed messages; they are handed to the game on its own thread at the start of each frame
// (EngineHost.FrameStarted), never inside Send. While the game runs frames it keeps its connection
// alive (a keep-alive every few seconds of game time). The session (auth token, player id) is kept in
// PlayerPrefs, so a separate EngineHost.DataPath is a separate player.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameSparks.Api.Messages;
using UnityEngine;

namespace GameSparks.Core
{
	public static class GS
	{
		/// <summary>Stand-in setting: the game server stand-in's address (host:port).</summary>
		public static string ServerAddress = "127.0.0.1:7070";

		const string TokenKey = "GameSparks.AuthToken";
		const string UserIdKey = "GameSparks.UserId";
		const double TimeoutSeconds = 10;
		const double KeepAliveSeconds = 10;

		class Pending
		{
			public string json;
			public Action<GSData> callback;
			public double sentAt;
		}

		class Connection
		{
			public string address;
			public volatile bool stopped;
			public volatile bool connecting = true;
			public volatile string token = string.Empty;
			public ClientWebSocket socket;
			public readonly ConcurrentQueue<string> inbox = new ConcurrentQueue<string>();
			public readonly ConcurrentQueue<string> outbox = new ConcurrentQueue<string>();
			public readonly SemaphoreSlim inboxSignal = new SemaphoreSlim(0);
			public readonly SemaphoreSlim outboxSignal = new SemaphoreSlim(0);
		}

		static Connection connection;
		static string connectionDataPath;
		static readonly Dictionary<string, Pending> pending = new Dictionary<string, Pending>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static int nextRequestId;
		static double sinceKeepAlive;
		static bool available;
		static string userId = string.Empty;
		static bool authNotifyPending;
		static Action<string> authenticated;

		static GS()
		{
			EngineHost.FrameStarted += Pump;
		}

		public static bool Available { get { return available; } }

		/// <summary>Called when the game's session is open: with the player id, or empty when signed out.</summary>
		public static Action<string> GameSparksAuthenticated
		{
			get { return authenticated; }
			set
			{
				authenticated = value;
				// A handler set after connecting still hears the current state once.
				if (available)
				{
					authNotifyPending = true;
				}
			}
		}

		/// <summary>Forgets the kept session: the player is signed out.</summary>
		public static void Reset()
		{
			PlayerPrefs.DeleteKey(TokenKey);
			PlayerPrefs.DeleteKey(UserIdKey);
			PlayerPrefs.Save();
			userId = string.Empty;
			if (connection != null)
			{
				connection.token = string.Empty;
				Enqueue("{\"@class\":\".Logout\"}");
			}
		}

		/// <summary>Drops the connection and everything in flight (another server or player folder).</summary>
		static void Shutdown()
		{
			if (connection != null)
			{
				connection.stopped = true;
				try
				{
					if (connection.socket != null)
					{
						connection.socket.Abort();
					}
				}
				catch (Exception)
				{
				}
			}
			connection = null;
			pending.Clear();
			available = false;
			userId = string.Empty;
			authNotifyPending = false;
		}

		internal static void Send(GSData request, Action<GSData> callback)
		{
			Start();
			string id = (++nextRequestId).ToString();
			request.BaseData["requestId"] = id;
			Pending p = new Pending();
			p.json = request.JSON;
			p.callback = callback;
			p.sentAt = clock.Elapsed.TotalSeconds;
			pending[id] = p;
			Enqueue(p.json);
		}

		static void Enqueue(string json)
		{
			connection.outbox.Enqueue(json);
			connection.outboxSignal.Release();
		}

		static void Start()
		{
			if (connection != null && (connection.address != ServerAddress || connectionDataPath != EngineHost.DataPath))
			{
				Shutdown();
			}
			if (connection != null)
			{
				return;
			}
			connection = new Connection();
			connection.address = ServerAddress;
			connectionDataPath = EngineHost.DataPath;
			connection.token = PlayerPrefs.GetString(TokenKey, string.Empty);
			userId = PlayerPrefs.GetString(UserIdKey, string.Empty);
			Connection c = connection;
			Task.Run(() => Run(c));
		}

		static void Pump()
		{
			Start();
			Connection c = connection;
			while (c.inboxSignal.CurrentCount > 0)
			{
				c.inboxSignal.Wait(0);
			}
			if (c.inbox.IsEmpty && ((pending.Count > 0 && available) || c.connecting) && !c.stopped)
			{
				// Loopback replies come within milliseconds: waiting a little keeps runs repeatable.
				c.inboxSignal.Wait(200);
			}
			string json;
			while (c == connection && c.inbox.TryDequeue(out json))
			{
				Deliver(json);
			}
			double now = clock.Elapsed.TotalSeconds;
			List<string> late = new List<string>();
			foreach (KeyValuePair<string, Pending> p in pending)
			{
				if (now - p.Value.sentAt > TimeoutSeconds)
				{
					late.Add(p.Key);
				}
			}
			foreach (string id in late)
			{
				Pending p = pending[id];
				pending.Remove(id);
				Dictionary<string, object> error = new Dictionary<string, object>();
				error["error"] = "timeout";
				Dictionary<string, object> reply = new Dictionary<string, object>();
				reply["error"] = error;
				reply["requestId"] = id;
				Call(() => p.callback(new GSData(reply)));
			}
			sinceKeepAlive += Time.unscaledDeltaTime;
			if (sinceKeepAlive >= KeepAliveSeconds && available)
			{
				sinceKeepAlive = 0;
				Enqueue("{\"@class\":\".KeepAlive\"}");
			}
			if (authNotifyPending && authenticated != null && available)
			{
				authNotifyPending = false;
				string id = userId;
				Call(() => authenticated(id));
			}
		}

		static void Deliver(string json)
		{
			GSData message;
			try
			{
				message = new GSData((Dictionary<string, object>)GSJson.Read(json));
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("GameSparks: bad message " + e.Message);
				return;
			}
			string type = message.GetString("@class");
			if (type == ".Connected")
			{
				available = true;
				string id = message.GetString("userId") ?? string.Empty;
				if (id == string.Empty && !string.IsNullOrEmpty(connection.token))
				{
					// The server no longer knows the kept session.
					connection.token = string.Empty;
					PlayerPrefs.DeleteKey(TokenKey);
					PlayerPrefs.DeleteKey(UserIdKey);
					PlayerPrefs.Save();
				}
				userId = id;
				authNotifyPending = true;
			}
			else if (type == ".Disconnected")
			{
				available = false;
			}
			else if (type == ".ScriptMessage" || type == ".UploadCompleteMessage")
			{
				Call(() => GSMessage.Dispatch(message));
			}
			else
			{
				string id = message.GetString("requestId");
				Pending p;
				if (id == null || !pending.TryGetValue(id, out p))
				{
					return;
				}
				pending.Remove(id);
				string token = message.GetString("authToken");
				bool signedIn = !message.ContainsKey("error") && !string.IsNullOrEmpty(token);
				if (signedIn)
				{
					connection.token = token;
					userId = message.GetString("userId") ?? string.Empty;
					PlayerPrefs.SetString(TokenKey, token);
					PlayerPrefs.SetString(UserIdKey, userId);
					PlayerPrefs.Save();
				}
				Call(() => p.callback(message));
				// A sign-in opens the session; a registration's own callback goes on to load the account.
				if (signedIn && message.GetString("@class") != ".RegistrationResponse")
				{
					authNotifyPending = true;
				}
			}
		}

		static void Call(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}

		// The network thread: connect, say hello with the kept token, then read and write until the
		// connection drops; try again every half second.
		static async Task Run(Connection c)
		{
			while (!c.stopped)
			{
				bool opened = false;
				ClientWebSocket socket = new ClientWebSocket();
				c.socket = socket;
				try
				{
					c.connecting = true;
					using (CancellationTokenSource cts = new CancellationTokenSource(3000))
					{
						await socket.ConnectAsync(new Uri("ws://" + c.address + "/ws"), cts.Token);
					}
					opened = true;
					await SendText(socket, "{\"@class\":\".Connect\",\"authToken\":" + GSJson.Write(c.token) + "}");
					Task writer = Write(c, socket);
					await Read(c, socket);
				}
				catch (Exception)
				{
				}
				c.connecting = false;
				c.inboxSignal.Release();
				try
				{
					socket.Abort();
				}
				catch (Exception)
				{
				}
				if (opened)
				{
					c.inbox.Enqueue("{\"@class\":\".Disconnected\"}");
					c.inboxSignal.Release();
				}
				if (!c.stopped)
				{
					await Task.Delay(500);
				}
			}
		}

		static async Task Read(Connection c, ClientWebSocket socket)
		{
			byte[] buffer = new byte[65536];
			StringBuilder text = new StringBuilder();
			while (!c.stopped && socket.State == WebSocketState.Open)
			{
				WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
				if (r.MessageType == WebSocketMessageType.Close)
				{
					return;
				}
				text.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
				if (r.EndOfMessage)
				{
					string json = text.ToString();
					text.Clear();
					if (json.Contains("\".Connected\""))
					{
						c.connecting = false;
					}
					c.inbox.Enqueue(json);
					c.inboxSignal.Release();
				}
			}
		}

		static async Task Write(Connection c, ClientWebSocket socket)
		{
			try
			{
				while (!c.stopped && socket.State == WebSocketState.Open)
				{
					string json;
					if (c.outbox.TryPeek(out json))
					{
						await SendText(socket, json);
						c.outbox.TryDequeue(out json);
					}
					else
					{
						await c.outboxSignal.WaitAsync(250);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		static Task SendText(ClientWebSocket socket, string json)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(json);
			return socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
		}
	}
}
