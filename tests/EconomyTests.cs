using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EconomyTests
{
    // the camera looks down on the region so the mouse can point at a tile
    static void Hover(int x, int z)
    {
        // The camera is at (5,25,0) looking at (5,0,14), and the mouse points at the tile's centre
        // at the terrain's highest point there.
        GameSession.Look(new Vector3(5f, 25f, 0f), new Vector3(5f, 0f, 14f), new Vector3(x + 0.5f, GameSession.Park.getTerrain(x, z).getHighestHeight(), z + 0.5f));
        GameSession.Frames(3);
    }

    /// <summary>
    /// Hover is passed so the mouse points at each tile of the drag in turn.
    /// </summary>
    static List<BuildableObject> Build(Builder builder, (int x, int z) from, (int x, int z) to) { return GameSession.Build(builder, from, to, Hover); }

    static Builder Pick(Prefabs item) { return GameSession.Pick(item); }

    static Builder PathTool() { return GameSession.OpenTool<PathBuilder>("Paths"); }

    /// <summary>
    /// Static: the stall is built once and shared with every later test that calls Stall.
    /// </summary>
    static ProductShop stall;

    // a pretzel stall at (9,11) on the path the player drags along z=12 west from the entrance path, with its shopkeeper
    static ProductShop Stall()
    {
        var park = GameSession.Park;
        if (stall != null) return stall;
        // Money is set first so the path and the stall can be paid for.
        park.parkInfo.setMoney(100000f);
        Build(PathTool(), (14, 12), (6, 12));
        // The stall goes at (9,11), just south of the path along z=12.
        stall = (ProductShop)Build(Pick(Prefabs.PretzelStall), (9, 11), (9, 11)).Single();
        // The stall only sells once a shopkeeper has arrived.
        GameSession.Frames(3000, () => stall.shopkeeper != null);
        return stall;
    }

    // J30 shops
    [Fact]
    public void GuestBuysAPretzelAtThePlayersPriceFromTheStallsStock()
    {
        var park = GameSession.Park;
        var shop = Stall();
        var pretzel = shop.products.Single();
        var flour = pretzel.ingredients.Single().resource;
        // A new stall starts with 100 of its ingredient.
        Assert.Equal(100f, shop.stock.getAmount(flour));
        // Supplies are booked as spending, so the sum over all months is negative.
        Assert.True(park.parkInfo.getMonthlyTransactions().Sum(m => m.getSum(MonthlyTransactions.Transaction.SUPPLIES)) < 0); // a month may end meanwhile
        // the price field of the product in the products tab of the shop's window
        GameSession.ClickOn(shop);
        var window = GameSession.InfoWindow<Parkitect.UI.ShopInfoWindow>(shop);
        var tab = GameSession.OpenTab<Parkitect.UI.ShopProductsInfo>(window);
        GameSession.Type(tab.GetComponentInChildren<Parkitect.UI.ShopProductInfoEntry>().transform.Find("priceInput").GetComponent<UnityEngine.UI.InputField>(), "3.5");
        window.windowFrame.close();
        float food = park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.FOOD);
        foreach (var g in park.getGuests()) g.Hunger = 0.9f; // hungry guests: hunger grows by chance, so the test sets it as it sets the money
        // The buyer is the first guest whose first consumable came from this stall.
        System.Func<Guest> buyer = () => park.getGuests().FirstOrDefault(g => g.getFromInventoryFirst<ConsumableProduct>()?.boughtFrom == shop);
        GameSession.Frames(20000, () => buyer() != null);
        Assert.NotNull(buyer());
        Assert.NotNull(shop.shopkeeper); // J28: the stall sells only while a shopkeeper mans it
        Assert.Equal(1, shop.customersCount);
        // One pretzel takes one unit of flour: 100 becomes 99.
        Assert.Equal(99f, shop.stock.getAmount(flour));
        Assert.Equal(3.5f, shop.transactionHistories.getHistories().Last().getSales(pretzel.getReferenceName()));
        // The sale is added to the current month's food income: food plus 3.5.
        Assert.Equal(food + 3.5f, park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.FOOD));
    }

    // J30 toilets: a guest who needs to go walks to the toilets beside the entrance path, pays and is relieved
    [Fact]
    public void GuestUsesTheToiletsAndIsRelieved()
    {
        var park = GameSession.Park;
        park.parkInfo.setMoney(100000f);
        // The toilets stand at (16,8), beside the entrance path.
        var toilet = (Toilet)Build(Pick(Prefabs.Toilets), (16, 8), (16, 8)).Single();
        // the entrance fee field of the info tab of the toilets' window
        GameSession.ClickOn(toilet);
        var window = GameSession.InfoWindow<Parkitect.UI.ShopInfoWindow>(toilet);
        var tab = window.GetComponentInChildren<Parkitect.UI.ShopInfoTab>(); // the first tab, shown
        // Toilets have no products tab; their fee is typed on the info tab.
        GameSession.Type(tab.transform.Find("entranceFeeInput").GetComponent<UnityEngine.UI.InputField>(), "0.5");
        window.windowFrame.close();
        var guest = park.getGuests().OrderBy(g => Vector3.Distance(g.transform.position, toilet.centerPosition)).First();
        float money = guest.Money, fees = Fees(park);
        // Full urgency and a plan started directly send the nearest guest now instead of waiting
        // for need.
        guest.ToiletUrgency = 1f;
        guest.startLongTermPlan(new GoToToiletPlan(guest));
        GameSession.Frames(3000, () => guest.ToiletUrgency == 0f);
        Assert.Equal(0f, guest.ToiletUrgency);
        Assert.True(toilet.dirtiness > 0f);
        // Compared to 3 decimals: the guest pays exactly the 0.5 fee.
        Assert.Equal(money - 0.5f, guest.Money, 3);
        // 0.499 rather than 0.5 leaves room for float rounding in the summed fees.
        Assert.True(Fees(park) >= fees + 0.499f); // other guests may go too
        toilet.setPrice(0f); // free again for the tests after
    }

    static float Fees(Park park) { return park.parkInfo.getMonthlyTransactions().Sum(m => m.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION)); } // a month may end meanwhile

    // J30 cash machines: a guest out of money walks to the cash machine beside the entrance path and withdraws cash
    [Fact]
    public void GuestWithdrawsMoneyAtTheCashMachine()
    {
        var park = GameSession.Park;
        park.parkInfo.setMoney(100000f);
        var atm = (CashMachine)Build(Pick(Prefabs.CashMachine), (16, 10), (16, 10)).Single();
        var guest = park.getGuests().OrderBy(g => Vector3.Distance(g.transform.position, atm.centerPosition)).First();
        guest.Money = 0f;
        guest.startLongTermPlan(new GetMoneyPlan(guest));
        GameSession.Frames(3000, () => guest.Money > 0f);
        // The withdrawal leaves the guest with an amount in the spawn money range.
        Assert.InRange(guest.Money, Global.PERSON_SPAWN_MONEY_MIN, Global.PERSON_SPAWN_MONEY_MAX);
        Assert.True(atm.customersCount >= 1);
    }

    // the finances window as the menu's button opens it
    static Parkitect.UI.UIWindow FinanceWindow() { return GameSession.OpenFromMenu<Parkitect.UI.ParkFinanceWindow>(); }

    // J32 finances and loans
    [Fact]
    public void LoanTakenInTheLoanTabIsBookedAndPaidBackInFull()
    {
        var park = GameSession.Park;
        park.parkInfo.setMoney(100000f);
        var window = FinanceWindow();
        var tab = GameSession.OpenTab<LoanTab>(window);
        // If every plan is active, i is -1 and the next line throws.
        int i = System.Array.FindIndex(park.loanController.loanPlans, p => !p.isActive);
        var plan = park.loanController.loanPlans[i];
        // The tab lists one entry per plan in plan order, so index i is this plan's entry.
        var entry = tab.GetComponentsInChildren<LoanPlanEntry>()[i];
        float loans = park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.LOAN);
        GameSession.Press(entry.GetComponentInChildren<UnityEngine.UI.Button>());
        Assert.True(plan.isActive);
        // Compared to 1 decimal: the loan adds exactly its amount to 100000.
        Assert.Equal(100000f + plan.amount, park.parkInfo.money, 1);
        Assert.Equal(loans + plan.amount, park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.LOAN), 1);
        // The label may only refresh on the next frame, so the test waits at most one frame for
        // it.
        GameSession.Frames(1, () => tab.activeLoansLabel.text.StartsWith(park.loanController.activeLoanCount + "/"));
        Assert.StartsWith(park.loanController.activeLoanCount + "/", tab.activeLoansLabel.text);
        var month = park.parkInfo.getMonthlyTransactions().Last();
        // Snapshot before "Pay All": the amount still owed, the money and the month's total so
        // far.
        float left = plan.amountLeft, money = park.parkInfo.money, booked = month.getOverall();
        GameSession.Press(entry.GetComponentInChildren<UnityEngine.UI.Button>()); // "Pay All"
        Assert.False(plan.isActive);
        // Repaying books minus amountLeft, e.g. loans 0, amount 5000, left 5000 brings the sum
        // back to 0.
        Assert.Equal(loans + plan.amount - left, month.getSum(MonthlyTransactions.Transaction.LOAN), 1);
        // Money changes by exactly what the month booked since the snapshot: the repayment plus
        // any sales in that frame.
        Assert.Equal(money + month.getOverall() - booked, park.parkInfo.money, 1); // what guests bought in the frame is booked too
        window.windowFrame.close();
    }

    // J37 advertising, in the finances window a click on the money display opens; J32 the display shows the money left
    [Fact]
    public void ParkCampaignStartedInTheCampaignTabIsPaidAndRuns()
    {
        var park = GameSession.Park;
        park.parkInfo.setMoney(100000f);
        var runner = park.campaignRunner;
        var money = Object.FindObjectOfType<Parkitect.UI.MoneyVisualizer>();
        // A click on the money display opens the finances window as the newest window.
        money.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        GameSession.Frames(1);
        var window = Parkitect.UI.UIWindowsController.Instance.getWindows().Last().GetComponentInChildren<Parkitect.UI.ParkFinanceWindow>();
        money.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)); // in a sandbox the money shows while the mouse is over it
        var tab = GameSession.OpenTab<Parkitect.UI.CampaignTab>(window);
        // The dropdown's options follow the runner's campaign list, so the park campaign's index
        // selects it.
        int park_ = runner.advertisingCampaigns.FindIndex(c => c.getAdvertisableType() == AdvertisingCampaign.Advertisable.PARK);
        tab.campaignDropdown.value = park_;
        float ads = park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.ADVERTISING);
        GameSession.Press(tab.startButton);
        var campaign = (AdvertisingCampaign)runner.runningCampaigns.Last();
        Assert.Same(park, campaign.advertisable);
        Assert.True(campaign.getCost() > 0);
        // Advertising is booked as spending: the sum drops by the cost.
        Assert.Equal(ads - campaign.getCost(), park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.ADVERTISING), 1);
        Assert.Equal(100000f - campaign.getCost(), park.parkInfo.money, 1);
        Assert.Equal(TextUtility.formatMoney(park.parkInfo.money), money.transform.Find("moneyText").GetComponent<UnityEngine.UI.Text>().text);
        // The pointer leaves again so the display returns to its usual state for later tests.
        money.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        window.windowFrame.close();
    }

    // J37 market research: started in the research tab (its shortest run), it gives the park its results and the tab shows them;
    // SavegameTests, later in the order, saves and loads the park holding them
    [Fact]
    public void MarketResearchStartedInTheResearchTabGivesItsResults()
    {
        var park = GameSession.Park;
        var window = FinanceWindow();
        // OpenTab is called by reflection with the tab type from the game's assembly, passing null
        // for its second argument.
        var tab = (Component)typeof(GameSession).GetMethod("OpenTab").MakeGenericMethod(typeof(Park).Assembly.GetType("MarketResearchTab")).Invoke(null, new object[] { window, null }); // the game's class of the tab is internal
        park.parkInfo.setMoney(100000f); // set as the player starts it (guests buy meanwhile)
        GameSession.Press(tab.transform.Find("startButton").GetComponent<UnityEngine.UI.Button>());
        var research = park.campaignRunner.runningCampaigns.OfType<MarketResearchCampaign>().Single();
        // The cost is taken at the start, from the 100000 set just before.
        Assert.Equal(100000f - research.getCost(), park.parkInfo.money, 1);
        GameSession.Frames(600, () => research.results != null);
        Assert.Same(research.results, park.lastMarketResearchResults);
        // The results panel is shown once results exist.
        Assert.True(tab.transform.Find("resultsPanel").gameObject.activeSelf);
        window.windowFrame.close();
    }

    // J33 park rating and statistics: the rating gauge fills to the rating, its tooltip shows the parts and the recent ratings
    [Fact]
    public void ParkRatingCombinesTheGuestsRatingsAndTheStatsTabListsThem()
    {
        var park = GameSession.Park;
        var info = park.parkInfo;
        // Ratings are recalculated first so the overall value is current.
        info.triggerRecalculateCurrentRatings();
        float overall = info.getOverallRating();
        Assert.InRange(overall, 0.01f, 1f);
        // The overall rating is exactly the formula over its four parts.
        Assert.Equal(ParkInfo.calculateOverallRating(info.RatingPriceSatisfaction, info.RatingExperiences, info.RatingCleanliness, info.RatingHappiness), overall);
        var gauge = Object.FindObjectOfType<Parkitect.UI.ParkRatingVisualizer>();
        var fill = gauge.GetComponent<UnityEngine.UI.Image>();
        float rated = -1f; // the rating as a leaving guest's rating changes it, which the gauge moves to
        // Each change recalculates the ratings and stores the new overall value for the wait
        // below.
        EventManager.OnParkRatingChangedHandler onRated = () => { info.triggerRecalculateCurrentRatings(); rated = info.getOverallRating(); };
        EventManager.Instance.OnParkRatingChanged += onRated;
        GameSession.Frames(20000, () => park.getGuests().Count > 0);
        var spawn = park.spawns[0].transform.position;
        // The guest nearest the first spawn is sent home, so the walk out is short.
        var leaving = park.getGuests().OrderBy(g => Vector3.Distance(g.transform.position, spawn)).First(); // a guest goes home (guests tire of a park after 10 minutes)
        leaving.startLongTermPlan(new LeaveParkPlan(leaving, spawn));
        // The wait ends once the gauge is within 0.0001 of the last rating.
        GameSession.Frames(6000, () => rated >= 0f && Mathf.Abs(fill.fillAmount - rated) < 0.0001f);
        // The handler is removed before the asserts, so a failing assert does not leave it
        // attached for later tests.
        EventManager.Instance.OnParkRatingChanged -= onRated;
        Assert.Equal(Guest.VisitingState.LEFT_PARK, leaving.visitingState);
        Assert.Equal(rated, fill.fillAmount, 0.001);
        // The gauge colour is the gradient sampled at its fill.
        Assert.Equal(gauge.ratingLevelGradient.Evaluate(fill.fillAmount), fill.color);
        var tooltip = gauge.parkRatingTooltip;
        Assert.False(tooltip.gameObject.activeSelf);
        gauge.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)); // the mouse over the gauge
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Equal(info.getOverallRating(), tooltip.overallRatingBar.value);
        Assert.Equal(info.RatingCleanliness, tooltip.cleanlinessBar.value);
        Assert.Equal(info.RatingHappiness, tooltip.happinessBar.value);
        // One frame lets the tooltip fill its list of recent ratings.
        GameSession.Frames(1);
        Assert.Equal(info.getRecentParkRatings().Count, tooltip.recentRatingsContainer.GetComponentsInChildren<ParkRatingEntry>().Length);
        gauge.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Assert.False(tooltip.gameObject.activeSelf);
        var window = FinanceWindow();
        var tab = GameSession.OpenTab<Parkitect.UI.ParkStatsTab>(window);
        var texts = tab.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text);
        // The label is bold up to its colon, so the match includes the closing tag.
        Assert.Contains(texts, t => t.Contains("Total guests:</b> " + TextUtility.formatNumber((long)info.totalGuests)));
        window.windowFrame.close();
    }

    // J22 food and drink: thirsty guests buy a soft drink and hungry ones fries at the stalls by the path along z=12;
    // drinking quenches their thirst, eating sates their hunger, and the guests then use the toilets beside the entrance path
    // and, having carried their trash too long, drop it on the path (J29)
    [Fact]
    public void ThirstyAndHungryGuestsAreSatedByASoftDrinkAndFriesUseTheToiletsAndLitter()
    {
        var park = GameSession.Park;
        // Stall ensures the path along z=12 and the pretzel stall exist.
        Stall();
        var drinks = (ProductShop)Build(Pick(Prefabs.SoftDrinkStall), (12, 11), (12, 11)).Single();
        var food = (ProductShop)Build(Pick(Prefabs.BurgerStall), (7, 11), (7, 11)).Single();
        GameSession.Frames(3000, () => drinks.shopkeeper != null && food.shopkeeper != null);
        // Single: the toilets built in GuestUsesTheToiletsAndIsRelieved must be the park's only
        // ones.
        var toilets = park.getShops().OfType<Toilet>().Single();
        int used = toilets.customersCount;
        foreach (var g in park.getGuests()) { g.Thirst = 0.9f; g.Hunger = 0.9f; }
        System.Func<Shop, string, Guest> buyer = (shop, product) => park.getGuests().FirstOrDefault(g => g.getFromInventory<ConsumableProduct>().Any(p => p.boughtFrom == shop && p.getReferenceName() == product));
        Guest drinker = null, eater = null;
        // The lowest values start at 1, so the first reading after a purchase replaces them.
        float thirsty = 0f, hungry = 0f, thirst = 1f, hunger = 1f; // their thirst and hunger as they bought, and the lowest since
        GameSession.Frames(26000, () =>
        {
            // The level is taken once, at the frame the purchase is first seen.
            if (drinker == null && (drinker = buyer(drinks, "SoftDrink")) != null) thirsty = drinker.Thirst;
            if (eater == null && (eater = buyer(food, "Fries")) != null) hungry = eater.Hunger;
            if (drinker != null) thirst = Mathf.Min(thirst, drinker.Thirst);
            if (eater != null) hunger = Mathf.Min(hunger, eater.Hunger);
            // Each must fall over 0.3 below its level at purchase, e.g. bought at 0.9, sated below
            // 0.6.
            return thirst < thirsty - 0.3f && hunger < hungry - 0.3f;
        });
        Assert.NotNull(drinker);
        Assert.NotNull(eater);
        Assert.True(thirst < thirsty - 0.3f);
        Assert.True(hunger < hungry - 0.3f);
        // Up to 6000 frames for at least one more visit than before.
        GameSession.Frames(6000, () => toilets.customersCount > used);
        Assert.True(toilets.customersCount > used);
        Trash wrapper = null; // J29: a guest who has carried his fries' trash (FriesTrash) too long drops it on the path, which has no bins
        GameSession.Press(KeyCode.Alpha3); // the fastest speed
        // ??= keeps the first wrapper found, so it can still be checked once it has left the
        // inventory.
        GameSession.Frames(9000, () => (wrapper ??= eater.getFromInventory<Trash>().FirstOrDefault(t => t.getReferenceName() == "FriesTrash")) != null && !eater.isInInventory(wrapper));
        GameSession.Frames(60);
        // Back to the first speed for the tests after.
        GameSession.Press(KeyCode.Alpha1);
        Assert.True(wrapper != null && !eater.isInInventory(wrapper));
        // The tile under the wrapper must be a path, otherwise the cast gives null and the call
        // throws.
        Assert.True((park.blockData.getBlock(wrapper.transform.position) as Path).isDirty());
    }
}
