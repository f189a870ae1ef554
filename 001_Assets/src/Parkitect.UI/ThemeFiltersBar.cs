/*
 * Bar with one toggle per theme that lets the player hide buildable objects by theme. A toggle
 * that is on means its theme is filtered out. Toggle states are stored as theme tags in
 * Settings.Instance.filteredThemes, which is read in Awake and updated on each change, after which
 * OnFiltersChanged is raised. filterMethod and isFilteredOut test objects against the toggles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Parkitect.UI
{
    public class ThemeFiltersBar : UIBehaviour
    {
        [SerializeField] private ThemeFilterToggle themeFilterToggleGO;

        /// <summary>
        /// Maps a theme tag to its toggle; Add throws if two themes share a tag.
        /// </summary>
        private Dictionary<string, ThemeFilterToggle> themeFilterTogglesAssoc =
            new Dictionary<string, ThemeFilterToggle>();

        public delegate void OnFiltersChangedHandler();

        public event OnFiltersChangedHandler OnFiltersChanged;

        protected override void Awake()
        {
            base.Awake();

            foreach (ThemeContainer theme in AssetManager.Instance.getThemes())
            {
                ThemeFilterToggle themeToggle = Instantiate(themeFilterToggleGO, transform);
                themeToggle.toggle.isOn = Settings.Instance.filteredThemes.Contains(theme.themeTag);
                
                // The tag is read once here, so each listener uses its own theme's tag as it was
                // at creation.
                string themeTag = theme.themeTag;
                themeToggle.toggle.onValueChanged.AddListener(delegate(bool enabled)
                {
                    // Checking first keeps the same tag from being added twice to the settings
                    // list.
                    if (enabled && !Settings.Instance.filteredThemes.Contains(themeTag))
                    {
                        Settings.Instance.filteredThemes.Add(themeTag);
                    }
                    else if (!enabled)
                    {
                        Settings.Instance.filteredThemes.Remove(themeTag);
                    }

                    onFiltersChanged();
                });

                themeToggle.setTheme(theme);

                themeFilterTogglesAssoc.Add(theme.themeTag, themeToggle);
            }
        }

        private void onFiltersChanged()
        {
            if (OnFiltersChanged != null)
            {
                OnFiltersChanged();
            }
        }

        public void filterMethod(List<object> entries)
        {
            // Going backwards means RemoveAt does not skip entries.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                if (isFilteredOut(entries[i] as BuildableObject))
                {
                    entries.RemoveAt(i);
                }
            }
        }

        public bool isFilteredOut(BuildableObject buildableObject)
        {
            string themeTag = buildableObject.themeTag;
            // Objects without a theme tag count as the "Generic" theme, so that theme's toggle, if
            // one exists, hides them.
            if (string.IsNullOrEmpty(themeTag))
            {
                themeTag = "Generic";
            }

            ThemeFilterToggle themeToggle;
            // A tag with no toggle is never filtered out.
            if (themeFilterTogglesAssoc.TryGetValue(themeTag, out themeToggle))
            {
                if (themeToggle.toggle.isOn)
                    return true;
            }

            return false;
        }
    }
}
