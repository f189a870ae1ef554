/*
 * Picks a food or drink shop for a person and hands its center to GoToPlan as the walking target.
 * setupPreconditions scans the park's shops from a random start and keeps the first
 * ConsumablesShop that passes every filter; if none passes, it calls onPlanFailed at once. The
 * chosen shop is kept in goToShop. That field decides which failure thought appears, and which
 * shop gets a 300 cooldown, both on failure and on arrival.
 */
using UnityEngine;

public class GetFoodPlan : GoToPlan {
    private ConsumablesShop goToShop;

    public GetFoodPlan(Person person) : base(person) {}

    protected override void setupPreconditions() {
        var parkShops = GameController.Instance.park.getShops();
        // The scan starts one past a random index and wraps with modulo, so every shop is visited
        // exactly once: with 4 shops and offset 2 the order is 3, 0, 1, 2. An empty list skips the
        // loop, so the plan fails.
        int offset = Random.Range(0, parkShops.Count);
        for (int i = 0; i < parkShops.Count; ++i) {
            offset = (offset + 1) % parkShops.Count;
            var shop = parkShops[offset] as ConsumablesShop;
            if (shop == null) {
                continue;
            }
            if (!shop.canBeUsed()) {
                continue;
            }
            if (person.hasCooldownOn(shop)) {
                continue;
            }
            if (!ConnectivityMapper.Instance.canReach(person, person.transform.position, shop.centerPosition)) {
                continue;
            }
            // don't walk too far
            if (Vector3.Distance(person.transform.position, shop.centerPosition) > 40) {
                continue;
            }
            var mostInterestingProduct = shop.getMostInterestingProductFor(person) as ConsumableProduct;
            if (mostInterestingProduct == null) {
                continue;
            }
            // Even the shop's best product must reach an interest of 0.5 for this person,
            // otherwise the shop is skipped.
            if (mostInterestingProduct.calculateInterestFor(person) < 0.5f) {
                continue;
            }
            if (!shop.canProduce(mostInterestingProduct)) {
                continue;
            }
            goToShop = shop;
            break;
        }
        if (goToShop != null) {
            target = goToShop.centerPosition;
            person.think(new Thought(I18N.GetString("I want to get something from {0}!", goToShop.getCustomizedName()),
                Thought.Emotion.NEUTRAL, goToShop));
        }
        else {
            onPlanFailed();
        }
    }

    protected override void onPlanFailed() {
        base.onPlanFailed();
        if (goToShop != null) {
            // goToShop is non-null here when a shop had been chosen and the plan failed
            // afterwards, e.g. pathfinding found no path. Hunger versus thirst picks the wording,
            // and a tie counts as thirst.
            if (person.Hunger > person.Thirst) {
                person.think(new Thought(I18N.GetString("I really need to get something to eat!"),
                    Thought.Emotion.NEUTRAL, null));
            }
            else {
                person.think(new Thought(I18N.GetString("So thirsty...I need to get something to drink."),
                    Thought.Emotion.NEUTRAL, null));
            }
        }
        else {
            if (person.Hunger > person.Thirst) {
                person.think(new Thought(I18N.GetString("Where can I get something to eat around here?"),
                    Thought.Emotion.NEUTRAL, GameController.Instance.park));
            }
            else {
                person.think(new Thought(I18N.GetString("Where can I get something to drink around here?"),
                    Thought.Emotion.NEUTRAL, GameController.Instance.park));
            }
        }
        // The 30 cooldown on the whole food plan applies to every failure, while the 300 cooldown
        // on the chosen shop makes the next scan skip it.
        person.setCooldownOn(Person.COOLDOWN_GET_FOOD, 30);
        if (goToShop != null) {
            person.setCooldownOn(goToShop, 300);
        }
    }

    protected override void onReachedFinalDestination(Vector3 targetPosition) {
        base.onReachedFinalDestination(targetPosition);
        if (goToShop != null) {
            person.setCooldownOn(goToShop, 300);
        }
    }

    public override string getDescription() {
        if (goToShop == null) {
            return base.getDescription();
        }
        return I18N.GetString("Heading for {0}", goToShop.getCustomizedName());
    }
}
