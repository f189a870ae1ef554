/*
 * Moves each stats panel that the attraction provides into this tab's content area, then calls
 * setObject on every ObjectInfoTab<Attraction> inside it, inactive ones included, so nested panels
 * show the same attraction.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class AttractionStatsTab : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private RectTransform content;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);

            foreach (var statsUiPanel in attraction.getStatsUIPanels())
            {
                statsUiPanel.transform.SetParent(content, false);

                foreach (ObjectInfoTab<Attraction> objectInfoTab in
                    statsUiPanel.GetComponentsInChildren<ObjectInfoTab<Attraction>>(true))
                {
                    objectInfoTab.setObject(attraction);
                }
            }
        }
    }
}
