// Stand-in for the game's GameSparks backend: accounts (registration, sign-in with lockout, Facebook
// and Twitter ids, sessions), account details, UPDATE_USER_DATA and avatars.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
	public partial class Server
	{
		const long StartCredits = 100;
		const int LockAfterFailures = 5;
		const double LockSeconds = 600;

		class Player
		{
			public string id;
			public string userName;
			public string password;
			public string displayName;
			public string email = string.Empty;
			public string facebookId = string.Empty;
			public string twitterId = string.Empty;
			public long credits = StartCredits;
			public long wins;
			public long matchPlayed;
			public long[] weekWins = new long[3];
			public string diceType = "CLASSIC_DICE";
			public string avatarImageId = string.Empty;
			public Dictionary<string, long> goods = new Dictionary<string, long>();
			public List<int> chatter;
			public Dictionary<string, long> awards = new Dictionary<string, long>();
			public bool blocked;
			public bool rateReminder;
			public string videoDay = string.Empty;
			public long videoCount;
			public int failedLogins;
			public double lockedUntil;
			public int failAccountDetails;
			public Connection connection;
			public double lastActive;
			public Match match;
		}

		class Uploaded
		{
			public string playerId;
			public byte[] bytes;
		}

		readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
		readonly Dictionary<string, Player> tokens = new Dictionary<string, Player>();
		readonly Dictionary<string, Player> uploadKeys = new Dictionary<string, Player>();
		readonly Dictionary<string, Uploaded> uploads = new Dictionary<string, Uploaded>();

		Player FindByLogin(string userName)
		{
			foreach (Player p in players.Values)
			{
				if (string.Equals(p.userName, userName, StringComparison.OrdinalIgnoreCase))
				{
					return p;
				}
			}
			return null;
		}

		Player NewPlayer(string userName, string password, string displayName)
		{
			Player p = new Player();
			p.id = Guid.NewGuid().ToString("N").Substring(0, 24);
			p.userName = userName;
			p.password = password;
			p.displayName = displayName;
			players[p.id] = p;
			return p;
		}

		/// <summary>Signs the connection in as p and fills an authentication reply.</summary>
		JsonObject SignIn(Connection c, Player p, bool newPlayer, JsonObject r)
		{
			string token = Guid.NewGuid().ToString("N");
			tokens[token] = p;
			Bind(c, p);
			r["authToken"] = token;
			r["userId"] = p.id;
			r["displayName"] = p.displayName;
			r["newPlayer"] = newPlayer;
			return null;
		}

		JsonObject Register(Connection c, JsonObject q, JsonObject r)
		{
			string userName = Str(q, "userName");
			string password = Str(q, "password");
			string displayName = Str(q, "displayName");
			if (userName == string.Empty)
			{
				return Error("USERNAME", "REQUIRED");
			}
			if (password == string.Empty)
			{
				return Error("PASSWORD", "REQUIRED");
			}
			if (FindByLogin(userName) != null)
			{
				return Error("USERNAME", "TAKEN");
			}
			Player p = NewPlayer(userName, password, displayName == string.Empty ? userName : displayName);
			return SignIn(c, p, true, r);
		}

		JsonObject Authenticate(Connection c, JsonObject q, JsonObject r)
		{
			Player p = FindByLogin(Str(q, "userName"));
			if (p == null)
			{
				return Error("DETAILS", "UNRECOGNISED");
			}
			if (p.lockedUntil > Now)
			{
				return Error("DETAILS", "LOCKED");
			}
			if (p.password != Str(q, "password"))
			{
				p.failedLogins++;
				if (p.failedLogins >= LockAfterFailures)
				{
					p.failedLogins = 0;
					p.lockedUntil = Now + LockSeconds;
					return Error("DETAILS", "LOCKED");
				}
				return Error("DETAILS", "UNRECOGNISED");
			}
			p.failedLogins = 0;
			return SignIn(c, p, false, r);
		}

		/// <summary>Facebook ("fb:NAME") and Twitter ("tw:NAME") sign-in stand-ins: the token names the
		/// social id. A signed-in player without that id gets it linked.</summary>
		JsonObject SocialConnect(Connection c, string token, string prefix, JsonObject r)
		{
			// The token text after the prefix is taken as the social id. The real social sign-in
			// checks the access token with the network instead.
			if (!token.StartsWith(prefix) || token.Length <= prefix.Length)
			{
				return Error("accessToken", "NOTAUTHENTICATED");
			}
			string socialId = token.Substring(prefix.Length);
			bool facebook = prefix == "fb:";
			Player p = null;
			foreach (Player x in players.Values)
			{
				if ((facebook ? x.facebookId : x.twitterId) == socialId)
				{
					p = x;
				}
			}
			bool created = false;
			if (p == null && c.player != null && (facebook ? c.player.facebookId : c.player.twitterId) == string.Empty)
			{
				p = c.player;
			}
			if (p == null)
			{
				string login = (facebook ? "FB_" : "TW_") + socialId;
				while (FindByLogin(login) != null)
				{
					login += "_";
				}
				p = NewPlayer(login, Guid.NewGuid().ToString("N"), socialId);
				created = true;
			}
			if (facebook)
			{
				p.facebookId = socialId;
			}
			else
			{
				p.twitterId = socialId;
			}
			return SignIn(c, p, created, r);
		}

		JsonObject AccountDetails(Player p, JsonObject r)
		{
			if (p.failAccountDetails > 0)
			{
				p.failAccountDetails--;
				return Error("error", "UNAVAILABLE");
			}
			r["userId"] = p.id;
			r["displayName"] = p.displayName;
			r["currency1"] = p.credits;
			JsonObject goods = new JsonObject();
			foreach (KeyValuePair<string, long> g in p.goods)
			{
				goods[g.Key] = g.Value;
			}
			r["virtualGoods"] = goods;
			r["externalIds"] = ExternalIds(p);
			CheckVideoDay(p);
			JsonObject s = new JsonObject();
			s["userName"] = p.userName;
			s["email"] = p.email;
			s["wins"] = p.wins;
			s["matchPlayed"] = p.matchPlayed;
			s["diceType"] = p.diceType;
			s["avatarImageId"] = p.avatarImageId;
			s["videoRewardCount"] = p.videoCount;
			s["videoMaxRewardCount"] = VideoMaxRewards;
			s["blocked"] = p.blocked ? 1 : 0;
			s["rateReminder"] = p.rateReminder ? 1 : 0;
			if (p.chatter != null)
			{
				s["chatter"] = IntArray(p.chatter);
			}
			foreach (KeyValuePair<string, long> a in p.awards)
			{
				s[a.Key] = a.Value;
			}
			r["scriptData"] = s;
			return null;
		}

		static JsonObject ExternalIds(Player p)
		{
			JsonObject ids = new JsonObject();
			if (p.facebookId != string.Empty)
			{
				ids["FB"] = p.facebookId;
			}
			if (p.twitterId != string.Empty)
			{
				ids["TW"] = p.twitterId;
			}
			return ids;
		}

		/// <summary>UPDATE_USER_DATA: dice type, email ("none" keeps it), display name (empty keeps
		/// it), weekly award seen, rate reminder seen, chatter ids.</summary>
		JsonObject UpdateUserData(Player p, JsonObject q)
		{
			JsonObject success = new JsonObject();
			string dice = Str(q, "DICE_TYPE");
			if (dice != string.Empty && (dice == "CLASSIC_DICE" || p.goods.ContainsKey(dice)))
			{
				p.diceType = dice;
			}
			string email = Str(q, "EMAIL");
			if (email != "none" && q["EMAIL"] != null)
			{
				bool taken = false;
				foreach (Player x in players.Values)
				{
					if (x != p && email != string.Empty && string.Equals(x.email, email, StringComparison.OrdinalIgnoreCase))
					{
						taken = true;
					}
				}
				if (taken)
				{
					success["EMAIL"] = "TAKEN";
				}
				else
				{
					p.email = email;
				}
			}
			string name = Str(q, "DISPLAY_NAME");
			if (name != string.Empty)
			{
				p.displayName = name;
			}
			if (Num(q, "WEEKLY_AWARD") == 1)
			{
				p.awards.Clear();
			}
			if (Num(q, "RATE_REMINDER") == 1)
			{
				p.rateReminder = true;
			}
			JsonObject chatter = q["CHATTER"] as JsonObject;
			if (chatter != null && chatter["ids"] is JsonArray)
			{
				p.chatter = new List<int>();
				foreach (JsonNode n in (JsonArray)chatter["ids"])
				{
					p.chatter.Add((int)n.GetValue<long>());
				}
			}
			JsonObject s = new JsonObject();
			s["success"] = success;
			return s;
		}

		JsonObject GetUploadUrl(Player p, JsonObject r)
		{
			string key = Guid.NewGuid().ToString("N");
			uploadKeys[key] = p;
			r["url"] = BaseUrl + "upload/" + key;
			return null;
		}

		JsonObject GetUploaded(JsonObject q, JsonObject r)
		{
			string id = Str(q, "uploadId");
			if (!uploads.ContainsKey(id))
			{
				return Error("uploadId", "INVALID");
			}
			r["url"] = BaseUrl + "download/" + id;
			r["size"] = uploads[id].bytes.Length;
			return null;
		}

		JsonObject UpdateAvatar(Player p, string imageId)
		{
			JsonObject s = new JsonObject();
			Uploaded u;
			if (uploads.TryGetValue(imageId, out u) && u.playerId == p.id)
			{
				p.avatarImageId = imageId;
				s["success"] = new JsonObject();
			}
			return s;
		}

		/// <summary>An upload by HTTP POST (multipart form, file field "file"): stored, then the
		/// player hears UploadCompleteMessage. Returns an error text or null.</summary>
		string Upload(string key, string contentType, byte[] body)
		{
			byte[] file = body;
			string fileName = "upload";
			int b = contentType == null ? -1 : contentType.IndexOf("boundary=");
			if (b >= 0)
			{
				// Latin-1 maps bytes to chars one to one, so the parts can be cut as text.
				Encoding latin1 = Encoding.Latin1;
				string text = latin1.GetString(body);
				string boundary = "--" + contentType.Substring(b + 9).Split(';')[0].Trim('"', ' ');
				file = null;
				foreach (string part in text.Split(boundary))
				{
					int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
					if (headerEnd < 0 || !part.EndsWith("\r\n", StringComparison.Ordinal))
					{
						continue;
					}
					string headers = part.Substring(0, headerEnd);
					System.Text.RegularExpressions.Match name = Regex.Match(headers, "filename=\"?([^\";\r\n]*)");
					if (name.Success && (file == null || Regex.IsMatch(headers, "[; ]name=\"?file\"?(;|\r|\n|$)")))
					{
						file = latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6));
						fileName = name.Groups[1].Value;
					}
				}
			}
			lock (sync)
			{
				Player p;
				if (!uploadKeys.TryGetValue(key, out p))
				{
					return "unknown upload url";
				}
				if (file == null || file.Length == 0)
				{
					return "no file";
				}
				Uploaded u = new Uploaded();
				u.playerId = p.id;
				u.bytes = file;
				string id = Guid.NewGuid().ToString("N");
				uploads[id] = u;
				JsonObject m = new JsonObject();
				m["@class"] = ".UploadCompleteMessage";
				m["uploadId"] = id;
				JsonObject data = new JsonObject();
				data["fileName"] = fileName;
				data["fileSize"] = file.Length;
				data["playerId"] = p.id;
				m["uploadData"] = data;
				Send(p.connection, m);
				return null;
			}
		}

		byte[] Download(string id)
		{
			lock (sync)
			{
				Uploaded u;
				return uploads.TryGetValue(id, out u) ? u.bytes : null;
			}
		}
	}
}
