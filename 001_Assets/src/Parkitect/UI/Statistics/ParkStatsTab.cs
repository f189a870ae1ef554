/*
 * Builds the park statistics screen as Unity UI panels. Awake takes the park from GameController,
 * renders once and subscribes to guest departures; the screen is rebuilt after any departure, or
 * in Update once more than 30 seconds have passed since the last rebuild. Each rebuild destroys
 * the existing child panels, then asks four category builders for text. Each builder joins stat
 * lines through appendStat, which drops stats the scenario's research has not unlocked.
 * appendCategory creates a panel only for non-null text, and if no category yields any, one
 * untitled panel with a "No statistics" message is shown instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkStatsTab : MonoBehaviour
    {
        /// <summary>
        /// Container for the generated category panels; every RectTransform beneath it is destroyed
        /// on each rebuild, so it should hold nothing but generated panels.
        /// </summary>
        [SerializeField] private RectTransform statsPanel;

        private Park park;

        /// <summary>
        /// Time.time of the most recent rebuild, read by Update to time the next one; Awake's
        /// initial rebuild overwrites the starting 0.
        /// </summary>
        private float lastUpdate = 0;

        private void Awake()
        {
            // park must be assigned before updateStatistics runs and before subscribing, because
            // every stat getter and OnDestroy read it.
            park = GameController.Instance.park;

            updateStatistics();
            // Paired with the unsubscribe in OnDestroy so the park does not keep calling into this
            // component after it is destroyed.
            park.OnGuestLeft += onGuestLeft;
        }

        private void Update()
        {
            // Example: a rebuild at 100 s makes the next timed rebuild happen on the first frame
            // after 130 s; a guest leaving at 120 s resets lastUpdate and pushes it to after 150
            // s.
            if (Time.time - lastUpdate > 30)
            {
                updateStatistics();
            }
        }

        private void OnDestroy()
        {
            park.OnGuestLeft -= onGuestLeft;
        }

        /// <summary>
        /// The departing guest is ignored; any departure triggers a full rebuild of every category.
        /// </summary>
        private void onGuestLeft(Guest guest)
        {
            updateStatistics();
        }

        private void updateStatistics()
        {
            // Resetting the timer here means event-driven rebuilds also postpone the next periodic
            // one.
            lastUpdate = Time.time;

            // GetComponentsInChildren also returns the component on statsPanel itself, so the root
            // is skipped below. Destroy is deferred to the end of the frame, so old and new panels
            // briefly coexist.
            foreach (RectTransform child in statsPanel.GetComponentsInChildren<RectTransform>())
            {
                if(child == statsPanel)
                    continue;
                
                Destroy(child.gameObject);
            }
            
            // Panels are created in this order (guests, employees, attractions, shops), which sets
            // their order under statsPanel.
            bool somethingFound = appendCategory(I18N.GetString("Guests"), getGuestsCategory());
            // The call is written before || so it always runs; with somethingFound on the left,
            // short-circuiting would skip every later category once one had been shown.
            somethingFound = appendCategory(I18N.GetString("Employees"), getEmployeesCategory()) || somethingFound;
            somethingFound = appendCategory(I18N.GetString("Attractions"), getAttractionsCategory()) || somethingFound;
            somethingFound = appendCategory(I18N.GetString("Shops"), getShopsCategory()) || somethingFound;

            // Reached when every stat in every category is locked by research, since each builder
            // then returns null.
            if (!somethingFound)
            {
                // A null title with the message as the panel text; the return value is not needed
                // here.
                appendCategory(null, I18N.GetString("No statistics are available."));
            }
        }

        /// <summary>
        /// Prefab cloned once for each category that has content.
        /// </summary>
        [SerializeField] private ParkStatsPanel parkStatsPanelGO;


        // ----- content ---- //

        private string getGuestsCategory()
        {
            // Stays null if no stat in the category is unlocked, which tells appendCategory to add
            // no panel for it.
            string content = null;

            appendStat(ref content, "statTotalGuests", I18N.GetString("Total guests"), getTotalGuests);
            appendStat(ref content, "statsCustomersLastMonth", I18N.GetString("Customers last month"), getCustomersLastMonth);
            appendStat(ref content, "statMissedCustomersLastMonth", I18N.GetString("Missed customers last month"), getMissedCustomersLastMonth);
            appendStat(ref content, "statAvgTimeInPark", I18N.GetString("Average time in park"), getTimeInPark);
            appendStat(ref content, "statAvgMoneySpent", I18N.GetString("Average money spent"), getMoneySpent);
            appendStat(ref content, "statAvgAttractionsVisited", I18N.GetString("Average number of attractions visited"), getAttractionsVisited);
            appendStat(ref content, "statAvgQueueTime", I18N.GetString("Average queue time"), getQueueTime);
            appendStat(ref content, "statAvgFoodConsumed", I18N.GetString("Average amount of food consumed"), getFoodConsumed);

            return content;
        }

        private string getEmployeesCategory()
        {
            string content = null;

            appendStat(ref content, "statTotalFootpathsSwept", I18N.GetString("Total footpaths swept"), getFootpathsSwept);
            appendStat(ref content, "statTotalTrashBinsEmptied", I18N.GetString("Total trash bins emptied"), getTrashBinsEmptied);
            appendStat(ref content, "statTotalToiletsScrubbed", I18N.GetString("Total toilets scrubbed"), getToiletsScrubbed);
            appendStat(ref content, "statTotalCratesDelivered", I18N.GetString("Total crated delivered"), getCratesDelivered);
            appendStat(ref content, "statTotalAttractionsRepaired", I18N.GetString("Total attractions repaired"), getAttractionsRepaired);
            appendStat(ref content, "statTotalAttractionsMaintained", I18N.GetString("Total attractions maintained"), getAttractionsMaintained);
            appendStat(ref content, "statTotalPathAttachmentsRepaired", I18N.GetString("Total vandalized objects repaired"), getPathAttachmentsRepaired);
            appendStat(ref content, "statTotalVandalsCaught", I18N.GetString("Total vandals caught"), getVandalsCaught);
            appendStat(ref content, "statTotalGuestsEntertained", I18N.GetString("Total guests entertained"), getGuestsEntertained);

            return content;
        }

        private string getAttractionsCategory()
        {
            string content = null;
            
            appendStat(ref content, "statTotalAttractionBreakdowns", I18N.GetString("Total attraction breakdowns"), getAttractionBreakdowns);
            appendStat(ref content, "statTotalAttractionRevenue", I18N.GetString("Total attraction revenue"), getAttractionRevenue);
            appendStat(ref content, "statTotalAttractionProfit", I18N.GetString("Total attraction profit"), getAttractionProfit);
            appendStat(ref content, "statTotalAttractionCustomers", I18N.GetString("Total attraction customers"), getAttractionCustomers);
            appendStat(ref content, "statMostProfitableAttraction", I18N.GetString("Most profitable attraction"), getMostProfitableAttraction);

            return content;
        }

        private string getShopsCategory()
        {
            string content = null;
            
            appendStat(ref content, "statTotalShopRevenue", I18N.GetString("Total shop revenue"), getShopRevenue);
            appendStat(ref content, "statTotalShopProfit", I18N.GetString("Total shop profit"), getShopProfit);
            appendStat(ref content, "statMostProfitableShop", I18N.GetString("Most profitable shop"), getMostProfitableShop);

            return content;
        }

        private string getTotalGuests()
        {
            // Counters are widened to long for formatNumber.
            return TextUtility.formatNumber((long)park.parkInfo.totalGuests);
        }

        private string getMissedCustomersLastMonth()
        {
            return TextUtility.formatNumber((long)park.parkInfo.customersMissedLastMonth);
        }

        private string getCustomersLastMonth()
        {
            return TextUtility.formatNumber((long)park.parkInfo.customersLastMonth);
        }

        private string getTimeInPark()
        {
            // The average is truncated to whole units before formatting.
            return TextUtility.formatTime((int)(park.parkInfo.AverageTimeInPark));
        }

        private string getMoneySpent()
        {
            return TextUtility.formatMoney(park.parkInfo.AverageMoneySpent);
        }

        private string getAttractionsVisited()
        {
            // A float average is passed with 0 as the second argument, unlike the counters, which
            // use the long overload.
            return TextUtility.formatNumber(park.parkInfo.AverageRidesVisited, 0);
        }

        private string getQueueTime()
        {
            // Unweighted mean of each attraction's own average wait, so a quiet ride counts as
            // much as a busy one.
            float sum = 0;
            ReadOnlyCollection<Attraction> attractions = park.getAttractions();

            for (int i = 0; i < attractions.Count; i++)
            {
                sum += attractions[i].getAverageWaitingTime();
            }

            // With no attractions the division is skipped and sum stays 0, so the stat shows a
            // zero time instead of NaN.
            if (attractions.Count != 0)
            {
                sum = sum / attractions.Count;
            }
            
            // Rounds to the nearest multiple of 15. Example: 52 / 15 = 3.47, which rounds to 3 and
            // gives 45. Mathf.RoundToInt sends halves to the even integer, so 37.5 gives 2.5,
            // which rounds to 2 and gives 30.
            return TextUtility.formatTime(Mathf.RoundToInt(sum / 15.0f) * 15);
        }

        private string getFoodConsumed()
        {
            return TextUtility.formatNumber(park.parkInfo.AverageFoodConsumed, 0);
        }
            
        private string getFootpathsSwept()
        {
            // The employee getters below all follow this pattern: sum one counter over the
            // employees of a single type, found with an as cast, and ignore every other employee.
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                // Employees of other types yield null here and add nothing.
                Janitor janitor = employees[i] as Janitor;

                if (janitor != null)
                    count += janitor.footpathsSwept;
            }

            // Summed in an int and only widened for formatting.
            return TextUtility.formatNumber((long)count);
        }
        
        private string getTrashBinsEmptied()
        {
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                Janitor janitor = employees[i] as Janitor;

                if (janitor != null)
                    count += janitor.trashBinsEmptied;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getToiletsScrubbed()
        {
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                Janitor janitor = employees[i] as Janitor;

                if (janitor != null)
                    count += janitor.toiletsScrubbed;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getCratesDelivered()
        {
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                // Only Handyman instances have this counter.
                Handyman handyman = employees[i] as Handyman;
                if(handyman != null)
                    count += handyman.cratesDelivered;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getAttractionsRepaired()
        {
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                // ridesRepaired, ridesMaintained and pathAttachmentsRepaired are all read from
                // Mechanic instances.
                Mechanic mechanic = employees[i] as Mechanic;

                if (mechanic != null)
                    count += mechanic.ridesRepaired;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getAttractionsMaintained()
        {
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                Mechanic mechanic = employees[i] as Mechanic;

                if (mechanic != null)
                    count += mechanic.ridesMaintained;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getPathAttachmentsRepaired()
        {
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                Mechanic mechanic = employees[i] as Mechanic;

                if (mechanic != null)
                    count += mechanic.pathAttachmentsRepaired;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getVandalsCaught()
        {
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                // Only Security instances count toward vandals caught.
                Security security = employees[i] as Security;

                if (security != null)
                    count += security.vandalsCaught;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getGuestsEntertained()
        {
            int count = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            
            for (int i = 0; i < employees.Count; i++)
            {
                // Only Entertainer instances count toward guests entertained.
                Entertainer entertainer = employees[i] as Entertainer;

                if (entertainer != null)
                    count += entertainer.guestsEntertained;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getAttractionRevenue()
        {
            // Totals over every month getMonthlyTransactions returns, not only the current one.
            float total = 0;

            var monthlyTransactions = park.parkInfo.getMonthlyTransactions();
            foreach (MonthlyTransactions t in monthlyTransactions)
            {
                total += t.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION);
            }
            
            return TextUtility.formatMoney(total);
        }

        private string getAttractionProfit()
        {
            float total = 0;

            var monthlyTransactions = park.parkInfo.getMonthlyTransactions();
            foreach (MonthlyTransactions t in monthlyTransactions)
            {
                // Profit is the admission sum plus whatever signed value getSum returns for
                // maintenance; nothing is subtracted here.
                total += t.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION);
                total += t.getSum(MonthlyTransactions.Transaction.RIDE_MAINTENANCE);
            }
            
            return TextUtility.formatMoney(total);
        }

        private string getShopRevenue()
        {
            float total = 0;

            var monthlyTransactions = park.parkInfo.getMonthlyTransactions();
            foreach (MonthlyTransactions t in monthlyTransactions)
            {
                // Shop revenue combines three transaction kinds: shop admission, food and
                // souvenirs.
                total += t.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION);
                total += t.getSum(MonthlyTransactions.Transaction.FOOD);
                total += t.getSum(MonthlyTransactions.Transaction.SOUVENIR);
            }
            
            return TextUtility.formatMoney(total);
        }

        private string getShopProfit()
        {
            float total = 0;

            var monthlyTransactions = park.parkInfo.getMonthlyTransactions();
            foreach (MonthlyTransactions t in monthlyTransactions)
            {
                total += t.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION);
                total += t.getSum(MonthlyTransactions.Transaction.FOOD);
                total += t.getSum(MonthlyTransactions.Transaction.SOUVENIR);
                // SUPPLIES is added on top of the revenue kinds, in the same way maintenance is
                // for attractions.
                total += t.getSum(MonthlyTransactions.Transaction.SUPPLIES);
            }
            
            return TextUtility.formatMoney(total);
        }

        private string getAttractionCustomers()
        {
            int count = 0;
            ReadOnlyCollection<Attraction> attractions = park.getAttractions();
            
            for (int i = 0; i < attractions.Count; i++)
            {
                // Per-attraction customer counts are summed; a guest who rode several attractions
                // counts once per attraction.
                count += attractions[i].customersCount;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getAttractionBreakdowns()
        {
            int count = 0;
            ReadOnlyCollection<Attraction> attractions = park.getAttractions();
            
            for (int i = 0; i < attractions.Count; i++)
            {
                count += attractions[i].breakdowns;
            }

            return TextUtility.formatNumber((long)count);
        }
        
        private string getMostProfitableAttraction()
        {
            Attraction result = null;
            // maxProfit starts at 0, but the result == null test below lets the first eligible
            // attraction win even with a negative profit.
            float maxProfit = 0;
            
            ReadOnlyCollection<Attraction> attractions = park.getAttractions();
            
            for (int i = 0; i < attractions.Count; i++)
            {
                ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories = attractions[i].transactionHistories.getHistories();

                // Needs at least two entries because the second-to-last one is read; attractions
                // with a shorter history are skipped.
                if (histories.Count < 2)
                    continue;
                
                // The entry before the newest is used, so the newest entry never decides the
                // ranking.
                float profit = histories[histories.Count - 2].totalProfit;

                // Strict > keeps the earlier attraction on ties. Example: profits of -50 then -20
                // select the second, at -20.
                if (result == null || profit > maxProfit)
                {
                    maxProfit = profit;
                    result = attractions[i];
                }
            }

            // "-" is shown when no attraction had two history entries.
            return result == null ? "-" : string.Format("{0} ({1})", result.getCustomizedName(), TextUtility.formatMoney(maxProfit));
        }
        
        private string getMostProfitableShop()
        {
            Shop result = null;
            float maxProfit = 0;
            
            ReadOnlyCollection<Shop> shops = park.getShops();
            
            for (int i = 0; i < shops.Count; i++)
            {
                // Only ProductShop instances have transaction histories here; every other kind of
                // shop is skipped.
                ProductShop shop = shops[i] as ProductShop;
                
                if(shop == null)
                    continue;
                
                ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> histories = shop.transactionHistories.getHistories();

                // Same two-entry rule and second-to-last entry as for attractions.
                if (histories.Count < 2)
                    continue;
                
                float profit = histories[histories.Count - 2].totalProfit;

                if (result == null || profit > maxProfit)
                {
                    maxProfit = profit;
                    result = shop;
                }
            }

            // Shows "-" when no product shop qualified, otherwise the shop's custom name with its
            // profit.
            return result == null ? "-" : string.Format("{0} ({1})", result.getCustomizedName(), TextUtility.formatMoney(maxProfit));
        }

        /// <summary>
        /// Appends one "name: value" line to result. referenceName is the key checked against
        /// scenario research, and the value delegate is called only after that check passes, so
        /// locked stats are never computed.
        /// </summary>
        private void appendStat(ref string result, string referenceName, string name, Func<string> value)
        {
            // Without a scenario every stat is shown; with one, each stat must be unlocked by its
            // key.
            if(park.scenario != null && !park.scenario.research.isUnlocked(referenceName))
                return;
            
            // The label is wrapped in <b> rich-text tags so it renders bold in the panel.
            string current = string.Format("<b>{0}:</b> {1}", name, value());
            
            // A null result marks an empty category, so the first line is assigned without a
            // leading newline and later lines are joined with "\n".
            if(result == null)
                result = current;
            else
                result += "\n" + current;
        }

        /// <summary>
        /// Returns whether a panel was created; the caller uses this to decide whether the fallback
        /// message is needed.
        /// </summary>
        private bool appendCategory(string categoryName, string content)
        {
            // Null content means nothing to show. An empty string would still create a panel.
            if(content == null)
                return false;
            
            ParkStatsPanel panel = Instantiate(parkStatsPanelGO);
            panel.title = categoryName;
            panel.text = content;
            // SetParent with worldPositionStays false keeps the prefab's local layout values
            // instead of preserving its world position.
            panel.GetComponent<RectTransform>().SetParent(statsPanel, false);

            return true;
        }
    }
}
