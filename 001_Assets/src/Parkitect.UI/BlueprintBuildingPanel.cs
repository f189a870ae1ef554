/*
 * Lists every blueprint file in a categorized, filterable panel and spawns a blueprint builder
 * when an entry's button is clicked. Awake sets up the panel once: the entry prefab, the
 * filter-word and category extractors, and the collapsed-category list kept in the settings.
 * OnEnable rebuilds the list from the blueprint manager each time the panel is shown. At most one
 * builder exists at a time, because a new click destroys the previous one and disabling the panel
 * destroys it too.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
    public class BlueprintBuildingPanel : UnityEngine.MonoBehaviour
    {
        private BlueprintBuilder builder;
        private UICategorizedListPanel blueprintsListPanel;
        public UnityEngine.RectTransform blueprintsContent;

        private void Awake()
        {
            blueprintsListPanel = blueprintsContent.GetComponent<UICategorizedListPanel>();
            blueprintsListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.blueprintBuilderEntryGO);
            blueprintsListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsBlueprintFile);
            blueprintsListPanel.OnEntryVisibilityChanged += onEntryVisibilityChanged;
            blueprintsListPanel.setCategoryTagsExtractor(categoryTagsExtractor);
            blueprintsListPanel.setCollapsedCategoriesList(Settings.Instance.collapsedBlueprintsCategories);
        }

        private void OnEnable()
        {
            updateBlueprintsList();
        }

        private void OnDisable()
        {
            if (builder != null)
                Destroy(builder.gameObject);
        }

        /// <summary>
        /// The list is cleared first so that showing the panel again adds no duplicate entries and
        /// picks up blueprints that were added since the last time.
        /// </summary>
        private void updateBlueprintsList()
        {
            blueprintsListPanel.clear();
            foreach (var file in BlueprintManager.Instance.getAllBlueprints())
                blueprintsListPanel.addEntry(file);
        }
        
        private void onEntryVisibilityChanged(IUIListPanelEntry entryUI, bool visible)
        {
            BlueprintBuilderEntry blueprintEntry = entryUI as BlueprintBuilderEntry;
            if (visible)
            {
                // An entry can become visible more than once, so its old listeners are removed
                // first; without this, one click would spawn several builders in a row.
                blueprintEntry.button.onClick.RemoveAllListeners();
                blueprintEntry.button.onClick.AddListener(()=>
                {
                    if (builder != null) Destroy(builder.gameObject);

                    builder = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintBuilderGO);
                    // The builder is told which blueprint to place only through the file path,
                    // which is read from the entry's object when the click happens.
                    builder.filePath = blueprintEntry.getObject().path;
                });
            }
        }
        
        /// <summary>
        /// A blueprint can carry several category tags, and every one of them is yielded so the
        /// blueprint can appear under each category.
        /// </summary>
        private IEnumerable<string> categoryTagsExtractor(object obj)
        {
            foreach (var categoryTag in (obj as BlueprintFile).categoryTags)
                yield return categoryTag;
        }
    }
    
}
