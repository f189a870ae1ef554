/*
 * Chooses an attraction the person wants to ride and sets the walking target to the far end of one
 * station entrance's tile path. Attractions are scanned once each from a random start. One
 * qualifies only if it is off cooldown, its queue can be entered, interest is at least 0.5 and
 * intensity match at least 0.33, and one of its station entrances passes the path, reach and
 * 70-unit distance checks. Finding none fails the plan immediately.
 */
using UnityEngine;
using System.Linq;

public class GoOnAttractionPlan : GoToPlan {
    private Attraction goToAttraction;

    public GoOnAttractionPlan(Person person) : base(person) {}

    protected override void setupPreconditions() {
        var parkAttractions = GameController.Instance.park.getAttractions();
        int offset = Random.Range(0, parkAttractions.Count);
        for (int i = 0; i < parkAttractions.Count; ++i) {
            offset = (offset + 1) % parkAttractions.Count;
            var attraction = parkAttractions[offset];
            if (person.hasCooldownOn(attraction)) {
                continue;
            }
            if (!attraction.queueCanBeEntered()) {
                continue;
            }
            if (attraction.gaugeInterest(person) < 0.5f || attraction.calculateIntensityBracketMatch(person) < 0.33f) {
                continue;
            }
            // pick the first station controller whose entrance can be reached
            var stationControllers = attraction.getStationControllers();
            // The inner break only leaves the station loop; the check after it then stops the
            // outer scan once a target is set.
            for (int j = 0; j < stationControllers.Count; ++j) {
                var entrance = stationControllers[j].getEntrance();
                if (entrance == null || entrance.pathToAttractionTiles.Count <= 0) {
                    continue;
                }
                if (!ConnectivityMapper.Instance.canReach(person, person.transform.position, entrance.centerPosition)) {
                    continue;
                }
                if (Vector3.Distance(person.transform.position, entrance.centerPosition) > 70) {    // don't walk too far
                    continue;
                }
                goToAttraction = attraction;
                // The target is the last tile of pathToAttractionTiles rather than the entrance
                // itself. Entrances with an empty tile list were skipped above, so Count - 1 is a
                // valid index.
                target = entrance.pathToAttractionTiles[entrance.pathToAttractionTiles.Count - 1].centerPosition;
                break;
            }
            if (goToAttraction != null) {
                break;
            }
        }
        if (goToAttraction == null) {
            onPlanFailed();
        }
        else {
            person.think(new Thought(I18N.GetString("I want to go on {0}!", goToAttraction.getCustomizedName()), Thought.Emotion.NEUTRAL, goToAttraction));
        }
    }

    protected override void onPlanFailed() {
        base.onPlanFailed();
        // A failure blocks new attraction plans for 120. When a specific attraction had been
        // chosen, that one also gets a 300 cooldown.
        person.setCooldownOn(Person.COOLDOWN_GO_ON_ATTRACTION, 120);
        if (goToAttraction == null) {
            person.think(new Thought(I18N.GetString("This park is boring..."), Thought.Emotion.NEUTRAL, GameController.Instance.park));
        }
        else {
            person.think(new Thought(I18N.GetString("I can't get to {0}!", goToAttraction.getCustomizedName()), Thought.Emotion.NEUTRAL, goToAttraction));
            person.setCooldownOn(goToAttraction, 300);
        }
    }

    protected override void onReachedFinalDestination(Vector3 targetPosition) {
        base.onReachedFinalDestination(targetPosition);
        // Reaching the target sets a longer 600 cooldown on attraction plans than the 120 used on
        // failure.
        person.setCooldownOn(Person.COOLDOWN_GO_ON_ATTRACTION, 600);
    }

    public override string getDescription() {
        if (goToAttraction == null) {
            return base.getDescription();
        }
        return I18N.GetString("Heading for {0}", goToAttraction.getCustomizedName());
    }
}
