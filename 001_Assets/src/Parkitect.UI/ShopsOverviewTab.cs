/*
 * Shows the park's shops in a filterable list, ordered by one of four sorts chosen from a
 * dropdown. Awake configures the list panel with the shop row prefab, sortShops as the comparer
 * and a name-based filter, and fills the dropdown. OnEnable rebuilds the list and follows shop
 * added and removed events until disable. Choosing a sort stores it in the sort field that
 * sortShops reads, re-sorts the panel and tells each visible row which value to display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopsOverviewTab : MonoBehaviour
    {
        [SerializeField]
        private Transform contentPanel;
        [SerializeField]
        private Dropdown sortDropdown;
        private UIListPanel shopListPanel;
        /// <summary>
        /// Shared between onSortChanged, which writes it, and sortShops, which reads it during
        /// every panel sort.
        /// </summary>
        private ShopListEntry.Sort sort;

        private void Awake()
        {
            this.shopListPanel = this.contentPanel.GetComponent<UIListPanel>();
            this.shopListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.shopListEntryGO);
            this.shopListPanel.setSortMethod(new Comparison<object>(this.sortShops));
            this.shopListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsCustomizableNameObject);
            // onSortChanged casts the option index straight to ShopListEntry.Sort, so this option
            // order must match that enum's values.
            this.sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Alphabetical")));
            this.sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Profit last month")));
            this.sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Total Profit")));
            this.sortDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Satisfaction")));
        }

        private void OnEnable()
        {
            // The list is rebuilt on each enable because add and remove events are not followed
            // while the tab is disabled.
            this.updateShopsList();
            EventManager.Instance.OnShopAdded += new EventManager.OnShopAddedHandler(this.addShopEntry);
            EventManager.Instance.OnShopRemoved += new EventManager.OnShopRemovedHandler(this.onShopRemoved);
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }
            EventManager.Instance.OnShopAdded -= new EventManager.OnShopAddedHandler(this.addShopEntry);
            EventManager.Instance.OnShopRemoved -= new EventManager.OnShopRemovedHandler(this.onShopRemoved);
        }

        private void updateShopsList()
        {
            this.shopListPanel.clear();
            foreach (Shop current in GameController.Instance.park.getShops())
            {
                this.addShopEntry(current);
            }
        }

        private void addShopEntry(Shop shop)
        {
            this.shopListPanel.addEntry(shop);
        }

        private void onShopRemoved(Shop shop)
        {
            this.shopListPanel.removeEntry(shop);
        }

        public void onSortChanged(int index)
        {
            this.sort = (ShopListEntry.Sort)index;
            // The sort field is set first so that refresh, which sorts with sortShops, already
            // uses the new order before the rows are told about it.
            this.shopListPanel.refresh();
            foreach (IUIListPanelEntry current in this.shopListPanel.getActiveEntryUIs())
            {
                ((object)current as ShopListEntry).setSort(this.sort);
            }
        }

        public int sortShops(object x, object y)
        {
            // An entry that is not a Shop compares as greater and goes to the end. If x is a Shop
            // and y is not, -1 keeps the shop ahead.
            Shop shop = x as Shop;
            if (shop == null)
            {
                return 1;
            }
            Shop shop2 = y as Shop;
            if (shop2 == null)
            {
                return -1;
            }
            if (this.sort == ShopListEntry.Sort.PROFIT_LAST_MONTH)
            {
                // The profit sorts compare y to x, so they are descending; shops with profits of
                // 50 and 120 are listed 120 first.
                return shop2.getProfitLastMonth().CompareTo(shop.getProfitLastMonth());
            }
            if (this.sort == ShopListEntry.Sort.PROFIT_TOTAL)
            {
                return shop2.getTotalProfit().CompareTo(shop.getTotalProfit());
            }
            if (this.sort == ShopListEntry.Sort.SATISFACTION)
            {
                return shop2.getSatisfactionRate().CompareTo(shop.getSatisfactionRate());
            }
            // Name order is ascending by customized name. It is also the fallback for any sort
            // value not matched above.
            return shop.getCustomizedName().CompareTo(shop2.getCustomizedName());
        }
    }
}
