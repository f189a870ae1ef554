/*
 * Window for park view options. Awake syncs its toggles and slider from the park and Settings,
 * fills the people dropdown, and subscribes to park events so the toggles follow changes made
 * elsewhere. Trash and vandalism overlays share one visualizer slot, and the people overlays share
 * another. Each activation creates a new GameObject with a StatVisualizer component that uses the
 * asset manager's dataViewMaterial, and first destroys whatever held that slot. OnDestroy
 * unsubscribes and destroys both slots unless the game is quitting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkVisualizersWindow : UIWindow
    {
        [SerializeField] private Toggle undergroundToggle;
        [SerializeField] private Toggle terrainGridToggle;
        [SerializeField] private Toggle hideSceneryToggle;
        [SerializeField] private Toggle hidePathsToggle;
        [SerializeField] private Toggle hideAttractionsToggle;
        [SerializeField] private Slider seeThoughObjectsAlphaSlider;
        [SerializeField] private Dropdown peopleVisualizationDropdown;

        /// <summary>
        /// Shared by the trash and vandalism overlays, so turning one on destroys the other.
        /// </summary>
        private StatVisualizer activeParkVisualizer;
        /// <summary>
        /// Holds the single active per-person overlay chosen in the dropdown.
        /// </summary>
        private StatVisualizer activePeopleVisualizer;

        protected override void Awake()
        {
            base.Awake();

            undergroundToggle.isOn = GameController.Instance.park.undergroundModeUserRequestEnabled;
            terrainGridToggle.isOn = Settings.Instance.showGrid;
            hideSceneryToggle.isOn = GameController.Instance.park.hideSceneryEnabled;
            hidePathsToggle.isOn = GameController.Instance.park.hidePathsEnabled;
            hideAttractionsToggle.isOn = GameController.Instance.park.hideAttractionsEnabled;
            seeThoughObjectsAlphaSlider.value = Settings.Instance.seeThroughObjectsAlpha;

            // Option order must match the switch in changePeopleVisualization: index 0 is None,
            // and 1 to 6 are Happiness, Tiredness, Hunger, Thirst, Toilet and Nausea.
            // RefreshShownValue updates the caption after the options are added in code.
            peopleVisualizationDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("None")));
            peopleVisualizationDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Happiness")));
            peopleVisualizationDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Tiredness")));
            peopleVisualizationDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Hunger")));
            peopleVisualizationDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Thirst")));
            peopleVisualizationDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Toilet")));
            peopleVisualizationDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Nausea")));
            peopleVisualizationDropdown.RefreshShownValue();

            // These four handlers are removed again in OnDestroy.
            GameController.Instance.park.OnUndergroundModeEnabledChanged += onUndergroundModeEnabledChanged;
            GameController.Instance.park.OnSceneryVisibilityChanged += onHideSceneryChanged;
            GameController.Instance.park.OnPathsVisibilityChanged += onHidePathsChanged;
            GameController.Instance.park.OnAttractionsVisibilityChanged += onHideAttractionsChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // While quitting, the method returns before unsubscribing and before destroying the
            // visualizer objects.
            if (GameController.Instance.isQuittingGame)
                return;

            GameController.Instance.park.OnUndergroundModeEnabledChanged -= onUndergroundModeEnabledChanged;
            GameController.Instance.park.OnSceneryVisibilityChanged -= onHideSceneryChanged;
            GameController.Instance.park.OnPathsVisibilityChanged -= onHidePathsChanged;
            GameController.Instance.park.OnAttractionsVisibilityChanged -= onHideAttractionsChanged;
            
            // Removes any overlays so they don't outlive the window.
            disableActiveParkVisualizer();
            disableActivePeopleVisualizer();
        }

        private void onUndergroundModeEnabledChanged(bool undergroundModeEnabled)
        {
            // Ignores the event argument and reads the user-request flag, so the toggle shows what
            // the user asked for rather than the reported mode.
            undergroundToggle.isOn = GameController.Instance.park.undergroundModeUserRequestEnabled;
        }

        private void onHideSceneryChanged(bool hideScenery)
        {
            hideSceneryToggle.isOn = hideScenery;
        }

        private void onHidePathsChanged(bool hidePaths)
        {
            hidePathsToggle.isOn = hidePaths;
        }

        private void onHideAttractionsChanged(bool hideAttractions)
        {
            hideAttractionsToggle.isOn = hideAttractions;
        }

        // ----- ui actions ----- //

        public void toggleShowTrash(bool enabled)
        {
            // Each enable builds a fresh visualizer object, and setActiveParkVisualizer destroys
            // the previous occupant of the slot.
            if (enabled)
            {
                GameObject trashVisualizerGO = new GameObject("TrashVisualizer");
                TrashStatVisualizer visualizer = trashVisualizerGO.AddComponent<TrashStatVisualizer>();
                visualizer.material = ScriptableSingleton<AssetManager>.Instance.dataViewMaterial;

                setActiveParkVisualizer(visualizer);
            }
            else
            {
                // Destroys whatever holds the park slot, which is the vandalism overlay if that
                // was enabled after trash.
                disableActiveParkVisualizer();
            }
        }

        public void toggleShowVandalism(bool enabled)
        {
            if (enabled)
            {
                GameObject vandalismVisualizerGo = new GameObject("VandalismVisualizer");
                VandalismStatVisualizer visualizer = vandalismVisualizerGo.AddComponent<VandalismStatVisualizer>();
                visualizer.material = ScriptableSingleton<AssetManager>.Instance.dataViewMaterial;
                
                setActiveParkVisualizer(visualizer);
            }
            else
            {
                disableActiveParkVisualizer();
            }
        }

        public void changePeopleVisualization(int index)
        {
            // Index 0 matches the "None" option and only clears the people slot.
            if (index == 0)
            {
                disableActivePeopleVisualizer();
            }
            else
            {
                GameObject go = new GameObject("PeopleStatVisualizer");
                StatVisualizer visualizer = null;
                switch (index)
                {
                    case 1: visualizer = go.AddComponent<PersonStatVisualizerHappiness>(); break;
                    case 2: visualizer = go.AddComponent<PersonStatVisualizerTiredness>(); break;
                    case 3: visualizer = go.AddComponent<PersonStatVisualizerHunger>(); break;
                    case 4: visualizer = go.AddComponent<PersonStatVisualizerThirst>(); break;
                    case 5: visualizer = go.AddComponent<PersonStatVisualizerToilet>(); break;
                    case 6: visualizer = go.AddComponent<PersonStatVisualizerNausea>(); break;
                }
                
                // Only indices 1 to 6 produce a component; a null visualizer is neither given a
                // material nor stored.
                if (visualizer != null)
                {
                    visualizer.material = ScriptableSingleton<AssetManager>.Instance.dataViewMaterial;
                    
                    setActivePeopleVisualizer(visualizer);
                }
            }
        }

        public void toggleShowGrid(bool enabled)
        {
            // Goes through GameController, while Awake reads the toggle's starting state from
            // Settings.showGrid.
            GameController.Instance.enableTerrainGrid(enabled);
        }

        public void toggleShowUnderground(bool enabled)
        {
            // Uses the user-request methods; the toggle is later re-synced through
            // onUndergroundModeEnabledChanged.
            if (enabled)
                GameController.Instance.park.userRequestEnableUndergroundMode();
            else
                GameController.Instance.park.userRequestDisableUndergroundMode();
        }

        public void toggleHideScenery(bool enabled)
        {
            GameController.Instance.park.setHideScenery(enabled);
        }

        public void toggleHidePaths(bool enabled)
        {
            GameController.Instance.park.setHidePaths(enabled);
        }

        public void toggleHideAttractions(bool enabled)
        {
            GameController.Instance.park.setHideAttractions(enabled);
        }

        public void onChangeSeeThroughObjectsAlpha(float value)
        {
            GameController.Instance.park.setSeeThroughObjectAlpha(value);
        }

        // ----- visualizers ----- //

        private void setActiveParkVisualizer(StatVisualizer visualizer)
        {
            // The old occupant is destroyed before the new visualizer is stored, so at most one
            // visualizer object per slot is kept.
            disableActiveParkVisualizer();
            activeParkVisualizer = visualizer;
        }

        private void setActivePeopleVisualizer(StatVisualizer visualizer)
        {
            disableActivePeopleVisualizer();
            activePeopleVisualizer = visualizer;
        }

        private void disableActiveParkVisualizer()
        {
            // Destroys the whole GameObject created for the visualizer, not just the component.
            // The field itself is left pointing at it.
            if (activeParkVisualizer != null)
            {
                Destroy(activeParkVisualizer.gameObject);
            }
        }

        private void disableActivePeopleVisualizer()
        {
            if (activePeopleVisualizer != null)
            {
                Destroy(activePeopleVisualizer.gameObject);
            }
        }
    }
}
