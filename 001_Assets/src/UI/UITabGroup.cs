/*
 * Extends tab buttons with content panels: button i is paired with child i of "Content", and
 * opening a tab shows only that panel, refits the enclosing window frame, then lets the base class
 * tint the buttons and raise the change event. A panel's UITabSettings title becomes its button's
 * tooltip unless the button already has one, and the first tab opens on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class UITabGroup : UITabbedButtons {

        private Transform[] tabPanels;
        private Transform contentHolder;

        protected override void Awake () {
            base.Awake();

            tabPanels = new Transform[tabButtons.Length];

            contentHolder = transform.FindChild("Content");
            for (int i = 0; i < tabButtons.Length; i++)
            {
                // With more buttons than panels the pairing stops here, and tabPanels entries past
                // the last content child stay null.
                if (i >= contentHolder.childCount)
                {
                    Debug.LogError("There are more tab buttons than content panels!");
                    break;
                }

                var content = contentHolder.GetChild(i);
                tabPanels[i] = content;

                var tabSettings = content.GetComponent<UITabSettings>();
                if (tabSettings != null && tabButtons[i].GetComponent<UITooltip>() == null)
                {
                    var tooltip = tabButtons[i].gameObject.AddComponent<UITooltip>();
                    tooltip.text = I18N.GetString(tabSettings.title);
                }
            }

            if (tabButtons.Length > 0)
            {
                openTab(0);
            }
        }
        

        protected override void setTabButtonHidden(Button tabButton, int tabButtonIndex)
        {
            base.setTabButtonHidden(tabButton, tabButtonIndex);
            tabPanels[tabButtonIndex].gameObject.SetActive(false);
        }

        /// <summary>
        /// Finds the panel by reference; a panel that is not in tabPanels opens nothing.
        /// </summary>
        public void openTab(Transform openedTabPanel)
        {
            var index = 0;
            foreach (var tabPanel in tabPanels)
            {
                if (tabPanel == openedTabPanel)
                {
                    openTab(index);
                    break;
                }
                index++;
            }
        }
        
        public override void openTab(int index)
        {
            var i = 0;
            foreach (var tabPanel in tabPanels)
            {
                bool active = i == index;
                tabPanel.gameObject.SetActive(active);

                i++;
            }

            // Runs after the panels are switched, so the minimum size is computed with the newly
            // shown panel active.
            UIWindowFrame windowFrame = this.GetComponentInParent<UIWindowFrame>();
            if (windowFrame != null)
            {
                windowFrame.updateMinimumWindowSize();
            }

            base.openTab(index);
        }
    }
}
