using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Text;
using GameSparks.Core;

/// <summary>
/// The boot class. It lives in the Boot scene with the other persistent controllers (User,
/// UIMessageBoxController, UILockScreen, AdsController, Purchaser, TwitterController,
/// FacebookController), keeps them across scene loads and switches between the main menu and the
/// arenas. Booting itself is driven by GameSparks: once the session opens, User either loads the
/// account and the week leaderboards and then asks for the main menu, or, signed out, asks for the
/// main menu at once, where the welcome box is shown.
/// </summary>
public class GameController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last GameController to wake becomes the instance.
	/// </summary>
	public static GameController instance = null;

	public const string BOOT_SCENE = "Boot";
	public const string MAIN_MENU_SCENE = "MainMenu";

	/// <summary>
	/// The arena a new match is made in, and the fallback when the server names none.
	/// </summary>
	public const string DEFAULT_ARENA = "Tavern";

	/// <summary>
	/// Version of the server API this client speaks; FIND_MATCH sends it, and the server answers
	/// invalidVersion when it is too old.
	/// </summary>
	public int serverApiVersion = 1; //set in inspector

	public bool showFps = false; //set in inspector
	public bool showConsole = false; //set in inspector

	/// <summary>
	/// Replays recorded throws instead of computing them with BulletSharp (see EasyPhysics).
	/// </summary>
	public bool useEasyPhysics = false; //set in inspector

	/// <summary>
	/// Wins a player needs before the bets of 25 and of 50 are unlocked.
	/// </summary>
	private const int BET2_WIN_COUNT = 10;
	private const int BET3_WIN_COUNT = 30;

	/// <summary>
	/// Seconds the Boot scene waits for the game server before it opens the main menu without it.
	/// </summary>
	private const float BOOT_OFFLINE_TIMEOUT = 15f;

	/// <summary>
	/// Lines of the game's log kept for the console box; older lines are dropped.
	/// </summary>
	private const int CONSOLE_MAX_LINES = 200;

	private bool easyPhysics = false;
	private string arena = DEFAULT_ARENA;
	private string loadScene = BOOT_SCENE;
	private MATCH_DISCONNECT_REASON matchDisconnectReason = MATCH_DISCONNECT_REASON.NONE;
	private Queue<string> consoleLines = new Queue<string>();
	private Purchaser purchaser = null;
	private float bootOfflineTime = 0f;

	/// <summary>
	/// True once a throw is replayed from the recordings in Resources/Physics rather than computed.
	/// Set when a match is started with useEasyPhysics or when BulletSharp cannot be created; it
	/// stays set for the rest of the run.
	/// </summary>
	public bool EasyPhysics
	{
		get
		{
			return easyPhysics;
		}
		set
		{
			easyPhysics = value;
		}
	}

	/// <summary>
	/// True while the connection to the game server is open.
	/// </summary>
	public bool GameSpaksIsAvailable
	{
		get
		{
			return GS.Available;
		}
	}

	void Awake()
	{
		instance = this;
		Application.logMessageReceived += OnLogMessage;
		DontDestroyOnLoad(transform.root.gameObject);
		LocalizationController.LoadSavedLanguage();
	}

	void Start()
	{
		// Every controller woke in Awake, so each of their objects can now be kept too, wherever
		// the scene put them.
		KeepAcrossScenes(User.instance);
		KeepAcrossScenes(UIMessageBoxController.instance);
		KeepAcrossScenes(UILockScreen.instance);
		KeepAcrossScenes(AdsController.instance);
		KeepAcrossScenes(TwitterController.instance);
		KeepAcrossScenes(FacebookController.instance);
		KeepAcrossScenes(GetPurchaser());

		bootOfflineTime = Time.time + BOOT_OFFLINE_TIMEOUT;
	}

	void OnDestroy()
	{
		Application.logMessageReceived -= OnLogMessage;
		if (instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		// Without a game server GameSparks never reports a session and the Boot scene would stay
		// empty, so after the timeout the main menu opens anyway; its welcome box and the
		// no-internet messages take over from there.
		if (bootOfflineTime != 0f && bootOfflineTime < Time.time)
		{
			bootOfflineTime = 0f;
			if (!GS.Available && MainMenu.instance == null && LevelController.instance == null)
			{
				Debug.LogWarning("The game server is not available: opening the main menu offline.");
				LoadMainMenu();
			}
		}
	}

	private void KeepAcrossScenes(Component component)
	{
		if (component != null)
		{
			DontDestroyOnLoad(component.transform.root.gameObject);
		}
	}

	public void LoadMainMenu()
	{
		bootOfflineTime = 0f;
		LoadScene(MAIN_MENU_SCENE);
	}

	/// <summary>
	/// Loads the arena scene of a match; the name comes from the server's match data.
	/// </summary>
	public void LoadArena(string arenaName)
	{
		bootOfflineTime = 0f;
		if (string.IsNullOrEmpty(arenaName))
		{
			Debug.LogWarning("No arena in the match data: loading " + DEFAULT_ARENA);
			arenaName = DEFAULT_ARENA;
		}
		arena = arenaName;
		LoadScene(arena);
	}

	/// <summary>
	/// Leaves the arena for the main menu. The match changed the player's credits, wins and the
	/// week leaderboards, so they are read again while the menu loads.
	/// </summary>
	public void BackToMainMenu()
	{
		LoadScene(MAIN_MENU_SCENE);
		if (User.instance != null && User.instance.IsAuthorized())
		{
			User.instance.GetUserData(false);
			StartCoroutine(User.instance.LoadWeekLeaderboards(false));
		}
	}

	/// <summary>
	/// The arena of the current or last match, or the default one before any match.
	/// </summary>
	public string GetArena()
	{
		return arena;
	}

	/// <summary>
	/// The scene last loaded through this controller; in an arena its name is the folder of that
	/// arena's recorded throws.
	/// </summary>
	public string GetLoadScene()
	{
		return loadScene;
	}

	private void LoadScene(string sceneName)
	{
		Debug.Log("Loading scene " + sceneName);
		loadScene = sceneName;
		SceneManager.LoadScene(sceneName);
	}

	/// <summary>
	/// Kept until the main menu shows it (MainMenu.OpenMainMenu clears it).
	/// </summary>
	public void SetMatchDisconnectReason(MATCH_DISCONNECT_REASON reason)
	{
		matchDisconnectReason = reason;
	}

	public MATCH_DISCONNECT_REASON GetMatchDisconnectReason()
	{
		return matchDisconnectReason;
	}

	/// <summary>
	/// Analytics event. There is no analytics service: the event goes to the log.
	/// </summary>
	public void SendMetric(string category, string action, string label)
	{
		Debug.Log(string.Format("Metric: {0} / {1} / {2}", category, action, label));
	}

	/// <summary>
	/// Analytics screen view, written to the log like SendMetric.
	/// </summary>
	public void SendScreenMetric(string screenName)
	{
		Debug.Log("Screen: " + screenName);
	}

	/// <summary>
	/// The game's log since launch (the last CONSOLE_MAX_LINES lines), for the console box.
	/// </summary>
	public string GetConsoleText()
	{
		StringBuilder text = new StringBuilder();
		foreach (string line in consoleLines)
		{
			text.Append(line);
			text.Append('\n');
		}
		return text.ToString();
	}

	private void OnLogMessage(string condition, string stackTrace, LogType type)
	{
		string line = type == LogType.Log ? condition : string.Format("{0}: {1}", type, condition);
		if ((type == LogType.Exception || type == LogType.Error) && !string.IsNullOrEmpty(stackTrace))
		{
			line = string.Format("{0}\n{1}", line, stackTrace.TrimEnd());
		}
		consoleLines.Enqueue(line);
		while (consoleLines.Count > CONSOLE_MAX_LINES)
		{
			consoleLines.Dequeue();
		}
	}

	public int GetBet2WinCount()
	{
		return BET2_WIN_COUNT;
	}

	public int GetBet3WinCount()
	{
		return BET3_WIN_COUNT;
	}

	/// <summary>
	/// Store price of a credit pack: iapIndex 1 to 3 are Purchaser's 1000, 5000 and 15000 credits.
	/// Empty while the store has not answered.
	/// </summary>
	public string GetCurrencyRealPrice(int iapIndex)
	{
		return GetPurchaser().GetLocalizedPrice(GetPurchaser().GetProductIdByIndex(iapIndex));
	}

	public string GetGoldenDiceRealPrice()
	{
		return GetPurchaser().GetLocalizedPrice(GetPurchaser().GetProductIdByIndex(0));
	}

	public void PurchaseCurrency(int index)
	{
		GetPurchaser().BuyCurrency(index);
	}

	public void PurchaseGoldenDice()
	{
		GetPurchaser().BuyGoldenDice();
	}

	private Purchaser GetPurchaser()
	{
		if (purchaser == null)
		{
			purchaser = FindObjectOfType<Purchaser>();
		}
		return purchaser;
	}
}
