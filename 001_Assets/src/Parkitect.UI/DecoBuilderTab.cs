/*
 * Fills the decoration builder tab with every deco object that reports itself available and whose
 * theme the theme filter bar does not filter out.
 */
namespace Parkitect.UI
{
    public class DecoBuilderTab : ThemedBuilderTab
    {
        protected override void addItems()
        {
            foreach (Deco deco in AssetManager.Instance.getDecoObjects())
            {
                if (deco.isAvailable() && !themeFiltersBar.isFilteredOut(deco))
                {
                    addItem(deco);
                }
            }
        }
    }
}
