using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

///<summary>
///Lists the languages the game can be shown in: the source language (English) and a gettext .po file per
///language in StreamingAssets/Translations, named by its ISO code (e.g. de.po).
///</summary>
public class TranslationFileManager : ScriptableSingleton<TranslationFileManager>
{
	public class TranslationFile
	{
		public string languageName;
		public string isoCode;
		public string path;
	}

	private List<TranslationFile> translationFiles;

	public IList<TranslationFile> getTranslationFiles()
	{
		if (translationFiles == null)
		{
			translationFiles = new List<TranslationFile>();
			translationFiles.Add(new TranslationFile { languageName = "English", isoCode = "en" });
			string folder = System.IO.Path.Combine(Application.streamingAssetsPath, "Translations");
			if (Directory.Exists(folder))
			{
				foreach (string filePath in Directory.GetFiles(folder, "*.po"))
				{
					string isoCode = System.IO.Path.GetFileNameWithoutExtension(filePath);
					translationFiles.Add(new TranslationFile { languageName = getLanguageName(isoCode), isoCode = isoCode, path = filePath });
				}
			}
		}
		return translationFiles.AsReadOnly();
	}

	public TranslationFile getTranslationFile(string isoCode)
	{
		foreach (TranslationFile translationFile in getTranslationFiles())
		{
			if (translationFile.isoCode == isoCode)
				return translationFile;
		}
		return null;
	}

	private static string getLanguageName(string isoCode)
	{
		try
		{
			return CultureInfo.GetCultureInfo(isoCode.Replace('_', '-')).NativeName;
		}
		catch (CultureNotFoundException)
		{
			return isoCode;
		}
	}
}
