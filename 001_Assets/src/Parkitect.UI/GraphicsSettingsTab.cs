/*
 * Builds and runs a graphics settings panel. Awake fills the resolution list and the quality
 * dropdown, and it fills the monitor dropdown only when there are several displays. OnEnable
 * re-syncs the toggles and the color filter dropdown from Settings and the screen each time the
 * tab is shown. The public on... handlers are UI callbacks that send changes either to
 * Settings.Instance or straight to Unity's Screen and QualitySettings. Resolution rows are
 * ResolutionEntry instances whose OnSelected event routes back here. A monitor switch stores the
 * choice in PlayerPrefs, resizes the screen over three frames and then rebuilds the resolution
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class GraphicsSettingsTab : MonoBehaviour
	{
		/// <summary>
		/// Prefab cloned once for each entry of Screen.resolutions.
		/// </summary>
		public ResolutionEntry resolutionEntryGO;

		[SerializeField] private Toggle fullscreenToggle;
		[SerializeField] private Dropdown monitorSelectionDropdown;
		[SerializeField] private Toggle vsyncToggle;
		[SerializeField] private Toggle ssaoToggle;
		[SerializeField] private Toggle tiltShiftToggle;
		[SerializeField] private Toggle bloomToggle;
		[SerializeField] private Toggle rainEffectToggle;
		[SerializeField] private Dropdown qualityLevelSelectionDropdown;
		[SerializeField] private Dropdown colorCorrectionFilterDropdown;

		[SerializeField] private RectTransform resolutionsContent;
		[SerializeField] private ToggleGroup resolutionsToggleGroup;

		private void Awake()
		{
			updateResolutions();

			foreach (string qualityLevelName in QualitySettings.names)
				qualityLevelSelectionDropdown.options.Add(new Dropdown.OptionData(qualityLevelName));

			// Options are appended to whatever the dropdown already holds, in
			// QualitySettings.names order, so an option's index equals its quality level index and
			// the engine's current level can be selected directly.
			qualityLevelSelectionDropdown.RefreshShownValue();
			qualityLevelSelectionDropdown.value = QualitySettings.GetQualityLevel();

			// With a single display the monitor dropdown stays empty and hidden.
			if (Display.displays.Length > 1)
			{
				for (int i = 0; i < Display.displays.Length; i++)
					monitorSelectionDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Monitor {0}", i + 1)));

				monitorSelectionDropdown.RefreshShownValue();
				monitorSelectionDropdown.value = PlayerPrefs.GetInt("UnitySelectMonitor");
			}

			monitorSelectionDropdown.gameObject.SetActive(Display.displays.Length > 1);
		}

		private void OnEnable()
		{
			vsyncToggle.isOn = Settings.Instance.graphicsVSync;
			ssaoToggle.isOn = Settings.Instance.graphicsSSAO;
			tiltShiftToggle.isOn = Settings.Instance.graphicsTiltShift;
			bloomToggle.isOn = Settings.Instance.graphicsBloom;
			rainEffectToggle.isOn = Settings.Instance.graphicsRainEffect;
			fullscreenToggle.isOn = Screen.fullScreen;

			if (Display.displays.Length == 1)
				monitorSelectionDropdown.gameObject.SetActive(false);

			// Cleared and rebuilt on every enable so the list follows the filters AssetManager
			// currently returns; if no filter matches the stored identifier, the first entry
			// (index 0) stays selected.
			colorCorrectionFilterDropdown.ClearOptions();
			int selectedIndex = 0;
			IList<ColorCorrectionFilter> filters = ScriptableSingleton<AssetManager>.Instance.getColorCorrectionFilters();
			for (int i = 0; i < filters.Count; i++)
			{
				ColorCorrectionFilter filter = filters[i];
				colorCorrectionFilterDropdown.options.Add(new Dropdown.OptionData(I18N.GetString(filter.name)));

				if (filter.identifier == Settings.Instance.graphicsColorCorrectionFilterIdentifier)
					selectedIndex = i;
			}

			colorCorrectionFilterDropdown.value = selectedIndex;
		}

		private void updateResolutions()
		{
			// Existing rows are removed first so a rebuild after a monitor switch doesn't leave
			// duplicate entries.
			foreach (Transform child in resolutionsContent)
				Destroy(child.gameObject);

			foreach (Resolution resolution in Screen.resolutions)
			{
				ResolutionEntry resolutionEntry = Instantiate(resolutionEntryGO);
				// The group is assigned and setResolution runs before OnSelected is subscribed, so
				// the row matching the current screen turns on without calling
				// onSelectedResolutionChanged, and the group turns the other rows off when a new
				// one is picked.
				resolutionEntry.toggle.group = resolutionsToggleGroup;
				resolutionEntry.setResolution(resolution);
				resolutionEntry.OnSelected += onSelectedResolutionChanged;
				// Passing false keeps the prefab's local layout values under the content rect.
				resolutionEntry.transform.SetParent(resolutionsContent, false);
			}
		}

		public void onSelectedResolutionChanged(ResolutionEntry resolutionEntry)
		{
			// Does nothing when the chosen row already matches the screen size, and keeps the
			// current fullscreen mode when it does resize.
			if (resolutionEntry.resolution.height != Screen.height || resolutionEntry.resolution.width != Screen.width)
				Screen.SetResolution(resolutionEntry.resolution.width, resolutionEntry.resolution.height, Screen.fullScreen);
		}

		public void onFullscreenChanged(bool enabled)
		{
			// Skips the work when the toggle only reflects the current state, as when OnEnable
			// sets it; the monitor dropdown is then shown only in fullscreen with more than one
			// display.
			if (enabled != Screen.fullScreen)
			{
				Screen.SetResolution(Screen.width, Screen.height, enabled);
				monitorSelectionDropdown.gameObject.SetActive(Display.displays.Length > 1 && enabled);
			}
		}

		public void onQualityLevelChanged(int qualityLevelIndex)
		{
			// Out-of-range indices, such as -1 or any value at or past the name count, are
			// ignored.
			if (qualityLevelIndex < 0 || qualityLevelIndex >= QualitySettings.names.Length)
				return;

			QualitySettings.SetQualityLevel(qualityLevelIndex);
		}

		public void onVSyncChanged(bool value)
		{
			Settings.Instance.changeGraphicsVSync(value);
		}

		public void onSSAOChanged(bool value)
		{
			Settings.Instance.changeGraphicsSSAO(value);
		}

		public void onTiltShiftChanged(bool value)
		{
			Settings.Instance.changeGraphicsTiltShift(value);
		}

		public void onBloomChanged(bool value)
		{
			Settings.Instance.changeGraphicsBloom(value);
		}

		public void onRainEffectChanged(bool value)
		{
			Settings.Instance.changeRainEffect(value);
		}

		public void onMonitorChanged(int monitorIndex)
		{
			// Picking the monitor already stored in PlayerPrefs starts nothing.
			if (monitorIndex != PlayerPrefs.GetInt("UnitySelectMonitor"))
				StartCoroutine(switchMonitor(monitorIndex));
		}

		/// <summary>
		/// Each step waits one frame with yield return null, so one SetResolution is applied before
		/// the next. The sizes are one pixel under and then one pixel over the target display's
		/// system size, e.g. 1919x1079 and then 1921x1081 for a 1920x1080 display, after which the
		/// resolution list is rebuilt.
		/// </summary>
		private IEnumerator switchMonitor(int monitorIndex)
		{
			PlayerPrefs.SetInt("UnitySelectMonitor", monitorIndex);
			yield return null;

			Screen.SetResolution(Display.displays[monitorIndex].systemWidth - 1, Display.displays[monitorIndex].systemHeight - 1, Screen.fullScreen);
			yield return null;

			Screen.SetResolution(Display.displays[monitorIndex].systemWidth + 1, Display.displays[monitorIndex].systemHeight + 1, Screen.fullScreen);
			yield return null;

			updateResolutions();
		}

		public void onColorCorrectionFilterChanged(int index)
		{
			IList<ColorCorrectionFilter> filters = ScriptableSingleton<AssetManager>.Instance.getColorCorrectionFilters();
			if (index < 0 || index >= filters.Count)
				return;

			ColorCorrectionFilter filter = filters[index];
			// Re-selecting the active filter doesn't call Settings again.
			if (Settings.Instance.graphicsColorCorrectionFilterIdentifier == filter.identifier)
				return;

			Settings.Instance.changeGraphicsColorCorrectionFilter(filter.identifier);
		}
	}
}
