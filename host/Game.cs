// The start (host): a running game driven by typed commands (wait, screen, send, type, tap, key, quit),
// the same code for the console program and for the tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public class GameOptions
	{
		/// <summary>The game server stand-in's address (GS.ServerAddress).</summary>
		public string Server = "127.0.0.1:7070";
		/// <summary>The PlayerPrefs folder (Application.persistentDataPath); one folder, one player.</summary>
		public string DataPath = "gamedata";
		/// <summary>The folder holding Resources; null: Resources next to the program.</summary>
		public string ResourcesPath;
		/// <summary>GameController's inspector flags.</summary>
		public bool ShowFps, ShowConsole, UseEasyPhysics;
		/// <summary>Game time runs Speed times real time; 0 or less runs frames unpaced.</summary>
		public double Speed = 1;
		/// <summary>Who signs in through the Facebook and Twitter stand-ins (null: their defaults).</summary>
		public string FacebookUser, TwitterUser;
	}

	/// <summary>
	/// Game owns one running session: the constructor prepares the engine and boots it, Run parses
	/// and dispatches one command, and wait, tap and key advance frames through Step, while send
	/// and type act at once without stepping and screen only reads the hierarchy.
	/// </summary>
	public class Game
	{
		/// <summary>
		/// The fixed frame length: 30 frames make one second of game time, and Wait rounds every
		/// request to whole frames of this size.
		/// </summary>
		public const float FrameTime = 1f / 30f;

		readonly GameOptions options;
		readonly Stopwatch clock = Stopwatch.StartNew();
		/// <summary>
		/// paceOrigin and paceGameOrigin together form the pacing anchor that Step measures
		/// against; gameTime is the game seconds run since construction.
		/// </summary>
		double paceOrigin;   // real seconds at which game time paceGameOrigin was reached
		float paceGameOrigin;
		float gameTime;

		/// <summary>
		/// Set by the quit command or when the engine asks to quit; once set, Wait stops stepping
		/// early.
		/// </summary>
		public bool QuitRequested { get; private set; }

		public Game(GameOptions opts)
		{
			// A null options object falls back to every default of GameOptions.
			options = opts ?? new GameOptions();
			EngineHost.Reset();
			B.Reset();
			// A relative DataPath is made absolute against the current directory, and the folder
			// is created if it is missing.
			EngineHost.ResourcesPath = options.ResourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources");
			EngineHost.DataPath = Path.GetFullPath(options.DataPath);
			Directory.CreateDirectory(EngineHost.DataPath);
			GameSparks.Core.GS.ServerAddress = options.Server;
			// The social networks' picture servers are served by the game server stand-in's /photo/.
			foreach (string host in new[] { "graph.facebook.com", "res.cloudinary.com" })
			{
				WWW.Redirects[host] = "http://" + options.Server + "/photo/" + host;
			}
			// The sign-in user is only overridden when one is given, so null keeps whatever the
			// sign-in classes hold.
			if (options.FacebookUser != null)
			{
				Facebook.Unity.FB.StandInUser = options.FacebookUser;
			}
			if (options.TwitterUser != null)
			{
				Twitter.API.StandInUser = options.TwitterUser;
			}

			EngineHost.RegisterScene(BootScene.Name, () => BootScene.Build(options));
			EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
			foreach (string arena in ArenaScene.Names)
			{
				// The arena name is copied to a local so each scene factory closure keeps its own
				// name.
				string name = arena;
				EngineHost.RegisterScene(name, () => ArenaScene.Build(name));
			}
			// One frame is stepped right after loading the boot scene, so the first command finds
			// it running.
			SceneManager.LoadScene(BootScene.Name);
			Step();
		}

		/// <summary>Runs one command line and returns what it prints (may be empty).</summary>
		public string Run(string command)
		{
			// Tokens keeps quoted spaces, and a null or blank line yields no tokens and so prints
			// nothing.
			List<string> a = Tokens(command);
			if (a.Count == 0)
			{
				return string.Empty;
			}
			// Need, ParseFloat, FindOrThrow, ConvertArgument, Tap and Enum.Parse report bad input
			// as ArgumentException, which becomes an "error:" line below; any other exception
			// leaves Run.
			try
			{
				// Command names are matched case-insensitively; their arguments are passed on as
				// typed.
				switch (a[0].ToLowerInvariant())
				{
					case "wait":
						// The count given to Need includes the command word, so 2 means one
						// argument.
						Need(a, 2);
						Wait(ParseFloat(a[1]));
						return string.Empty;
					case "screen":
						return Screen();
					case "send":
						Need(a, 3);
						// Words after the method name are joined with single spaces, so "send
						// Panel SetTitle Hello world" passes "Hello world".
						return Send(a[1], a[2], a.Count > 3 ? string.Join(" ", a.Skip(3)) : null);
					case "type":
						Need(a, 2);
						return TypeInto(a[1], a.Count > 2 ? string.Join(" ", a.Skip(2)) : string.Empty);
					case "tap":
						Need(a, 3);
						// Every value after "tap" must parse as a number; Tap then checks that
						// there are 2, 4 or 8 of them.
						return Tap(a.Skip(1).Select(ParseFloat).ToList());
					case "key":
						Need(a, 2);
						return Key(a[1]);
					case "quit":
						QuitRequested = true;
						return string.Empty;
					default:
						return "unknown command: " + a[0] + " (wait S | screen | send OBJ METHOD [ARG] | type OBJ VALUE | tap X Y | key NAME | quit)";
				}
			}
			catch (ArgumentException e)
			{
				return "error: " + e.Message;
			}
		}

		// ---- time --------------------------------------------------------------------------------

		/// <summary>Runs seconds of game time in frames of 1/30 s, paced to Speed times real time.</summary>
		public void Wait(float seconds)
		{
			// Game time is rounded to frames with at least one frame: "wait 1" runs 30 frames,
			// while "wait 0.01" (0.3 frames) and "wait 0" each run 1.
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames && !QuitRequested; i++)
			{
				Step();
			}
		}

		void Step()
		{
			// A Speed of 0 or less skips all sleeping, so frames run as fast as EngineHost.Step
			// allows.
			if (options.Speed > 0)
			{
				double now = clock.Elapsed.TotalSeconds;
				// After a pause between commands, pacing starts afresh (no catching up).
				if (now - paceOrigin - (gameTime - paceGameOrigin) / options.Speed > 0.25)
				{
					paceOrigin = now;
					paceGameOrigin = gameTime;
				}
				// The frame is due at the anchor plus game time since the anchor over Speed; with
				// Speed 2 and 1 game second past an anchor at real time 10 s, it is due at 10.5 s,
				// and at 10.3 s the thread sleeps 0.2 s.
				double due = paceOrigin + (gameTime - paceGameOrigin) / options.Speed;
				if (due > now)
				{
					Thread.Sleep(TimeSpan.FromSeconds(due - now));
				}
			}
			// The frame is stepped before gameTime grows, so the sleep above paces the start of
			// each frame.
			EngineHost.Step(FrameTime);
			gameTime += FrameTime;
			if (EngineHost.QuitRequested)
			{
				QuitRequested = true;
			}
		}

		// ---- input -------------------------------------------------------------------------------

		string Send(string obj, string method, string arg)
		{
			GameObject go = FindOrThrow(obj);
			// OnClick goes through the button checks rather than SendMessage: a missing Button is
			// an error, then the press state from UIStandIn.CanPress, then covering, and only then
			// the press.
			if (method == "OnClick")
			{
				Button b = go.GetComponent<Button>();
				if (b == null)
				{
					return "error: " + obj + " is not a button";
				}
				if (!UIStandIn.CanPress(b))
				{
					return obj + " cannot be pressed";
				}
				string covered = CoveredBy(b);
				if (covered != null)
				{
					return obj + " is covered by " + covered;
				}
				UIStandIn.Press(b);
				return string.Empty;
			}
			// Methods are looked up first, so an unknown name yields an error line instead of a
			// send.
			if (Methods(go, method).Count == 0)
			{
				return "error: " + obj + " has no method " + method;
			}
			if (arg == null)
			{
				go.SendMessage(method);
				return string.Empty;
			}
			go.SendMessage(method, ConvertArgument(go, method, arg));
			return string.Empty;
		}

		/// <summary>The methods of that name on the object's scripts (public or not), as SendMessage finds them.</summary>
		static List<MethodInfo> Methods(GameObject go, string method)
		{
			// Walks each script's type chain from its own type up to, but not including,
			// MonoBehaviour; DeclaredOnly lists each level's own methods once, so overloads and
			// every override level all appear.
			List<MethodInfo> list = new List<MethodInfo>();
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == method)
						{
							list.Add(m);
						}
					}
				}
			}
			return list;
		}

		/// <summary>The argument as the receiving method's parameter type (int, float, bool, string, enum).</summary>
		static object ConvertArgument(GameObject go, string method, string arg)
		{
			// The first one-parameter method found decides the conversion; methods with any other
			// parameter count are skipped.
			foreach (MethodInfo m in Methods(go, method))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length != 1)
				{
					continue;
				}
				Type pt = ps[0].ParameterType;
				if (pt == typeof(string) || pt == typeof(object))
				{
					return arg;
				}
				if (pt.IsEnum)
				{
					// Enum names match case-insensitively; an unknown name throws
					// ArgumentException, which Run turns into an error line.
					return Enum.Parse(pt, arg, true);
				}
				try
				{
					// Invariant culture makes "2.5" a float 2.5 whatever the machine locale; a
					// malformed value becomes "2.5x is not a Single".
					return Convert.ChangeType(arg, pt, CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is InvalidCastException)
				{
					throw new ArgumentException(arg + " is not a " + pt.Name);
				}
			}
			// With no one-parameter method, a whole number is sent as an int ("42" gives 42) and
			// anything else as the raw string.
			int i;
			if (int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
			{
				return i;
			}
			return arg;
		}

		/// <summary>What a tap at the button's centre would hit instead of it, or null.</summary>
		string CoveredBy(Button b)
		{
			// The x and y of the button's transform position are raycast as the screen point of
			// its centre.
			Vector3 centre = b.transform.position;
			Graphic hit = UIStandIn.Raycast(new Vector2(centre.x, centre.y));
			// A hit on the button itself or anything beneath it, such as its label, does not count
			// as covering.
			if (hit == null || Within(hit.transform, b.transform))
			{
				return null;
			}
			return Name(hit.gameObject);
		}

		/// <summary>
		/// True when t is the ancestor itself or any of its descendants.
		/// </summary>
		static bool Within(Transform t, Transform ancestor)
		{
			for (; t != null; t = t.parent)
			{
				if (t == ancestor)
				{
					return true;
				}
			}
			return false;
		}

		string TypeInto(string obj, string value)
		{
			GameObject go = FindOrThrow(obj);
			InputField f = go.GetComponent<InputField>();
			// An input field wins over a slider on the same object; a slider value must parse as a
			// number or Run reports "not a number".
			if (f != null)
			{
				return UIStandIn.Type(f, value) ? string.Empty : "cannot type into " + obj;
			}
			Slider s = go.GetComponent<Slider>();
			if (s != null)
			{
				return UIStandIn.Type(s, ParseFloat(value)) ? string.Empty : "cannot move " + obj;
			}
			return "error: " + obj + " is neither an input field nor a slider";
		}

		/// <summary>
		/// A touch: "tap X Y" presses and lifts a finger; "tap X Y TOX TOY" drags it there over a third
		/// of a second; eight numbers move two fingers at once (a pinch). The mouse follows the first
		/// finger, as Unity's mouse simulated from touches does.
		/// </summary>
		string Tap(List<float> v)
		{
			if (v.Count != 2 && v.Count != 4 && v.Count != 8)
			{
				throw new ArgumentException("tap takes X Y, X Y TOX TOY, or X Y TOX TOY X2 Y2 TOX2 TOY2");
			}
			// Fingers: 2 values give 1, 4 give 1, 8 give 2; a drag takes 10 moves, so it runs 12
			// frames (Began, 10 Moved, Ended) and a plain tap runs 2 (Began, Ended).
			int fingers = v.Count / 4 + (v.Count == 2 ? 1 : 0), moves = v.Count == 2 ? 0 : 10;
			Touch[] t = new Touch[fingers];
			GameObject hit = null;
			for (int step = 0; step <= moves + 1; step++)
			{
				for (int f = 0; f < fingers; f++)
				{
					Vector2 from = new Vector2(v[4 * f], v[4 * f + 1]);
					Vector2 to = v.Count == 2 ? from : new Vector2(v[4 * f + 2], v[4 * f + 3]);
					// The fraction is min(step, moves)/moves: dragging (0,0) to (100,0), step 3 is
					// at (30,0), and steps 10 and 11 are both at (100,0).
					Vector2 p = from + (to - from) * (moves == 0 ? 1f : Math.Min(step, moves) / (float)moves);
					t[f].fingerId = f;
					// t persists across steps, so t[f].position still holds the previous frame's
					// point when the delta is taken; Began has zero delta.
					t[f].deltaPosition = step == 0 ? Vector2.zero : p - t[f].position;
					t[f].position = p;
					t[f].phase = step == 0 ? TouchPhase.Began : step > moves ? TouchPhase.Ended : TouchPhase.Moved;
				}
				// A copy is handed over, so the writes of later steps into t leave it unchanged.
				Input.SimulateTouches((Touch[])t.Clone());
				// The mouse button is held through Began and every Moved frame and released on the
				// final frame.
				Input.SimulateMouse(t[0].position, step <= moves);
				// UI pointer events follow the first finger only, and the object hit on the down
				// frame is what the command reports.
				if (step == 0)
				{
					hit = UIStandIn.PointerDown(t[0].position);
				}
				else if (step > moves)
				{
					UIStandIn.PointerUp(t[0].position);
				}
				else
				{
					UIStandIn.PointerMove(t[0].position);
				}
				Step();
			}
			return hit != null ? "tapped " + Name(hit) : string.Empty;
		}

		string Key(string name)
		{
			KeyCode key;
			// Names match KeyCode members case-insensitively; Enum.TryParse also accepts a numeric
			// string as a key.
			if (!Enum.TryParse(name, true, out key))
			{
				return "error: no key " + name;
			}
			Input.SimulateKeyDown(key);
			Step();
			Step();
			return string.Empty;
		}

		// ---- objects -----------------------------------------------------------------------------

		/// <summary>
		/// An object by name or path ending ("signup/nickName"), with "#N" for the Nth of those that
		/// match; without it, the first active one (else the first).
		/// </summary>
		public GameObject Find(string objPath)
		{
			// The full object list is rebuilt on every call, so the result reflects the hierarchy
			// at that moment.
			return Resolve(objPath, AllObjects());
		}

		GameObject FindOrThrow(string obj)
		{
			GameObject go = Find(obj);
			if (go == null)
			{
				throw new ArgumentException("no object " + obj);
			}
			return go;
		}

		/// <summary>
		/// One object with its slash-joined path from its scene root.
		/// </summary>
		struct Entry
		{
			public GameObject go;
			public string path;
		}

		/// <summary>
		/// Holds the object list only while Screen runs, so that the many Name calls made by
		/// Describe reuse one list; null at all other times.
		/// </summary>
		List<Entry> all;

		List<Entry> AllObjects()
		{
			List<Entry> list = new List<Entry>();
			foreach (GameObject root in EngineHost.RootObjects())
			{
				Collect(root.transform, null, list);
			}
			return list;
		}

		static void Collect(Transform t, string prefix, List<Entry> list)
		{
			// Paths build depth-first in hierarchy order, for example "Canvas/signup/nickName" for
			// nickName under signup under Canvas.
			string path = prefix == null ? t.name : prefix + "/" + t.name;
			list.Add(new Entry { go = t.gameObject, path = path });
			for (int i = 0; i < t.childCount; i++)
			{
				Collect(t.GetChild(i), path, list);
			}
		}

		static GameObject Resolve(string spec, List<Entry> list)
		{
			int n = 0;
			// "Bet#2" becomes spec "Bet" with n 2; a '#' at index 0 or followed by a non-number
			// stays part of the name, and "#0" trims the suffix but then acts as if no index were
			// given.
			int hash = spec.LastIndexOf('#');
			if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out n))
			{
				spec = spec.Substring(0, hash);
			}
			List<GameObject> matches = new List<GameObject>();
			foreach (Entry e in list)
			{
				// A match is the whole path or an ending at a slash boundary, compared ordinally
				// and case-sensitively, so "nickName" does not match "xnickName".
				if (e.path == spec || e.path.EndsWith("/" + spec, StringComparison.Ordinal))
				{
					matches.Add(e.go);
				}
			}
			if (n > 0)
			{
				// The index is 1-based and counts inactive matches too; an index past the match
				// count gives null.
				return n <= matches.Count ? matches[n - 1] : null;
			}
			// Without an index, the first active match in hierarchy order wins, then the first
			// inactive one, else null.
			foreach (GameObject g in matches)
			{
				if (g.activeInHierarchy)
				{
					return g;
				}
			}
			return matches.Count > 0 ? matches[0] : null;
		}

		/// <summary>The shortest path ending (two parts at least) that finds this object again.</summary>
		string Name(GameObject go)
		{
			// During Screen the cached list is reused; otherwise a fresh list is built.
			List<Entry> list = all ?? AllObjects();
			string path = null;
			foreach (Entry e in list)
			{
				if (e.go == go)
				{
					path = e.path;
					break;
				}
			}
			// An object that none of the scene roots reach is named by its bare name.
			if (path == null)
			{
				return go.name;
			}
			string[] parts = path.Split('/');
			// Suffixes grow from two parts (or the whole path if it has one part) to the full
			// path; for "Canvas/play/Bet1", "play/Bet1" is tried first and kept if Resolve returns
			// this object.
			int first = Math.Min(2, parts.Length);
			for (int k = first; k <= parts.Length; k++)
			{
				string suffix = string.Join("/", parts, parts.Length - k, k);
				if (Resolve(suffix, list) == go)
				{
					return suffix;
				}
			}
			// When even the full path finds another object first, the shortest suffix gets "#n";
			// the loop ends because Resolve returns null once n passes the match count.
			string shortest = string.Join("/", parts, parts.Length - first, first);
			for (int n = 1; ; n++)
			{
				GameObject g = Resolve(shortest + "#" + n, list);
				if (g == null || g == go)
				{
					return shortest + "#" + n;
				}
			}
		}

		// ---- screen ------------------------------------------------------------------------------

		/// <summary>What the screen shows, one element a line, in hierarchy order.</summary>
		public string Screen()
		{
			// The list is cached for the Name calls below and cleared in finally, even if
			// describing throws.
			all = AllObjects();
			try
			{
				StringBuilder sb = new StringBuilder();
				if (UILockScreen.instance != null && UILockScreen.instance.IsLocked())
				{
					sb.AppendLine("(input locked)");
				}
				foreach (Entry e in all)
				{
					// Only active objects are described, in hierarchy order, and the dice lines
					// follow all UI lines.
					if (e.go.activeInHierarchy)
					{
						Describe(e.go, sb);
					}
				}
				DescribeDice(sb);
				// TrimEnd drops the newline after the last line, and an empty screen gives an
				// empty string.
				return sb.ToString().TrimEnd();
			}
			finally
			{
				all = null;
			}
		}

		/// <summary>
		/// The first matching kind wins and returns: an enabled Button, then InputField, Slider,
		/// Text, and last Image, which alone may print several lines.
		/// </summary>
		void Describe(GameObject go, StringBuilder sb)
		{
			Button button = go.GetComponent<Button>();
			if (button != null && button.enabled)
			{
				// A button nested under another button is skipped; the outer button's line already
				// gathers the texts of all its children.
				if (go.transform.parent != null && go.transform.parent.GetComponentInParent<Button>() != null)
				{
					return;
				}
				if (!AnyVisible(go))
				{
					return;
				}
				List<string> labels = new List<string>();
				foreach (Text label in go.GetComponentsInChildren<Text>())
				{
					if (label.text.Length > 0 && UIStandIn.IsVisible(label))
					{
						labels.Add(label.text);
					}
				}
				// A button without any visible text is listed only if it is a switch or an avatar
				// mask.
				if (labels.Count == 0 && go.GetComponent<UISwitch>() == null && go.GetComponent<UIImageMask>() == null)
				{
					return;
				}
				UIImageMask mask = go.GetComponent<UIImageMask>();
				if (mask != null)
				{
					labels.Add("avatar " + AvatarInfo(mask.image));
				}
				string line = "button " + Name(go) + " " + Quote(string.Join(" / ", labels));
				if (!button.IsInteractable())
				{
					line += " (disabled)";
				}
				Text caption = go.GetComponentInChildren<Text>();
				// Greyed compares the first child text's red, green and blue with Color.gray
				// exactly, ignoring alpha.
				if (caption != null && caption.color.r == Color.gray.r && caption.color.g == Color.gray.g && caption.color.b == Color.gray.b)
				{
					line += " (greyed)";
				}
				Transform selected = go.transform.Find("Selected");
				// Selected has three signals: an active child named "Selected", the image showing
				// the pressed sprite, or a workshop cell whose background is the workshop's
				// selected cell sprite.
				if ((selected != null && selected.gameObject.activeInHierarchy) ||
					(button.image != null && button.image.sprite != null && button.image.sprite == button.spriteState.pressedSprite) ||
					(go.GetComponent<UIWorkshopRow>() != null && MainMenu.instance != null &&
						go.GetComponent<UIWorkshopRow>().backgroundImage.sprite == MainMenu.instance.workshop.selectedCellBackground))
				{
					line += " (selected)";
				}
				UISwitch sw = go.GetComponent<UISwitch>();
				if (sw != null)
				{
					// A switch replaces the whole button line, so its labels and the greyed and
					// selected marks are not printed.
					line = "switch " + Name(go) + " " + (sw.stateOn ? "on" : "off") + (button.IsInteractable() ? "" : " (disabled)");
				}
				sb.AppendLine(line);
				return;
			}
			InputField field = go.GetComponent<InputField>();
			if (field != null)
			{
				if (AnyVisible(go))
				{
					// A password field prints one star per character, so its length shows but not
					// its content.
					string text = field.contentType == InputField.ContentType.Password ? new string('*', field.text.Length) : field.text;
					sb.AppendLine("field " + Name(go) + " " + Quote(text) + (field.IsInteractable() ? "" : " (disabled)"));
				}
				return;
			}
			Slider slider = go.GetComponent<Slider>();
			if (slider != null)
			{
				if (AnyVisible(go))
				{
					sb.AppendLine("slider " + Name(go) + " " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
				}
				return;
			}
			Text t = go.GetComponent<Text>();
			if (t != null)
			{
				// Text inside any Selectable is skipped, since the button, field or slider line
				// covers it.
				if (UIStandIn.IsVisible(t) && t.text.Length > 0 && go.GetComponentInParent<Selectable>() == null)
				{
					sb.AppendLine("text " + Name(go) + " " + Quote(t.text));
				}
				return;
			}
			Image img = go.GetComponent<Image>();
			if (img == null || !UIStandIn.IsVisible(img))
			{
				return;
			}
			if (go.name == "Activity")
			{
				sb.AppendLine("busy " + Name(go));
			}
			UIPageDot dot = go.GetComponent<UIPageDot>();
			if (dot != null)
			{
				// The current page is the dot whose sprite equals MainMenu's selected page dot
				// sprite.
				bool current = MainMenu.instance != null && img.sprite == MainMenu.instance.pageDotSelected;
				sb.AppendLine("page " + Name(go) + (current ? " (current)" : ""));
			}
			if (go.GetComponent<UIImageMask>() != null || (UIMessageBoxController.instance != null && img == UIMessageBoxController.instance.profile.avatar))
			{
				sb.AppendLine("avatar " + Name(go) + " " + AvatarInfo(img));
			}
		}

		/// <summary>The avatar's size and a digest of its pixels, so a test can tell two avatars apart.</summary>
		static string AvatarInfo(Image img)
		{
			// "none" when the image has no sprite or the sprite no texture.
			if (img.sprite == null || img.sprite.texture == null)
			{
				return "none";
			}
			Texture2D tex = img.sprite.texture;
			return tex.width + "x" + tex.height + " " + Checksum(tex);
		}

		static string Checksum(Texture2D tex)
		{
			// FNV-1a's 32-bit offset basis and prime, applied to each pixel packed as one 32-bit
			// word (red in the low byte, alpha in the high byte) instead of byte by byte; uint
			// arithmetic wraps, and the result prints as 8 hex digits.
			uint h = 2166136261;
			foreach (Color32 c in tex.GetPixels32())
			{
				h = (h ^ (uint)(c.r | c.g << 8 | c.b << 16 | c.a << 24)) * 16777619;
			}
			return h.ToString("x8");
		}

		/// <summary>
		/// True if the object or any child has a Graphic that UIStandIn.IsVisible accepts.
		/// </summary>
		static bool AnyVisible(GameObject go)
		{
			foreach (Graphic g in go.GetComponentsInChildren<Graphic>())
			{
				if (UIStandIn.IsVisible(g))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each die on the table: the face up (the face whose axis on the model points most up: +y 6,
		/// -y 1, +x 3, -x 4, +z 2, -z 5, as Player.GetDiceValue reads them) and its screen point.
		/// </summary>
		void DescribeDice(StringBuilder sb)
		{
			// Dice are described only while a LevelController instance and a main camera exist.
			if (LevelController.instance == null || Camera.main == null)
			{
				return;
			}
			int own = 0, other = 0;
			foreach (Dice d in UnityEngine.Object.FindObjectsOfType<Dice>())
			{
				if (!d.gameObject.activeInHierarchy)
				{
					continue;
				}
				// A die with an enabled box counts as the player's own; own and opponent dice are
				// numbered separately, in FindObjectsOfType order.
				bool owner = d.box != null && d.box.enabled;
				int index = owner ? ++own : ++other;
				Vector3 p = d.transform.position;
				// Dice with both x and z at -9.9 or below are left out, but they have already used
				// up an index above, so the other dice keep their numbers.
				if (p.x <= -9.9f && p.z <= -9.9f)
				{
					continue;
				}
				Vector3 s = Camera.main.WorldToScreenPoint(p);
				// The screen point is rounded to whole pixels by the "0" format.
				string line = string.Format(CultureInfo.InvariantCulture, "die {0} {1}: {2} at ({3:0}, {4:0})",
					owner ? "own" : "opponent", index, FaceUp(d.model != null ? d.model : d.transform), s.x, s.y);
				if (d.IsSelected())
				{
					line += " (selected)";
				}
				sb.AppendLine(line);
			}
		}

		/// <summary>
		/// Local axes in face order: index i holds the axis of face i + 1.
		/// </summary>
		static readonly Vector3[] FaceAxes =
		{
			new Vector3(0, -1, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0),
			new Vector3(-1, 0, 0), new Vector3(0, 0, -1), new Vector3(0, 1, 0)
		};

		public static int FaceUp(Transform model)
		{
			int best = 0;
			float bestY = float.MinValue;
			for (int i = 0; i < FaceAxes.Length; i++)
			{
				// Each face axis is rotated into world space, and the one with the highest y is
				// up; ties keep the earlier face, and an unrotated model shows 6.
				float y = (model.rotation * FaceAxes[i]).y;
				if (y > bestY)
				{
					bestY = y;
					best = i;
				}
			}
			return best + 1;
		}

		// ---- parsing -----------------------------------------------------------------------------

		static string Quote(string s)
		{
			// Carriage returns are dropped and each line feed becomes " | ", so a value always
			// fits on one screen line; inner quotes are not escaped.
			return "\"" + s.Replace("\r", "").Replace("\n", " | ") + "\"";
		}

		static void Need(List<string> a, int count)
		{
			if (a.Count < count)
			{
				// a[0] always exists here, because Run returns before dispatch on an empty token
				// list.
				throw new ArgumentException("missing arguments for " + a[0]);
			}
		}

		static float ParseFloat(string s)
		{
			float f;
			// Invariant culture takes a point as the decimal separator on every machine;
			// NumberStyles.Float also admits signs, exponents and surrounding spaces.
			if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			{
				throw new ArgumentException("not a number: " + s);
			}
			return f;
		}

		/// <summary>Words split at spaces; "double quotes" keep spaces (and "" is an empty word).</summary>
		static List<string> Tokens(string line)
		{
			// Quotes toggle quoting anywhere in a word, so ab"c d"e gives one token "abc de"; a
			// quote alone starts a token, which makes "" an empty word; an unclosed quote runs to
			// the end of the line.
			List<string> list = new List<string>();
			if (line == null)
			{
				return list;
			}
			StringBuilder cur = null;
			bool quoted = false;
			foreach (char ch in line.Trim())
			{
				if (ch == '"')
				{
					quoted = !quoted;
					if (cur == null)
					{
						cur = new StringBuilder();
					}
				}
				else if (char.IsWhiteSpace(ch) && !quoted)
				{
					if (cur != null)
					{
						list.Add(cur.ToString());
						cur = null;
					}
				}
				else
				{
					if (cur == null)
					{
						cur = new StringBuilder();
					}
					cur.Append(ch);
				}
			}
			if (cur != null)
			{
				list.Add(cur.ToString());
			}
			return list;
		}
	}
}
