/*
 * Holds the signed-in player's account and match state as a scene singleton and runs its
 * GameSparks traffic: sign-in and registration, account data, two-player matchmaking, round turns,
 * leaderboards, the store and avatar upload. Requests are sent with callbacks that write replies
 * into the obscured fields or the owner and opponent PlayerData, then refresh MainMenu,
 * LevelController or UIMessageBoxController. Matchmaking runs FindMatch, FindMatch2, then either
 * ConfirmMatch on a found match or CreateMatch, whose deadline Update watches before
 * EndSearchMatch and CreateFastMatch. Server pushes arrive in GetMessages, while playerLocalState
 * records the round step this client last asked for so SynchronizePlayersState can resend it when
 * the server still shows the earlier step. Local settings such as the bet tier and volumes live in
 * ObscuredPrefs and are seeded in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Events;

/// <summary>
/// Reached by other code through the static instance set in Awake; several callbacks in this class
/// also go through instance rather than this.
/// </summary>
public class User : MonoBehaviour
{

	/// <summary>
	/// Assigned in every Awake, so the most recently woken User is the one other code reaches.
	/// </summary>
	public static User instance = null;

	/// <summary>
	/// True when the current match data reports fast as 1. A fast match turns off the
	/// opponent-connection watchdog in Update, PlayerPressedThrowButton and chat, and enables the
	/// delayed opponent throw in UpdatePlayerState.
	/// </summary>
	private bool fastMatch = false;
	/// <summary>
	/// Counts resends made by SynchronizePlayersState, capped at 5 before the match is abandoned.
	/// FindMatch, ResetUser and ValidateRoundStateFailed reset it; a successful reply does not.
	/// </summary>
	private int requestDataAttempt = 0;
	
	/// <summary>
	/// Time.time deadline for a match this client created and is waiting on, with 0 meaning off.
	/// When Update sees it has passed it zeroes it and calls EndSearchMatch.
	/// </summary>
	private float matchCreatedTime = 0;
	/// <summary>
	/// Search wait range in seconds, taken from the notFound block of a FIND_MATCH reply;
	/// CreateMatch substitutes 15 and 30 for zero values.
	/// </summary>
	private int matchSearchMinTime = 0;
	private int matchSearchMaxTime = 0;
	/// <summary>
	/// Set to Time.time + 10 when an opponent joins our match. A confirm or loaded message sets it
	/// back to 0; if neither arrives in time, Update clears the match and restarts FindMatch.
	/// </summary>
	private float ownerWaitForOpponentTime = 0;
	/// <summary>
	/// Number of FIND_MATCH sends since FindMatch reset it; ConfirmMatch stops searching and
	/// creates its own match once this reaches 5.
	/// </summary>
	private int findMatchAttempt = 0;
	/// <summary>
	/// NonSerialized keeps the inspector from replacing these objects. FillPlayersData decides
	/// which server side goes into owner and which into opponent by comparing player1Id with
	/// userId.
	/// </summary>
	[System.NonSerialized] public PlayerData owner = new PlayerData();
	[System.NonSerialized] public PlayerData opponent = new PlayerData();
	/// <summary>
	/// Retry counter for failed instant GetUserData calls; reset to 0 by a successful reply.
	/// </summary>
	private int retrieveUserDataAttempt = 0;
	/// <summary>
	/// Time.time deadline armed 90 s after the turn passes to the opponent; on expiry Update calls
	/// CheckOpponentConnection. 0 means not armed.
	/// </summary>
	private float opponentConnectionTimeout = 00;

	public bool NeedUpdateLeaderboard
	{
		get
		{
			return _needUpdateLeaderboard;
		}
		set
		{
			_needUpdateLeaderboard = value;
		}
	}
	
	/// <summary>
	/// Only cleared in this class, after a successful global leaderboard load in LoadLeaderboard.
	/// </summary>
	bool _needUpdateLeaderboard = false;
	
	public bool NeedUpdateWeekLeaderboard
	{
		get
		{
			return _needUpdateWeekLeaderboard;
		}
		set
		{
			_needUpdateWeekLeaderboard = value;
		}
	}
	
	/// <summary>
	/// Only cleared in this class, in CheckWeekLeaderboardLoaded once the week boards chain
	/// finishes while signed in.
	/// </summary>
	bool _needUpdateWeekLeaderboard = false;
	
	public int BetMultiplier
	{
		get
		{
			return _betMultiplier;
		}
		set
		{
			_betMultiplier = value;
		}
	}
	
	/// <summary>
	/// Starts at 2, but ClearMatchData sets it to 1 and FillMatchData replaces it with the server's
	/// betMultiplier, which becomes 0 when that field is missing.
	/// </summary>
	int _betMultiplier = 2;
	
	public int MatchPool
	{
		get
		{
			return _matchPool;
		}
		set
		{
			_matchPool = value;
		}
	}

	/// <summary>
	/// Copied from the match data's pool field and set back to 0 by ClearMatchData.
	/// </summary>
	int _matchPool = 0;

	public bool RateReminderShowed
	{
		get
		{
			return _rateReminderShowed;
		}
		set
		{
			_rateReminderShowed = value;
		}
	}

	/// <summary>
	/// Read from the account's rateReminder field, true only for 1, and sent back as RATE_REMINDER
	/// 1 or 0 by SendUserData.
	/// </summary>
	bool _rateReminderShowed = false;
	
	/// <summary>
	/// An empty value means signed out: IsAuthorized compares against string.Empty and ResetUser
	/// empties it. FillPlayersData and FillPlayerData also compare against it to pick our side and
	/// the move flag.
	/// </summary>
	private ObscuredString userId = string.Empty;
	private ObscuredString userName = string.Empty;
	private string userEmail = string.Empty;
	/// <summary>
	/// Server id of the current match; empty means none. ConfirmMatch and CreateFastMatch then do
	/// nothing, and the turn watchdog in Update stays off.
	/// </summary>
	private ObscuredString matchId = string.Empty;
	private ObscuredString matchOwnerId = string.Empty;
	/// <summary>
	/// Bet tier of the current match as the server reported it, kept apart from the preferred tier
	/// stored in prefs under UserBetIndex.
	/// </summary>
	private ObscuredLong matchBetIndex = 0;
	/// <summary>
	/// Balance from the account's Currency1, later replaced by the balance field of purchase
	/// replies or the credits field of video reward replies.
	/// </summary>
	private ObscuredLong userCredits = 0;
	private ObscuredLong userWins = 0;
	private ObscuredLong matchPlayed = 0;
	/// <summary>
	/// Video rewards claimed and the limit; IsAllowVideoReward treats a limit of 0 as no limit.
	/// </summary>
	private	ObscuredLong userVideoRewardCount = 0;
	private	ObscuredLong userMaxVideoRewardCount = 0;
	private ObscuredString diceType = "CLASSIC_DICE";
	/// <summary>
	/// Owned virtual goods keyed by short code. ReadUserGoods rebuilds it from account data, and
	/// FinishBuyingOfVirtualGoods adds each bought code with count 1.
	/// </summary>
	private Dictionary<string, long> userItems = new Dictionary<string, long>();
	/// <summary>
	/// True while a ListVirtualGoodsRequest is in flight, so LoadVirtualGoods does not send a
	/// second one.
	/// </summary>
	private bool loadItemsRequest = false;

	private ObscuredBool userBlocked = false;
	/// <summary>
	/// Rewritten by every FillPlayerData call: true when the payload's move field equals userId.
	/// </summary>
	private ObscuredBool myMove = false;

	/// <summary>
	/// Selected chat phrase ids. FillChatterList replaces a null list with a default set, and
	/// SendUserData uploads the list as CHATTER.
	/// </summary>
	private List<int> chatterList = new List<int>();
	/// <summary>
	/// Retry counter for the current week leaderboard tier; LoadWeekLeaderboards and
	/// LoadNextLeaderboard reset it per tier.
	/// </summary>
	private int weekLeaderboardLoadAttempt = 0;

	/// <summary>
	/// Global board entries. LoadLeaderboard appends to it, so callers clear it before a fresh
	/// load.
	/// </summary>
	private List<LeaderboardDataResponse._LeaderboardData> leaderboard = new List<LeaderboardDataResponse._LeaderboardData>();
	/// <summary>
	/// One entry list per bet tier, indexes 0 to 2; Awake creates the three lists before any load
	/// can clear or fill them.
	/// </summary>
	private List<LeaderboardDataResponse._LeaderboardData>[] weekLeaderboard = new List<LeaderboardDataResponse._LeaderboardData>[3];
	/// <summary>
	/// Store goods as ListVirtualGoodsResponse._VirtualGood items, sorted with VGComparer after
	/// loading.
	/// </summary>
	private ArrayList virtualGoods = new ArrayList();

	/// <summary>
	/// Given to message boxes as the action that reopens the sign-up, welcome or login screen.
	/// Listeners are attached in Start and removed in OnDestroy.
	/// </summary>
	private UnityEvent showSignUpEvent = new UnityEvent();
	private UnityEvent showWelcomeEvent = new UnityEvent();
	private UnityEvent showLoginEvent = new UnityEvent();

	/// <summary>
	/// Registers the singleton and the GameSparks message listeners, then writes defaults for any
	/// missing setting key so later getters read these values instead of absent keys.
	/// </summary>
	void Awake()
	{
		instance = this;
		ScriptMessage.Listener += GetMessages;
		UploadCompleteMessage.Listener += ImageUploaded;
		if (!ObscuredPrefs.HasKey("UserBetIndex"))
		{
			ObscuredPrefs.SetInt("UserBetIndex", 0);
			ObscuredPrefs.Save();
		}
		if (!ObscuredPrefs.HasKey("UserSoundVolume"))
		{
			ObscuredPrefs.SetFloat("UserSoundVolume", 1f);
			ObscuredPrefs.Save();
		}
		if (!ObscuredPrefs.HasKey("UserMusicVolume"))
		{
			ObscuredPrefs.SetFloat("UserMusicVolume", 0.2f);
			ObscuredPrefs.Save();
		}
		if (!ObscuredPrefs.HasKey("UserHighDetails"))
		{
			// Starts with high details on for devices reporting at least 256 MB of graphics
			// memory; for example 128 MB gives false and 512 MB gives true.
			ObscuredPrefs.SetBool("UserHighDetails", SystemInfo.graphicsMemorySize >= 256);
			ObscuredPrefs.Save();
		}
		// Each weekly list must exist before LoadWeekLeaderboard clears and fills it by index.
		for (int i = 0; i < 3; i++)
		{
			weekLeaderboard[i] = new List<LeaderboardDataResponse._LeaderboardData>();
		}
		weekLeaderboardLoadAttempt = 0;
	}

	void Start()
	{
		// Runs when GameSparks reports authentication. A non-empty player id with no userId yet
		// loads account data with instant true, which outside a level continues into the week
		// boards and opens the main menu. An empty id shows the welcome box in the menu, or loads
		// the main menu scene from elsewhere.
		GS.GameSparksAuthenticated = (playerId) =>
		{
			if (!string.IsNullOrEmpty(playerId))
			{
				if (!IsAuthorized())
				{
					GetUserData(true);
				}
			}
			else
			{
				if (MainMenu.instance != null)
				{
					UIMessageBoxController.instance.ShowWelcome();
				}
				else
				{
					GameController.instance.LoadMainMenu();
				}
			}
		};
		
		showSignUpEvent.AddListener(ShowSignUpInstanly);
		showWelcomeEvent.AddListener(ShowWelcomeInstanly);
		showLoginEvent.AddListener(ShowLoginInstanly);
	}
	
	/// <summary>
	/// Unhooks the static message listeners so the SDK stops calling into this destroyed component,
	/// and drops the reopen listeners.
	/// </summary>
	void OnDestroy()
	{
		ScriptMessage.Listener -= GetMessages;
		UploadCompleteMessage.Listener -= ImageUploaded;
		showSignUpEvent.RemoveAllListeners();
		showWelcomeEvent.RemoveAllListeners();
		showLoginEvent.RemoveAllListeners();
	}

	/// <summary>
	/// Asks the server to drop any match this player owns and ends the session; both replies are
	/// ignored.
	/// </summary>
	void OnApplicationQuit()
	{
		RemoveMyMatch();
		EndUserSession();
	}

	/// <summary>
	/// Pausing during a level leaves it for the menu and ends the session; resuming runs no code
	/// here.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
		}
		else
		{
			if (LevelController.instance != null)
			{
				LevelController.instance.ExitToMenu();
				EndUserSession();
			}
		}
	}
	
	public void EndUserSession()
	{
		new EndSessionRequest().Send((response) => { });
	}
	
	/// <summary>
	/// Fire-and-forget here; FindMatch sends the same REMOVE_MY_MATCH event but waits for its reply
	/// before searching.
	/// </summary>
	public void RemoveMyMatch()
	{
		new LogEventRequest().SetEventKey("REMOVE_MY_MATCH").Send((response) => { });
	}
	
	/// <summary>
	/// Registers login and password under displayName; email is not part of the registration
	/// request. With an email, SetUserData stores and uploads it and then refetches account data;
	/// without one, account data is fetched directly. A photoURL is downloaded into owner.avatar
	/// and uploaded as the avatar.
	/// </summary>
	public void RegisterUser(string displayName, string login, string password, string email, string photoURL)
	{
		new RegistrationRequest().SetDisplayName(displayName).
			SetPassword(password).
			SetUserName(login).
			Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.LogWarning("Error register Player: " + response.Errors.JSON);
				GSData errors = response.Errors;
				// A timeout shows the connection-lost box instead, with showSignUpEvent as its
				// reopen action.
				if (!IsShowTimeoutError(errors, showSignUpEvent))
				{
					UIMessageBoxController.instance.signup.OnSignUpFailed();
					int errorId = 0;
					// Only USERNAME TAKEN gets its own message; every other error uses the generic
					// profile apply error text.
					if (errors.ContainsKey("USERNAME") && errors.GetString("USERNAME") == "TAKEN")
					{
						errorId = 1;
					}
					
					string message = LocalizationController.GetText("Profile.MessageBox.ApplyError");
					if (errorId == 1)
					{
						message = LocalizationController.GetText("SignUp.MessageBox.ErrorLoginAlreadyUsed");
					}
					
					UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), message, showSignUpEvent);
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(email))
				{
					instance.SetUserData(displayName, email, false, true);
				}
				else
				{
					GetUserData(true);
				}
				if (!string.IsNullOrEmpty(photoURL))
				{
					instance.StartCoroutine(LoadUserPicture(photoURL, instance.owner, true));
				}
			}
		});
	}
	
	/// <summary>
	/// Only failures are handled here: a LOCKED account gets its own text, other errors the generic
	/// login error, and a timeout the connection box, each able to reopen the login screen.
	/// </summary>
	public void Login(string name, string password)
	{
		new AuthenticationRequest().
			SetUserName(name).
			SetPassword(password).
			Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.LogError("Error Authenticating Player: " + response.Errors.JSON);
				// DontRequireReceiver keeps Unity from logging an error when the login panel has
				// no OnLoginFailed method.
				UIMessageBoxController.instance.login.SendMessage("OnLoginFailed", SendMessageOptions.DontRequireReceiver);
				if (!IsShowTimeoutError(response.Errors, showLoginEvent))
				{
					if (response.Errors.ContainsKey("DETAILS") && response.Errors.GetString("DETAILS") == "LOCKED")
					{
						UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.LoginErrorLocked"), showLoginEvent);
					}
					else
					{
						UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.LoginError"), showLoginEvent);
					}
				}
			}
			else
			{
			}
		});
	}

	public void GetUserData(bool instant)
	{
		GetUserData(instant, false);
	}

	/// <summary>
	/// Fetches account details and copies them into the obscured fields and owner. instant marks a
	/// call that retries on error and, outside a level, continues into the week leaderboards;
	/// closeMessageBox fades the current box as soon as any reply arrives. A failed non-instant
	/// call is only logged.
	/// </summary>
	public void GetUserData(bool instant, bool closeMessageBox)
	{
		new AccountDetailsRequest().Send((response) =>
		{
			if (closeMessageBox && UIMessageBoxController.instance != null)
			{
				UIMessageBoxController.instance.FadeOutCurrentMessageBox();
			}
			if (response.HasErrors)
			{
				Debug.LogError("GetUserData error: " + response.Errors.JSON);
				if (instant == true)
				{
					// The counter allows three retries, so four requests in all before
					// ShowGetUserData: fail at 0 retries and sets 1, at 1 sets 2, at 2 sets 3, and
					// the fourth failure shows the box. Retries go through the one-argument
					// overload, so closeMessageBox is false on them.
					if (retrieveUserDataAttempt < 3)
					{
						retrieveUserDataAttempt++;
						GetUserData(instant);
					}
					else
					{
						if (UIMessageBoxController.instance != null)
						{
							UIMessageBoxController.instance.ShowGetUserData();
						}
					}
				}
			}
			else
			{
				retrieveUserDataAttempt = 0;
				userId = response.UserId;
				userCredits = GetLongData(response.Currency1);

				// ReadUserGoods empties userItems first, so goods sold or removed on the server
				// disappear locally too.
				ReadUserGoods(response.VirtualGoods);
				
				if (response.ScriptData != null)
				{
					userName = GetStringData(response.ScriptData.GetString("userName"));
					userEmail = GetStringData(response.ScriptData.GetString("email"));
					userWins = GetLongData(response.ScriptData.GetLong("wins"));
					matchPlayed = GetLongData(response.ScriptData.GetLong("matchPlayed"));

					diceType = GetStringData(response.ScriptData.GetString("diceType"));
					owner.avatarImageId = GetStringData(response.ScriptData.GetString("avatarImageId"));

					userVideoRewardCount = GetLongData(response.ScriptData.GetLong("videoRewardCount"));
					userMaxVideoRewardCount = GetLongData(response.ScriptData.GetLong("videoMaxRewardCount"));

					// Only the value 1 counts as blocked; a missing field reads as 0 through
					// GetLongData.
					userBlocked = GetLongData(response.ScriptData.GetLong("blocked")) == 1;
					
					_rateReminderShowed = GetLongData(response.ScriptData.GetLong("rateReminder")) == 1;

					// FillChatterList then replaces a null list with the default ids.
					chatterList = response.ScriptData.GetIntList("chatter");
					FillChatterList();

					// Builds weeklyWinner from up to nine keys winner{place}Bet{tier}, place 1 to
					// 3 and tier 0 to 2. For example winner2Bet1 = 300 adds a line for place 2 at
					// the 25 credit bet with 300. The first positive entry is prefixed by the
					// WeeklyReward.Text1 header and a blank line; later ones are appended on new
					// lines.
					ObscuredLong allWins = 0;
					weeklyWinner = string.Empty;
					for (int j = 0; j < 3; j++)
					{
						for (int i = 0; i < 3; i++)
						{
							allWins = GetLongData(response.ScriptData.GetLong(string.Format("winner{0}Bet{1}", j + 1, i)));
							if (allWins > 0)
							{
								string message = string.Format(LocalizationController.GetText("WeeklyReward.Text2"),
								                               j + 1,
								                               GetBetByIndex(i),
								                               allWins,
								                               LocalizationController.GetText("Credits2"));
								if (weeklyWinner == string.Empty)
								{
									weeklyWinner = string.Format("{0}\n\n{1}", LocalizationController.GetText("WeeklyReward.Text1"), message);
								}
								else
								{
									weeklyWinner = string.Format("{0}\n{1}", weeklyWinner, message);
								}
							}
						}
					}

					// GetStringData turns a missing diceType into an empty string, which falls
					// back to the default dice.
					if (diceType == string.Empty)
					{
						diceType = "CLASSIC_DICE";
					}
				}
				// The display name is taken even when ScriptData is null; ReadSocialId receives
				// userName, which stays at its previous value in that case.
				owner.name = response.DisplayName;
				owner.ReadSocialId(response.ExternalIds, userName);
				
				// Starts the owner avatar load only when no texture exists and no load has been
				// started.
				if (owner.avatar == null && !owner.avatarStartLoading)
				{
					owner.LoadAvatar();
				}
				if (MainMenu.instance != null)
				{
					MainMenu.instance.mainMenu.UpdateUI();
					MainMenu.instance.SendMessageToPanel("UpdateUI");
				}
				// Only instant calls made outside a level continue to the week leaderboards, whose
				// chain ends by opening the main menu.
				if (instant && LevelController.instance == null)
				{
					StartCoroutine(LoadWeekLeaderboards(true));
				}
			}
		});
	}

	/// <summary>
	/// Text of the weekly reward notice, empty when there is none. SendUserData reports
	/// WEEKLY_AWARD 1 while it is set and empties it on any reply.
	/// </summary>
	private string weeklyWinner = string.Empty;

	public string GetWeeklyWinner()
	{
		return weeklyWinner;
	}

	public bool IsAuthorized()
	{
		return userId != string.Empty;
	}

	/// <summary>
	/// Dispatches GameSparks script messages by ExtCode. The match messages refresh match or player
	/// fields from the pushed payload, then update the level, or fade the box and load the arena
	/// named by arena when the menu is showing.
	/// </summary>
	public void GetMessages(ScriptMessage message)
	{
		if (message.ExtCode == "MATCH_OPPONENT_FOUND")
		{
			// An opponent joined the match we created: stop the search deadline and allow 10 s for
			// a confirm or loaded message before Update restarts matchmaking.
			matchCreatedTime = 0f;
			ownerWaitForOpponentTime = Time.time + 10f;
			GSData data = message.Data;
			FillMatchData(data);
		}
		else if (message.ExtCode == "OPPONENT_CONFIRM_MATCH")
		{
			// The opponent confirmed: cancel the 10 s wait, take match and both players from the
			// payload and refresh the opponent panel in a level.
			ownerWaitForOpponentTime = 0f;
			GSData data = message.Data;
			FillMatchData(data);
			FillPlayersData(data);
			UpdateOpponentUI();
			if (MainMenu.instance != null)
			{
				UIMessageBoxController.instance.FadeOutCurrentMessageBox(false);
				GameController.instance.LoadArena(data.GetString("arena"));
			}
		}
		else if (message.ExtCode == "OPPONENT_MATCH_LOADED")
		{
			// The opponent finished loading; this branch refreshes players but not match-level
			// fields before syncing the round.
			ownerWaitForOpponentTime = 0f;
			GSData data = message.Data;
			FillPlayersData(data);
			if (MainMenu.instance != null)
			{
				UIMessageBoxController.instance.FadeOutCurrentMessageBox(false);
				GameController.instance.LoadArena(data.GetString("arena"));
			}
			ValidateRoundState();
			UpdateMatchState();
			// If this client has not yet reported any step and the level is open, report state 1,
			// waiting for throw, in the numbering listed above SynchronizePlayersState.
			if (GetLocalPlayerState() == 0 && LevelController.instance != null)
			{
				instance.UpdatePlayerState(1);
			}
		}
		else if (message.ExtCode == "OPPONENT_THROW")
		{
			// Refreshes both players from the payload before the level plays the opponent throw
			// with a 1 s wait.
			GSData data = message.Data;
			FillPlayersData(data);
			OpponentThrow(1);
			UpdateMatchState();
		}
		else if (message.ExtCode == "OPPONENT_DISCONNECTED")
		{
			// Before either side reaches 2 wins, or while the player is restarting, the disconnect
			// ends the match through MatchDisconnect; otherwise only the opponent's disconnected
			// flag is set.
			if ((instance.owner.win < 2 && instance.opponent.win < 2) ||
			    (LevelController.instance != null && LevelController.instance.IsPlayerRestartMatch()))
			{
				GSData data = message.Data;
				MatchDisconnect(data);
			}
			else
			{
				// now a player is disconnected
				opponent.disconnected = true;
			}
		}
		else if (message.ExtCode == "OPPONENT_UPDATE_STATE")
		{
			GSData data = message.Data;
			FillPlayersData(data);
			ValidateRoundState();
			UpdateMatchState();
		}
		else if (message.ExtCode == "OPPONENT_CHATTER")
		{
			// Chat from the opponent is only shown inside a level; the id is the phrase id, 0 when
			// missing.
			if (LevelController.instance != null)
			{
				GSData data = message.Data;
				int messageId = GetIntData(data.GetInt("id"));
				LevelController.instance.ShowChatterMessage(messageId, false);
			}
		}
	}

	/// <summary>
	/// Starts matchmaking from scratch: resets both attempt counters and first removes any match
	/// this player still owns on the server, sending FIND_MATCH only once that succeeds.
	/// </summary>
	public void FindMatch()
	{
		findMatchAttempt = 0;
		requestDataAttempt = 0;
		new LogEventRequest().SetEventKey("REMOVE_MY_MATCH").Send((response) =>
		{
			if (!response.HasErrors)
			{
				FindMatch2();
			}
			else
			{
				ClearMatchData();
				if (!IsShowTimeoutError(response.Errors, null))
				{
					UIMessageBoxController.instance.FadeOutCurrentMessageBox();
				}
			}
		});
	}

	/// <summary>
	/// Asks for a match at the saved bet tier and API version. The reply's ScriptData blocks are
	/// checked in order: notEnoughMoney, invalidVersion, blocked, notFound, which creates our own
	/// match using the given search times, and otherwise bestMatchData, which is joined through
	/// ConfirmMatch.
	/// </summary>
	private void FindMatch2()
	{
		// Counted before sending so ConfirmMatch can cap the number of searches.
		findMatchAttempt++;
		int betIndex = GetBetIndex();
		new LogEventRequest().SetEventKey("FIND_MATCH").SetEventAttribute("BET_INDEX", betIndex).SetEventAttribute("VERSION", GameController.instance.serverApiVersion).Send((response2) =>
		{
			if (response2.HasErrors)
			{
				Debug.LogError("Error finding a match: " + response2.Errors);
				ClearMatchData();
				if (!IsShowTimeoutError(response2.Errors, null))
				{
					UIMessageBoxController.instance.FadeOutCurrentMessageBox();
				}
			}
			else
			{
				if (response2.ScriptData != null)
				{
					if (response2.ScriptData.GetGSData("notEnoughMoney") != null)
					{
						ClearMatchData();
						UIMessageBoxController.instance.ShowOutOfMoney(LocalizationController.GetText("NotEnoughMoney.MessageBox.Message"));
					}
					else if (response2.ScriptData.GetGSData("invalidVersion") != null)
					{
						ClearMatchData();
						UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Message"), LocalizationController.GetText("InvalidVersion.MessageBox.Message"));
					}
					else if (response2.ScriptData.GetGSData("blocked") != null)
					{
						ClearMatchData();
						UIMessageBoxController.instance.ShowBlocked();
					}
					else if (response2.ScriptData.GetGSData("notFound") != null)
					{
						GSData data = response2.ScriptData.GetGSData("notFound");
						matchSearchMinTime = GetIntData(data.GetInt("searchMinTime"));
						matchSearchMaxTime = GetIntData(data.GetInt("searchMaxTime"));
						CreateMatch();
					}
					else
					{
						GSData data = response2.ScriptData.GetGSData("bestMatchData");
						if (data != null)
						{
							FillMatchData(data);
							StartCoroutine(ConfirmMatch());
						}
						else
						{
							Debug.LogError("Unknown error!");
							UIMessageBoxController.instance.FadeOutCurrentMessageBox();
							ClearMatchData();
						}
					}
				}
				else
				{
					Debug.LogError("Unknown error 2!");
					UIMessageBoxController.instance.FadeOutCurrentMessageBox();
					ClearMatchData();
				}
			}
		});
	}

	/// <summary>
	/// Waits 2 s, then confirms the match FindMatch2 stored; a match cleared during the wait
	/// (matchId empty) ends the coroutine. A reply without ScriptData means the confirm did not
	/// take: search again while findMatchAttempt is below 5, so at most five FIND_MATCH sends, then
	/// create our own match.
	/// </summary>
	private IEnumerator ConfirmMatch()
	{
		yield return new WaitForSeconds(2.0f);

		if (matchId == string.Empty)
		{
			yield break;
		}
		new LogEventRequest().SetEventKey("CONFIRM_MATCH").SetEventAttribute("MATCH_ID", matchId).Send((response3) =>
		{
			if (response3.HasErrors)
			{
				Debug.LogError("Error finding a match3: " + response3.Errors);
				ClearMatchData();
				// A non-timeout error restarts through FindMatch, which also resets
				// findMatchAttempt to 0.
				if (!IsShowTimeoutError(response3.Errors, null))
				{
					FindMatch();
				}
			}
			else
			{
				if (response3.ScriptData != null)
				{
					GSData data = response3.ScriptData.GetGSData("matchData");
					FillMatchData(data);
					FillPlayersData(data);
					UIMessageBoxController.instance.FadeOutCurrentMessageBox(false);
					GameController.instance.LoadArena(data.GetString("arena"));
				}
				else if (findMatchAttempt < 5)
				{
					ClearMatchData();
					FindMatch2();
				}
				else
				{
					ClearMatchData();
					CreateMatch();
				}
			}
		});

		yield return null;
	}

	/// <summary>
	/// Creates a match for this player at the saved bet tier and arena, then sets a random deadline
	/// for someone to join before EndSearchMatch. Without ScriptData the match is cleared and
	/// EndSearchMatch runs about a second later with an empty matchId.
	/// </summary>
	public void CreateMatch()
	{
		int betIndex = GetBetIndex();
		new LogEventRequest().SetEventKey("MAKE_MATCH").SetEventAttribute("BET_INDEX", betIndex)
			.SetEventAttribute("ARENA", GameController.instance.GetArena()).Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.LogError("Error create match: " + response.Errors.JSON);
				ClearMatchData();
				if (!IsShowTimeoutError(response.Errors, null))
				{
					UIMessageBoxController.instance.FadeOutCurrentMessageBox();
				}
			}
			else
			{
				if (response.ScriptData != null)
				{
					if (response.ScriptData.GetGSData("notEnoughMoney") != null)
					{
						ClearMatchData();
						UIMessageBoxController.instance.ShowOutOfMoney(LocalizationController.GetText("NotEnoughMoney.MessageBox.Message"));
					}
					else if (response.ScriptData.GetGSData("blocked") != null)
					{
						ClearMatchData();
						UIMessageBoxController.instance.ShowBlocked();
					}
					else
					{
						FillMatchData(response.ScriptData.GetGSData("matchData"));
						
						if (matchSearchMinTime == 0)
						{
							matchSearchMinTime = 15;
						}
						if (matchSearchMaxTime == 0)
						{
							matchSearchMaxTime = 30;
						}
					
						// Random.Range with int arguments excludes the maximum, so the defaults
						// give a whole-second wait from 15 to 29; server values 10 and 20 give 10
						// to 19. The search times keep any values stored by an earlier notFound
						// reply.
						matchCreatedTime = Time.time + Random.Range(matchSearchMinTime, matchSearchMaxTime);
					}
				}
				else
				{
					ClearMatchData();
					matchCreatedTime = Time.time + 1f;
				}
			}
		});
	}

	/// <summary>
	/// Drops the match locally and asks the server to remove any match this player owns.
	/// </summary>
	public void MatchExit()
	{
		ClearMatchData();
		RemoveMyMatch();
	}

	/// <summary>
	/// Returns every match field to the no-match state; the empty matchId also turns off the Update
	/// watchdog, and playerLocalState 0 is the no-match step.
	/// </summary>
	private void ClearMatchData()
	{
		ownerWaitForOpponentTime = 0;
		playerLocalState = 0;
		matchCreatedTime = 0;
		matchId = string.Empty;
		matchOwnerId = string.Empty;
		fastMatch = false;
		MatchPool = 0;
		BetMultiplier = 1;
		matchBetIndex = 0;
		ClearOpponentData();
	}

	/// <summary>
	/// Leaves opponent.name and id untouched; FillPlayerData rewrites them when the next match data
	/// arrives.
	/// </summary>
	private void ClearOpponentData()
	{
		opponentConnectionTimeout = 0;
		opponent.avatar = null;
		opponent.avatarImageId = string.Empty;
		opponent.avatarStartLoading = false;
		opponent.facebookId = string.Empty;
		opponent.twitterId = string.Empty;
		opponent.score = 0;
		opponent.win = 0;
		opponent.state = 0;
		opponent.rethrow = false;
		opponent.disconnected = false;
	}

	/// <summary>
	/// Checks three deadlines each frame, 0 meaning off: the search wait for a match we created,
	/// the 10 s wait for a joined opponent, and in a non-fast match inside a level the 90 s turn
	/// watchdog.
	/// </summary>
	void Update()
	{
		if (matchCreatedTime != 0 && matchCreatedTime < Time.time)
		{
			// Zeroing the deadline before the request keeps it from firing again on the next
			// frame.
			matchCreatedTime = 0;
			EndSearchMatch();
		}
		if (ownerWaitForOpponentTime != 0 && ownerWaitForOpponentTime < Time.time)
		{
			ownerWaitForOpponentTime = 0;
			ClearMatchData();
			FindMatch();
		}

		// Watchdog: arms when the move belongs to the opponent, disarms when it comes back to us,
		// and on expiry asks the server whether the opponent is still connected.
		if (IsFastMatch() == false && matchId != string.Empty && LevelController.instance != null)
		{
			if (opponentConnectionTimeout == 0)
			{
				if (IsMyMove() == false)
				{
					opponentConnectionTimeout = Time.time + 90f;
				}
			}
			else
			{
				if (IsMyMove() == true)
				{
					opponentConnectionTimeout = 0;
				}
				else if (opponentConnectionTimeout < Time.time)
				{
					opponentConnectionTimeout = 0;
					CheckOpponentConnection();
				}
			}
		}
	}

	/// <summary>
	/// Tells the server our search wait is over; a reply with matchData is stored, and
	/// StartFastMatch follows up with MAKE_FAST_MATCH after 2 s. A reply without ScriptData drops
	/// the match.
	/// </summary>
	private void EndSearchMatch()
	{
		new LogEventRequest().SetEventKey("SEARCH_MATCH_END").SetEventAttribute("MATCH_ID", matchId).Send((response) =>
		{
			if (!response.HasErrors)
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("matchData");
					FillMatchData(data);
					StartCoroutine(StartFastMatch());
				}
				else
				{
					Debug.LogError("Search match is not found!");
					ClearMatchData();
					UIMessageBoxController.instance.FadeOutCurrentMessageBox();
				}
			}
			else
			{
				Debug.LogError("Error end search a match: " + response.Errors.JSON);
				ClearMatchData();
				if (!IsShowTimeoutError(response.Errors, null))
				{
					UIMessageBoxController.instance.FadeOutCurrentMessageBox();
				}
			}
		});
	}

	private IEnumerator StartFastMatch()
	{
		yield return new WaitForSeconds(2.0f);
		
		CreateFastMatch();
		yield return null;
	}

	/// <summary>
	/// Does nothing once matchId is empty, for example after the match was cleared during
	/// StartFastMatch's delay. LANG is sent as the literal 0. The reply's bestMatchData fills both
	/// match and players, then its arena is loaded.
	/// </summary>
	public void CreateFastMatch()
	{
		if (matchId == string.Empty)
		{
			return;
		}
		int betIndex = GetBetIndex();
		new LogEventRequest().SetEventKey("MAKE_FAST_MATCH").
			SetEventAttribute("LANG", 0).
			SetEventAttribute("MATCH_ID", matchId).
			SetEventAttribute("BET_INDEX", betIndex).
			Send((response) =>
		{
			if (!response.HasErrors)
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("bestMatchData");
					FillMatchData(data);
					FillPlayersData(data);
					UIMessageBoxController.instance.FadeOutCurrentMessageBox(false);
					GameController.instance.LoadArena(data.GetString("arena"));
				}
				else
				{
					Debug.LogError("Not found!");
					ClearMatchData();
					UIMessageBoxController.instance.FadeOutCurrentMessageBox();
				}
			}
			else
			{
				Debug.LogError("Error make a fast match: " + response.Errors.JSON);
				ClearMatchData();
				if (!IsShowTimeoutError(response.Errors, null))
				{
					UIMessageBoxController.instance.FadeOutCurrentMessageBox();
				}
			}
		});
	}

	/// <summary>
	/// Copies match-level fields, with missing numbers read as 0. Expects a non-null payload;
	/// unlike FillPlayersData it has no null check.
	/// </summary>
	private void FillMatchData(GSData data)
	{
		matchId = data.GetString("_id");
		matchOwnerId = data.GetString("player1Id");
		fastMatch = GetIntData(data.GetInt("fast")) == 1;
		BetMultiplier = GetIntData(data.GetInt("betMultiplier"));
		MatchPool = GetIntData(data.GetInt("pool"));
		matchBetIndex = GetIntData(data.GetInt("betIndex"));
	}

	/// <summary>
	/// The server names the sides player1 and player2; the side whose player1Id equals userId is
	/// ours. For example when player1Id equals userId, owner reads the player1 keys and opponent
	/// the player2 keys, and otherwise the reverse.
	/// </summary>
	private void FillPlayersData(GSData data)
	{
		if (data == null)
		{
			Debug.LogError("Empty player data!");
			return;
		}
		if (data.GetString("player1Id") == userId)
		{
			FillPlayerData(data, owner, 1);
			FillPlayerData(data, opponent, 2);
		}
		else
		{
			FillPlayerData(data, owner, 2);
			FillPlayerData(data, opponent, 1);
		}
	}

	/// <summary>
	/// Uses the same side choice as FillPlayersData but refreshes only the opponent.
	/// </summary>
	private void FillOpponentData(GSData data)
	{
		if (data == null)
		{
			Debug.LogError("Empty player data!");
			return;
		}
		if (data.GetString("player1Id") == userId)
		{
			FillPlayerData(data, opponent, 2);
		}
		else
		{
			FillPlayerData(data, opponent, 1);
		}
	}

	/// <summary>
	/// Reads one side by building keys from index, for example index 2 reads player2Score and
	/// player2Dices. It also rewrites myMove, so FillPlayersData sets that flag twice with the same
	/// value.
	/// </summary>
	private void FillPlayerData(GSData data, PlayerData playerData, int index)
	{
		myMove = (data.GetString("move") == userId);
		playerData.rethrow = false;
		playerData.name = data.GetString("player" + index + "Name");
		playerData.id = data.GetString("player" + index + "Id");
		playerData.diceType = GetStringData(data.GetString("player" + index + "DiceType"));
		playerData.score = GetIntData(data.GetInt("player" + index + "Score"));
		playerData.win = GetIntData(data.GetInt("player" + index + "Win"));
		playerData.state = GetIntData(data.GetInt("player" + index + "State"));
		playerData.dicesValues = data.GetIntList("player" + index + "Dices");
		playerData.rethrowDicesGen = data.GetIntList("player" + index + "RethrowDicesGen");
		playerData.rethrowDices = data.GetIntList("player" + index + "RethrowDices");
		playerData.scoreTextId = GetIntData(data.GetInt("player" + index + "ScoreTextId"));
		playerData.avatarImageId = GetStringData(data.GetString("player" + index + "AvatarImageId"));
		// Credits are only taken for the owner; the opponent's credit field is left unchanged.
		if (owner == playerData)
		{
			playerData.credits = GetIntData(data.GetInt("player" + index + "Credits"));
		}
		
		// The opponent avatar load starts only while avatarStartLoading is false;
		// ClearOpponentData sets it back to false between matches.
		if (owner != playerData && !playerData.avatarStartLoading)
		{
			playerData.ReadSocialId(data.GetGSData("player" + index + "ExtIds"), string.Empty);
			playerData.LoadAvatar();
		}

		// rethrow becomes true when any entry of RethrowDices is positive; for example 0,0,3,0,0
		// sets it and all zeros leave it false.
		for (int i = 0; i < playerData.rethrowDices.Count; i++)
		{
			if (playerData.rethrowDices[i] > 0)
			{
				playerData.rethrow = true;
				break;
			}
		}
	}

	/// <summary>
	/// Turns a missing GameSparks number into 0 so callers need no null checks.
	/// </summary>
	public int GetIntData(int? temp)
	{
		if (temp.HasValue == true)
		{
			return temp.Value;
		}
		return 0;
	}

	public ObscuredLong GetLongData(long? temp)
	{
		if (temp.HasValue == true)
		{
			return temp.Value;
		}
		return 0;
	}

	/// <summary>
	/// Turns a missing string into an empty one, which the rest of the class treats as not set.
	/// </summary>
	public ObscuredString GetStringData(string temp)
	{
		if (temp == null)
		{
			return string.Empty;
		}
		return temp;
	}

	public ObscuredBool IsMyMove()
	{
		return myMove;
	}

	/// <summary>
	/// Returns the credits last read from match player data, which can differ from userCredits set
	/// from account, purchase and video reward replies.
	/// </summary>
	public int GetOwnerCredits()
	{
		return owner.credits;
	}

	/// <summary>
	/// Records the step locally before sending, so SynchronizePlayersState can compare the server's
	/// owner.state against it and resend after a lost request. A matchNotFound reply ends the
	/// match; otherwise the match and both players are refreshed and the round is checked.
	/// </summary>
	public void UpdatePlayerState(int state)
	{
		playerLocalState = state;
		new LogEventRequest().SetEventKey("UPDATE_PLAYER_STATE").SetEventAttribute("MATCH_ID", matchId).SetEventAttribute("STATE", state).Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.LogError("Error update state: " + response.Errors.JSON);
				ValidateRoundState();
			}
			else
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("matchNotFound");
					if (data != null)
					{
						MatchDisconnect(data);
					}
					else
					{
						data = response.ScriptData.GetGSData("matchData");
						FillMatchData(data);
						FillPlayersData(data);
						ValidateRoundState();
						UpdateMatchState();
						// After reporting state 5 in a fast match: with no opponent rethrow
						// pending the level runs RethrowAfterSkip; when only the opponent
						// rethrows, its throw plays after a random 2 to 4 s.
						if (state == 5 && IsFastMatch() == true)
						{
							if (opponent.rethrow == false)
							{
								RethrowAfterSkip();
							}
							else if (opponent.rethrow == true && owner.rethrow == false)
							{
								OpponentThrow(UnityEngine.Random.Range(2.0f, 4.0f));
							}
						}
					}
				}
				else
				{
					Debug.LogError("Error update state: empty script data!");
					ValidateRoundState();
				}
			}
		});
	}

	/// <summary>
	/// These wrappers forward to the level only when one is loaded, so server replies that arrive
	/// in the menu change no level UI.
	/// </summary>
	private void UpdateOpponentUI()
	{
		if (LevelController.instance != null)
		{
			LevelController.instance.UpdateOpponentUI();
		}
	}

	private void UpdateMatchState()
	{
		if (LevelController.instance != null)
		{
			LevelController.instance.UpdateMatchState();
		}
	}

	private void OpponentThrow(float waitTime)
	{
		if (LevelController.instance != null)
		{
			LevelController.instance.OpponentThrow(waitTime);
		}
	}

	private void RethrowAfterSkip()
	{
		if (LevelController.instance != null)
		{
			LevelController.instance.RethrowAfterSkip();
		}
	}

	/// <summary>
	/// Sets local step 2, throw now, before sending, and sends all five die values as 0.
	/// </summary>
	public void ThrowDice()
	{
		playerLocalState = 2;
		new LogEventRequest().SetEventKey("THROW_DICE").SetEventAttribute("MATCH_ID", matchId).SetEventAttribute("VALUE1", 0).SetEventAttribute("VALUE2", 0).SetEventAttribute("VALUE3", 0).SetEventAttribute("VALUE4", 0).SetEventAttribute("VALUE5", 0).Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.LogError("Error throwing dice: " + response.Errors.JSON);
				ValidateRoundState();
			}
			else
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("matchNotFound");
					if (data != null)
					{
						// A null payload makes MatchDisconnect end the match without checking its
						// id.
						MatchDisconnect(null);
					}
					else
					{
						data = response.ScriptData.GetGSData("matchData");
						FillPlayersData(data);
						ValidateRoundState();
						UpdateMatchState();
					}
				}
				else
				{
					Debug.LogError("Error update state: empty script data!");
					ValidateRoundState();
				}
			}
		});
	}
	
	/// <summary>
	/// Sets local step 4, rethrow now. Each die chosen for rethrow is sent as 0 and each kept die
	/// as 1; rethrowing dice 1 and 3 sends 0,1,0,1,1. The same flags go to ValidateRoundState so
	/// any resend repeats the same choice.
	/// </summary>
	public void RethrowDice(bool rethrow1, bool rethrow2, bool rethrow3, bool rethrow4, bool rethrow5)
	{
		playerLocalState = 4;
		new LogEventRequest().SetEventKey("THROW_DICE").SetEventAttribute("MATCH_ID", matchId).
			SetEventAttribute("VALUE1", rethrow1 == true ? 0 : 1).
			SetEventAttribute("VALUE2", rethrow2 == true ? 0 : 1).
			SetEventAttribute("VALUE3", rethrow3 == true ? 0 : 1).
				SetEventAttribute("VALUE4", rethrow4 == true ? 0 : 1).
				SetEventAttribute("VALUE5", rethrow5 == true ? 0 : 1).
				Send((response) =>
			{
				if (response.HasErrors)
				{
					Debug.LogError("Error rethrowing dice: " + response.Errors.JSON);
					ValidateRoundState(rethrow1, rethrow2, rethrow3, rethrow4, rethrow5);
				}
				else
				{
					if (response.ScriptData != null)
					{
						GSData data = response.ScriptData.GetGSData("matchNotFound");
						if (data != null)
						{
							MatchDisconnect(null);
						}
						else
						{
							data = response.ScriptData.GetGSData("matchData");
							FillPlayersData(data);
							ValidateRoundState(rethrow1, rethrow2, rethrow3, rethrow4, rethrow5);
							// When the refreshed data shows no further rethrow for us, the round
							// moves on to state 5.
							if (owner.rethrow == false)
							{
								UpdatePlayerState(5);
							}
						}
					}
					else
					{
						Debug.LogError("Error update state: empty script data!");
						ValidateRoundState(rethrow1, rethrow2, rethrow3, rethrow4, rethrow5);
					}
				}
			});
	}

	/// <summary>
	/// Retry loop every 3 s while a level is open: keeps waiting while GameSpaksIsAvailable is
	/// false or the move is ours, and sends END_FAST_MOVE otherwise.
	/// </summary>
	private IEnumerator ProceedEndFastMove()
	{
		yield return new WaitForSeconds(3.0f);

		if (LevelController.instance != null)
		{
			if (GameController.instance.GameSpaksIsAvailable == false || IsMyMove() == true)
			{
				StartCoroutine(ProceedEndFastMove());
			}
			else
			{
				EndFastMove();
			}
		}
	}
	
	/// <summary>
	/// Does nothing outside a level. An error restarts the 3 s retry loop; a matchNotFound reply
	/// ends the match.
	/// </summary>
	public void EndFastMove()
	{
		if (LevelController.instance == null)
		{
			return;
		}
		new LogEventRequest().SetEventKey("END_FAST_MOVE").SetEventAttribute("MATCH_ID", matchId).Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.LogError("Error end fast move: " + response.Errors.JSON);
				StartCoroutine(ProceedEndFastMove());
			}
			else
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("matchNotFound");
					if (data != null)
					{
						MatchDisconnect(null);
					}
					else
					{
						data = response.ScriptData.GetGSData("matchData");
						FillPlayersData(data);
						UpdateMatchState();
					}
				}
				else
				{
					Debug.LogError("End fast move failed!");
				}
			}
		});
	}

	/// <summary>
	/// Retry loop every 3 s while a level is open; sends PLAY_DICE_THROW again once
	/// GameSpaksIsAvailable is true.
	/// </summary>
	private IEnumerator ProceedPlayerPressedThrowButton()
	{
		yield return new WaitForSeconds(3.0f);
		
		if (LevelController.instance != null)
		{
			if (GameController.instance.GameSpaksIsAvailable == false)
			{
				StartCoroutine(ProceedPlayerPressedThrowButton());
			}
			else
			{
				PlayerPressedThrowButton();
			}
		}
	}
	
	/// <summary>
	/// Only used in non-fast matches inside a level; errors restart the 3 s retry loop.
	/// </summary>
	public void PlayerPressedThrowButton()
	{
		if (IsFastMatch() == true || LevelController.instance == null)
		{
			return;
		}
		new LogEventRequest().SetEventKey("PLAY_DICE_THROW").SetEventAttribute("MATCH_ID", matchId).Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.LogError("Error end fast move: " + response.Errors.JSON);
				StartCoroutine(ProceedPlayerPressedThrowButton());
			}
			else
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("matchNotFound");
					if (data != null)
					{
						MatchDisconnect(null);
					}
					else
					{
						data = response.ScriptData.GetGSData("matchData");
						FillPlayersData(data);
						UpdateMatchState();
					}
				}
				else
				{
					Debug.LogError("Player pressed throw button failed!");
				}
			}
		});
	}
	
	/// <summary>
	/// Acts only when data is null or names the current match, so a notice carrying another match
	/// id changes nothing. In a level it records the reason and exits to the menu; outside a level
	/// it restarts matchmaking.
	/// </summary>
	private void MatchDisconnect(GSData data)
	{
		// The payload id is cast to ObscuredString so it is compared with matchId as the same
		// type.
		if (data == null || (ObscuredString)data.GetString("_id") == matchId)
		{
			ClearMatchData();
			if (LevelController.instance != null)
			{
				if (data != null)
				{
					MATCH_DISCONNECT_REASON reason =
						(MATCH_DISCONNECT_REASON)GetIntData(data.GetInt("matchDisonnectReason"));
					// A NONE reason from the payload is reported as LOSS_CONNECTION.
					if (reason == MATCH_DISCONNECT_REASON.NONE)
					{
						reason = MATCH_DISCONNECT_REASON.LOSS_CONNECTION;
					}
					GameController.instance.SetMatchDisconnectReason(reason);
				}
				else
				{
					GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.LOSS_CONNECTION);
				}
				LevelController.instance.ExitToMenu();
			}
			else
			{
				FindMatch();
			}
		}
	}

	public bool IsFastMatch()
	{
		return fastMatch;
	}

	public void SetMatchId(string id)
	{
		matchId = id;
	}

	/// <summary>
	/// Clears signed-in state so IsAuthorized turns false, resets the bet tier pref to 0, the
	/// disconnect reason and the menu's shop and avatar. userMaxVideoRewardCount, chatterList and
	/// weeklyWinner keep their values.
	/// </summary>
	public void ResetUser()
	{
		userId = string.Empty;
		userName = string.Empty;
		userEmail = string.Empty;
		requestDataAttempt = 0;
		userCredits = 0;
		userWins = 0;
		matchPlayed = 0;
		diceType = "CLASSIC_DICE";
		owner.avatar = null;
		owner.avatarStartLoading = false;
		owner.avatarImageId = string.Empty;
		userVideoRewardCount = 0;
		userBlocked = false;
		userItems.Clear();
		SetBetIndex(0);
		GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.NONE);
		if (MainMenu.instance != null)
		{
			MainMenu.instance.magazine.ClearGoods();
			MainMenu.instance.UpdateUserAvatar(null);
		}
	}
	
	/// <summary>
	/// The coroutine runs its body up to the first yield at once, so the request is sent during
	/// this call.
	/// </summary>
	public void LoadGloabalLeaderboard()
	{
		leaderboard.Clear();
		StartCoroutine(LoadGloabalLeaderboardData());
	}
	
	private IEnumerator LoadGloabalLeaderboardData()
	{
		LoadLeaderboard("WIN_LEADERBOARD");
		yield return null;
	}
	
	/// <summary>
	/// Appends up to 50 entries without clearing first. On error the menu still gets a refresh with
	/// whatever the list already holds, and NeedUpdateLeaderboard stays set.
	/// </summary>
	public void LoadLeaderboard(string leaderboardName)
	{
		new LeaderboardDataRequest().
			SetLeaderboardShortCode(leaderboardName).
			SetEntryCount(50).
				Send((response) =>
		     {
			if (!response.HasErrors)
			{
				instance.NeedUpdateLeaderboard = false;
				foreach (LeaderboardDataResponse._LeaderboardData entry in response.Data)
				{
					leaderboard.Add(entry);
				}
				if (MainMenu.instance != null)
				{
					MainMenu.instance.UpdateLeaderboardUI(leaderboard);
				}
			}
			else
			{
				if (MainMenu.instance != null)
				{
					MainMenu.instance.UpdateLeaderboardUI(leaderboard);
				}
			}
		});
	}

	/// <summary>
	/// Loads the three weekly boards one after another starting with tier 0; the chain ends in
	/// CheckWeekLeaderboardLoaded.
	/// </summary>
	public IEnumerator LoadWeekLeaderboards(bool openMainMenu)
	{
		weekLeaderboardLoadAttempt = 0;
		LoadWeekLeaderboard(0, "WEEK_LEADERBOARD.BET.0", openMainMenu, "WEEK_LEADERBOARD");
		yield return null;
	}

	/// <summary>
	/// Tiers 1 and 2 are skipped, and the chain ends, while the player's wins are below the unlock
	/// counts from GameController; for example wins under GetBet2WinCount end the chain at tier 1
	/// without trying tier 2.
	/// </summary>
	public void LoadWeekLeaderboard(int index, ObscuredString leaderboardName, bool openMainMenu, ObscuredString shortName)
	{
		ObscuredLong wins = GetWins();
		if (index == 1 && wins < GameController.instance.GetBet2WinCount())
		{
			CheckWeekLeaderboardLoaded(openMainMenu);
			return;
		}
		if (index == 2 && wins < GameController.instance.GetBet3WinCount())
		{
			CheckWeekLeaderboardLoaded(openMainMenu);
			return;
		}
		new LeaderboardDataRequest().
			SetLeaderboardShortCode(leaderboardName).
			SetEntryCount(10).
				Send((response) =>
		     {
			if (!response.HasErrors)
			{
				// The list is cleared only on success, so a tier that fails keeps its previous
				// entries.
				weekLeaderboard[index].Clear();
				foreach (LeaderboardDataResponse._LeaderboardData entry in response.Data)
				{
					weekLeaderboard[index].Add(entry);
				}
				LoadNextLeaderboard(index, openMainMenu, shortName);
			}
			else
			{
				Debug.LogWarning("Error Retrieving Leaderboard Data: " + response.Errors.JSON);
				GSData errors = response.Errors;
				// An INVALID short code moves straight to the next tier. Other errors retry up to
				// three times, four requests in all, then move on.
				if (errors.ContainsKey("leaderboardShortCode") && errors.GetString("leaderboardShortCode") == "INVALID")
				{
					LoadNextLeaderboard(index, openMainMenu, shortName);
				}
				else if (weekLeaderboardLoadAttempt < 3)
				{
					weekLeaderboardLoadAttempt++;
					LoadWeekLeaderboard(index, leaderboardName, openMainMenu, shortName);
				}
				else
				{
					LoadNextLeaderboard(index, openMainMenu, shortName);
				}
			}
		});
	}

	/// <summary>
	/// Names follow shortName.BET.index, so from index 0 with WEEK_LEADERBOARD the next load is
	/// WEEK_LEADERBOARD.BET.1. After index 2 the chain ends, and each new tier starts with a fresh
	/// retry count.
	/// </summary>
	private void LoadNextLeaderboard(int currentIndex, bool openMainMenu, ObscuredString shortName)
	{
		if (currentIndex < 2)
		{
			weekLeaderboardLoadAttempt = 0;
			currentIndex++;
			LoadWeekLeaderboard(currentIndex, string.Format("{0}.BET.{1}", (string)shortName, currentIndex), openMainMenu, shortName);
		}
		else
		{
			CheckWeekLeaderboardLoaded(openMainMenu);
		}
	}

	/// <summary>
	/// Does nothing once signed out. Otherwise marks the week boards as fresh and, when asked and
	/// outside a level, loads the main menu scene or opens the menu already present.
	/// </summary>
	private void CheckWeekLeaderboardLoaded(bool openMainMenu)
	{
		if (instance.IsAuthorized() == false)
		{
			return;
		}
		instance.NeedUpdateWeekLeaderboard = false;
		if (LevelController.instance == null && openMainMenu == true)
		{
			if (MainMenu.instance == null)
			{
				GameController.instance.LoadMainMenu();
			}
			else
			{
				MainMenu.instance.OpenMainMenu(true);
			}
		}
	}

	/// <summary>
	/// index must be 0, 1 or 2, one list per bet tier.
	/// </summary>
	public List<LeaderboardDataResponse._LeaderboardData> GetWeekLeaderboard(int index)
	{
		return weekLeaderboard[index];
	}

	public void ClearLeaderboard()
	{
		leaderboard.Clear();
	}
	
	public List<LeaderboardDataResponse._LeaderboardData> GetLeaderboard()
	{
		return leaderboard;
	}

	public void FacebookLogin()
	{
		FacebookController.instance.LogIn();
	}

	/// <summary>
	/// Only failures are handled here: a timeout shows the connection box, anything else a
	/// social-login error, each able to reopen the welcome box.
	/// </summary>
	public void UserFacebookLogin(string accessToken)
	{
		new FacebookConnectRequest().
			SetAccessToken(accessToken).Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.Log("Something failed when connecting with Facebook " + response.Errors.JSON);
				if (!IsShowTimeoutError(response.Errors, showWelcomeEvent))
				{
					UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.SocialFailed"), showWelcomeEvent);
				}
			}
			else
			{
			}
		});
	}

	public void TwitterLogin()
	{
		TwitterController.instance.LogIn();
	}

	/// <summary>
	/// Handles failures like UserFacebookLogin, with the same messages and welcome-box reopen
	/// action.
	/// </summary>
	public void UserTwitterLogin(string accessSecret, string accessToken)
	{
		new TwitterConnectRequest().
			SetAccessSecret(accessSecret).
			SetAccessToken(accessToken).Send((response) =>
		   {
			if (response.HasErrors)
			{
				Debug.Log("Something failed when connecting with Twitter " + response.Errors.JSON);
				if (!IsShowTimeoutError(response.Errors, showWelcomeEvent))
				{
					UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.SocialFailed"), showWelcomeEvent);
				}
			}
			else
			{
				
			}
		});
	}

	/// <summary>
	/// Signs in with the given credentials and, when the server reports UNRECOGNISED, registers
	/// them through RegisterUser with displayName and photoURL. Unlike Login it has no timeout
	/// branch, so a timeout shows the generic login error.
	/// </summary>
	public void UserVkLogin(string login, string password, string displayName, string photoURL)
	{
		new AuthenticationRequest().
			SetUserName(login).
			SetPassword(password).Send((response) =>
		                           {
			if (response.HasErrors)
			{
				if (response.Errors.ContainsKey("DETAILS") && response.Errors.GetString("DETAILS") == "LOCKED")
				{
					UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.LoginErrorLocked"), showLoginEvent);
				}
				else if (response.Errors.ContainsKey("DETAILS") && response.Errors.GetString("DETAILS") == "UNRECOGNISED")
				{
					RegisterUser(displayName, login, password, string.Empty, photoURL);
				}
				else
				{
					UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("Login.MessageBox.LoginError"), showLoginEvent);
				}
			}
		});
	}

	public void GoogleLogin()
	{
	}

	public void GameCenterConnect()
	{
	}

	/// <summary>
	/// Resets the GameSparks connection and Facebook state before clearing local user data and
	/// showing the welcome box.
	/// </summary>
	public void Logout()
	{
		GS.Reset();
		FacebookController.instance.Logout();
		ResetUser();
		UIMessageBoxController.instance.ShowWelcome();
	}

	/// <summary>
	/// Downloads an image into playerData.avatar, refreshes the screen showing it and, when
	/// uploadToServer is true, uploads it as the avatar. On a download error only a log entry is
	/// written.
	/// </summary>
	public IEnumerator LoadUserPicture(string path, PlayerData playerData, bool uploadToServer)
	{
		// Start a download of the given URL
		WWW www = new WWW(path);

		// wait until the download is done
		yield return www;
		
		if (string.IsNullOrEmpty(www.error))
		{
			Texture2D downloaded = www.texture;
			playerData.avatar = new Texture2D(downloaded.width, downloaded.height);
			Destroy(downloaded);
			www.LoadImageIntoTexture(playerData.avatar);

			SetUserPicture(playerData);
			if (uploadToServer == true)
			{
				UploadAvatar(playerData.avatar, playerData.id);
			}
		}
		else
		{
			Debug.LogError("LoadUserPicture: error " + www.error);
		}
		www.Dispose();
	}

	/// <summary>
	/// In a level any player's avatar is refreshed; in the menu only the owner's.
	/// </summary>
	public void SetUserPicture(PlayerData playerData)
	{
		if (LevelController.instance != null)
		{
			LevelController.instance.UpdatePlayerAvatar(playerData);
		}
		else if (MainMenu.instance != null && playerData == owner)
		{
			MainMenu.instance.UpdateUserAvatar(playerData);
		}
	}

	public string GetUserName()
	{
		return userName;
	}

	public ObscuredLong GetCredits()
	{
		return userCredits;
	}

	public ObscuredLong GetMatchPlayed()
	{
		return matchPlayed;
	}

	public ObscuredLong GetWins()
	{
		return userWins;
	}

	public string GetEmail()
	{
		return userEmail;
	}

	/// <summary>
	/// Reads the preferred tier seeded to 0 in Awake; GetBetByIndex maps it to credits.
	/// </summary>
	public int GetBetIndex()
	{
		return ObscuredPrefs.GetInt("UserBetIndex");
	}

	public void SetBetIndex(int index)
	{
		ObscuredPrefs.SetInt("UserBetIndex", index);
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Sends only when the type changes, passing the same empty name and none email that
	/// SendUserData has as defaults.
	/// </summary>
	public void SetDiceType(string type)
	{
		if (type == diceType)
		{
			return;
		}
		diceType = type;
		SendUserData(false, false, string.Empty, "none");
	}

	/// <summary>
	/// Sends dice type, email, display name, the weekly award flag, the rate reminder flag and
	/// chatter ids in one UPDATE_USER_DATA event. fromProfile sends failures to the profile panel;
	/// getUpdate refetches account data after the reply, whether it failed or not.
	/// </summary>
	public void SendUserData(bool fromProfile = false, bool getUpdate = false, string newName = "", string newEmail = "none")
	{
		GSRequestData chatterIds = new GSRequestData();
		chatterIds.AddNumberList("ids", chatterList);

		new LogEventRequest().SetEventKey("UPDATE_USER_DATA").
			SetEventAttribute("DICE_TYPE", diceType).
			SetEventAttribute("EMAIL", newEmail).
			SetEventAttribute("WEEKLY_AWARD", weeklyWinner != string.Empty ? 1 : 0).
			SetEventAttribute("DISPLAY_NAME", newName).
			SetEventAttribute("RATE_REMINDER", _rateReminderShowed ? 1 : 0).
			SetEventAttribute("CHATTER", chatterIds).Send((response) =>
		{
			// Cleared on any reply, so WEEKLY_AWARD is sent as 1 only until the first reply
			// arrives.
			weeklyWinner = string.Empty;
			if (response.HasErrors)
			{
				Debug.LogError("Error update user data: " + response.Errors.JSON);
				if (fromProfile == true)
				{
					UIMessageBoxController.instance.profile.OnApplyFailed(0);
				}
			}
			else
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("success");
					if (data != null)
					{
						// Only EMAIL TAKEN maps to failure code 1; a reply without a success block
						// maps to 0.
						if (fromProfile && data.ContainsKey("EMAIL") && data.GetString("EMAIL") == "TAKEN")
						{
							UIMessageBoxController.instance.profile.OnApplyFailed(1);
						}
						else
						{

						}
					}
					else
					{
						if (fromProfile == true)
						{
							UIMessageBoxController.instance.profile.OnApplyFailed(0);
						}
					}
				}
			}

			if (getUpdate)
			{
				GetUserData(true);
			}
		});
	}
	
	/// <summary>
	/// Updates email and owner name locally first, so the UI shows them before the server replies.
	/// </summary>
	public void SetUserData(string displayName, string email, bool fromProfile, bool getUpdate)
	{
		userEmail = email;
		owner.name = displayName;

		SendUserData(fromProfile, getUpdate, displayName, email);
	}

	/// <summary>
	/// Chat is only sent in non-fast matches, addressed by the opponent id from the last player
	/// data.
	/// </summary>
	public void SendMessageToOpponent(int id)
	{
		if (IsFastMatch() == false)
		{
			GSRequestData messageData = new GSRequestData();
			messageData.AddNumber("id", id);
			new LogEventRequest().SetEventKey("CHAT_WITH_OPPONENT").SetEventAttribute("OPPONENT_ID", opponent.id).SetEventAttribute("MESSAGE", messageData).Send((response) => { });
		}
	}

	/// <summary>
	/// Any error ends the match as lost connection, and a matchNotFound reply ends it with the
	/// server's reason. Otherwise nothing changes, and Update re-arms the 90 s watchdog on the next
	/// frame if the move still belongs to the opponent.
	/// </summary>
	public void CheckOpponentConnection()
	{
		new LogEventRequest().SetEventKey("CHECK_OPPONENT_CONNECTION").SetEventAttribute("MATCH_ID", matchId).Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.LogError("Error check opponent connection state: " + response.Errors.JSON);
				MatchDisconnect(null);
			}
			else
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("matchNotFound");
					if (data != null)
					{
						MatchDisconnect(data);
					}
				}
			}
		});
	}

	/// <summary>
	/// Compares the account balance with the credits of the saved bet tier; for example 20 credits
	/// at tier 1, a 25 bet, gives false.
	/// </summary>
	public bool IsHaveMoneyForMatch()
	{
		if (userCredits < GetBet())
		{
			return false;
		}
		return true;
	}

	public int GetBet()
	{
		return GetBetByIndex(GetBetIndex());
	}

	/// <summary>
	/// Tiers 0, 1 and 2 map to 5, 25 and 50 credits; any other index falls back to 5.
	/// </summary>
	public int GetBetByIndex(ObscuredInt index)
	{
		if (index == 0)
		{
			return 5;
		}
		if (index == 1)
		{
			return 25;
		}
		if (index == 2)
		{
			return 50;
		}
		return 5;
	}

	public int GetMatchBetIndex()
	{
		return (int)matchBetIndex;
	}

	public string GetDiceType()
	{
		return diceType;
	}

	/// <summary>
	/// Without rethrow choices every flag is false, so a RethrowDice resend from here keeps all
	/// five dice.
	/// </summary>
	private void ValidateRoundState()
	{
		ValidateRoundState(false, false, false, false, false);
	}

	private void ValidateRoundState(bool rethrow1, bool rethrow2, bool rethrow3, bool rethrow4, bool rethrow5)
	{
		SynchronizePlayersState(rethrow1, rethrow2, rethrow3, rethrow4, rethrow5);
	}
/*
No match = 0,
Wait for throw = 1,
Throw now = 2,
Wait for rethrow = 3,
Rethrow now = 4,
Round timeout = 5,
Rethrow pressed. equal 6
Wait for throw pressed. equal 7

*/
	private void SynchronizePlayersState(bool rethrow1, bool rethrow2, bool rethrow3, bool rethrow4, bool rethrow5)
	{
		if (LevelController.instance == null)
		{
			return;
		}
		// owner.state is the server's view from the last player data, playerLocalState the step
		// this client last sent. A pair where the server still shows the earlier step means the
		// request did not land, so it is resent: server 1 with local 2 repeats ThrowDice, server 3
		// with local 4 repeats RethrowDice with the same flags. Five resends are allowed before
		// the match is abandoned.
		int state = owner.state;
		// Pairs handled by UpdatePlayerState: server 0 with local 1, 2 with 3, 4 with 5, and 5
		// with 6 or 7.
		if ((state == 0 && playerLocalState == 1)
		    || (state == 2 && playerLocalState == 3)
		    || (state == 4 && playerLocalState == 5)
			|| state == 5 && playerLocalState == 6
			|| state == 5 && playerLocalState == 7)
		{
			if (requestDataAttempt < 5)
			{
				requestDataAttempt++;
				UpdatePlayerState(playerLocalState);
			}
			else
			{
				ValidateRoundStateFailed();
			}
		}
		else if (state == 1 && playerLocalState == 2)
		{
			if (requestDataAttempt < 5)
			{
				requestDataAttempt++;
				ThrowDice();
			}
			else
			{
				ValidateRoundStateFailed();
			}
		}
		else if (state == 3 && playerLocalState == 4)
		{
			if (requestDataAttempt < 5)
			{
				requestDataAttempt++;
				RethrowDice(rethrow1, rethrow2, rethrow3, rethrow4, rethrow5);
			}
			else
			{
				ValidateRoundStateFailed();
			}
		}
	}

	/// <summary>
	/// Gives up on the match: in a level it exits with LOSS_CONNECTION, in the menu it drops the
	/// pending match and closes the current box.
	/// </summary>
	private void ValidateRoundStateFailed()
	{
		requestDataAttempt = 0;
		if (LevelController.instance != null)
		{
			GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.LOSS_CONNECTION);
			LevelController.instance.ExitToMenu();
		}
		else if (MainMenu.instance != null)
		{
			ClearMatchData();
			UIMessageBoxController.instance.FadeOutCurrentMessageBox();
		}
	}

	/// <summary>
	/// Listeners for the three reopen events given to message boxes, each showing its screen
	/// through UIMessageBoxController.
	/// </summary>
	private void ShowSignUpInstanly()
	{
		UIMessageBoxController.instance.ShowSignUp();
	}
	
	private void ShowWelcomeInstanly()
	{
		UIMessageBoxController.instance.ShowWelcome();
	}
	
	private void ShowLoginInstanly()
	{
		UIMessageBoxController.instance.ShowLogin();
	}

	/// <summary>
	/// Loads the store list once: returns early when goods are already present or a request is in
	/// flight, so after a failed load a later call sends it again.
	/// </summary>
	public void LoadVirtualGoods()
	{
		if (virtualGoods.Count > 0 || loadItemsRequest)
		{
			return;
		}
		virtualGoods.Clear();
		loadItemsRequest = true;
		new ListVirtualGoodsRequest().Send((response) =>
		{
			loadItemsRequest = false;
			if (response.HasErrors)
			{
				if (MainMenu.instance != null)
				{
					MainMenu.instance.magazine.OnLoadVirtualGoodsFailed();
				}
				Debug.LogError("Error loading list of goods: " + response.Errors.JSON);
			}
			else
			{
				if (response.VirtualGoods != null)
				{
					foreach (ListVirtualGoodsResponse._VirtualGood vg in response.VirtualGoods)
					{
						virtualGoods.Add(vg);
					}
					IComparer vgc = new VGComparer();
					virtualGoods.Sort(vgc);
					if (MainMenu.instance != null)
					{
						MainMenu.instance.magazine.OnUpdateVirtualGoods();
					}
				}
				else
				{
					Debug.LogError("Error loading list of goods!");
				}
			}
		});
	}

	/// <summary>
	/// Orders goods by PsnStoreProductId read as an integer; goods without one get 99999 and sort
	/// last. For example ids 3, empty and 1 sort as 1, 3, empty. Convert.ToInt32 throws for a
	/// non-numeric id.
	/// </summary>
	public class VGComparer : IComparer
	{
		public VGComparer()
		{
		}
		
		int IComparer.Compare(object obj1, object obj2)
		{
			string code1 = ((ListVirtualGoodsResponse._VirtualGood)obj1).PsnStoreProductId;
			string code2 = ((ListVirtualGoodsResponse._VirtualGood)obj2).PsnStoreProductId;
			int v1 = 99999;
			int v2 = 99999;
			if (string.IsNullOrEmpty(code1) == false)
			{
				v1 = System.Convert.ToInt32(code1);
			}
			if (string.IsNullOrEmpty(code2) == false)
			{
				v2 = System.Convert.ToInt32(code2);
			}
			if (v1 > v2)
			{
				return 1;
			}
			if (v1 < v2)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}
	}
	
	public bool IsGoodsLoaded()
	{
		return virtualGoods.Count > 0;
	}
	
	public ArrayList GetVirtualGoods()
	{
		return virtualGoods;
	}

	/// <summary>
	/// Linear search by ShortCode; returns null when the code is not in the loaded list.
	/// </summary>
	public ListVirtualGoodsResponse._VirtualGood GetVirtualGoodsByCode(string code)
	{
		foreach (ListVirtualGoodsResponse._VirtualGood vg in virtualGoods)
		{
			if (vg.ShortCode == code)
			{
				return vg;
			}
		}
		return null;
	}

	/// <summary>
	/// Buys one unit paid in currency type 1. The reply handler reports to MainMenu.instance
	/// directly, so it expects the menu to exist when the reply arrives.
	/// </summary>
	public void BuyVirtualGoods(string shortCode)
	{
		new BuyVirtualGoodsRequest().
			SetShortCode(shortCode).SetCurrencyType(1).SetQuantity(1).Send((response) =>
		                                                                   {
			if (response.HasErrors)
			{
				GSData errors = response.Errors;
				MainMenu.instance.SendMessageToPanel("BuyFailed");
				if (!IsShowTimeoutError(response.Errors, null))
				{
					// Only INSUFFICIENT_FUNDS on currency1 opens the out-of-money box; other
					// errors show the generic buy failure.
					if (errors.ContainsKey("currency1") && errors.GetString("currency1") == "INSUFFICIENT_FUNDS")
					{
						UIMessageBoxController.instance.ShowOutOfMoney(LocalizationController.GetText("NotEnoughMoneyToBuy.MessageBox.Message"));
					}
					else
					{
						Debug.LogError("Error buying the goods: " + response.Errors.JSON);
						UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("BuyFailed"));
					}
				}
			}
			else
			{
				FinishBuyingOfVirtualGoods(response, false);
			}
		});
	}
	
	/// <summary>
	/// Rebuilds userItems from every key of the goods data, each short code mapped to its count, 0
	/// when not a number; null data leaves it empty.
	/// </summary>
	public void ReadUserGoods(GSData data)
	{
		userItems.Clear();
		if (data == null)
		{
			return;
		}
		foreach(string shortCode in data.BaseData.Keys)
		{
			userItems.Add(shortCode, GetLongData(data.GetLong(shortCode)));
		}
	}

	public bool IsUserHaveItem(string code)
	{
		return userItems.ContainsKey(code);
	}

	public Dictionary<string, long> GetUserItems()
	{
		return userItems;
	}
	
	/// <summary>
	/// Unpacks a store receipt: its Payload string is JSON again, holding the purchase json and
	/// signature that are sent for Google Play verification. A productId containing credits counts
	/// as a currency pack, so no item is recorded afterwards. An unparseable receipt shows error
	/// -2; a failed verification without a verificationError shows -1.
	/// </summary>
	public void BuyRealGoods(string receipt, string productId)
	{
		bool buyCurrency = productId.Contains("credits");

		Dictionary<string, object> parsedReceipt = (Dictionary<string, object>)GAMiniJSON.Json.Deserialize(receipt);
		if (parsedReceipt == null)
		{
			Debug.LogError("INVALID DATA!");
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), string.Format("{0}: {1}", LocalizationController.GetText("BuyError"), -2));
			return;
		}
		
		string payload = (string)parsedReceipt["Payload"];
		Dictionary<string, object> parsedPayload = (Dictionary<string, object>)GAMiniJSON.Json.Deserialize(payload);
		string purchaseData = (string)parsedPayload["json"];
		string signature = (string)parsedPayload["signature"];
		new GooglePlayBuyGoodsRequest().
			SetSignature(signature).
				SetSignedData(purchaseData).
				Send((response) =>
			{
				if (response.HasErrors)
				{
					string verificationError = "-1";
					GSData errors = response.Errors;
					Debug.LogError("Error buying of real goods: " + response.Errors.JSON);
					if (!IsShowTimeoutError(errors, null))
					{
						if (errors.ContainsKey("verificationError"))
						{
							verificationError = errors.GetString("verificationError");
						}
						UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), string.Format("{0}: {1}", LocalizationController.GetText("BuyError"), verificationError));
					}
				}
				else
				{
					GameController.instance.SendMetric("Buying", "BuyingSuccess", productId);
					FinishBuyingOfVirtualGoods(response, buyCurrency);
				}
			});
	}

	/// <summary>
	/// Takes the new balance when the reply carries one. For items, each bought short code is added
	/// with count 1 and made the dice type, which also sends UPDATE_USER_DATA; Dictionary.Add
	/// throws for a short code already present. Currency packs only close the current box.
	/// </summary>
	private void FinishBuyingOfVirtualGoods(BuyVirtualGoodResponse response, bool buyCurrency)
	{
		if (response.ScriptData.ContainsKey("balance"))
		{
			userCredits = GetLongData(response.ScriptData.GetLong("balance"));
		}
		if (buyCurrency == false)
		{
			if (response.BoughtItems != null)
			{
				foreach (BuyVirtualGoodResponse._Boughtitem vg in response.BoughtItems)
				{
					userItems.Add(vg.ShortCode, 1);
					MainMenu.instance.magazine.ReloadItems();
					instance.SetDiceType(vg.ShortCode);
					MainMenu.instance.SendMessageToPanel("BuySuccess", vg.ShortCode);
				}
			}
			else
			{
				MainMenu.instance.SendMessageToPanel("BuyFailed");
			}
		}
		else
		{
			UIMessageBoxController.instance.FadeOutCurrentMessageBox();
		}
	}

	/// <summary>
	/// Claims a video reward and copies back whichever of credits, videoRewardCount and
	/// videoMaxRewardCount the success block holds. The bank panel and main menu are refreshed
	/// after every reply, error or not.
	/// </summary>
	public void VideoReward()
	{
		new LogEventRequest().SetEventKey("VIDEO_REWARD").Send((response) =>
		{
			if (response.HasErrors)
			{
				IsShowTimeoutError(response.Errors, null);
				Debug.LogError("Error update user data: " + response.Errors.JSON);
			}
			else
			{
				if (response.ScriptData != null)
				{
					GSData data = response.ScriptData.GetGSData("success");
					if (data != null)
					{
						if (data.ContainsKey("credits"))
						{
							userCredits = GetLongData(data.GetLong("credits"));
						}
						if (data.ContainsKey("videoRewardCount"))
						{
							userVideoRewardCount = GetLongData(data.GetLong("videoRewardCount"));
						}
						if (data.ContainsKey("videoMaxRewardCount"))
						{
							userMaxVideoRewardCount = GetLongData(data.GetLong("videoMaxRewardCount"));
						}
					}
				}
			}
			UIMessageBoxController.instance.bank.VideoRewardFinished();
			MainMenu.instance.mainMenu.UpdateUI();
		});
	}

	/// <summary>
	/// A limit of 0 means unlimited; count 3 with limit 5 allows another reward, count 5 with limit
	/// 5 does not.
	/// </summary>
	public bool IsAllowVideoReward()
	{
		return userMaxVideoRewardCount == 0 || userVideoRewardCount < userMaxVideoRewardCount;
	}
	
	/// <summary>
	/// Rescales to an AVATAR_SIZE square and uploads nothing if rescaling throws. Otherwise it asks
	/// GameSparks for an upload URL and posts the file there; ImageUploaded later receives the
	/// upload id.
	/// </summary>
	public void UploadAvatar(Texture2D avatar, string userId)
	{
		bool success = true;
		try
		{
			avatar = Utils.RescaleTexture(avatar, Utils.AVATAR_SIZE, Utils.AVATAR_SIZE);
		}
		catch (System.Exception s)
		{
			success = false;
			Debug.LogError("Error loading a image! " + s.Message);
		}
		if (success)
		{
			new GetUploadUrlRequest().Send((response) =>
			                               {
				StartCoroutine(UploadAFile(avatar, userId, response.Url));
			});
		}
	}

	/// <summary>
	/// Waits for the end of the frame, encodes the texture to JPG and posts it as file
	/// av_&lt;userId&gt;.jpg alongside an avatar field. Upload errors are only logged.
	/// </summary>
	public IEnumerator UploadAFile(Texture2D avatar, string userId, string uploadUrl)
	{
		yield return new WaitForEndOfFrame();
		
		byte[] bytes = avatar.EncodeToJPG();
		
		WWWForm form = new WWWForm();
		form.AddField("avatar", "image");
		form.AddBinaryData("file", bytes, string.Format("av_{0}.jpg", userId), "image/jpg");
		
		WWW w = new WWW(uploadUrl, form);
		yield return w;
		if (w.error != null)
		{
			Debug.LogError(w.error);
		}
	}
	
	public void ImageUploaded(GSMessage message)
	{
		// Stores the id even when signed out; only a signed-in user sends UPDATE_AVATAR, and a
		// success reply starts an avatar load when the owner has no texture.
		owner.avatarImageId = message.BaseData.GetString("uploadId");
		// once the file has been successfully uploaded
		// send a custom message to apply the file id to this user profile
		if (IsAuthorized() == true)
		{
			new LogEventRequest().SetEventKey("UPDATE_AVATAR").SetEventAttribute("IMAGE_ID", owner.avatarImageId).Send((response) =>
			{
				if (response.HasErrors)
				{
					Debug.LogError("Error update avatar: " + response.Errors.JSON);
				}
				else
				{
					if (response.ScriptData != null)
					{
						GSData data = response.ScriptData.GetGSData("success");
						if (data != null)
						{
							if (owner.avatar == null)
							{
								owner.LoadAvatar();
							}
						}
						else
						{
						}
					}
				}
			});
		}
	}

	/// <summary>
	/// Returns true when the error block has error equal to timeout in any letter case, for example
	/// TIMEOUT. The connection-lost box is then shown when a message box controller exists, with
	/// showEvent as its reopen action, and callers skip their own message; null means nothing to
	/// reopen.
	/// </summary>
	private bool IsShowTimeoutError(GSData data, UnityEvent showEvent)
	{
		if (data.ContainsKey("error") && data.GetString("error").ToLower() == "timeout")
		{
			if (UIMessageBoxController.instance != null)
			{
				UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), LocalizationController.GetText("ConnectionLost")+ " " + LocalizationController.GetText("NoInternetDesc"), showEvent);
			}
			return true;
		}
		return false;
	}

	public bool IsUserBlocked()
	{
		return userBlocked;
	}

	/// <summary>
	/// Settings are read from ObscuredPrefs on each call, and setters save at once; Awake seeds the
	/// keys with defaults.
	/// </summary>
	public float GetSoundVolume()
	{
		return ObscuredPrefs.GetFloat("UserSoundVolume");
	}
	
	public void SetSoundVolume(float value)
	{
		ObscuredPrefs.SetFloat("UserSoundVolume", value);
		ObscuredPrefs.Save();
	}
	
	public float GetMusicVolume()
	{
		return ObscuredPrefs.GetFloat("UserMusicVolume");
	}
	
	public void SetMusicVolume(float value)
	{
		ObscuredPrefs.SetFloat("UserMusicVolume", value);
		ObscuredPrefs.Save();
	}

	public bool IsHighDetails()
	{
		return ObscuredPrefs.GetBool("UserHighDetails");
	}

	public void SetHighDetails(bool value)
	{
		ObscuredPrefs.SetBool("UserHighDetails", value);
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Last round step this client requested, in the numbering listed above
	/// SynchronizePlayersState; ClearMatchData sets it back to 0.
	/// </summary>
	private ObscuredInt playerLocalState = 0;

	public ObscuredInt GetLocalPlayerState()
	{
		return playerLocalState;
	}

	private void FillChatterList()
	{
		// A null list from the server is replaced by the default ids 1, 2, 3, 4 and 12.
		if (chatterList == null)
		{
			chatterList = new List<int>();
			chatterList.Add(1);
			chatterList.Add(2);
			chatterList.Add(3);
			chatterList.Add(4);
			chatterList.Add(12);
		}
	}

	public List<int> GetChatterList()
	{
		return chatterList;
	}

	/// <summary>
	/// Removing first keeps each id once and moves it to the end; adding 2 to 1,2,3 gives 1,3,2.
	/// </summary>
	public void AddToChatterList(int id)
	{
		chatterList.Remove(id);
		chatterList.Add(id);
	}

	public void RemoveFromChatterList(int id)
	{
		chatterList.Remove(id);
	}

	public bool IsSelectedChatterWord(int id)
	{
		return chatterList.Contains(id);
	}
}
