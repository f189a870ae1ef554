/*
 * Binds the game options panel to Settings.Instance: tutorial, background running, units, UI
 * scale, grid lines, autosave, sandbox money and six audio volumes. Awake fills the autosave
 * dropdown, and OnEnable copies the current settings into every control each time the tab is
 * enabled. The public handlers write changes back, update the value labels and raise events so
 * other systems can react. The autosave interval is stored in seconds but shown as a dropdown
 * index, and two switch tables convert between them. The voice and ride music labels show their
 * volume multiplied by the world SFX volume.
 */
namespace Parkitect.UI
{
	using UnityEngine;
	using UnityEngine.UI;

	public class GameSettingsTab : MonoBehaviour
	{
		[SerializeField]
		private Toggle showTutorialToggle;
		
		[SerializeField]
		private Toggle runInBackgroundToggle;

		[SerializeField]
		private Dropdown unitSystemDropdown;

		[SerializeField]
		private Slider uiScaleSlider;

		[SerializeField]
		private Text uiScaleLabel;

		[SerializeField]
		private Slider gridLineIntensitySlider;
		
		[SerializeField]
		private Text gridLineIntensityValueLabel;
		
		[SerializeField]
		private Dropdown autosaveIntervalDropdown;

		[SerializeField]
		private Toggle sandboxMoney;

		[SerializeField]
		private Slider worldSfxSlider;

		[SerializeField]
		private Text worldSfxValueLabel;

		[SerializeField]
		private Slider voicesSlider;

		[SerializeField]
		private Text voicesValueLabel;

		[SerializeField]
		private Slider globalSfxSlider;

		[SerializeField]
		private Text globalSfxValueLabel;
		
		[SerializeField]
		private Slider ambianceSlider;

		[SerializeField]
		private Text ambianceValueLabel;

		[SerializeField]
		private Slider backgroundMusicSlider;

		[SerializeField]
		private Text backgroundMusicValueLabel;

		[SerializeField]
		private Slider rideMusicSlider;

		[SerializeField]
		private Text rideMusicValueLabel;
		
		/// <summary>
		/// Remembers Settings.showGrid between pointer down and pointer up on the grid intensity
		/// slider.
		/// </summary>
		private bool shouldGridLinesBeEnabled = false;

		private void Awake()
		{
			// The option order must match the index tables in OnEnable and
			// onAutosaveIntervalChanged: 0 Off, 1 five minutes, 2 fifteen, 3 thirty, 4 one hour.
			this.autosaveIntervalDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Off")));
			this.autosaveIntervalDropdown.options.Add(new Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 5)));
			this.autosaveIntervalDropdown.options.Add(new Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 15)));
			this.autosaveIntervalDropdown.options.Add(new Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 30)));
			this.autosaveIntervalDropdown.options.Add(new Dropdown.OptionData(I18N.GetPluralString("1 hour", "{0} hours", 1)));
			this.autosaveIntervalDropdown.RefreshShownValue();
		}

		private void OnEnable()
		{
			this.showTutorialToggle.isOn = Settings.Instance.tutorialEnabled;
			this.runInBackgroundToggle.isOn = Settings.Instance.runInBackground;
			// The enum value is used as the dropdown index, so the dropdown options must follow
			// the order of Settings.UnitSystem.
			this.unitSystemDropdown.value = (int) Settings.Instance.unitSystem;
			// The slider works in tenths: a scale of 1.2 sets the slider to 12, and
			// onUIScaleChanged divides by 10 to get 1.2 back.
			this.uiScaleSlider.value = Settings.Instance.uiScale * 10;
			this.gridLineIntensitySlider.value = Settings.Instance.gridLineIntensity;
			this.sandboxMoney.isOn = Settings.Instance.sandboxMoney;
			
			int autosaveIntervalIndex = 0;
			
			// Converts seconds to a dropdown index. Any interval not in the table, including 0, is
			// shown as Off (index 0) without changing the stored value.
			switch (Settings.Instance.autosaveInterval)
			{
				case 300:
					autosaveIntervalIndex = 1;
					break;
				
				case 900:
					autosaveIntervalIndex = 2;
					break;
				
				case 1800:
					autosaveIntervalIndex = 3;
					break;
				
				case 3600:
					autosaveIntervalIndex = 4;
					break;
				
				default:
					autosaveIntervalIndex = 0;
					break;
			}

			this.autosaveIntervalDropdown.value = autosaveIntervalIndex;

			this.globalSfxSlider.value = Settings.Instance.audioGlobalSfxVolume;
			this.ambianceSlider.value = Settings.Instance.audioAmbianceVolume;
			this.backgroundMusicSlider.value = Settings.Instance.audioBackgroundMusicVolume;
			this.worldSfxSlider.value = Settings.Instance.audioWorldSfxVolume;
			this.voicesSlider.value = Settings.Instance.audioVoicesVolume;
			this.rideMusicSlider.value = Settings.Instance.audioRideMusicVolume;
		}

		public void onShowTutorialChanged(bool value)
		{
			Settings.Instance.changeTutorialEnabled(value);
		}
		
		public void onRunInBackgroundChanged(bool value)
		{
			Settings.Instance.changeRunInBackground(value);
		}

		public void onUnitSystemChanged(int index)
		{
			// Reverse of the cast in OnEnable; the temperature changed event is raised once the
			// new unit system is stored.
			Settings.Instance.unitSystem = (Settings.UnitSystem) index;
			EventManager.Instance.RaiseOnTemperatureChanged();
		}
		
		public void onUIScaleChanged(float value)
		{
			value = value / 10f;

			Settings.Instance.uiScale = value;
			this.uiScaleLabel.text = TextUtility.formatNumber(value, 2);

			InternalEventManager.Instance.RaiseOnUIScaleChanged();
		}
		
		public void onGridLineIntensityChanged(float value)
		{
			Settings.Instance.gridLineIntensity = value;
			this.gridLineIntensityValueLabel.text = TextUtility.formatNumber(value, 2);

			InternalEventManager.Instance.RaiseOnGridLinesIntensityChanged();
		}

		public void onGridLineSliderPointerDown()
		{
			// The grid is forced on while the slider is held, and the previous showGrid value is
			// saved for pointer up. Both pointer handlers skip the grid when no GameController
			// instance exists.
			this.shouldGridLinesBeEnabled = Settings.Instance.showGrid;

			if (GameController.Instance != null)
			{
				GameController.Instance.enableTerrainGrid(true);
			}
		}
		
		public void onGridLineSliderPointerUp()
		{
			// Restores the grid state saved at pointer down.
			if (GameController.Instance != null)
			{
				GameController.Instance.enableTerrainGrid(this.shouldGridLinesBeEnabled);
			}
		}

		public void onAutosaveIntervalChanged()
		{
			// Reads the dropdown directly instead of taking a parameter and maps the index to
			// seconds. For example, index 2 gives 900, and any unknown index gives 0.
			int index = this.autosaveIntervalDropdown.value;
			int interval = 0;
			
			switch (index)
			{
				case 1:
					interval = 300;
					break;

				case 2:
					interval = 900;
					break;

				case 3:
					interval = 1800;
					break;

				case 4:
					interval = 3600;
					break;
				
				default:
					interval = 0;
					break;
			}

			Settings.Instance.autosaveInterval = interval;

			InternalEventManager.Instance.RaiseOnAutoSaveIntervalChanged();
		}

		public void onSandboxMoneyChanged(bool value)
		{
			Settings.Instance.changeSandboxMoney(value);
		}

		public void onWorldSfxValueChanged(float value)
		{
			Settings.Instance.changeAudioWorldSfxVolume(value);
			this.worldSfxValueLabel.text = Mathf.RoundToInt(value * 100f) + "%";
			// The voices and ride music labels depend on world SFX, so both are recomputed here.
			// For example, voices at 0.5 with world SFX at 0.8 shows 40%.
			this.voicesValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioVoicesVolume * Settings.Instance.audioWorldSfxVolume * 100f) + "%";
			this.rideMusicValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioRideMusicVolume * Settings.Instance.audioWorldSfxVolume * 100f) + "%";
		}

		public void onVoicesValueChanged(float value)
		{
			Settings.Instance.changeAudioVoicesVolume(value);
			// Shows the voices volume read back from Settings after the change, multiplied by
			// world SFX.
			this.voicesValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioVoicesVolume * Settings.Instance.audioWorldSfxVolume * 100f) + "%";
		}

		public void onGlobalSfxValueChanged(float value)
		{
			Settings.Instance.changeAudioGlobalSfxVolume(value);
			this.globalSfxValueLabel.text = Mathf.RoundToInt(value * 100f) + "%";
		}

		public void onAmbianceValueChanged(float value)
		{
			Settings.Instance.changeAudioAmbianceVolume(value);
			this.ambianceValueLabel.text = Mathf.RoundToInt(value * 100f) + "%";
		}

		public void onBackgroundMusicValueChanged(float value)
		{
			Settings.Instance.changeAudioBackgroundMusicVolume(value);
			this.backgroundMusicValueLabel.text = Mathf.RoundToInt(value * 100f) + "%";
		}

		public void onRideMusicValueChanged(float value)
		{
			Settings.Instance.changeAudioRideMusicVolume(value);
			this.rideMusicValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioRideMusicVolume * Settings.Instance.audioWorldSfxVolume * 100f) + "%";
		}
	}
}
