/*
 * Chooses a usable, reachable cash machine within 50 units of the person and sets it as the
 * GoToPlan target, scanning shops once each from a random start as the food plan does. If none is
 * found, the plan fails immediately. Unlike the food plan, it thinks nothing on success and sets
 * no machine cooldown on arrival.
 */
using UnityEngine;

public class GetMoneyPlan : GoToPlan {
    private CashMachine goToCashMachine;

    public GetMoneyPlan(Person person) : base(person) {}

    protected override void setupPreconditions() {
        var parkShops = GameController.Instance.park.getShops();
        int offset = Random.Range(0, parkShops.Count);
        for (int i = 0; i < parkShops.Count; ++i) {
            offset = (offset + 1) % parkShops.Count;
            var shop = parkShops[offset] as CashMachine;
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
            if (Vector3.Distance(person.transform.position, shop.centerPosition) > 50) {
                continue;
            }
            goToCashMachine = shop;
            break;
        }
        if (goToCashMachine != null) {
            target = goToCashMachine.centerPosition;
        }
        else {
            onPlanFailed();
        }
    }

    protected override void onPlanFailed() {
        base.onPlanFailed();
        // The same thought appears whether no machine was found or the trip to a chosen one
        // failed. Only the chosen case adds a 300 cooldown on that machine.
        person.think(new Thought(I18N.GetString("I'm broke!"), Thought.Emotion.NEUTRAL, null));
        person.setCooldownOn(Person.COOLDOWN_GET_MONEY, 30);
        if (goToCashMachine != null) {
            person.setCooldownOn(goToCashMachine, 300);
        }
    }

    public override string getDescription() {
        if (goToCashMachine == null) {
            return base.getDescription();
        }
        return I18N.GetString("Heading for {0}", goToCashMachine.getCustomizedName());
    }
}
