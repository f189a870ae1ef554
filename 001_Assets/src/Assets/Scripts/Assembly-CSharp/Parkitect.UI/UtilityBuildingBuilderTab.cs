/*
 * Builder tab listing the utility buildings. It also lists the trash dump and deliveries pad, but
 * only in the scenario editor. After a deliveries building is built, it updates the parent
 * window's transport builder state and refreshes this tab.
 */
namespace Parkitect.UI {
	public class UtilityBuildingBuilderTab : BuilderTab {
		protected override void addItems() {
			foreach (UtilityBuilding utilityBuilding in ScriptableSingleton<AssetManager>.Instance.getUtilityBuildingObjects()) {
				addItem(utilityBuilding);
			}

			if (GameController.Instance.isInScenarioEditor) {
				addItem(ScriptableSingleton<AssetManager>.Instance.trashDumpGO);
				addItem(ScriptableSingleton<AssetManager>.Instance.deliveriesPadGo);
			}
		}

		protected override void onBuilt(SerializedMonoBehaviour builtObjectInstance) {
			base.onBuilt(builtObjectInstance);

			if (builtObjectInstance is DeliveriesBuilding) {
				GetComponentInParent<UtilityBuildingBuilderWindow>().setTransportSystemBuilderEnabledState();
				refresh();
			}
		}
	}
}
