// Stand-in for the game's GameSparks backend: matchmaking and the two-player dice match.
// Player states (as in User.cs): 0 no match, 1 wait for throw, 2 throw now, 3 wait for rethrow,
// 4 rethrow now, 5 round done, 6 continue pressed, 7 restart pressed.
// A round: the first player throws (1->2->3), the move passes, the second throws, the move passes back,
// the first rethrows or skips (3->4->5), then the second; when both are at 5 the round is scored.
// Two round wins take the match and its pool. A fast match has a bot as player 2, moved by END_FAST_MOVE.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		int minApiVersion = 1;
		const int SearchMinTime = 15;
		const int SearchMaxTime = 30;
		const double OpponentIdleSeconds = 60;
		const int MaxMultiplier = 5;
		static readonly string[] BotNames = { "Alex", "Max", "Kate", "Nick", "Anna", "Sergey", "Olga", "Ivan", "Mary", "Dmitry" };
		static readonly string[] BotDice = { "CLASSIC_DICE", "DICE_1", "DICE_2", "DICE_3", "DICE_4", "DICE_5", "DICE_6", "DICE_7", "COLORED_DICE" };

		enum Status { Waiting, Ending, Found, Playing }

		class Side
		{
			public Player player;
			public string botId;
			public string botName;
			public string botDice;
			public int state;
			public int win;
			public int score;
			public int scoreTextId;
			public int[] dices = new int[5];
			public int[] rethrowGen = new int[5];
			public int[] rethrow = new int[5];
			public bool throwShown;

			public string Id { get { return player != null ? player.id : botId; } }
		}

		class Match
		{
			public string id;
			public string arena;
			public int betIndex;
			public int multiplier = 1;
			public long pool;
			public bool fast;
			public Status status;
			public Player finder;
			public readonly Side[] sides = { new Side(), new Side() };
			public string move;
			public string roundFirst;
			public bool roundScored;
			public bool over;
		}

		readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();
		readonly Dictionary<Player, int[]> fixedDice = new Dictionary<Player, int[]>();
		// Why a match ended, for each of its players: the reason a late request hears.
		readonly Dictionary<string, Dictionary<string, int>> endedMatches = new Dictionary<string, Dictionary<string, int>>();

		JsonObject Flag(string name)
		{
			JsonObject s = new JsonObject();
			s[name] = new JsonObject();
			return s;
		}

		JsonObject With(string name, JsonObject data)
		{
			JsonObject s = new JsonObject();
			s[name] = data;
			return s;
		}

		JsonObject MatchData(Match m)
		{
			JsonObject d = new JsonObject();
			d["_id"] = m.id;
			d["arena"] = m.arena;
			d["betIndex"] = m.betIndex;
			d["betMultiplier"] = m.multiplier;
			d["pool"] = m.pool;
			d["fast"] = m.fast ? 1 : 0;
			d["move"] = m.move;
			for (int i = 0; i < 2; i++)
			{
				Side s = m.sides[i];
				if (s.Id == null)
				{
					continue;
				}
				string n = "player" + (i + 1);
				d[n + "Id"] = s.Id;
				d[n + "Name"] = s.player != null ? s.player.displayName : s.botName;
				d[n + "DiceType"] = s.player != null ? s.player.diceType : s.botDice;
				d[n + "AvatarImageId"] = s.player != null ? s.player.avatarImageId : string.Empty;
				d[n + "Credits"] = s.player != null ? s.player.credits : 0;
				d[n + "ExtIds"] = s.player != null ? ExternalIds(s.player) : new JsonObject();
				d[n + "State"] = s.state;
				d[n + "Win"] = s.win;
				d[n + "Score"] = s.score;
				d[n + "ScoreTextId"] = s.scoreTextId;
				d[n + "Dices"] = IntArray(s.dices);
				d[n + "RethrowDicesGen"] = IntArray(s.rethrowGen);
				d[n + "RethrowDices"] = IntArray(s.rethrow);
			}
			return d;
		}

		Side Me(Match m, Player p)
		{
			return m.sides[0].player == p ? m.sides[0] : m.sides[1];
		}

		Side Other(Match m, Side s)
		{
			return m.sides[0] == s ? m.sides[1] : m.sides[0];
		}

		void PushOther(Match m, Side me, string extCode)
		{
			Push(Other(m, me).player, extCode, MatchData(m));
		}

		bool CanPay(Player p, long amount)
		{
			return p.credits >= amount;
		}

		JsonObject FindMatch(Player p, int betIndex, long version)
		{
			betIndex = Math.Max(0, Math.Min(2, betIndex));
			if (!CanPay(p, Bets[betIndex]))
			{
				return Flag("notEnoughMoney");
			}
			if (version < minApiVersion)
			{
				return Flag("invalidVersion");
			}
			if (p.blocked)
			{
				return Flag("blocked");
			}
			LeaveMatch(p);
			foreach (Match m in matches.Values)
			{
				Player owner = m.sides[0].player;
				if (m.status == Status.Waiting && m.betIndex == betIndex && owner != p && owner.connection != null)
				{
					m.status = Status.Found;
					m.finder = p;
					p.match = m;
					Push(owner, "MATCH_OPPONENT_FOUND", MatchData(m));
					return With("bestMatchData", MatchData(m));
				}
			}
			JsonObject times = new JsonObject();
			times["searchMinTime"] = SearchMinTime;
			times["searchMaxTime"] = SearchMaxTime;
			return With("notFound", times);
		}

		JsonObject ConfirmMatch(Player p, string matchId)
		{
			Match m;
			if (!matches.TryGetValue(matchId, out m) || m.status != Status.Found || m.finder != p)
			{
				return null;
			}
			Player owner = m.sides[0].player;
			long bet = Bets[m.betIndex];
			if (owner.connection == null || !CanPay(owner, bet) || !CanPay(p, bet))
			{
				m.status = Status.Waiting;
				m.finder = null;
				p.match = null;
				return null;
			}
			m.sides[1].player = p;
			m.finder = null;
			StartPlaying(m);
			Push(owner, "OPPONENT_CONFIRM_MATCH", MatchData(m));
			return With("matchData", MatchData(m));
		}

		void StartPlaying(Match m)
		{
			m.status = Status.Playing;
			long stake = Bets[m.betIndex] * m.multiplier;
			m.pool = 0;
			foreach (Side s in m.sides)
			{
				if (s.player != null)
				{
					s.player.credits -= stake;
				}
				m.pool += stake;
				s.win = 0;
			}
			m.over = false;
			m.move = m.sides[0].Id;
			NewRound(m);
			m.sides[0].state = 0;
			m.sides[1].state = m.fast ? 1 : 0;
		}

		JsonObject MakeMatch(Player p, int betIndex, string arena)
		{
			betIndex = Math.Max(0, Math.Min(2, betIndex));
			if (!CanPay(p, Bets[betIndex]))
			{
				return Flag("notEnoughMoney");
			}
			if (p.blocked)
			{
				return Flag("blocked");
			}
			LeaveMatch(p);
			Match m = new Match();
			// This id is 24 random hex digits. A MongoDB ObjectId also has 24 hex digits but
			// begins with its creation time, so ObjectIds sort by age and these ids do not.
			m.id = Guid.NewGuid().ToString("N").Substring(0, 24);
			m.arena = arena;
			m.betIndex = betIndex;
			m.status = Status.Waiting;
			m.sides[0].player = p;
			m.move = p.id;
			matches[m.id] = m;
			p.match = m;
			return With("matchData", MatchData(m));
		}

		JsonObject SearchMatchEnd(Player p, string matchId)
		{
			Match m;
			if (!matches.TryGetValue(matchId, out m) || m.sides[0].player != p || m.status != Status.Waiting)
			{
				return null;
			}
			m.status = Status.Ending;
			return With("matchData", MatchData(m));
		}

		JsonObject MakeFastMatch(Player p, string matchId)
		{
			Match m;
			if (!matches.TryGetValue(matchId, out m) || m.sides[0].player != p
				|| (m.status != Status.Waiting && m.status != Status.Ending) || !CanPay(p, Bets[m.betIndex]))
			{
				return null;
			}
			m.fast = true;
			Side bot = m.sides[1];
			// The bot id is also random hex, so it does not sort by creation time the way a
			// MongoDB ObjectId would.
			bot.botId = "bot-" + Guid.NewGuid().ToString("N").Substring(0, 20);
			bot.botName = BotNames[random.Next(BotNames.Length)];
			bot.botDice = BotDice[random.Next(BotDice.Length)];
			StartPlaying(m);
			return With("bestMatchData", MatchData(m));
		}

		/// <summary>The match p is playing, or null.</summary>
		Match Playing(Player p, string matchId)
		{
			Match m = p.match;
			if (m == null || m.id != matchId || m.status != Status.Playing)
			{
				return null;
			}
			return m;
		}

		JsonObject NotFound(Player p, string matchId)
		{
			JsonObject d = new JsonObject();
			d["_id"] = matchId;
			Dictionary<string, int> reasons;
			int reason;
			d["matchDisonnectReason"] = endedMatches.TryGetValue(matchId, out reasons) && reasons.TryGetValue(p.id, out reason) ? reason : 1;
			return With("matchNotFound", d);
		}

		JsonObject UpdatePlayerState(Player p, string matchId, int state)
		{
			Match m = Playing(p, matchId);
			if (m == null)
			{
				return NotFound(p, matchId);
			}
			Side me = Me(m, p);
			Side other = Other(m, me);
			string push = "OPPONENT_UPDATE_STATE";
			bool changed = true;
			if (state == 1 && me.state == 0)
			{
				me.state = 1;
				push = "OPPONENT_MATCH_LOADED";
			}
			else if (state == 3 && me.state == 2)
			{
				me.state = 3;
				if (!m.fast)
				{
					m.move = other.Id;
				}
			}
			else if (state == 5 && me.state == 4)
			{
				me.state = 5;
				if (m.fast)
				{
					BotStep(m, other, 3);
					BotStep(m, other, 4);
				}
				else if (other.state < 5)
				{
					m.move = other.Id;
				}
				ScoreRound(m);
			}
			else if (state == 6 && me.state == 5 && m.roundScored && !m.over)
			{
				me.state = 6;
				if (m.fast)
				{
					other.state = 6;
				}
				if (other.state == 6)
				{
					NewRound(m);
				}
			}
			else if (state == 7 && me.state == 5 && m.over)
			{
				me.state = 7;
				if (m.fast)
				{
					other.state = 7;
				}
				if (other.state == 7 && !Restart(m))
				{
					return NotFound(p, matchId);
				}
			}
			else
			{
				changed = false;
			}
			if (changed)
			{
				PushOther(m, me, push);
			}
			return With("matchData", MatchData(m));
		}

		void NewRound(Match m)
		{
			foreach (Side s in m.sides)
			{
				s.state = 1;
				s.score = 0;
				s.scoreTextId = 0;
				s.dices = new int[5];
				s.rethrowGen = new int[5];
				s.rethrow = new int[5];
				s.throwShown = false;
			}
			m.roundScored = false;
			m.roundFirst = m.move;
		}

		/// <summary>Another match at the next multiplier; false when a player can't pay (the match ends).</summary>
		bool Restart(Match m)
		{
			int multiplier = Math.Min(m.multiplier + 1, MaxMultiplier);
			long stake = Bets[m.betIndex] * multiplier;
			foreach (Side s in m.sides)
			{
				if (s.player != null && !CanPay(s.player, stake))
				{
					EndMatch(m, s, 1, 3, null);
					return false;
				}
			}
			string move = m.move;
			m.multiplier = multiplier;
			StartPlaying(m);
			m.move = move;
			m.roundFirst = move;
			foreach (Side s in m.sides)
			{
				s.state = 1;
			}
			return true;
		}

		JsonObject ThrowDice(Player p, string matchId, JsonObject q)
		{
			Match m = Playing(p, matchId);
			if (m == null)
			{
				return NotFound(p, matchId);
			}
			Side me = Me(m, p);
			Side other = Other(m, me);
			if (me.state == 1)
			{
				FirstThrow(me, me);
				if (m.fast && other.state == 1)
				{
					FirstThrow(other, me);
				}
				PushOther(m, me, "OPPONENT_UPDATE_STATE");
			}
			else if (me.state == 3)
			{
				bool any = false;
				for (int i = 0; i < 5; i++)
				{
					bool again = Num(q, "VALUE" + (i + 1)) == 0;
					me.rethrow[i] = again ? me.rethrowGen[i] : 0;
					any |= again;
				}
				Rethrown(me);
				PushOther(m, me, any ? "OPPONENT_THROW" : "OPPONENT_UPDATE_STATE");
			}
			return With("matchData", MatchData(m));
		}

		/// <summary>s throws all five dice: at random, or as the operator's "dice" command fixed them for thrower.</summary>
		void FirstThrow(Side s, Side thrower)
		{
			int[] dice = thrower.player != null && fixedDice.ContainsKey(thrower.player) ? fixedDice[thrower.player] : null;
			int from = s == thrower ? 0 : 5;
			for (int i = 0; i < 5; i++)
			{
				s.dices[i] = dice != null && dice.Length > from ? dice[from + i] : random.Next(1, 7);
				s.rethrowGen[i] = random.Next(1, 7);
				s.rethrow[i] = 0;
			}
			s.state = 2;
			Score(s, s.dices);
		}

		/// <summary>The rethrow is done: the hand is the first throw with the rethrown dice replaced.</summary>
		void Rethrown(Side s)
		{
			int[] hand = new int[5];
			for (int i = 0; i < 5; i++)
			{
				hand[i] = s.rethrow[i] > 0 ? s.rethrow[i] : s.dices[i];
			}
			s.state = 4;
			Score(s, hand);
		}

		/// <summary>Hand score and category, as LevelController.RecalculatePlayerScores counts them.</summary>
		static void Score(Side s, int[] hand)
		{
			int[] count = new int[7];
			foreach (int v in hand)
			{
				count[v]++;
			}
			int pairs = 0;
			bool three = false, four = false, five = false;
			for (int v = 1; v <= 6; v++)
			{
				five |= count[v] == 5;
				four |= count[v] == 4;
				three |= count[v] == 3;
				pairs += count[v] == 2 ? 1 : 0;
			}
			int value = 0, category = 0;
			if (five) { value = 100; category = 8; }
			else if (four) { value = 90; category = 7; }
			else if (three && pairs == 1) { value = 80; category = 6; }
			else if (three) { value = 40; category = 3; }
			else if (pairs == 2) { value = 30; category = 2; }
			else if (pairs == 1) { value = 10; category = 1; }
			else if (count[2] > 0 && count[3] > 0 && count[4] > 0 && count[5] > 0)
			{
				if (count[1] > 0) { value = 60; category = 4; }
				else if (count[6] > 0) { value = 70; category = 5; }
			}
			if (value == 90 || value == 40 || value == 30 || value == 10)
			{
				for (int v = 1; v <= 6; v++)
				{
					value += count[v] == 1 ? v : 0;
				}
			}
			s.score = value;
			s.scoreTextId = category;
		}

		/// <summary>A hand's score and its category (0 none, 1 pair ... 8 five of a kind), as a match scores it.</summary>
		public static int HandScore(int[] hand, out int category)
		{
			Side s = new Side();
			Score(s, hand);
			category = s.scoreTextId;
			return s.score;
		}

		JsonObject PlayDiceThrow(Player p, string matchId)
		{
			Match m = Playing(p, matchId);
			if (m == null)
			{
				return NotFound(p, matchId);
			}
			Side me = Me(m, p);
			if ((me.state == 2 || me.state == 3) && !me.throwShown)
			{
				me.throwShown = true;
				PushOther(m, me, "OPPONENT_THROW");
			}
			return With("matchData", MatchData(m));
		}

		/// <summary>The bot's next step in a fast match: thrown (2) to waiting (3), deciding its
		/// rethrow (4), done (5).</summary>
		JsonObject EndFastMove(Player p, string matchId)
		{
			Match m = Playing(p, matchId);
			if (m == null)
			{
				return NotFound(p, matchId);
			}
			Side bot = m.sides[1];
			if (m.fast)
			{
				int state = bot.state;
				if (state >= 2 && state <= 4)
				{
					BotStep(m, bot, state + 1);
				}
				ScoreRound(m);
			}
			return With("matchData", MatchData(m));
		}

		void BotStep(Match m, Side bot, int to)
		{
			if (to == 3 && bot.state == 2)
			{
				bot.state = 3;
			}
			else if (to == 4 && bot.state == 3)
			{
				bool[] keep = BotKeep(bot.dices);
				for (int i = 0; i < 5; i++)
				{
					bot.rethrow[i] = keep[i] ? 0 : bot.rethrowGen[i];
				}
				Rethrown(bot);
			}
			else if (to == 5 && bot.state == 4)
			{
				bot.state = 5;
			}
		}

		/// <summary>The bot keeps what makes its hand: made hands whole, sets and pairs, and 2-5 for a
		/// straight.</summary>
		static bool[] BotKeep(int[] dices)
		{
			int[] count = new int[7];
			foreach (int v in dices)
			{
				count[v]++;
			}
			Side probe = new Side();
			Score(probe, dices);
			bool[] keep = new bool[5];
			for (int i = 0; i < 5; i++)
			{
				int v = dices[i];
				if (probe.scoreTextId >= 4 && probe.scoreTextId != 7)
				{
					keep[i] = true;
				}
				else if (probe.scoreTextId == 0)
				{
					keep[i] = v >= 2 && v <= 5;
				}
				else
				{
					keep[i] = count[v] >= 2;
				}
			}
			return keep;
		}

		/// <summary>When both players are done, the round goes to the higher score; two wins take the match.</summary>
		void ScoreRound(Match m)
		{
			Side a = m.sides[0], b = m.sides[1];
			if (m.roundScored || a.state != 5 || b.state != 5)
			{
				return;
			}
			m.roundScored = true;
			Side winner = a.score > b.score ? a : b.score > a.score ? b : null;
			if (winner != null)
			{
				winner.win++;
			}
			// The next round starts with the other player; the bot never starts.
			m.move = m.fast ? a.Id : (m.roundFirst == a.Id ? b.Id : a.Id);
			if (winner != null && winner.win >= 2)
			{
				m.over = true;
				PayMatch(m, winner);
			}
		}

		void PayMatch(Match m, Side winner)
		{
			foreach (Side s in m.sides)
			{
				if (s.player != null)
				{
					s.player.matchPlayed++;
				}
			}
			if (winner.player != null)
			{
				winner.player.credits += m.pool;
				winner.player.wins++;
				winner.player.weekWins[m.betIndex]++;
			}
		}

		/// <summary>A player leaves whatever match they are in (REMOVE_MY_MATCH, end of session, a dropped
		/// connection, which the leaver later hears as reason 1). Leaving a running match loses it.</summary>
		void LeaveMatch(Player p, int reason = 4)
		{
			Match m = p.match;
			if (m == null)
			{
				return;
			}
			if (m.status == Status.Found && m.finder == p)
			{
				m.status = Status.Waiting;
				m.finder = null;
				p.match = null;
				return;
			}
			if (m.status != Status.Playing)
			{
				if (m.finder != null)
				{
					m.finder.match = null;
				}
				matches.Remove(m.id);
				p.match = null;
				return;
			}
			Side me = Me(m, p);
			if (m.over)
			{
				EndMatch(m, me, 3, 3, null);
			}
			else
			{
				EndMatch(m, me, reason, 2, Other(m, me));
			}
		}

		/// <summary>Ends a running match because of side s: s hears reason mine, the other hears reason
		/// theirs (pushed); winner, if any, takes the pool.</summary>
		void EndMatch(Match m, Side s, int mine, int theirs, Side winner)
		{
			Side other = Other(m, s);
			if (winner != null && !m.over)
			{
				m.over = true;
				PayMatch(m, winner);
			}
			Dictionary<string, int> reasons = new Dictionary<string, int>();
			reasons[s.Id] = mine;
			reasons[other.Id] = theirs;
			endedMatches[m.id] = reasons;
			matches.Remove(m.id);
			foreach (Side x in m.sides)
			{
				if (x.player != null && x.player.match == m)
				{
					x.player.match = null;
				}
			}
			JsonObject d = new JsonObject();
			d["_id"] = m.id;
			d["matchDisonnectReason"] = theirs;
			Push(other.player, "OPPONENT_DISCONNECTED", d);
			if (s.player != null && (mine == 1 || mine == 5))
			{
				JsonObject d2 = new JsonObject();
				d2["_id"] = m.id;
				d2["matchDisonnectReason"] = mine;
				Push(s.player, "OPPONENT_DISCONNECTED", d2);
			}
		}

		JsonObject Chat(Player p, string opponentId, JsonObject message)
		{
			Match m = p.match;
			if (m != null && m.status == Status.Playing && message != null)
			{
				Side other = Other(m, Me(m, p));
				if (other.player != null && other.player.id == opponentId)
				{
					JsonObject d = new JsonObject();
					d["id"] = Num(message, "id");
					Push(other.player, "OPPONENT_CHATTER", d);
				}
			}
			return new JsonObject();
		}

		/// <summary>The opponent's connection dropped or went silent (a running game keeps it alive): the opponent loses the match.</summary>
		JsonObject CheckOpponentConnection(Player p, string matchId)
		{
			Match m = Playing(p, matchId);
			if (m == null)
			{
				return NotFound(p, matchId);
			}
			Side me = Me(m, p);
			Side other = Other(m, me);
			if (other.player != null && (other.player.connection == null || Now - other.player.lastActive > OpponentIdleSeconds))
			{
				EndMatch(m, other, 5, 2, me);
				return NotFound(p, matchId);
			}
			return new JsonObject();
		}

		string ListMatches()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Match m in matches.Values)
			{
				sb.AppendFormat("{0} {1} bet {2} x{3} pool {4}{5}", m.id, m.status, Bets[m.betIndex], m.multiplier, m.pool, m.fast ? " fast" : "");
				foreach (Side s in m.sides)
				{
					if (s.Id != null)
					{
						sb.AppendFormat(" | {0} state {1} win {2} score {3}", s.player != null ? s.player.userName : s.botName, s.state, s.win, s.score);
					}
				}
				sb.Append('\n');
			}
			return sb.Length == 0 ? "no matches" : sb.ToString().TrimEnd();
		}
	}
}
