/*
 * Moves each settings panel that the attraction provides into this tab's content area, then calls
 * setObject on every ObjectInfoTab<Attraction> inside it, inactive ones included, so nested panels
 * are bound to the same attraction.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class AttractionSettingsTab : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private RectTransform content;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);

            foreach (RectTransform settingsUiPanel in attraction.getSettingsUIPanels())
            {
                settingsUiPanel.transform.SetParent(content, false);

                foreach (ObjectInfoTab<Attraction> objectInfoTab in
                    settingsUiPanel.GetComponentsInChildren<ObjectInfoTab<Attraction>>(true))
                {
                    objectInfoTab.setObject(attraction);
                }
            }
        }
    }
}
