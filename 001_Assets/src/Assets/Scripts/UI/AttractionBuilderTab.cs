/*
 * Fills a builder tab with attraction objects whose category tag starts with this tab's tag,
 * ignoring case, and which report themselves available. It then drives the enclosing window frame
 * through a build: the frame is hidden once an item is picked, shown again if the build is
 * cancelled, and closed after something is built.
 */
namespace Parkitect.UI
{
	using System;

	public class AttractionBuilderTab : BuilderTab
	{
        protected override void addItems()
        {
            var attractionObjects = ScriptableSingleton<AssetManager>.Instance.getAttractionObjects();
            foreach (var attractionObject in attractionObjects)
            {
                // This is a prefix test, so an object whose tag is longer but begins with this
                // tab's tag is listed here as well.
                if (!attractionObject.categoryTag.StartsWith(this.categoryTag, StringComparison.OrdinalIgnoreCase) || !attractionObject.isAvailable())
                    continue;

                addItem(attractionObject);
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
