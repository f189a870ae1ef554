namespace Parkitect.UI
{
	using UnityEngine;

	// A new scenario first asks for the park size; the editor's menus are shown after that.
	public class ScenarioEditorController : MonoBehaviour
	{
		public GameObject[] menus;

		private void Start()
		{
			if (GameController.Instance.isLoadedFromFile)
			{
				this.EnableMenus();
				return;
			}

			foreach (GameObject menu in this.menus)
			{
				menu.SetActive(false);
			}
			ParkSizeSettingsWindow window = Instantiate(UIAssetManager.Instance.parkSizeSettingsWindowGO);
			window.scenarioEditorController = this;
		}

		public void EnableMenus()
		{
			foreach (GameObject menu in this.menus)
			{
				menu.SetActive(true);
			}
		}
	}
}
