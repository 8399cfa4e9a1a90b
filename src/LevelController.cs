/*
 * Runs one two-player dice match scene. Awake and Start set up the HUD, an optional Bullet physics
 * world for the table, and one Player per side. A round is a state machine: it compares the shared
 * owner and opponent state values on User.instance with the local dataState, and UpdateMatchState
 * picks the help text, buttons, camera zoom and next request at each step. Update polls three
 * deadlines (showResultWaitTime, moveTime, fastRethrowWaitTime); throws start in
 * PlayOwnerThrowDices or PlayOpponentThrowDices and return through ThrowFinished. In fast matches
 * the opponent's chat lines are scheduled locally by random timers.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BulletSharp;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelController : MonoBehaviour
{
	public UITransition menuBackgroundImage;
	public Transform motionCamera;
	public Transform player1DiceSpawner;
	public Transform player2DiceSpawner;
	/// <summary>
	/// Indexed by dice type code. SpawnDiceWithType falls back to index 0 for out-of-range types,
	/// and type 9 takes its prefab from coloredDicePrefab instead.
	/// </summary>
	public Transform[] dicePrefab;
	public Transform playerPrefab;
	public Transform[] coloredDicePrefab;
	/// <summary>
	/// Base point for laid-out dice. GetDiceRelaxPosByIndex steps 0.14 along z per index: negative
	/// for the owner, positive for the opponent.
	/// </summary>
	public Transform ownerDiceRelaxPos;
	public Transform opponentDiceRelaxPos;
	public UIImageMask player1Avatar;
	public UIImageMask player2Avatar;
	public Text player1Name;
	public Text player2Name;
	public Text player1Score;
	public Text player2Score;
	public Image player1Win1;
	public Image player1Win2;
	public Image player2Win1;
	public Image player2Win2;
	public UIChatWindowController player1ChatControl;
	public UIChatWindowController player2ChatControl;
	public Text playerHelp;
	public Text fpsText;
	public Button buttonNext;
	public Button buttonThrow;
	public Sprite winFull;
	public Sprite winEmpty;
	public Material bulletRenderMaterial;
	/// <summary>
	/// The five shuffle arrays are picked by how many dice are shuffled, from 1 to 5.
	/// PlaySound_Shuffle plays a random clip from the matching array.
	/// </summary>
	public AudioClip[] shuffle1SoundsArray;
	public AudioClip[] shuffle2SoundsArray;
	public AudioClip[] shuffle3SoundsArray;
	public AudioClip[] shuffle4SoundsArray;
	public AudioClip[] shuffle5SoundsArray;
	public AudioClip throwSound;
	public AudioClip[] DiceSelectSoundsArray;
	public AudioClip[] rollSoundsArray;
	public AudioClip DefeatMessageSound;
	public AudioClip VictoryMessageSound;
	public AudioClip[] ChatMessageSoundsArray;
	public Button buttonExitToMenu;

	/// <summary>
	/// When false, PlaySound_Shuffle plays nothing at all.
	/// </summary>
	public bool bPlayShuffleSound = true;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy. iTween callbacks are routed to this instance's
	/// GameObject.
	/// </summary>
	public static LevelController instance = null;

	private DiceTable diceTable;
	/// <summary>
	/// GetDiceCount returns this value, but OnRethrowZoomOut reads dice 0 to 4 by index, so a
	/// player needs at least five dice.
	/// </summary>
	private int diceCount = 5;
	/// <summary>
	/// Index 0 is the owner and index 1 is the opponent, because Awake creates them in that order.
	/// Many methods index these two directly.
	/// </summary>
	private List<Player> players = new List<Player>();
	/// <summary>
	/// Smoothed frame time: an exponential moving average with factor 0.1, updated only while the
	/// FPS display is enabled.
	/// </summary>
	private float fpsDeltaTime;
	private Vector3 camStartPos = Vector3.zero;
	private bool cameraZoomed = false;
	/// <summary>
	/// Zero means no pending wait. Otherwise it holds a Time.time deadline, after which Update
	/// plays any queued opponent throw and re-runs UpdateMatchState.
	/// </summary>
	private float showResultWaitTime = 0;
	private bool showPlayer2Throw;
	private bool showPlayer2ThrowEnd;
	/// <summary>
	/// Local round progress. 0 means the first throw is not yet requested and 1 means it is
	/// requested. OnThrowDice copies owner.state into it (2 or 3). OnSkip sets 3, 4 marks the
	/// result box as shown, and 5 or 6 wait for the opponent to restart or continue.
	/// </summary>
	private int dataState;
	private SimpleShadow diceShadows;
	private bool touchPressed;
	/// <summary>
	/// True only while the owner is choosing dice to rethrow. It is cleared on every path that
	/// leaves that step.
	/// </summary>
	private ObscuredBool showRethrow = false;
	private Vector3 camZoomedPos = new Vector3(-1.106f, -1.269f, -5.547f);
	private Color greyColor = new Color(200.0f / 255.0f, 200.0f / 255.0f, 200.0f / 255.0f, 1.0f);
	/// <summary>
	/// Deadline of the owner's 35-second turn timer. Zero disables it, and OnThrowDice and OnSkip
	/// reset it to zero.
	/// </summary>
	private ObscuredFloat moveTime = 0.0f;
	private float fastRethrowWaitTime = 0.0f;
	/// <summary>
	/// A "Used" flag set to true stops that scripted fast-match chat line from being scheduled.
	/// FastInitDictionary and FastResetWordsEvents roll these flags at random.
	/// </summary>
	private bool fastfirstHelloWordUsed = false;
	private bool fastHelloWordUsed = false;
	private bool fastThreatWordUsed = false;
	private bool fastThreatWordSended = false;
	private bool fastResultReactionWordUsed = false;
	/// <summary>
	/// Chat message ids passed to ShowChatterMessage, grouped by the kind of reaction they give.
	/// </summary>
	private int[] helloWords;
	private int[] threatWords;
	private int[] goodResultReactionWords;
	private int[] badResultReactionWords;
	/// <summary>
	/// Bullet objects exist only when EasyPhysics is off. DeletePhysics disposes them.
	/// </summary>
	private List<CollisionShape> collisionShapes;
	private DefaultCollisionConfiguration collisionConf;
	private CollisionDispatcher dispatcher;
	private DbvtBroadphase broadphase;
	private DiscreteDynamicsWorld world;
	private RigidBody groundRigidBody;
	/// <summary>
	/// Once true, it stays true in this class, and most public entry points then return
	/// immediately.
	/// </summary>
	private bool matchEnded = false;
	private bool playerRestartMatch = false;
	/// <summary>
	/// Blocks tagged "Block" are hidden in Awake, but InitPhysics still builds an invisible static
	/// box collider from each one's transform.
	/// </summary>
	private GameObject[] blocks;
	private AudioSource audio;
	private float soundVolume = 1.0f;
	/// <summary>
	/// Non-zero while the menu background still covers the table. Update fades it out once this
	/// time has passed and the table texture has loaded. ExitToMenu uses zero to know the fade has
	/// finished.
	/// </summary>
	private float menuBackgroundFadeOutTime = 0.0f;
	private TableTextureLoader tableTexture;

	void Awake()
	{
		GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.NONE);
		instance = this;
		diceShadows = GetComponent<SimpleShadow>();
		tableTexture = FindObjectOfType<TableTextureLoader>();

		buttonExitToMenu.gameObject.SetActive(false);
		fpsText.gameObject.SetActive(GameController.instance.showFps);

		// Runs before any chat can happen, because IsHelloWord and the random picks index these
		// arrays.
		FastInitDictionary();

		menuBackgroundImage.Init();
		menuBackgroundImage.Fade(1.0f);
		menuBackgroundImage.gameObject.SetActive(true);
		// The cover image stays up for at least 2 seconds; Update then also waits for the table
		// texture before fading it out.
		menuBackgroundFadeOutTime = Time.time + 2.0f;

		// Turns off Unity shadows on every MeshRenderer present at this point. Renderers created
		// later are not changed by this loop.
		MeshRenderer[] renderers = FindObjectsOfType<MeshRenderer>();
		foreach(var renderer in renderers)
		{
			renderer.receiveShadows = false;
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}

		// Must run before InitPhysics, which reads this array to build one collider per block.
		blocks = GameObject.FindGameObjectsWithTag("Block");
		for (int i = 0; i < blocks.Length; ++i)
		{
			blocks[i].SetActive(false);
		}

		if(!GameController.instance.EasyPhysics)
			InitPhysics();

		diceShadows.InitLists();

		// The order of creation fixes players[0] as the owner and players[1] as the opponent.
		Player player1 = CreatePlayer(true);
		Player player2 = CreatePlayer(false);
		UpdatePlayerScore(true, 0, string.Empty);
		UpdatePlayerScore(false, 0, string.Empty);

		audio = GetComponent<AudioSource>();
		soundVolume = User.instance.GetSoundVolume();

		GameController.instance.SendMetric("Match", "MatchStart", string.Format("{0}", User.instance.GetMatchBetIndex()));
	}

	// Use this for initialization
	void Start()
	{
		// Captured before any zoom. ZoomOut always moves the camera rig back to this position.
		camStartPos = motionCamera.transform.position;
		buttonNext.gameObject.SetActive(false);
		buttonThrow.gameObject.SetActive(false);
		player1Name.text = User.instance.owner.name;
		player2Name.text = User.instance.opponent.name;
		if (player1ChatControl != null)
			player1ChatControl.QuickHide();
		if (player2ChatControl != null) 
			player2ChatControl.QuickHide(); 

		// If the opponent left while the scene was loading, the match ends at once with the
		// opponent-disconnected reason.
		if (User.instance.opponent.disconnected)
		{
			GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.OPPONENT_DISCONNECTED);
			ExitToMenu();
		} else 
		{
			// The owner enters state 1 if it is their move, or if they are still at 0 while the
			// opponent has already moved past 0.
			if (User.instance.IsMyMove())
				User.instance.UpdatePlayerState(1);
			else if (User.instance.GetLocalPlayerState() == 0 && User.instance.opponent.state > 0)
				User.instance.UpdatePlayerState(1);
		}
		UpdateMatchState();
		UpdatePlayerAvatar(User.instance.owner);
		UpdatePlayerAvatar(User.instance.opponent);
	}

	void OnDestroy()
	{
		// Assumes both players exist. DeletePhysics does nothing when EasyPhysics is on.
		players[0].Unload();
		players[1].Unload();
		DeletePhysics();
		instance = null;
	}

	public void UpdateMatchState()
	{
		// Help text is picked in priority order: syncing while either side records or sits at
		// state 0, then waiting when the owner is at 6 or more, or at 1 while the opponent is at 5
		// or more. Only after that come the owner's own steps.
		if(matchEnded)return;

		bool isMyMove = User.instance.IsMyMove();
		HidePlayerHelp();
		buttonThrow.gameObject.SetActive(false);

		if (showResultWaitTime == 0.0f)
		{
			if (players[0].IsRecord() || players[1].IsRecord())
			{
				SetPlayerHelp(LocalizationController.GetText("Round.Help.SyncPlayers"), false);
			} else if ((User.instance.opponent.state == 0) || (User.instance.owner.state == 0)) 
			{
				SetPlayerHelp(LocalizationController.GetText("Round.Help.SyncPlayers"), false);
			} else if (User.instance.owner.state >= 6) 
			{
				SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
			} else if ((User.instance.owner.state == 1) && (User.instance.opponent.state >= 5))
			{
				SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
			} else if (isMyMove)
			{
				// The three owner steps are separate ifs, not else-ifs. Each one requires the
				// dataState left by the step before it (0, then 1, then 2), so a step runs once
				// per round rather than on every call.
				if ((User.instance.owner.state == 1) && (dataState == 0))
				{
					if (players[1].IsReplay())
					{
						SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
					}
					else
					{
						SetPlayerHelp(LocalizationController.GetText("Round.Help.SyncPlayers"), false);
					}
					// The restart flag lasts only until the new round requests its first throw.
					playerRestartMatch = false;
					dataState = 1;
					User.instance.ThrowDice();
					showRethrow = false;
				}

				if (User.instance.owner.state == 2 && (dataState == 1))
				{
					showRethrow = false;
					if (players[1].IsReplay())
					{
						SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
					}
					else
					{
						// Update auto-throws when this deadline passes, and it shows a countdown
						// during the final 5 seconds.
						moveTime = Time.time + 35.0f;
						SetPlayerHelp(LocalizationController.GetText("Round.Help.YourTurn"), true);
						buttonThrow.gameObject.SetActive(true);
						buttonNext.gameObject.SetActive(false);
						players[0].ShowDices(false);
						players[1].ShowDices(false);
					}
				}

				if ((User.instance.owner.state == 3) && (dataState == 2))
				{
					if (players[1].IsReplay())
					{
						SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
					}
					else
					{
						moveTime = Time.time + 35.0f;
						players[0].ShowDices(false);
						players[1].ShowDices(false);
						buttonNext.gameObject.SetActive(true);
						buttonThrow.gameObject.SetActive(false);
						SetPlayerHelp(LocalizationController.GetText("Round.Help.Rethrow"), true);
						cameraZoomed = true;
						// Moves the camera rig to the zoomed view over 1.4 s so the owner can pick
						// dice. OnZoomIn is called when the move completes.
						iTween.MoveTo(motionCamera.parent.gameObject, iTween.Hash("x", camZoomedPos.x, "y", camZoomedPos.y, "z", camZoomedPos.z, "time", 1.4f, "oncompletetarget", instance.gameObject, "oncomplete", "OnZoomIn", "easeType", "easeInOutQuad"));
						showRethrow = true;
					}
				}
			} else {
				showRethrow = false;
				SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
			}
		} else {
			// While a wait is pending, only the waiting message is shown. It appears only when it
			// is not the owner's move, when the opponent is replaying, or when an opponent throw
			// is queued.
			if (!isMyMove || players[1].IsReplay() || showPlayer2Throw)
				SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
		}
	}

	public void UpdateThrowButton()
	{
		// Exactly one of Throw and Next is visible: Throw when any owner die is selected, Next
		// otherwise.
		bool hasSelected = players[0].IsDiceSelected();
		buttonThrow.gameObject.SetActive(hasSelected);
		buttonNext.gameObject.SetActive(!hasSelected);
	}

	public void UpdateOpponentUI()
	{
		player2Name.text = User.instance.opponent.name;
	}

	private void ShowResultMessageBox()
	{
		if(matchEnded)return;

		HidePlayerHelp();
		string result = LocalizationController.GetText("Round.Draw");
		string resultText = LocalizationController.GetText("MatchWin");
		// The round result becomes a match result once either side reaches 2 wins. Round and match
		// wording is chosen by comparing scores; equal scores keep the draw text.
		bool isMatch = (User.instance.opponent.win >= 2) || (User.instance.owner.win >= 2);

		if (User.instance.opponent.score > User.instance.owner.score)
		{
			result = isMatch ? LocalizationController.GetText("Match.Loss") : LocalizationController.GetText("Round.Loss");
			resultText = LocalizationController.GetText("MatchLose");
		} else if (User.instance.opponent.score < User.instance.owner.score)
		{
			result = isMatch ? LocalizationController.GetText("Match.Win") : LocalizationController.GetText("Round.Win");
		}

		if (isMatch)
		{
			GameController.instance.SendMetric("Match", "MatchResult", string.Format("{0}", User.instance.BetMultiplier));
			// A multiplier of 5 shows only the pool. Otherwise the box offers another match at bet
			// times (multiplier plus one); for example, a bet of 100 with multiplier 2 shows 300.
			if (User.instance.BetMultiplier == 5)
			{
				result = string.Format("{0}\n{1}: {2} {3}", result, LocalizationController.GetText("Match.Pool"), User.instance.MatchPool, LocalizationController.GetText("Cr"));
				UIMessageBoxController.instance.finalMatchResult.exitButtonText.text = User.instance.owner.win == 2 ? LocalizationController.GetText("Take") : LocalizationController.GetText("Exit");
				UIMessageBoxController.instance.ShowFinalMatchResult(resultText, result);
			}
			else
			{
				// After the credit balance, the currency word is left out for English and added
				// for other languages.
				string currencyOmitText = (LocalizationController.GetLanguage() == LocalizationController.ENGLISH) ? string.Empty : LocalizationController.GetText("Cr");
				string additionalText = string.Format(LocalizationController.GetText("Match.AnotherMatch"), User.instance.GetBetByIndex(User.instance.GetMatchBetIndex()) * (User.instance.BetMultiplier + 1), LocalizationController.GetText("Cr"));
				result = string.Format("{0} {1}\n\n{2}: {3} {4}\n{5}: {6} {7}", result, additionalText, LocalizationController.GetText("Match.Pool"), User.instance.MatchPool, LocalizationController.GetText("Cr"), LocalizationController.GetText("Match.UserCredits"), User.instance.GetOwnerCredits(), currencyOmitText);
				UIMessageBoxController.instance.matchResult.exitButtonText.text =  User.instance.owner.win == 2 ? LocalizationController.GetText("Take") : LocalizationController.GetText("Exit");
				UIMessageBoxController.instance.ShowMatchResult(resultText, result);
			}

			// Equal win counts play the victory sound.
			if (User.instance.opponent.win > User.instance.owner.win)
			{
				PlaySound_MatchResult(false);
			} else {
				PlaySound_MatchResult(true);
			}

		} else
		{
			UIMessageBoxController.instance.ShowRoundResult(result);
		}

		UpdatePlayerWin(true, User.instance.owner.win);
		UpdatePlayerWin(false, User.instance.opponent.win);
	}

	public void RestartMatch()
	{
		if(matchEnded)return;

		if (User.instance.opponent.disconnected)
		{
			GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.OPPONENT_DISCONNECTED);
			ExitToMenu();
			return;
		}
		// Clears scores and both win icons. The side whose move it is announces the restart with
		// state 7. The other side sets dataState 5, and Update later answers with state 7 once the
		// opponent's state goes above 5.
		playerRestartMatch = true;
		UpdatePlayerScore(true, 0, string.Empty);
		UpdatePlayerScore(false, 0, string.Empty);
		UpdatePlayerWin(true, 0);
		UpdatePlayerWin(false, 0);
		if (User.instance.IsMyMove())
		{
			dataState = 0;
			User.instance.UpdatePlayerState(7);
			SetPlayerHelp(LocalizationController.GetText("Round.Help.SyncPlayers"), false);
		} else
		{
			dataState = 5;
			SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
		}
		players[0].ShowDices(false);
		players[1].ShowDices(false);
		FastResetWordsEvents();
	}

	public void ContinueMatch()
	{
		if(matchEnded)return;

		UIMessageBoxController.instance.FadeOutCurrentMessageBox();
		// Same handshake as RestartMatch but with state 6 and dataState 6. The win icons are kept,
		// because only scores are reset here.
		if (User.instance.IsMyMove())
		{
			dataState = 0;
			User.instance.UpdatePlayerState(6);
			SetPlayerHelp(LocalizationController.GetText("Round.Help.SyncPlayers"), false);
		} else
		{
			dataState = 6;
			SetPlayerHelp(LocalizationController.GetText("Round.Help.WaitingForPlayer"), false);
		}
		UpdatePlayerScore(true, 0, string.Empty);
		UpdatePlayerScore(false, 0, string.Empty);
		players[0].ShowDices(false);
		players[1].ShowDices(false);
	}

	public bool IsPlayerRestartMatch()
	{
		return playerRestartMatch;
	}

	public void OpponentThrow(float waitTime)
	{
		// Queues playback of the opponent's throw. Update starts it once Time.time passes the
		// wait.
		showPlayer2Throw = true;
		showResultWaitTime = Time.time + waitTime;
	}

	public void RethrowAfterSkip()
	{
		// After a random 3 to 6 seconds, Update calls User.instance.EndFastMove.
		fastRethrowWaitTime = UnityEngine.Time.time + (UnityEngine.Random.Range(3.0f, 6.0f));
	}

	public void ExitToMenu()
	{
		if(matchEnded)return;

		// Setting this first makes repeat calls do nothing and stops Update's match logic.
		matchEnded = true;
		User.instance.NeedUpdateLeaderboard = true;
		User.instance.MatchExit();
		UIMessageBoxController.instance.HideAll();
		UIMessageBoxController.instance.screenLock.gameObject.SetActive(true);
		menuBackgroundImage.gameObject.SetActive(true);
		// If the cover image has already faded out, it fades back in over 0.6 s before the scene
		// changes. If it is still covering the table, the code returns to the menu immediately.
		if (menuBackgroundFadeOutTime == 0.0f)
		{
			float fadeInTime = 0.6f;
			menuBackgroundImage.FadeIn(fadeInTime);
			StartCoroutine(MainMenuBackgroundFadeIn(fadeInTime));
			if (MusicController.instance)
				MusicController.instance.FadeOutVolume();
		} else
		{
			GameController.instance.BackToMainMenu();
		}
	}

	IEnumerator MainMenuBackgroundFadeIn(float pauseTime)
	{
		yield return new WaitForSeconds(pauseTime);
		GameController.instance.BackToMainMenu();
	}

	void Update()
	{
		if (GameController.instance.showFps)
		{
			// Moves 10% toward the latest frame time. From 0.020 with a 0.030 s frame, it becomes
			// 0.021.
			fpsDeltaTime += (UnityEngine.Time.deltaTime - fpsDeltaTime) * 0.1f;
		}

		// The cover fade and the first scheduling of fast-match chat happen together. The rest of
		// that frame's logic is skipped.
		if (menuBackgroundFadeOutTime != 0.0f && menuBackgroundFadeOutTime < Time.time && tableTexture.IsLoaded())
		{
			FastInitWordsEvents();
			menuBackgroundFadeOutTime = 0.0f;
			menuBackgroundImage.FadeOut(0.6f);
			return;
		}

		if(matchEnded)
			return;

		// Escape opens the exit prompt only when no lock screen or message box is already showing.
		if (Input.GetKey(KeyCode.Escape) && !UILockScreen.instance.IsLocked() && !UIMessageBoxController.instance.IsMessageBoxShowed())
		{
			UIMessageBoxController.instance.ShowMatchExit();
			return;
		}

		if (GameController.instance.showFps)
		{
			fpsText.text = GetFPS();
		}

		bool isMyMove = User.instance.IsMyMove();
		if (showResultWaitTime == 0.0f)
		{
			// The result box opens once both sides have reached state 5 and the owner has finished
			// its rethrow or skip (dataState 3). Setting dataState 4 then silences SetPlayerHelp.
			if ((User.instance.owner.state == 5) && (User.instance.opponent.state >= 5) && (dataState == 3) && players[1].IsReplay() == false)
			{
				dataState = 4;
				ShowResultMessageBox();
			} else if ((User.instance.opponent.state > 5))
			{
				// Second half of the restart and continue handshakes: the waiting side answers
				// with the same state the other side sent.
				if (dataState == 5)
				{
					dataState = 0;
					User.instance.UpdatePlayerState(7);
				} else if (dataState == 6)
				{
					dataState = 0;
					User.instance.UpdatePlayerState(6);
				}
			}
		}

		if (showResultWaitTime != 0.0f && showResultWaitTime < Time.time)
		{
			showResultWaitTime = 0.0f;
			bool isFastMatch = User.instance.IsFastMatch();
			if (showPlayer2Throw)
			{
				showPlayer2Throw = false;
				// A queued opponent throw plays for states 2 and 3. For states 4 and 5 it plays
				// only if the opponent actually rethrew.
				if (User.instance.opponent.state == 2 || User.instance.opponent.state == 3)
				{
					PlayOpponentThrowDices();
				} else if (User.instance.opponent.state == 4 || User.instance.opponent.state == 5)
				{
					if (User.instance.opponent.rethrow == true)
					{
						PlayOpponentThrowDices();
					}
				}
			}
			if (showPlayer2ThrowEnd)
			{
				showPlayer2ThrowEnd = false;
			}
			UpdateMatchState();
		} else if (moveTime != 0.0f && isMyMove)
		{

			// When time runs out, a first throw is made automatically. A rethrow is skipped with
			// no dice selected, so a late owner keeps their current dice.
			if (moveTime < Time.time)
			{
				if (User.instance.owner.state == 2 && dataState == 1)
				{
					OnThrowDice();
				} else if ((User.instance.owner.state == 3) && (dataState == 2))
				{
					players[0].UnSelectAllDices();
					OnSkip();
				}
			} else if ((Time.time + 5.0f) > moveTime)
			{

				if ((User.instance.owner.state == 2))
				{
					// Countdown shown as the whole part of (remaining + 1): 3.4 s left shows 4,
					// and 0.2 s left shows 1.
					SetPlayerHelp(( LocalizationController.GetText("Round.Help.YourTurn") + " (" + (int)Mathf.Abs(moveTime - Time.time + 1f) + " " + LocalizationController.GetText("Seconds") + ")"), true);
				} else
				{
					SetPlayerHelp(( LocalizationController.GetText("Round.Help.Rethrow") + " (" + (int)Mathf.Abs(moveTime - Time.time + 1f) + " " + LocalizationController.GetText("Seconds") + ")"), true);
				}
			}
		}

		if (fastRethrowWaitTime != 0.0f && fastRethrowWaitTime < UnityEngine.Time.time)
		{
			fastRethrowWaitTime = 0.0f;
			User.instance.EndFastMove();
		}
	}

	public void OnLeaveMatch()
	{
		// Leaving counts as a loss only when both sides have started (state 1 or more) and neither
		// has 2 wins yet.
		if (User.instance.owner.state >= 1 && User.instance.opponent.state >= 1 && User.instance.owner.win < 2 && User.instance.opponent.win < 2)
			GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.OWNER_DISCONNECTED_LOSE);
		else
			GameController.instance.SetMatchDisconnectReason(MATCH_DISCONNECT_REASON.NONE);
		ExitToMenu();
	}

	public bool IsShowRethrow()
	{
		return showRethrow;
	}

	void ZoomOut(bool rethrow)
	{
		// On the rethrow path, the rethrow is sent only once the camera is back, through
		// OnRethrowZoomOut.
		string completeName = (rethrow == true) ? "OnRethrowZoomOut" : "OnZoomOut";
		iTween.MoveTo(motionCamera.parent.gameObject, iTween.Hash("x", camStartPos.x, "y", camStartPos.y, "z", camStartPos.z, "time", 1.4f, "oncompletetarget", instance.gameObject, "oncomplete", completeName, "easeType", "easeInOutQuad"));
	}

	void OnZoomIn()
	{
	}

	void OnZoomOut()
	{
		cameraZoomed = false;
	}

	void OnRethrowZoomOut()
	{
		cameraZoomed = false;
		// Runs only if the owner is still at state 3 when the zoom-out finishes. It sends the
		// selection flags of the first five dice, then replays the rethrow physics.
		if (User.instance.owner.state == 3)
		{
			List<Dice> dices = players[0].GetDices();
			bool t1 = dices[0].IsSelected();
			bool t2 = dices[1].IsSelected();
			bool t3 = dices[2].IsSelected();
			bool t4 = dices[3].IsSelected();
			bool t5 = dices[4].IsSelected();
			User.instance.RethrowDice(t1, t2, t3, t4, t5);
			PlayOwnerThrowDices(true);
		}
	}

	IEnumerator OwnerStartRethrow()
	{
		// After 0.3 s it counts the selected dice to size the shuffle sound, which itself waits
		// another 1.45 s. It then hides the owner's dice for the replay.
		yield return new WaitForSeconds(0.3f);
		int diceCounter = 0;
		List<Dice> dices = players[0].GetDices();
		for (var id = 0; id < dices.Count; ++id)
		{
			if (dices[id].IsSelected())
				diceCounter ++;
		}
		StartCoroutine(PlaySound_Shuffle(ShuffleSoundType.Rethrow, diceCounter));
		players[0].HideDices();
	}

	public bool IsCameraZoomed()
	{
		return cameraZoomed;
	}

	public Vector3 GetCameraZoomedPos()
	{
		return camZoomedPos;
	}

	public int GetDiceCount()
	{
		return diceCount;
	}

	public void OnThrowDice()
	{
		// Copying owner.state here moves UpdateMatchState past the step it just handled, to 2
		// after a first throw and 3 after a rethrow.
		dataState = User.instance.owner.state;
		moveTime = 0.0f;
		showRethrow = false;
		buttonThrow.gameObject.SetActive(false);
		if (User.instance.owner.state == 3)
		{
			ZoomOut(true);
			buttonThrow.gameObject.SetActive(false);
			StartCoroutine(OwnerStartRethrow());
		} else if (User.instance.owner.state == 2)
		{
			User.instance.PlayerPressedThrowButton();
			PlayOwnerThrowDices(false);
		}
		HidePlayerHelp();
		buttonNext.gameObject.SetActive(false);
	}

	public void PlayOwnerThrowDices(bool rethrow)
	{
		// Only first throws play the five-dice shuffle and hide the owner's dice. On a rethrow,
		// OwnerStartRethrow already does both.
		if(!rethrow)
			StartCoroutine(PlaySound_Shuffle(ShuffleSoundType.Own, 5));

		// The opponent's dice stay visible but lose physics, so only the owner's dice simulate.
		players[1].ShowDices(false);
		players[1].DisablePhysics();

		if (!rethrow)
			players[0].HideDices();
		players[0].ProcessPhysics();
	}

	public void PlayOpponentThrowDices()
	{
		int shuffleDiceCount = 0;
		List<Dice> dices = players[1].GetDices();
		// The shuffle sound is sized by how many dice the opponent used.
		shuffleDiceCount = players[1].snd_GetUsedDiceCount();
		StartCoroutine(PlaySound_Shuffle(ShuffleSoundType.Opponent, shuffleDiceCount));	

		players[0].ShowDices(false);
		players[0].DisablePhysics();
		players[1].HideDices();
		players[1].ProcessPhysics();
	}

	public void PlayThrowSound()
	{
		if (throwSound != null)
		{
			audio.volume = soundVolume;
			audio.PlayOneShot(throwSound);
		}
	}

	public void OnSkip()
	{
		if(matchEnded)return;

		moveTime = 0.0f;
		ZoomOut(false);
		showRethrow = false;
		// Dice kept as they are still count as a finished rethrow step for the result check in
		// Update.
		dataState = 3;
		buttonNext.gameObject.SetActive(false);
		HidePlayerHelp();
		User.instance.RethrowDice(false, false, false, false, false);
	}

	private string GetFPS()
	{
		// Display it
		float fps = 1.0f / this.fpsDeltaTime;
		// The "0." format rounds to a whole number of frames per second.
		return string.Format("FPS: {0:0.}", fps);
	}

	public Transform SpawnDiceWithType(ObscuredInt type, bool isOwner, int index)
	{
		// Out-of-range types fall back to prefab 0. Type 9 is reached only when dicePrefab has
		// more than nine entries, and it then uses the colored prefab at the die's index.
		if (type >= dicePrefab.Length)
			type = 0;

		Vector3 pos = isOwner ? player1DiceSpawner.transform.position : player2DiceSpawner.transform.position;
		Quaternion rot = isOwner ? player1DiceSpawner.transform.rotation : player2DiceSpawner.transform.rotation;

		Transform prefab = dicePrefab[(int)type];
		if ((int)type == 9)
			prefab = coloredDicePrefab[index];

		Transform diceClone = (Transform)Instantiate(prefab, pos, rot);

		return diceClone;
	}

	public Vector3 GetDiceRelaxPosByIndex(int index, bool owner)
	{
		Vector3 startPos = Vector3.zero;
		if (owner)
		{
			startPos = ownerDiceRelaxPos.position;
			// Example: owner index 2 sits 0.28 units toward negative z from the owner's relax
			// point.
			startPos.z -= 0.14f * index;
			return startPos;
		}

		startPos = opponentDiceRelaxPos.position;
		startPos.z += 0.14f * index;

		return startPos;
	}

	Player CreatePlayer(bool owner)
	{
		PlayerData playerData = owner ? User.instance.owner : User.instance.opponent;
		Transform clone = (Transform)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
		Player player = clone.GetComponent<Player>();
		player.Init(playerData);
		players.Add(player);
		// The player's stored dice code is turned into a prefab index before its dice are created.
		player.CreateDiceWithType(Utils.GetDiceIndexByCode(playerData.diceType));

		return player;
	}

	public void UpdatePlayerScore(bool isOnwer, int score, string text)
	{
		// A score of 47 with text "X" becomes "<Score>: 47 (X)". Empty text leaves out the
		// parentheses.
		string newText = string.Format("{0}: {1}", LocalizationController.GetText("Score"), score);
		if (text != string.Empty)
			newText = string.Format("{0} ({1})", newText, text);

		if (isOnwer)
			player1Score.text = newText;
		else
			player2Score.text = newText;
	}

	public void UpdatePlayerWin(bool isOnwer, int win)
	{
		string newText = string.Format("Win: " + win);
		if (isOnwer)
		{
			// One win fills the first icon, and two or more fill only the second, which assumes
			// the first was already filled. Each fill happens 0.6 s later through SetWinIcon. Zero
			// or less empties both icons at once.
			if (win > 0)
			{
				if (win == 1)
					SetWinToImage(player1Win1);
				else
					SetWinToImage(player1Win2);
			} else
			{
				player1Win1.sprite = winEmpty;
				player1Win2.sprite = winEmpty;
			}
		} else
		{
			if (win > 0)
			{
				if (win == 1)
					SetWinToImage(player2Win1);
				else
					SetWinToImage(player2Win2);
			} else
			{
				player2Win1.sprite = winEmpty;
				player2Win2.sprite = winEmpty;
			}
		}
	}

	void SetWinToImage(Image image)
	{
		StartCoroutine(SetWinIcon(image));
	}

	IEnumerator SetWinIcon(Image image)
	{
		yield return new WaitForSeconds(0.6f);
		image.sprite = winFull;
	}

	public void RecalculatePlayerScores()
	{
		// Counts owner dice by face value. Selected dice, which are marked for rethrow, add 0, so
		// only kept dice score, though their face still appears as a key.
		Dictionary<int, int> dicesCount = new Dictionary<int, int>();
		string scoreCategory = string.Empty;
		int scoreCategoryIndex = 0;

		List<Dice> dices = players[0].GetDices();
		int diceValue = 0;
		for (int i = 0; i < dices.Count; i++)
		{
			int val = dices[i].IsSelected() ? 0 : 1;
			diceValue = dices[i].GetScore();
			if (dicesCount.ContainsKey(diceValue) == false)
			{
				dicesCount.Add(diceValue, val);
			} else
			{
				dicesCount[diceValue] += val;
			}
		}

		diceValue = 0;
		int sumValueScore = 0;
		bool isFiveOfKind = false;
		bool isFourOfKind = false;
		int countDiceWithScore2 = 0;
		bool isScore3 = false;
		foreach (int key in dicesCount.Keys)
		{
			if (dicesCount[key] == 5)
			{
				isFiveOfKind = true;
			} else if (dicesCount[key] == 4)
			{
				isFourOfKind = true;
			} else if (dicesCount[key] == 3)
			{
				isScore3 = true;
			} else if (dicesCount[key] == 2)
			{
				countDiceWithScore2 += 1;
			}
		}

		// Category values: five of a kind 100, four 90, full house 80, three 40, two pairs 30, one
		// pair 10. If there are no pairs, faces 2 to 5 plus a 1 give 60 and plus a 6 give 70.
		if (isFiveOfKind)
		{
			diceValue = 100;
			scoreCategoryIndex = 8;
		} else if (isFourOfKind)
		{
			diceValue = 90;
			scoreCategoryIndex = 7;
		} else if (countDiceWithScore2 == 1 && isScore3)
		{
			diceValue = 80;
			scoreCategoryIndex = 6;
		} else if (isScore3)
		{
			diceValue = 40;
			scoreCategoryIndex = 3;
		} else if (countDiceWithScore2 == 2)
		{
			diceValue = 30;
			scoreCategoryIndex = 2;
		} else if (countDiceWithScore2 == 1)
		{
			diceValue = 10;
			scoreCategoryIndex = 1;
		} else
		{
			// straight
			bool isStraigth = true;
			for (int s = 2; s < 6; s++)
			{
				if (dicesCount.ContainsKey(s) == false || dicesCount[s] == 0)
				{
					isStraigth = false;
					break;
				}
			}

			if (isStraigth)
			{
				if (dicesCount.ContainsKey(1) && dicesCount[1] > 0)
				{
					diceValue = 60;
					scoreCategoryIndex = 4;
				} else if (dicesCount.ContainsKey(6) && dicesCount[6] > 0)
				{
					diceValue = 70;
					scoreCategoryIndex = 5;
				}
			}
		}

		// Single dice add their face value to four of a kind, three of a kind, two pairs and one
		// pair. For example, 3,3,3,5,2 scores 40 + 5 + 2 = 47 in category 3. Any other hand stays
		// at 0.
		if (diceValue != 100 && diceValue != 80 && diceValue != 60 && diceValue != 70 && diceValue != 0)
		{
			int count = 0;
			foreach (int key in dicesCount.Keys)
			{
				if (dicesCount[key] == 1)
				{
					sumValueScore += key;
				}
			}
		}

		// Category 0 gets no label, so the score is shown without parentheses.
		if (scoreCategoryIndex > 0)
		{
			scoreCategory = LocalizationController.GetText(string.Format("{0}{1}", "Round.Dice.Category", scoreCategoryIndex));
		}

		UpdatePlayerScore(true, diceValue + sumValueScore, scoreCategory);

		// While choosing dice to rethrow, the Throw button follows the current selection.
		if (User.instance.owner.state == 3 && dataState == 2)
		{
			bool hasSelected = false;
			for (int i = 0; i < dices.Count; i++)
			{
				if (dices[i].IsSelected())
				{
					hasSelected = true;
					break;
				}
			}
			buttonThrow.gameObject.SetActive(hasSelected);
		}
	}

	public void ThrowFinished(bool owner)
	{
		bool isFastMatch = User.instance.IsFastMatch();
		if (owner)
		{
			// The owner's first throw moves state 2 to 3, and a rethrow moves 4 to 5.
			if (User.instance.owner.state == 2)
			{
				User.instance.UpdatePlayerState(3);
			} else if (User.instance.owner.state == 4)
			{
				User.instance.UpdatePlayerState(5);
			}
			// In a fast match the local opponent plays next, after a random 3.5 to 5 s. Otherwise
			// results wait 2.5 s.
			if (isFastMatch)
				showPlayer2Throw = true;
			showResultWaitTime = Time.time + ((isFastMatch && showPlayer2Throw) ? (UnityEngine.Random.Range(3.5f, 5f)) : 2.5f);
		} else
		{
			if (isFastMatch)
			{
				// In a fast match, an opponent throw from state 2 or 4 ends the simulated move.
				if (User.instance.opponent.state == 2 || User.instance.opponent.state == 4)
				{
					User.instance.EndFastMove();
					showPlayer2ThrowEnd = true;
				}
			}
			showResultWaitTime = Time.time + 2.5f;
		}

		UpdateMatchState();
		// May schedule a scripted opponent reaction when the score gap is large.
		ResultWordEvent(owner);
	}

	private void HidePlayerHelp()
	{
		playerHelp.transform.parent.gameObject.SetActive(false);
	}

	private void SetPlayerHelp(string text, bool ownerTurn)
	{
		// Blocked while the result box is showing, so late state updates cannot cover it with help
		// text.
		if (dataState == 4)return;

		playerHelp.color = ownerTurn ? Color.green : greyColor;
		playerHelp.text = text;
		playerHelp.transform.parent.gameObject.SetActive(true);
	}

	public void AddShadowForDice(GameObject dice)
	{
		diceShadows.AddObject(dice);
	}

	void InitPhysics()
	{
		collisionShapes = new List<CollisionShape>();
		collisionConf = new DefaultCollisionConfiguration();
		dispatcher = new CollisionDispatcher(collisionConf);
		broadphase = new DbvtBroadphase();
		world = new DiscreteDynamicsWorld(dispatcher, broadphase, null, collisionConf);
		// Gravity is 10 units downward, multiplied by the same scale factor used for all Bullet
		// positions.
		world.Gravity = new BulletSharp.Math.Vector3(0, -10.0f * Utils.BULLET_SCALE_FACTOR, 0);

		GameObject tableObj = GameObject.FindGameObjectWithTag("Table");

		CompoundShape compundShapeGround = new CompoundShape();
		BulletSharp.Math.Vector3 boxSize = new BulletSharp.Math.Vector3(12.0f, 1f, 12f);
		Vector3 pos = tableObj.transform.position;
		Vector3 scale = tableObj.transform.localScale;
		pos *= Utils.BULLET_SCALE_FACTOR;

		// Builds a 6 by 8 grid of static boxes with half extents 12, 1, 12. They are placed 24
		// units apart from x -3 to 2 and z -4 to 3, forming one ground far larger than the table.
		for (int x = -3; x < 3; ++x)
		{
			for (int z = -4; z < 4; ++z)
			{
				BoxShape boxShapeGround = new BoxShape(boxSize.X, boxSize.Y, boxSize.Z);
				// The vertical offset puts each box's top at the table position plus half its
				// scaled y scale: centre at scale/2 - 1, plus the half height of 1.
				BulletSharp.Math.Matrix mTranslate = BulletSharp.Math.Matrix.Translation(new BulletSharp.Math.Vector3(2.0f * boxSize.X * x, 0, 2.0f * boxSize.Z * z) +
					Utils.UVec3ToBVec3(pos) + new BulletSharp.Math.Vector3(0, scale.y * Utils.BULLET_SCALE_FACTOR / 2 - boxSize.Y, 0));
				compundShapeGround.AddChildShape(mTranslate, boxShapeGround);
			}
		}

		BulletSharp.Math.Vector3 localInertia;
		float ua;
		compundShapeGround.CalculateLocalInertia(0, out localInertia);

		// Mass 0 with no motion state makes the ground a static body.
		RigidBodyConstructionInfo rbInfo = new RigidBodyConstructionInfo(0, null, compundShapeGround, localInertia);
		groundRigidBody = new RigidBody(rbInfo);
		rbInfo.Dispose();

		world.AddRigidBody(groundRigidBody);
		groundRigidBody.ActivationState = ActivationState.IslandSleeping;
		groundRigidBody.Friction = 1.5f;
		collisionShapes.Add(compundShapeGround);

		for (int b = 0; b < blocks.Length; ++b)
		{
			CreateBoxCollider(blocks[b].transform.position, blocks[b].transform.localScale, blocks[b].transform.rotation);
		}
	}

	private void CreateBoxCollider(Vector3 pos, Vector3 size, Quaternion rot)
	{
		// Block scale is treated as full size, so it is halved into Bullet half extents and then
		// scaled like the position.
		BulletSharp.Math.Vector3 boxSize = new BulletSharp.Math.Vector3(size.x / 2.0f, size.y / 2.0f, size.z / 2.0f);
		boxSize *= Utils.BULLET_SCALE_FACTOR;
		BoxShape boxShapeGround = new BoxShape(boxSize);
		BulletSharp.Math.Vector3 vecPos = new BulletSharp.Math.Vector3(pos.x, pos.y, pos.z);
		vecPos *= Utils.BULLET_SCALE_FACTOR;

		float ua;
		BulletSharp.Math.Vector3 localInertia;
		boxShapeGround.CalculateLocalInertia(0, out localInertia);

		RigidBodyConstructionInfo rbInfo = new RigidBodyConstructionInfo(0, null, boxShapeGround, localInertia);
		RigidBody body = new RigidBody(rbInfo);
		rbInfo.Dispose();

		// The world transform combines the block's rotation with its scaled position.
		BulletSharp.Math.Matrix m = BulletSharp.Math.Matrix.RotationQuaternion(Utils.UQuaternionToBQuaternion(rot)) * BulletSharp.Math.Matrix.Translation(vecPos);
		body.WorldTransform = m;
		world.AddRigidBody(body);
		body.ActivationState = ActivationState.IslandSleeping;
		body.Friction = 1.5f;
		collisionShapes.Add(boxShapeGround);
	}

	public void CreateUnityCollisionObjectProxy(CollisionShape shape, Vector3 pos, Quaternion rot)
	{
	}

	private void DeletePhysics()
	{
		if(GameController.instance.EasyPhysics)
			return;

		if (world != null)
		{
			// remove/dispose constraints
			int i = world.NumConstraints - 1;
			for (; i >= 0; i--)
			{
				TypedConstraint constraint = world.GetConstraint(i);
				world.RemoveConstraint(constraint);
				constraint.Dispose();
			}

			// remove the rigidbodies from the dynamics world and delete them
			i = world.NumCollisionObjects - 1;
			for (; i >= 0; i--)
			{
				CollisionObject obj = world.CollisionObjectArray[i];
				RigidBody body = obj as RigidBody;
				if (body != null && body.MotionState != null)
				{
					body.MotionState.Dispose();
				}

				world.RemoveCollisionObject(obj);
				obj.Dispose();
			}

			//delete collision shapes
			foreach (CollisionShape shape in collisionShapes){
				shape.Dispose();
			}
			collisionShapes.Clear();

			world.Dispose();
			broadphase.Dispose();
			dispatcher.Dispose();
			collisionConf.Dispose();
		}

		if (broadphase != null)
			broadphase.Dispose();
		if (dispatcher != null)
			dispatcher.Dispose();
		if (collisionConf != null)
			collisionConf.Dispose();
	}

	public DiscreteDynamicsWorld GetPhysicsWorld()
	{
		return world;
	}

	public void UpdatePlayerAvatar(PlayerData playerData)
	{
		// Owner and opponent are told apart by reference, compared with User.instance.owner. A
		// null avatar clears the image, and failures while loading are logged rather than thrown.
		if (playerData.avatar == null)
		{
			if (playerData == User.instance.owner)
			{
				player1Avatar.UpdateImage(null);
			} else
			{
				player2Avatar.UpdateImage(null);
			}
			return;
		}
		try
		{
			if (playerData == User.instance.owner)
			{
				player1Avatar.UpdateImage(playerData.avatar);
			} else
			{
				player2Avatar.UpdateImage(playerData.avatar);
			}
		} catch (Exception ex)
		{
			Debug.LogError("Error loading a user photo! " + ex.Message);
		}
	}

	public void PlaySound_DiceSelect()
	{
		audio.volume = soundVolume;
		audio.PlayOneShot(DiceSelectSoundsArray[UnityEngine.Random.Range(0, DiceSelectSoundsArray.Length)]);
	}

	IEnumerator PlaySound_Shuffle(ShuffleSoundType shuffleType, int diceCount)
	{
		if (bPlayShuffleSound)
		{
			// Each throw type waits a different time so the sound lines up with its animation. A
			// dice count of 0, or above 5, plays nothing.
			if( shuffleType == ShuffleSoundType.Rethrow )		yield return new WaitForSeconds(1.45f);
			else if( shuffleType == ShuffleSoundType.Own )		yield return new WaitForSeconds(0.35f);
			else if( shuffleType == ShuffleSoundType.Opponent)	yield return new WaitForSeconds(0.2f);

			audio.volume = soundVolume;
			switch (diceCount)
			{
				case 0:							break;
				case 1:		audio.PlayOneShot(shuffle1SoundsArray[UnityEngine.Random.Range(0, shuffle1SoundsArray.Length)]);	break;
				case 2:		audio.PlayOneShot(shuffle2SoundsArray[UnityEngine.Random.Range(0, shuffle2SoundsArray.Length)]);	break;
				case 3:		audio.PlayOneShot(shuffle3SoundsArray[UnityEngine.Random.Range(0, shuffle3SoundsArray.Length)]);	break;
				case 4:		audio.PlayOneShot(shuffle4SoundsArray[UnityEngine.Random.Range(0, shuffle4SoundsArray.Length)]);	break;
				case 5:		audio.PlayOneShot(shuffle5SoundsArray[UnityEngine.Random.Range(0, shuffle5SoundsArray.Length)]);	break;
			}
		}
	}

	public void PlaySound_MatchResult(bool bVictory)
	{
		audio.volume = soundVolume;
		if (bVictory)
		{
			audio.PlayOneShot(VictoryMessageSound);
		} else
		{
			audio.PlayOneShot(DefeatMessageSound);
		}
	}

	public void ShowChatterMessage(int id, bool isSelfMsg)
	{
		// Ids of 0 or less are ignored.
		if (id <= 0)
			return;

		if (isSelfMsg)
		{
			if(player1ChatControl != null)
				player1ChatControl.ShowChatMessage(id);
		} else
		{
			if(player2ChatControl != null)
				player2ChatControl.ShowChatMessage(id);
		}

		// In a fast match the opponent is scripted locally. A greeting from it marks the greeting
		// as done. The owner's own greeting, if not yet answered, gets a reply 36% of the time
		// (Range gives 0 to 99, and 0 to 35 passes) after 7 to 15 s. Otherwise the owner's
		// messages are sent to the opponent.
		if (User.instance.IsFastMatch())
		{
			if (!isSelfMsg)
			{
				if (IsHelloWord(id))
					fastHelloWordUsed = true;
			} else
			{
				if (IsHelloWord(id) && !fastHelloWordUsed)
				{
					fastHelloWordUsed = true;
					if (UnityEngine.Random.Range(0, 100) <= 35)
					{
						StartCoroutine(HelloWord(UnityEngine.Random.Range(7f, 15f)));
					}
				}
			}
		} else
		{
			if (isSelfMsg)
				User.instance.SendMessageToOpponent(id);
		}
	}

	private void FastInitDictionary()
	{
		helloWords = new[] {1, 6, 7};
		threatWords = new[] {2, 3, 17, 10, 13};
		goodResultReactionWords = new[] {12, 16, 17, 22};
		badResultReactionWords = new[] {4, 11, 14, 15, 18, 24};
		// Each scripted line is armed when the roll is 30 or less, a 31% chance, or 41% for the
		// result reaction.
		fastfirstHelloWordUsed = UnityEngine.Random.Range(0, 100) <= 30 ? false : true;
		fastHelloWordUsed = UnityEngine.Random.Range(0, 100) <= 30 ? false : true;
		fastThreatWordUsed = UnityEngine.Random.Range(0, 100) <= 30 ? false : true;
		fastResultReactionWordUsed = UnityEngine.Random.Range(0, 100) <= 40 ? false : true;
	}

	private void FastInitWordsEvents()
	{
		// Called when the cover fades and again on restart. Each armed line fires once: a greeting
		// after 6 to 15 s, a threat after 10 to 50 s.
		if (!User.instance.IsFastMatch()) return;

		if (!fastfirstHelloWordUsed)
		{
			fastfirstHelloWordUsed = true;
			fastHelloWordUsed = true;
			StartCoroutine(HelloWord(UnityEngine.Random.Range(6f, 15f)));
		}

		if (!fastThreatWordUsed)
		{
			fastThreatWordSended = false;
			fastThreatWordUsed = true;
			StartCoroutine(ThreatWord(UnityEngine.Random.Range(10f, 50f)));
		}
	}

	private void FastResetWordsEvents()
	{
		// A threat that was already sent is re-armed 26% of the time. The result reaction is
		// re-rolled at 41% on every restart.
		if (fastThreatWordSended)
		{
			fastThreatWordSended = false;
			fastThreatWordUsed = UnityEngine.Random.Range(0, 100) <= 25 ? false : true;
		}
		fastResultReactionWordUsed = UnityEngine.Random.Range(0, 100) <= 40 ? false : true;

		FastInitWordsEvents();
	}

	private void ResultWordEvent(bool isOwerStep)
	{
		if (!User.instance.IsFastMatch() || fastResultReactionWordUsed) return;

		// Checked after each opponent throw, and after owner throws once the owner is past state
		// 3. A gap larger than a random 40 to 69 points triggers a reaction. When the opponent
		// leads, the reaction comes from the good-result words.
		if (!isOwerStep || (isOwerStep && User.instance.owner.state >  3))
		{
			int scoreResult = Math.Abs(User.instance.opponent.score - User.instance.owner.score);
			if (scoreResult > UnityEngine.Random.Range(40, 70))
			{
				fastResultReactionWordUsed = true;
				if (User.instance.opponent.score > User.instance.owner.score)
				{
					StartCoroutine(GoodResultWord(UnityEngine.Random.Range(3f, 6f)));
				} else
				{
					StartCoroutine(BadResultWord(UnityEngine.Random.Range(3f, 6f)));
				}
			}
		}
	}

	IEnumerator HelloWord(float time)
	{
		yield return new WaitForSeconds(time);
		// Shown as an opponent message. In a fast match this also sets fastHelloWordUsed through
		// ShowChatterMessage.
		ShowChatterMessage(GetRandomHelloWord(), false);
	}

	private int GetRandomHelloWord()
	{
		return helloWords[UnityEngine.Random.Range(0, helloWords.Length)];
	}

	private bool IsHelloWord(int id)
	{
		for (int i = 0; i < helloWords.Length; i++)
		{
			if (helloWords[i] == id)
				return true;
		}
		return false;
	}

	IEnumerator ThreatWord(float time)
	{
		yield return new WaitForSeconds(time);
		// Marked before the message is shown, so FastResetWordsEvents knows a threat went out and
		// may re-arm it.
		fastThreatWordSended = true;
		ShowChatterMessage(GetRandomThreatWord(), false);
	}

	private int GetRandomThreatWord()
	{
		return threatWords[UnityEngine.Random.Range(0, threatWords.Length)];
	}

	private bool IsThreatWord(int id)
	{
		for (int i = 0; i < threatWords.Length; i++)
		{
			if (threatWords[i] == id)
				return true;
		}
		return false;
	}

	IEnumerator GoodResultWord(float time)
	{
		yield return new WaitForSeconds(time);
		ShowChatterMessage(GetRandomGoodResultWord(), false);
	}

	private int GetRandomGoodResultWord()
	{
		return goodResultReactionWords[UnityEngine.Random.Range(0, goodResultReactionWords.Length)];
	}

	IEnumerator BadResultWord(float time)
	{
		yield return new WaitForSeconds(time);
		ShowChatterMessage(GetRandomBadResultWord(), false);
	}

	private int GetRandomBadResultWord()
	{
		return badResultReactionWords[UnityEngine.Random.Range(0, badResultReactionWords.Length)];
	}

	public void PlaySound_ChatMessage()
	{
		// Skips the sound when no chat clips are assigned.
		if( ChatMessageSoundsArray.Length > 0 )
		{
			audio.volume = soundVolume;
			audio.PlayOneShot(ChatMessageSoundsArray[UnityEngine.Random.Range(0, ChatMessageSoundsArray.Length)]);
		}
	}
}
