/*
 * A lazily created instance holds a table from source text to its translated forms, parsed from a
 * gettext .po file. The first access loads the file for the locale in the settings; LoadLanguage
 * clears the table and loads another file, and English has no path, so it leaves the table empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

///<summary>
///Translates the game's (English) texts into the language chosen in the settings; without a translation the text itself is the answer.
///</summary>
public class I18N
{
	private static I18N instance;

	private Dictionary<string, string[]> translations = new Dictionary<string, string[]>();

	public static I18N GetInstance()
	{
		if (instance == null)
		{
			instance = new I18N();
			TranslationFileManager.TranslationFile translationFile = ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFile(Settings.Instance.localeIsoCode);
			if (translationFile != null)
				instance.load(translationFile);
		}
		return instance;
	}

	public static void LoadLanguage(TranslationFileManager.TranslationFile translationFile)
	{
		GetInstance().load(translationFile);
	}

	public static string GetString(string text, params object[] args)
	{
		if (text == null)
			return null;

		string[] translation;
		if (GetInstance().translations.TryGetValue(text, out translation) && translation[0].Length > 0)
			text = translation[0];

		// Text is only run through string.Format when arguments are passed, so braces in plain
		// text need no escaping.
		return args != null && args.Length > 0 ? string.Format(text, args) : text;
	}

	public static string GetPluralString(string singular, string plural, int count, params object[] args)
	{
		string text = count == 1 ? singular : plural;
		string[] translation;
		// Plural entries are keyed by the singular msgid; with no args the count fills {0}, so
		// "{0} guests" and 3 give "3 guests".
		if (GetInstance().translations.TryGetValue(singular, out translation))
		{
			int form = count == 1 ? 0 : 1;
			if (form < translation.Length && translation[form].Length > 0)
				text = translation[form];
		}

		return string.Format(text, args != null && args.Length > 0 ? args : new object[] { count });
	}

	// reads a gettext .po file: msgid, msgid_plural, msgstr / msgstr[n], strings may continue on the next lines
	private void load(TranslationFileManager.TranslationFile translationFile)
	{
		translations.Clear();
		if (translationFile.path == null || !File.Exists(translationFile.path))
			return;

		string msgid = null;
		List<string> msgstr = new List<string>();
		StringBuilder current = null;
		foreach (string rawLine in File.ReadAllLines(translationFile.path))
		{
			string line = rawLine.Trim();
			if (line.StartsWith("msgid "))
			{
				add(msgid, msgstr);
				msgstr = new List<string>();
				current = new StringBuilder(unquote(line.Substring(6)));
				msgid = null;
			}
			else if (line.StartsWith("msgstr"))
			{
				// For a plain entry the msgid text is captured here; after msgid_plural it is
				// already set, so the plural text is discarded.
				if (msgid == null && current != null)
					msgid = current.ToString();
				current = new StringBuilder(unquote(line.Substring(line.IndexOf(' ') + 1)));
				msgstr.Add(null);
			}
			else if (line.StartsWith("msgid_plural"))
			{
				msgid = current.ToString();
				current = new StringBuilder();
			}
			else if (line.StartsWith("\"") && current != null)
			{
				current.Append(unquote(line));
			}
			// Runs after every line so continuation lines keep the latest msgstr slot up to date.
			if (msgstr.Count > 0 && current != null)
				msgstr[msgstr.Count - 1] = current.ToString();
		}
		add(msgid, msgstr);
	}

	private void add(string msgid, List<string> msgstr)
	{
		// Drops the .po header, whose msgid is empty, and the empty first flush.
		if (!string.IsNullOrEmpty(msgid) && msgstr.Count > 0)
			translations[msgid] = msgstr.ToArray();
	}

	private static string unquote(string quoted)
	{
		quoted = quoted.Trim();
		if (quoted.Length >= 2 && quoted[0] == '"')
			quoted = quoted.Substring(1, quoted.Length - 2);
		return quoted.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\"", "\"").Replace("\\\\", "\\");
	}
}
