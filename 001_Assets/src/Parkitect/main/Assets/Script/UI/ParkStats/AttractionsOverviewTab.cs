/*
 * Keeps a sortable, filterable list of the park's attractions in a UIListPanel. Awake gives the
 * panel the entry prefab, the sortAttractions comparer, a visibility callback and a name-based
 * filter, and fills the sort dropdown. While enabled, the list is rebuilt from the park and kept
 * in step through the EventManager's attraction added and removed events. The chosen sort both
 * orders the panel and tells each visible entry which statistic to show.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionsOverviewTab : MonoBehaviour
    {
        [SerializeField] private Transform contentPanel;

        private UIListPanel attractionListPanel;

        [SerializeField] private Dropdown sortDropdown;

        private AttractionListEntry.Sort sort;

        private void Awake()
        {
            // The panel must sit on contentPanel, because every later call goes through this
            // reference.
            attractionListPanel = contentPanel.GetComponent<UIListPanel>();
            attractionListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.attractionListEntryGO);
            attractionListPanel.setSortMethod(sortAttractions);
            attractionListPanel.OnEntryVisibilityChanged += onEntryVisibilityChangedHandler;
            attractionListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsCustomizableNameObject);

            // Dropdown order must match AttractionListEntry.Sort, since onSortChanged casts the
            // index directly.
            sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Alphabetical")));
            sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Profit last month")));
            sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Total Profit")));
            sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Satisfaction")));
            sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Excitement")));
            sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Intensity")));
            sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Nausea")));
        }

        private void OnEnable()
        {
            updateAttractionList();
            EventManager.Instance.OnAttractionAdded += addAttractionEntry;
            EventManager.Instance.OnAttractionRemoved += onAttractionRemoved;
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }

            EventManager.Instance.OnAttractionAdded -= addAttractionEntry;
            EventManager.Instance.OnAttractionRemoved -= onAttractionRemoved;
        }

        private void updateAttractionList()
        {
            // Rebuilt from scratch on each enable, since add and remove events are not received
            // while disabled.
            attractionListPanel.clear();
            foreach (var attraction in GameController.Instance.park.getAttractions())
            {
                addAttractionEntry(attraction);
            }
        }

        private void addAttractionEntry(Attraction attraction)
        {
            attractionListPanel.addEntry(attraction);
        }

        private void onAttractionRemoved(Attraction attraction)
        {
            attractionListPanel.removeEntry(attraction);
        }

        public void onSortChanged(int index)
        {
            // The sort is stored before refresh so the panel's comparer reads the new criterion.
            sort = (AttractionListEntry.Sort) index;
            attractionListPanel.refresh();
            var attractionListEntries = attractionListPanel.getActiveEntryUIs();

            // Entries already visible are told the new sort now. Entries that become visible later
            // get it through onEntryVisibilityChangedHandler.
            foreach (var uiEntry in attractionListEntries)
            {
                (uiEntry as AttractionListEntry).setSort(sort);
            }
        }

        private void onEntryVisibilityChangedHandler(IUIListPanelEntry entryUI, bool visible)
        {
            // Only newly shown entries are updated; hidden ones receive the sort when they
            // reappear.
            if (visible)
            {
                (entryUI as AttractionListEntry).setSort(sort);
            }
        }

        public int sortAttractions(object x, object y)
        {
            // Non-attraction arguments sort last: a null or other x returns 1, and a null y
            // returns -1.
            var attractionX = x as Attraction;
            if (attractionX == null)
            {
                return 1;
            }

            var attractionY = y as Attraction;
            if (attractionY == null)
            {
                return -1;
            }

            if (sort == AttractionListEntry.Sort.PROFIT_LAST_MONTH)
            {
                // Numeric sorts compare y to x, which gives descending order. For example, profits
                // of 500 and 200 put the 500 attraction first.
                return attractionY.getProfitLastMonth().CompareTo(attractionX.getProfitLastMonth());
            }

            if (sort == AttractionListEntry.Sort.PROFIT_TOTAL)
            {
                return attractionY.getTotalProfit().CompareTo(attractionX.getTotalProfit());
            }

            if (sort == AttractionListEntry.Sort.SATISFACTION)
            {
                return attractionY.getSatisfactionRate().CompareTo(attractionX.getSatisfactionRate());
            }

            if (sort == AttractionListEntry.Sort.EXCITEMENT)
            {
                return attractionY.getExcitementRating().CompareTo(attractionX.getExcitementRating());
            }

            if (sort == AttractionListEntry.Sort.INTENSITY)
            {
                return attractionY.getIntensityRating().CompareTo(attractionX.getIntensityRating());
            }

            if (sort == AttractionListEntry.Sort.NAUSEA)
            {
                return attractionY.getNauseaRating().CompareTo(attractionX.getNauseaRating());
            }

            // Alphabetical, and any unmatched sort, fall through to ascending name order by the
            // default string comparison.
            return attractionX.getCustomizedName().CompareTo(attractionY.getCustomizedName());
        }
    }
}
