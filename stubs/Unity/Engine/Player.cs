// Stand-in for the Unity engine: Time, Input (with stand-in injection members), Screen, Application, Debug,
// SceneManager, SerializeField and RequireComponent (AddComponent adds the required ones).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float scale = 1;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static float timeScale { get { return scale; } set { scale = Math.Max(0, value); } }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			// deltaTime here is dt times timeScale with no upper bound, unlike Unity, which caps
			// it at Time.maximumDeltaTime.
			deltaTime = dt * scale;
			time += deltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledDeltaTime = 0; frameCount = 0; scale = 1; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Home = 278, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> queuedDown = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(),
			held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static Touch[] queuedTouches, frameTouches = new Touch[0];
		static readonly Dictionary<string, float> queuedAxes = new Dictionary<string, float>(), axes = new Dictionary<string, float>();
		static Vector3 queuedMouse, mouse;
		static bool queuedButton, button, prevButton;

		// Stand-in only: a key pressed for the next frame (GetKeyDown, GetKey), released on the frame after (GetKeyUp).
		public static void SimulateKeyDown(KeyCode key) { queuedDown.Add(key); }
		// Stand-in only: the touches of the next frame.
		public static void SimulateTouches(params Touch[] touches) { queuedTouches = touches; }
		// Stand-in only: the mouse from the next frame on (button 0 held while button0Down).
		public static void SimulateMouse(Vector3 position, bool button0Down) { queuedMouse = position; queuedButton = button0Down; }
		// Stand-in only: an axis value ("Mouse ScrollWheel" ...) for the next frame.
		public static void SimulateAxis(string axisName, float value) { queuedAxes[axisName] = value; }

		internal static void BeginFrame()
		{
			up.Clear();
			up.UnionWith(held);
			held.Clear();
			down.Clear();
			down.UnionWith(queuedDown);
			held.UnionWith(queuedDown);
			queuedDown.Clear();
			frameTouches = queuedTouches ?? new Touch[0];
			queuedTouches = null;
			axes.Clear();
			foreach (KeyValuePair<string, float> kv in queuedAxes) axes[kv.Key] = kv.Value;
			queuedAxes.Clear();
			prevButton = button;
			button = queuedButton;
			mouse = queuedMouse;
		}
		internal static void Reset()
		{
			queuedDown.Clear(); down.Clear(); held.Clear(); up.Clear(); queuedTouches = null; frameTouches = new Touch[0];
			queuedAxes.Clear(); axes.Clear(); queuedMouse = mouse = Vector3.zero; queuedButton = button = prevButton = false;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key) || (key == KeyCode.Mouse0 && button); }
		/// <summary>
		/// Only simulated keys fill down and up, so KeyCode.Mouse0 never shows here; Unity's
		/// GetKeyDown and GetKeyUp follow mouse button 0 for it.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

		/// <summary>
		/// Only button 0 is modeled, so any other index gives false; Unity also tracks buttons 1
		/// and 2.
		/// </summary>
		public static bool GetMouseButton(int b) { return b == 0 && button; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && button && !prevButton; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && !button && prevButton; }
		public static Vector3 mousePosition { get { return mouse; } }

		/// <summary>
		/// An axis with no value this frame reads 0, including names never set up, where Unity
		/// throws an ArgumentException for an unknown axis.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0; }

		public static int touchCount { get { return frameTouches.Length; } }
		public static Touch GetTouch(int index) { return frameTouches[index]; }
		public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi { get { return 96; } }
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}

	public enum SystemLanguage { English = 10, French = 14, German = 15, Russian = 30, Spanish = 34, Ukrainian = 38, Unknown = 42 }

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		// The settable ones are stand-in settings (Unity reads them from the build).
		public static string version { get; set; } = "1.0";
		public static string productName { get; set; } = "Dice";
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static string persistentDataPath { get { return EngineHost.DataPath; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static void Quit()
		{
			// Quit only sets QuitRequested and sends OnApplicationQuit, once; unlike Unity, the
			// process keeps running until the host acts on the flag.
			if (EngineHost.QuitRequested) return;
			EngineHost.QuitRequested = true;
			EngineLoop.Broadcast("OnApplicationQuit", null);
		}

		/// <summary>
		/// Prints the link; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback h = logMessageReceived;
			if (h != null) h(condition, stackTrace, type);
		}
	}

	public static class Debug
	{
		// Stand-in only: false keeps the log off the console (the event is still raised).
		public static bool StandInEcho = true;

		static bool inLog;

		static void Write(LogType type, string message, string stack)
		{
			if (StandInEcho)
			{
				string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
				Console.WriteLine(prefix + message);
			}
			if (inLog) return;
			inLog = true;
			try { Application.RaiseLog(message, stack, type); }
			catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e); }
			finally { inLog = false; }
		}

		static string Str(object o) { return o == null ? "Null" : o.ToString(); }

		public static void Log(object message) { Write(LogType.Log, Str(message), ""); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), ""); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), ""); }
		public static void LogException(Exception e)
		{
			string stack = e.StackTrace ?? "";
			int nl = stack.IndexOf('\n');
			string where = (nl < 0 ? stack : stack.Substring(0, nl)).Trim();
			Write(LogType.Exception, e.GetType().Name + ": " + e.Message + (where.Length > 0 ? " (" + where + ")" : ""), stack);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		/// <summary>
		/// With no three-type constructor here, m_Type2 stays null; Unity's attribute also takes a
		/// third type.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string sceneName;

		public string name { get { return sceneName; } }
	}

	public static class SceneManager
	{
		static string pending, active;

		public static Scene GetActiveScene() { return new Scene { sceneName = active }; }

		// The scene is loaded at the start of the next frame: non-persistent objects are destroyed, then
		// the build the host registered under that name runs.
		public static void LoadScene(string sceneName)
		{
			if (!EngineLoop.scenes.ContainsKey(sceneName)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered"); return; }
			pending = sceneName;
		}
		public static void LoadScene(int sceneBuildIndex)
		{
			List<string> names = new List<string>(EngineLoop.scenes.Keys);
			if (sceneBuildIndex < 0 || sceneBuildIndex >= names.Count) { Debug.LogError("Scene index " + sceneBuildIndex + " is not registered"); return; }
			LoadScene(names[sceneBuildIndex]);
		}

		internal static void LoadPending()
		{
			if (pending == null) return;
			string name = pending;
			pending = null;
			EngineLoop.DestroyScene();
			active = name;
			EngineLoop.Build(EngineLoop.scenes[name]);
		}

		internal static void Reset() { pending = null; active = null; EngineLoop.scenes.Clear(); }
	}
}
