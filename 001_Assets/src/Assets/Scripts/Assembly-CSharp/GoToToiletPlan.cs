/*
 * Picks a usable, reachable toilet within 30 units and makes its center the GoToPlan target,
 * scanning shops once each from a random start. If none qualifies, the plan fails at once. Failure
 * always sets a 30 cooldown on toilet plans. The message, and an extra 300 cooldown on the toilet,
 * depend on whether a toilet had been chosen.
 */
using UnityEngine;

public class GoToToiletPlan : GoToPlan {
    private Toilet goToToilet;

    public GoToToiletPlan(Person person) : base(person) {}

    protected override void setupPreconditions() {
        var parkShops = GameController.Instance.park.getShops();
        int offset = Random.Range(0, parkShops.Count);
        for (int i = 0; i < parkShops.Count; ++i) {
            offset = (offset + 1) % parkShops.Count;
            var shop = parkShops[offset] as Toilet;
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
            if (Vector3.Distance(person.transform.position, shop.centerPosition) > 30) {
                continue;
            }
            goToToilet = shop;
            break;
        }
        if (goToToilet != null) {
            target = goToToilet.centerPosition;
        }
        else {
            onPlanFailed();
        }
    }

    protected override void onPlanFailed() {
        base.onPlanFailed();
        // goToToilet is non-null here when a toilet had been picked and a later step, such as
        // pathfinding, failed. Arrival sets no toilet cooldown.
        person.setCooldownOn(Person.COOLDOWN_GO_TO_TOILET, 30);
        if (goToToilet != null) {
            person.think(new Thought(I18N.GetString("I can't get to {0}!", goToToilet.getCustomizedName()), Thought.Emotion.NEUTRAL, goToToilet));
            person.setCooldownOn(goToToilet, 300);
        }
        else {
            person.think(new Thought(I18N.GetString("Where's the next toilet?!"), Thought.Emotion.NEUTRAL, GameController.Instance.park));
        }
    }

    public override string getDescription() {
        if (goToToilet == null) {
            return base.getDescription();
        }
        return I18N.GetString("Heading for {0}", goToToilet.getCustomizedName());
    }
}
