/*
 * Builder tab that lists only shops whose isAvailable returns true. Its window frame is hidden
 * while an item is selected for placement, shown again when the build is cancelled and closed once
 * something is built. Each override runs the base behaviour first.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ShopBuilderTab : BuilderTab
	{
		protected override void addItems()
		{
			foreach (Shop shopObject in ScriptableSingleton<AssetManager>.Instance.getShopObjects())
			{
				if (!shopObject.isAvailable())
					continue;
				
				addItem(shopObject);
			}
		}

		protected override void onBuilt(SerializedMonoBehaviour builtObjectInstance)
		{
			base.onBuilt(builtObjectInstance);
			
			GetComponentInParent<UIWindowFrame>().close();
		}

		protected override void onSelectedItem(UIItemEntry itemEntry)
		{
			base.onSelectedItem(itemEntry);
			
			GetComponentInParent<UIWindowFrame>().hide();
		}

		protected override void onCancelledBuild()
		{
			base.onCancelledBuild();
			
			GetComponentInParent<UIWindowFrame>().show();
		}
	}
}
