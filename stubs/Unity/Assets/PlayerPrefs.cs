// Stand-in for the Unity engine: PlayerPrefs (kept in memory and saved to playerprefs.json in
// EngineHost.DataPath) and SystemInfo.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// The file's form: each key holds one int, float or string value.
		class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly object sync = new object();
		static readonly JsonSerializerOptions options = new JsonSerializerOptions
		{
			WriteIndented = true,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
		};
		static Store store;
		static string loadedFrom;

		static string FilePath
		{
			get { return string.IsNullOrEmpty(EngineHost.DataPath) ? null : Path.Combine(EngineHost.DataPath, "playerprefs.json"); }
		}

		// Loads the file on first use, and again whenever the data folder changes.
		static Store Current
		{
			get
			{
				string path = FilePath;
				if (store == null || path != loadedFrom)
				{
					store = null;
					if (path != null && File.Exists(path))
					{
						try
						{
							store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options);
						}
						catch (JsonException e)
						{
							Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message);
						}
					}
					store = store ?? new Store();
					loadedFrom = path;
				}
				return store;
			}
		}

		public static void Save()
		{
			lock (sync)
			{
				Store s = Current;
				if (loadedFrom == null)
				{
					return;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
				string temp = loadedFrom + ".tmp";
				File.WriteAllText(temp, JsonSerializer.Serialize(s, options));
				File.Move(temp, loadedFrom, true);
			}
		}

		static void Set<T>(string key, T value, Dictionary<string, T> into)
		{
			lock (sync)
			{
				Store s = Current;
				s.Ints.Remove(key);
				s.Floats.Remove(key);
				s.Strings.Remove(key);
				into[key] = value;
				// Unity keeps prefs in memory until Save or quit, but this stub writes the whole
				// file on every set, so a crash loses nothing already set.
				Save();
			}
		}

		static T Get<T>(string key, T defaultValue, System.Func<Store, Dictionary<string, T>> from)
		{
			lock (sync)
			{
				T value;
				return from(Current).TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static void SetInt(string key, int value) { lock (sync) { Set(key, value, Current.Ints); } }
		public static void SetFloat(string key, float value) { lock (sync) { Set(key, value, Current.Floats); } }
		public static void SetString(string key, string value) { lock (sync) { Set(key, value ?? string.Empty, Current.Strings); } }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue, s => s.Ints); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue, s => s.Floats); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue, s => s.Strings); }

		public static bool HasKey(string key)
		{
			lock (sync)
			{
				Store s = Current;
				return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (sync)
			{
				Store s = Current;
				if (s.Ints.Remove(key) | s.Floats.Remove(key) | s.Strings.Remove(key))
				{
					Save();
				}
			}
		}

		public static void DeleteAll()
		{
			lock (sync)
			{
				store = new Store();
				loadedFrom = FilePath;
				Save();
			}
		}
	}

	public static class SystemInfo
	{
		// A new id for each data folder, kept in a file there (as a device keeps its id).
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (string.IsNullOrEmpty(EngineHost.DataPath))
				{
					// With no data folder every caller gets this same fixed id, unlike Unity,
					// which reports an id for the device.
					return "standin-device";
				}
				string path = Path.Combine(EngineHost.DataPath, "device-id.txt");
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(EngineHost.DataPath);
					File.WriteAllText(path, System.Guid.NewGuid().ToString("N"));
				}
				return File.ReadAllText(path).Trim();
			}
		}

		/// <summary>
		/// These are fixed values in this stub, unlike Unity, which reports the device's model and
		/// its graphics memory in megabytes.
		/// </summary>
		public static string deviceModel { get { return "Stand-in console"; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
		public static int graphicsMemorySize { get { return 1024; } }
	}
}
