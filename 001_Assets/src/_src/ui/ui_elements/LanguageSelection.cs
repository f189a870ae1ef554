/*
 * Fills a dropdown with the available translation files and switches the game language when a
 * different one is picked. The dropdown index is used directly as an index into
 * getTranslationFiles, so both methods rely on that list keeping the same order.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class LanguageSelection : MonoBehaviour
	{
		private Dropdown dropdown;

		private void Awake()
		{
			this.dropdown = base.GetComponent<Dropdown>();
			TranslationFileManager.TranslationFile translationFile = ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFile(Settings.Instance.localeIsoCode);
			int index = 0;
			int selectedIndex = 0;
			foreach (TranslationFileManager.TranslationFile current in ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFiles())
			{
				this.dropdown.options.Add(new Dropdown.OptionData(current.languageName));
				if (current == translationFile)
				{
					// Files are compared by reference; if none matches the current locale, the
					// first entry stays selected.
					selectedIndex = index;
				}
				index++;
			}
			this.dropdown.RefreshShownValue();
			this.dropdown.value = selectedIndex;
		}

		public void onChangeLanguage(int languageIndex)
		{
			TranslationFileManager.TranslationFile translationFile = ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFiles()[languageIndex];
			// Choosing the language already in use returns without reloading it or raising the
			// locale event.
			if (Settings.Instance.localeIsoCode == translationFile.isoCode)
			{
				return;
			}
			Settings.Instance.localeIsoCode = translationFile.isoCode;
			I18N.LoadLanguage(translationFile);
			EventManager.Instance.RaiseOnLocaleChanged();
		}
	}
}
