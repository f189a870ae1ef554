/*
 * Fills the builder tab with one item per structure object from the asset manager.
 */
using UnityEngine;

namespace Parkitect.UI {
	public class StructureBuilderTab : BuilderTab {
		protected override void addItems() {
			foreach (Structure structure in ScriptableSingleton<AssetManager>.Instance.getStructureObjects()) {
				this.addItem(structure);
			}
		}
	}
}
