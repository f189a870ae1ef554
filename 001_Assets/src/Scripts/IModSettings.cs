///<summary>
///Implemented by mods that have a settings panel in the mods settings tab.
///</summary>
public interface IModSettings {

	void onSettingsOpened();

	void onDrawSettingsUI();

	void onSettingsClosed();

}
