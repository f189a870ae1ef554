using UnityEngine;

namespace Parkitect.UI
{
	/// <summary>
	/// Inventory row that renders a preview of its item. It shows the loading texture until
	/// PreviewRenderer calls onItemRendered.
	/// </summary>
	public class PersonInventoryItemEntry : UIItemEntry
	{
		protected override void renderItemEntry(bool cache)
		{
			if (this.rawImage == null)
				return;

			// Items carrying a CustomColorsAbstract component are rendered without the cache.
			if (this.item.GetComponent<CustomColorsAbstract>() != null)
				cache = false;
			this.rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;
			PreviewRenderer.Instance.render(this.item.gameObject, new PreviewRenderer.OnRendered(this.onItemRendered), cache);
		}
	}
}
