/*
 * Keeps the park's research state: serialized unlock rules and research teams, plus a cached table
 * of everything that can be researched. initialize must run first. It indexes the rules by name,
 * initializes each team and builds the category table that getCategory and the teams read. Each
 * frame, update drives every team. A team that finishes calls handleResearchCompleted, which flips
 * the matching rule to unlocked and posts a notification. The item table is built from the asset
 * manager's attraction, shop and deco objects plus a fixed list of statistics, and is rebuilt when
 * those asset counts add up to a different total.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Parkitect.UI;

public class ResearchController : SerializedRawObject
{
    public delegate void OnTeamsChangedHandler();

    /// <summary>
    /// Cache key for __items; getItems compares it with a value computed from the current asset
    /// counts.
    /// </summary>
    private int __itemsHash;
    /// <summary>
    /// Item table keyed by reference name, built lazily by getItems and replaced wholesale when the
    /// key changes.
    /// </summary>
    private Dictionary<string, ResearchItem> __items;
    /// <summary>
    /// Sorted name caches, reset to null whenever getItems rebuilds __items so the next read
    /// recomputes them.
    /// </summary>
    private List<string> __itemReferenceNames;
    private List<string> __itemNames;

    /// <summary>
    /// Saved rule list; rulesAssoc mirrors it by name and is refilled in initialize, so addRule and
    /// removeRule keep both in step.
    /// </summary>
    [Serialized] private readonly List<ResearchRule> rules = new List<ResearchRule>();
    [Serialized] private readonly List<ResearchTeam> teams = new List<ResearchTeam>();

    /// <summary>
    /// These lookups are not serialized: initialize and buildCategoriesDictionary fill them each
    /// time the controller is set up.
    /// </summary>
    private readonly Dictionary<string, ResearchRule> rulesAssoc = new Dictionary<string, ResearchRule>();
    private readonly Dictionary<ResearchCategoryType, ResearchCategory> categoriesAssoc = new Dictionary<ResearchCategoryType, ResearchCategory>();
    private readonly List<ResearchCategory> categories = new List<ResearchCategory>();

    public void initialize()
    {
        foreach (var rule in rules)
            this.rulesAssoc[rule.name] = rule;

        foreach (var team in teams)
        {
            team.initialize();
        }

        buildCategoriesDictionary();
    }

    public bool canAddNewTeam
    {
        // With maxTeamCount fixed at 1, this is true only while there are no teams.
        get { return this.teamCount < this.maxTeamCount; }
    }

    public int maxTeamCount
    {
        get { return 1; }
    }

    public int teamCount
    {
        get { return this.teams.Count; }
    }

    public event OnTeamsChangedHandler onTeamsChanged;

    public void update()
    {
        foreach (var team in this.teams)
            team.update();
    }

    /// <summary>
    /// Returns if an object with the given name is allowed to be built
    /// </summary>
    /// <param name="referenceName"></param>
    /// <returns></returns>
    public bool isUnlocked(string referenceName)
    {
        ResearchRule rule;
        // No rule means no restriction. The sandbox check is reached only when a rule exists and
        // is still locked.
        return !this.rulesAssoc.TryGetValue(referenceName, out rule) || rule.isUnlocked || GameController.Instance.park.isSandbox; // unlocked unless restricted by a rule
    }

    /// <summary>
    /// Returns if an object with the given name requires research before it can be built
    /// This assumes that isUnlocked = canUnlock implies no restrictions
    /// </summary>
    /// <param name="referenceName"></param>
    /// <returns></returns>
    private bool canUnlock(string referenceName)
    {
        ResearchRule rule;
        // Items with no rule are never offered for research, since isUnlocked already treats them
        // as unlocked.
        return this.rulesAssoc.TryGetValue(referenceName, out rule) && rule.canUnlock && !rule.isUnlocked; // don't unlock if already unlocked
    }

    public ResearchRule getRule(string name)
    {
        ResearchRule rule;
        // A missing name leaves rule at null, so callers receive null rather than an exception.
        this.rulesAssoc.TryGetValue(name, out rule);
        return rule;
    }

    public ReadOnlyCollection<ResearchRule> getRules()
    {
        return this.rules.AsReadOnly();
    }

    public void removeRule(ResearchRule rule)
    {
        this.rulesAssoc.Remove(rule.name);
        this.rules.Remove(rule);
    }

    public void addRule(ResearchRule rule)
    {
        // On a duplicate name the lookup points to the newest rule, while the list holds both.
        this.rulesAssoc[rule.name] = rule;
        this.rules.Add(rule);
    }

    public void addNewTeam(ResearchCategoryType categoryType, float budget)
    {
        // The team number is the lowest free one, and hiredTime stamps the current park time.
        var team = new ResearchTeam
        {
            categoryType = categoryType,
            teamNumber = this.getNextTeamNumber(),
            hiredTime = ParkInfo.ParkTime
        };

        // The budget is set before initialize. A new team starts at 0, so any nonzero budget
        // counts as a change and stamps lastStateUpdate, which starts its preparation wait.
        team.setBudget(budget);
        team.initialize();
        this.teams.Add(team);

        // Subscribers are notified only after the team is in the list, so handlers see the new
        // count.
        if (this.onTeamsChanged != null) this.onTeamsChanged();
    }

    public void removeTeam(ResearchTeam team)
    {
        if (team == null) return;

        this.teams.Remove(team);
        // The team leaves the list first, then kill is forwarded to its payment processor.
        team.kill();

        if (this.onTeamsChanged != null) this.onTeamsChanged();
    }

    public void handleResearchCompleted(ResearchTeam team, ResearchItem researchItem)
    {
        ResearchRule rule;
        // Only items governed by a rule change state; an item without a rule was already unlocked.
        if (this.rulesAssoc.TryGetValue(researchItem.referenceName, out rule))
            rule.isUnlocked = true;

        // Statistics get "view" wording; every other category gets "build" wording.
        if (researchItem.category == ResearchCategoryType.STATISTICS)
        {
            NotificationBar.Instance.addNotification(new Notification(I18N.GetString("{0} has finished their research! You can now view the \"{1}\" statistic.", (object) team.getName(), researchItem.name), Notification.Type.RESEARCH), false);
        }
        else
        {
            NotificationBar.Instance.addNotification(new Notification(I18N.GetString("{0} has finished their research! You can now build the \"{1}\".", (object) team.getName(), researchItem.name), Notification.Type.RESEARCH), false);
        }
    }

    public ReadOnlyCollection<ResearchTeam> getTeams()
    {
        return this.teams.AsReadOnly();
    }

    private int getNextTeamNumber()
    {
        // Finds the smallest positive number no current team uses. With teams 1, 2 and 4 the loop
        // stops at 3, and with no teams it returns 1.
        var usedNumbers = new List<int>();
        var availableNumber = 1;

        foreach (var team in this.teams)
            usedNumbers.Add(team.teamNumber);

        while (usedNumbers.Contains(availableNumber)) // hackish solution to a linq problem
            availableNumber++;
        return availableNumber;
    }

    private void addItemsToDictionary<T>(Dictionary<string, ResearchItem> items, IEnumerable<T> researchables)
        where T : IResearchable
    {
        foreach (var researchable in researchables)
        {
            var researchReferenceName = researchable.getResearchReferenceName();

            // skip duplicate research reference names
            if (items.ContainsKey(researchReferenceName))
            {
                continue;
            }

            // The first researchable with a given reference name wins. getItems adds attractions,
            // then shops, decos and statistics, so an earlier group takes precedence.
            items[researchReferenceName] = new ResearchItem(
                researchable.getResearchCategory(),
                researchable.getResearchName(),
                researchReferenceName);
        }
    }

    public ReadOnlyCollection<string> getItemNames()
    {
        // getItems is called before the cache check because a rebuild there resets __itemNames to
        // null. Reversing the order could return names from the old table.
        var items = this.getItems();

        if (this.__itemNames == null)
        {
            this.__itemNames = new List<string>();
            var itemsList = new List<ResearchItem>(items.Values);
            // Ordinal comparison gives a culture-independent order by display name.
            itemsList.Sort((l, r) => String.Compare(l.name, r.name, StringComparison.Ordinal));

            foreach (var item in itemsList)
                this.__itemNames.Add(item.name);
        }

        return this.__itemNames.AsReadOnly();
    }

    public ReadOnlyCollection<string> getItemReferenceNames()
    {
        var items = this.getItems();

        if (this.__itemReferenceNames == null)
        {
            this.__itemReferenceNames = new List<string>();
            var itemsList = new List<ResearchItem>(items.Values);
            // Sorted by display name, not reference name: the same key getItemNames uses.
            itemsList.Sort((l, r) => String.Compare(l.name, r.name, StringComparison.Ordinal));

            foreach (var item in itemsList)
                this.__itemReferenceNames.Add(item.referenceName);
        }

        return this.__itemReferenceNames.AsReadOnly();
    }

    public Dictionary<string, ResearchItem> getItems()
    {
        // The cache key is 487 plus 31 times each count. With equal factors it reflects only the
        // total. For example, 10 attractions, 5 shops and 20 decos give 487 + 35 * 31 = 1572.
        var hash = 487;
        hash += ScriptableSingleton<AssetManager>.Instance.getAttractionObjects().Count * 31;
        hash += ScriptableSingleton<AssetManager>.Instance.getShopObjects().Count * 31;
        hash += ScriptableSingleton<AssetManager>.Instance.getDecoObjects().Count * 31;

        if (this.__items != null && this.__itemsHash == hash)
            return this.__items;

        this.__itemsHash = hash;
        // The dependent name caches are cleared so getItemNames and getItemReferenceNames rebuild
        // from the new table.
        this.__itemReferenceNames = null;
        this.__itemNames = null;
        this.__items = new Dictionary<string, ResearchItem>();

        this.addItemsToDictionary(this.__items, ScriptableSingleton<AssetManager>.Instance.getAttractionObjects());
        this.addItemsToDictionary(this.__items, ScriptableSingleton<AssetManager>.Instance.getShopObjects());
        this.addItemsToDictionary(this.__items, ScriptableSingleton<AssetManager>.Instance.getDecoObjects());
        // Statistic entries come last; each has the STATISTICS category, and its display name is
        // translated when the table is built.
        this.addItemsToDictionary(this.__items, new[]
        {
            new ResearchableStatistic("statTotalGuests", I18N.GetString("Total guests")),
            new ResearchableStatistic("statsCustomersLastMonth", I18N.GetString("Customers last month")),
            new ResearchableStatistic("statMissedCustomersLastMonth", I18N.GetString("Missed customers last month")),
            new ResearchableStatistic("statTotalAttractionProfit", I18N.GetString("Total attraction profit")),
            new ResearchableStatistic("statTotalShopRevenue", I18N.GetString("Total shop revenue")),
            new ResearchableStatistic("statTotalShopProfit", I18N.GetString("Total shop profit")),
            new ResearchableStatistic("statAvgTimeInPark", I18N.GetString("Average time in park")),
            new ResearchableStatistic("statAvgMoneySpent", I18N.GetString("Average money spent")),
            new ResearchableStatistic("statAvgAttractionsVisited", I18N.GetString("Average attractions visited")),
            new ResearchableStatistic("statAvgQueueTime", I18N.GetString("Average queue time")),
            new ResearchableStatistic("statAvgFoodConsumed", I18N.GetString("Average food consumed")),
            new ResearchableStatistic("statTotalFootpathsSwept", I18N.GetString("Total footpaths swept")),
            new ResearchableStatistic("statTotalTrashBinsEmptied", I18N.GetString("Total trash bins emptied")),
            new ResearchableStatistic("statTotalToiletsScrubbed", I18N.GetString("Total toilets scrubbed")),
            new ResearchableStatistic("statTotalCratesDelivered", I18N.GetString("Total crated delivered")),
            new ResearchableStatistic("statTotalAttractionsRepaired", I18N.GetString("Total attractions repaired")),
            new ResearchableStatistic("statTotalAttractionsMaintained", I18N.GetString("Total attractions maintained")),
            new ResearchableStatistic("statTotalPathAttachmentsRepaired", I18N.GetString("Total vandalized objects repaired")),
            new ResearchableStatistic("statTotalVandalsCaught", I18N.GetString("Total vandals caught")),
            new ResearchableStatistic("statTotalGuestsEntertained", I18N.GetString("Total guests entertained")),
            new ResearchableStatistic("statTotalAttractionRevenue", I18N.GetString("Total attraction revenue")),
            new ResearchableStatistic("statMostProfitableAttraction", I18N.GetString("Most profitable attraction")),
            new ResearchableStatistic("statTotalAttractionCustomers", I18N.GetString("Total attraction customers")),
            new ResearchableStatistic("statMostProfitableShop", I18N.GetString("Most profitable shop")),
            new ResearchableStatistic("statTotalAttractionBreakdowns", I18N.GetString("Total attraction breakdowns"))
        });

        return this.__items;
    }

    public ResearchItem getItem(string referenceName)
    {
        // Dictionary lookups throw on a null key, and a team with no current item passes null
        // here.
        if (referenceName == null) return null;
        ResearchItem researchItem;
        this.getItems().TryGetValue(referenceName, out researchItem);
        return researchItem;
    }

    public List<ResearchItem> getReserachableItems(ResearchCategoryType category)
    {
        var itemList = new List<ResearchItem>();
        foreach (var researchItem in this.getItems().Values)
        {
            // An item qualifies only if it matches the category and has a rule that allows
            // unlocking and is not yet unlocked.
            if (researchItem.category == category && this.canUnlock(researchItem.referenceName))
                itemList.Add(researchItem);
        }

        return itemList;
    }

    private void addCategory(ResearchCategoryType categoryType, string categoryName, int duration, string unlockMessage, string[] stages)
    {
        // categories keeps insertion order for getCategories, while categoriesAssoc gives direct
        // lookup by type.
        var category = new ResearchCategory(categoryType, categoryName, duration, unlockMessage, stages);
        this.categories.Add(category);
        this.categoriesAssoc[categoryType] = category;
    }

    public ResearchCategory getCategory(ResearchCategoryType categoryType)
    {
        // Uses the indexer, so a type that was never added, or a call before initialize, throws
        // KeyNotFoundException.
        return this.categoriesAssoc[categoryType];
    }

    private void buildCategoriesDictionary()
    {
        // Every category has a base duration of 600, which ResearchTeam.getDuration stretches by
        // budget, and four stages. Progress picks the stage as floor(progress * 4).
        addCategory(ResearchCategoryType.FLATRIDE, I18N.GetString("Flat Rides"), 600, I18N.GetString("You can now build the \"{0}\"."), new[] { I18N.GetString("Researching"), I18N.GetString("Planning"), I18N.GetString("Designing"), I18N.GetString("Producing")});
        addCategory(ResearchCategoryType.TRACKED_RIDE, I18N.GetString("Coasters"), 600, I18N.GetString("You can now build the \"{0}\"."), new[] { I18N.GetString("Researching"), I18N.GetString("Planning"), I18N.GetString("Designing"), I18N.GetString("Producing")});
        addCategory(ResearchCategoryType.TRANSPORT_RIDE, I18N.GetString("Transport Rides"), 600, I18N.GetString("You can now build the \"{0}\"."), new[] { I18N.GetString("Researching"), I18N.GetString("Planning"), I18N.GetString("Designing"), I18N.GetString("Producing")});
        addCategory(ResearchCategoryType.DECO, I18N.GetString("Decorations"), 600, I18N.GetString("You can now build the \"{0}\"."), new[] { I18N.GetString("Researching"), I18N.GetString("Planning"), I18N.GetString("Designing"), I18N.GetString("Producing")});
        addCategory(ResearchCategoryType.SHOPS, I18N.GetString("Shops"), 600, I18N.GetString("You can now build the \"{0}\"."), new[] { I18N.GetString("Researching"), I18N.GetString("Planning"), I18N.GetString("Designing"), I18N.GetString("Producing")});
        addCategory(ResearchCategoryType.STATISTICS, I18N.GetString("Statistics"), 600, I18N.GetString("You can now view the \"{0}\" statistics."), new[] { I18N.GetString("Researching"), I18N.GetString("Planning"), I18N.GetString("Analysing data"), I18N.GetString("Producing initial statistics")});
    }

    public ReadOnlyCollection<ResearchCategory> getCategories()
    {
        return this.categories.AsReadOnly();
    }
}
