// Stand-in for the game's GameSparks backend: the dice goods catalog, buying with credits, store
// purchases, the video reward, the leaderboards and the weekly awards.
//
// Goods catalog (short code, order number = PsnStoreProductId, credit cost; dice index the client
// maps with Utils.GetDiceIndexByCode):
//   CLASSIC_DICE   -    free, every player has it, not in the catalog   index 0
//   DICE_1         1    100                                             index 1
//   DICE_2         2    200                                             index 2
//   DICE_3         3    300                                             index 3
//   DICE_4         4    400                                             index 4
//   DICE_5         5    500                                             index 5
//   DICE_6         6    750                                             index 6
//   DICE_7         7    1000                                            index 7
//   GOLDEN_DICE    8    store only (iap_goldendice), no credit cost     index 8
//   COLORED_DICE   9    1500                                            index 9 (the colored set)
// Store products: iap_goldendice (GOLDEN_DICE), iap_1000credits, iap_5000credits, iap_15000credits.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// Store purchases pass verification only when the signature equals this fixed text, and
		/// the signedData is never checked against it. Google Play purchases sent through
		/// GameSparks instead have their signature verified over signedData with the app's public
		/// key.
		/// </summary>
		const string StoreSignature = "stand-in-store";
		const long VideoMaxRewards = 5;
		const long VideoRewardCredits = 25;
		static readonly long[] Bets = { 5, 25, 50 };
		static readonly long[] AwardPlaces = { 1000, 700, 400 };
		static readonly long[] AwardBetFactors = { 1, 5, 10 };

		class Good
		{
			public string code;
			public string order;
			public long? cost;
			public string product;
		}

		readonly List<Good> catalog = new List<Good>();
		readonly HashSet<string> storeOrders = new HashSet<string>();

		void InitGoods()
		{
			AddGood("DICE_1", "1", 100, null);
			AddGood("DICE_2", "2", 200, null);
			AddGood("DICE_3", "3", 300, null);
			AddGood("DICE_4", "4", 400, null);
			AddGood("DICE_5", "5", 500, null);
			AddGood("DICE_6", "6", 750, null);
			AddGood("DICE_7", "7", 1000, null);
			AddGood("GOLDEN_DICE", "8", null, "iap_goldendice");
			AddGood("COLORED_DICE", "9", 1500, null);
		}

		void AddGood(string code, string order, long? cost, string product)
		{
			Good g = new Good();
			g.code = code;
			g.order = order;
			g.cost = cost;
			g.product = product;
			catalog.Add(g);
		}

		Good FindGood(string code)
		{
			return catalog.Find(g => g.code == code);
		}

		JsonObject ListGoods(JsonObject r)
		{
			JsonArray list = new JsonArray();
			foreach (Good g in catalog)
			{
				JsonObject o = new JsonObject();
				o["shortCode"] = g.code;
				o["name"] = g.code;
				o["type"] = "VGOOD";
				o["psnStoreProductId"] = g.order;
				if (g.cost.HasValue)
				{
					o["currency1Cost"] = g.cost.Value;
				}
				if (g.product != null)
				{
					o["googlePlayProductId"] = g.product;
				}
				list.Add(o);
			}
			r["virtualGoods"] = list;
			return null;
		}

		JsonObject Bought(Player p, string code, JsonObject r)
		{
			JsonArray items = new JsonArray();
			if (code != null)
			{
				JsonObject item = new JsonObject();
				item["shortCode"] = code;
				item["quantity"] = 1;
				items.Add(item);
			}
			r["boughtItems"] = items;
			JsonObject s = new JsonObject();
			s["balance"] = p.credits;
			r["scriptData"] = s;
			return null;
		}

		JsonObject BuyGoods(Player p, string code, JsonObject r)
		{
			Good g = FindGood(code);
			if (g == null)
			{
				return Error("shortCode", "INVALID");
			}
			if (!g.cost.HasValue)
			{
				return Error("currency1", "NOT_FOR_SALE");
			}
			if (p.goods.ContainsKey(code))
			{
				return Error("shortCode", "ALREADY_OWNED");
			}
			if (p.credits < g.cost.Value)
			{
				return Error("currency1", "INSUFFICIENT_FUNDS");
			}
			p.credits -= g.cost.Value;
			p.goods[code] = 1;
			r["currencyConsumed"] = g.cost.Value;
			return Bought(p, code, r);
		}

		/// <summary>A store purchase: signedData is the store's purchase JSON naming productId, signed
		/// with the billing stand-in's marker; each order counts once.</summary>
		JsonObject StoreBuy(Player p, string signature, string signedData, JsonObject r)
		{
			JsonObject purchase = null;
			try
			{
				purchase = JsonNode.Parse(signedData) as JsonObject;
			}
			catch (Exception)
			{
			}
			if (purchase == null || signature != StoreSignature)
			{
				return Error("verificationError", "1");
			}
			string product = Str(purchase, "productId").ToLowerInvariant();
			string order = Str(purchase, "orderId") + "/" + Str(purchase, "purchaseToken");
			if (order != "/" && storeOrders.Contains(order))
			{
				return Error("verificationError", "2");
			}
			long credits = product == "iap_1000credits" ? 1000 : product == "iap_5000credits" ? 5000 : product == "iap_15000credits" ? 15000 : 0;
			Good good = catalog.Find(g => g.product == product);
			if (credits == 0 && good == null)
			{
				return Error("verificationError", "3");
			}
			if (good != null && p.goods.ContainsKey(good.code))
			{
				return Error("verificationError", "4");
			}
			if (order != "/")
			{
				storeOrders.Add(order);
			}
			p.credits += credits;
			if (good != null)
			{
				p.goods[good.code] = 1;
			}
			return Bought(p, good != null ? good.code : null, r);
		}

		void CheckVideoDay(Player p)
		{
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			if (p.videoDay != today)
			{
				p.videoDay = today;
				p.videoCount = 0;
			}
		}

		JsonObject VideoReward(Player p)
		{
			CheckVideoDay(p);
			JsonObject s = new JsonObject();
			if (p.videoCount >= VideoMaxRewards)
			{
				s["limit"] = new JsonObject();
				return s;
			}
			p.videoCount++;
			p.credits += VideoRewardCredits;
			JsonObject success = new JsonObject();
			success["credits"] = p.credits;
			success["videoRewardCount"] = p.videoCount;
			success["videoMaxRewardCount"] = VideoMaxRewards;
			s["success"] = success;
			return s;
		}

		/// <summary>Players with a score above 0 on a board, best first (earlier players first on a tie).</summary>
		List<KeyValuePair<Player, long>> Board(string code)
		{
			List<KeyValuePair<Player, long>> board = new List<KeyValuePair<Player, long>>();
			int bet = -1;
			if (code.StartsWith("WEEK_LEADERBOARD.BET."))
			{
				if (!int.TryParse(code.Substring(21), out bet) || bet < 0 || bet > 2)
				{
					return null;
				}
			}
			else if (code != "WIN_LEADERBOARD")
			{
				return null;
			}
			foreach (Player p in players.Values)
			{
				long score = bet < 0 ? p.wins : p.weekWins[bet];
				if (score > 0)
				{
					board.Add(new KeyValuePair<Player, long>(p, score));
				}
			}
			// players keeps the order of sign-up, and the sort is stable.
			List<KeyValuePair<Player, long>> sorted = new List<KeyValuePair<Player, long>>();
			foreach (KeyValuePair<Player, long> e in board)
			{
				int i = sorted.FindIndex(x => x.Value < e.Value);
				sorted.Insert(i < 0 ? sorted.Count : i, e);
			}
			return sorted;
		}

		JsonObject LeaderboardData(JsonObject q, JsonObject r)
		{
			string code = Str(q, "leaderboardShortCode");
			List<KeyValuePair<Player, long>> board = Board(code);
			if (board == null)
			{
				return Error("leaderboardShortCode", "INVALID");
			}
			long count = Num(q, "entryCount");
			JsonArray data = new JsonArray();
			for (int i = 0; i < board.Count && (count <= 0 || i < count); i++)
			{
				JsonObject e = new JsonObject();
				e["rank"] = i + 1;
				e["userId"] = board[i].Key.id;
				e["userName"] = board[i].Key.displayName;
				e["externalIds"] = ExternalIds(board[i].Key);
				e["SCORE"] = board[i].Value;
				e["when"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
				data.Add(e);
			}
			r["leaderboardShortCode"] = code;
			r["data"] = data;
			return null;
		}

		/// <summary>Operator: ends the week, pays the top three of each bet's week board and starts
		/// new week boards.</summary>
		string EndWeek()
		{
			List<string> lines = new List<string>();
			for (int bet = 0; bet < 3; bet++)
			{
				List<KeyValuePair<Player, long>> board = Board("WEEK_LEADERBOARD.BET." + bet);
				for (int place = 0; place < 3 && place < board.Count; place++)
				{
					Player p = board[place].Key;
					long amount = AwardPlaces[place] * AwardBetFactors[bet];
					string key = string.Format("winner{0}Bet{1}", place + 1, bet);
					long old;
					p.awards.TryGetValue(key, out old);
					p.awards[key] = old + amount;
					p.credits += amount;
					lines.Add(string.Format("bet {0}: place {1} {2} +{3}", Bets[bet], place + 1, p.userName, amount));
				}
			}
			foreach (Player p in players.Values)
			{
				p.weekWins = new long[3];
			}
			lines.Add("week ended");
			return string.Join("\n", lines);
		}
	}
}
