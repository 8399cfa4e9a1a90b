using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Texts of the game in the player's language. Each language is a table in
/// Resources/Localization/{language}.txt, one "key=value" a line; "\n" in a value is a line break,
/// and lines that are empty or start with '#' are skipped. The chosen language is saved in
/// PlayerPrefs, so it is kept across launches.
/// </summary>
public static class LocalizationController
{
	public const string ENGLISH = "English";
	public const string RUSSIAN = "Russian";

	/// <summary>
	/// What GetText returns for a key the table lacks; callers compare against it to hide goods the
	/// client has no name for.
	/// </summary>
	public const string UNKNOWN_LOCALIZATION_TEXT = "???";

	private const string LANGUAGE_PREFS_KEY = "Language";
	private const string TABLES_FOLDER = "Localization/";

	private static string language = null;
	private static Dictionary<string, string> texts = null;
	private static HashSet<string> reportedKeys = new HashSet<string>();

	/// <summary>
	/// The text for a key in the current language, or UNKNOWN_LOCALIZATION_TEXT. The saved language
	/// is loaded on first use.
	/// </summary>
	public static string GetText(string key)
	{
		EnsureLoaded();
		string value;
		if (key != null && texts.TryGetValue(key, out value))
		{
			return value;
		}
		// Each missing key is reported once, so a text redrawn every frame does not flood the log.
		if (reportedKeys.Add(language + "|" + key))
		{
			Debug.LogWarning(string.Format("Localization: no text for \"{0}\" in {1}", key, language));
		}
		return UNKNOWN_LOCALIZATION_TEXT;
	}

	public static string GetLanguage()
	{
		EnsureLoaded();
		return language;
	}

	/// <summary>
	/// Makes lang the current language and saves the choice. A language without a table falls back
	/// to English.
	/// </summary>
	public static void Load(string lang)
	{
		if (lang != ENGLISH && lang != RUSSIAN)
		{
			Debug.LogWarning("Localization: unknown language " + lang + ", using " + ENGLISH);
			lang = ENGLISH;
		}
		texts = ReadTable(lang);
		language = lang;
		reportedKeys.Clear();
		PlayerPrefs.SetString(LANGUAGE_PREFS_KEY, lang);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Loads the language saved by an earlier Load, or on the first launch the device's language
	/// (Russian for Russian and Ukrainian, otherwise English).
	/// </summary>
	public static void LoadSavedLanguage()
	{
		string lang = PlayerPrefs.GetString(LANGUAGE_PREFS_KEY, string.Empty);
		if (string.IsNullOrEmpty(lang))
		{
			lang = (Application.systemLanguage == SystemLanguage.Russian || Application.systemLanguage == SystemLanguage.Ukrainian) ? RUSSIAN : ENGLISH;
		}
		Load(lang);
	}

	private static void EnsureLoaded()
	{
		if (texts == null)
		{
			LoadSavedLanguage();
		}
	}

	private static Dictionary<string, string> ReadTable(string lang)
	{
		Dictionary<string, string> table = new Dictionary<string, string>();
		TextAsset asset = Resources.Load(TABLES_FOLDER + lang) as TextAsset;
		if (asset == null)
		{
			Debug.LogError("Localization: table not found: " + TABLES_FOLDER + lang);
			return table;
		}
		string[] lines = asset.text.Split('\n');
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i].TrimEnd('\r');
			if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
			{
				continue;
			}
			int separator = line.IndexOf('=');
			if (separator <= 0)
			{
				Debug.LogWarning(string.Format("Localization: line {0} of {1} is not key=value", i + 1, lang));
				continue;
			}
			string key = line.Substring(0, separator).Trim();
			string value = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
			table[key] = value;
		}
		return table;
	}
}
