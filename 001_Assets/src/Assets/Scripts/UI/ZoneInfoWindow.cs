/*
 * Window for one zone. On setZone it passes the zone to every child tab, including inactive ones,
 * sets the title, adds a rename button and subscribes to the zone's rename and removal events,
 * which OnDestroy undoes. Renaming spawns a rename window, and the name confirmed there is written
 * to the zone.
 */
using UnityEngine.UI;

namespace Parkitect.UI {
	public class ZoneInfoWindow : UIWindow {

		private Zone zone;
		
		public void setZone(Zone zone) {
			// Returning early on the same zone avoids a second rename button and duplicate event
			// handlers.
			if (this.zone == zone) {
				return;
			}

			this.zone = zone;

			foreach (ObjectInfoTab<Zone> objectInfoTab in GetComponentsInChildren<ObjectInfoTab<Zone>>(true)) {
				objectInfoTab.setObject(zone);
			}

			updateWindowTitle();

			Button renameButton = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
			renameButton.onClick.AddListener(rename);
			windowFrame.addTitlebarButton(renameButton.gameObject);
			
			zone.OnNameChanged += updateWindowTitle;
			zone.OnRemove += onDoesntExistAnymore;
		}
		
		protected override void OnDestroy() {
			base.OnDestroy();
			zone.OnNameChanged -= updateWindowTitle;
			zone.OnRemove -= onDoesntExistAnymore;
		}
		
		protected virtual void onDoesntExistAnymore() {
			if (GameController.Instance.isQuittingGame) {
				return;
			}

			windowFrame.close();
		}

		private void updateWindowTitle() {
			windowFrame.setTitle(zone.Name);
		}

		public void rename() {
			RenameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(ScriptableSingleton<UIAssetManager>.Instance.renameWindowGO);
			window.setName(zone.Name);
			window.OnConfirmed += onNameChanged;
		}

		public void onNameChanged(string name) {
			zone.Name = name;
		}
	}
}
