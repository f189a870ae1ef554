/*
 * Base for a builder tab: lists buildable objects in a categorized panel and creates a builder
 * when one is clicked. Subclasses supply the items through addItems. Each time the tab is enabled,
 * refresh clears the list and calls addItems again, and addItem drops any item that is not
 * available. Only one builder exists at a time, because selecting another item or disabling the
 * tab destroys the current one. The onBuilt and onCancelledBuild hooks are empty here; they are
 * subscribed on every new builder so subclasses can react to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public abstract class BuilderTab : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField]
        protected UICategorizedListPanel builderListPanel;
        
        [BuildableObjectCategoryTagProperty]
        public string categoryTag;
        public Builder builderGO;
        public UIItemEntry builderItemEntryGO;

        protected Builder builder;

        protected override void Awake()
        {
            builderListPanel.setEntryUIGO(builderItemEntryGO);
            builderListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);
            builderListPanel.OnEntryVisibilityChanged += onEntryVisibilityChanged;
            builderListPanel.setCategoryTagsExtractor(categoryTagsExtractor);
            builderListPanel.setCollapsedCategoriesList(getCollapsedCategoriesList());
            // Entries are sorted with the shared buildable-object sort.
            builderListPanel.setSortMethod(UIListPanelDelegates.SortBuildableObjects);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            refresh();
        }

        private IEnumerable<string> categoryTagsExtractor(object obj)
        {
            // Each object yields exactly one category tag, unlike blueprints, which can have
            // several.
            yield return (obj as BuildableObject).getCategoryTag();
        }

        private void onEntryVisibilityChanged(IUIListPanelEntry entryUI, bool visible)
        {
            if (visible)
            {
                UIItemEntry itemEntry = entryUI as UIItemEntry;
                // An entry can be shown more than once, so its old listeners are removed first to
                // keep one click from selecting the item several times.
                itemEntry.button.onClick.RemoveAllListeners();
                itemEntry.button.onClick.AddListener(() => { onSelectedItem(itemEntry); });
            }
        }

        public void refresh()
        {
            removeAllItems();

            addItems();
        }

        protected abstract void addItems();

        protected virtual void addItem(BuildableObject item)
        {
            // Items that are not available never reach the list.
            if (!item.isAvailable())
                return;

            builderListPanel.addEntry(item);
        }

        protected void removeAllItems()
        {
            builderListPanel.clear();
        }

        /// <summary>
        /// Returns null by default, meaning this tab keeps no collapse state; subclasses can return
        /// a list to have it kept.
        /// </summary>
        protected virtual List<string> getCollapsedCategoriesList()
        {
            return null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // While the game is quitting, the builder is left as it is.
            if (GameController.Instance.isQuittingGame)
                return;

            if (builder != null)
                Destroy(builder.gameObject);
        }

        protected virtual void onSelectedItem(UIItemEntry itemEntry)
        {
            if (builder != null)
                Destroy(builder.gameObject);

            // The tab subscribes to the events of each new builder; the old builder has already
            // been destroyed above.
            builder = getBuilderInstanceFor(itemEntry.item);
            builder.OnBuilt += onBuilt;
            builder.OnCancelled += onCancelledBuild;
        }

        protected virtual void onBuilt(SerializedMonoBehaviour builtObjectInstance)
        {
        }

        protected virtual void onCancelledBuild()
        {
        }

        /// <summary>
        /// The default casts the item to BuildableObject and asks it for its builder; subclasses
        /// can override this to create builders differently.
        /// </summary>
        protected virtual Builder getBuilderInstanceFor(SerializedMonoBehaviour item)
        {
            return (item as BuildableObject).instantiateBuilder();
        }
    }
}
