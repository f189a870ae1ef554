/*
 * Treats every Button under a descendant named "Tabs" as a tab, indexed in the order found. Clicks
 * and the PreviousTab/NextTab keys all go through openTab, which highlights the chosen button by
 * alpha, records it as current and raises onTabChanged. Subclasses hook in through the virtual
 * openTab and setTabButtonHidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Parkitect.UI
{
    [AddComponentMenu("UI/TabAssociation")]
    public class UITabbedButtons : MonoBehaviour
    {
        protected Button[] tabButtons;

        public float inactiveAlpha = 0.35f;
        public float activeAlpha = 0.7f;
        
        private int currentOpenTab;

        [SerializeField]
        protected OnTabChanged onTabChanged;

        protected virtual void Awake()
        {
            tabButtons = transform.FindRecursive("Tabs").GetComponentsInChildren<Button>(true);
            for(var i = 0; i < tabButtons.Length; i++)
            {
                // Copied per iteration because the lambda would otherwise capture the single loop
                // variable, and every button would open tabButtons.Length.
                int tabIndex = i;
                tabButtons[i].onClick.AddListener(delegate { openTab(tabIndex); });
            }
        }

        public void hideTab(Button tabButton)
        {
            var index = Array.IndexOf(this.tabButtons, tabButton);
            // Buttons not in the array are ignored.
            if (index >= 0)
            {
                setTabButtonHidden(tabButton, index);
            }
        }

        protected virtual void setTabButtonHidden(Button tabButton, int tabButtonIndex)
        {
            tabButton.gameObject.SetActive(false);
        }

        public void Update()
        {
            if (InputManager.getKeyUp("PreviousTab"))
            {
                previousTab();
            }

            if (InputManager.getKeyUp("NextTab"))
            {
                nextTab();
            }
        }

        private void previousTab()
        {
            // Wraps around: with three tabs, previous from 0 opens 2 and next from 2 opens 0.
            if (currentOpenTab > 0)
            {
                openTab(currentOpenTab - 1);
            } else
            {
                openTab(tabButtons.Length - 1);
            }
        }

        private void nextTab()
        {
            if (currentOpenTab < tabButtons.Length - 1)
            {
                openTab(currentOpenTab + 1);
            } else
            {
                openTab(0);
            }
        }

        public virtual void openTab(int index)
        {
            int i = 0;

            foreach (var button in tabButtons)
            {
                bool active = i == index;
                // ColorBlock is a struct, so the copy is changed and assigned back; only the
                // normal color's alpha changes, 0.7 for the open tab and 0.35 for the others by
                // default.
                var cb = tabButtons[i].colors;
                var c = cb.normalColor;

                if (active)
                {
                    c.a = activeAlpha;
                } else
                {
                    c.a = inactiveAlpha;
                }

                cb.normalColor = c;
                tabButtons[i].colors = cb;

                i++;
            }

            currentOpenTab = index;
            onTabChanged.Invoke();
        }

        [Serializable]
        public class OnTabChanged : UnityEvent
        {
        }
    }
}
