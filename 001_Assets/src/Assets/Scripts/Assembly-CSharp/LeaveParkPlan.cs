/*
 * Walks a visitor to a given exit position through GoToPlan and cannot be abandoned. On failure,
 * the visitor complains and gets a 30 leave-park cooldown.
 */
using UnityEngine;

public class LeaveParkPlan : GoToPlan {
    public LeaveParkPlan(Person person, Vector3 target) : base(person, target) {}

    protected override void onPlanFailed() {
        base.onPlanFailed();
        person.think(new Thought(I18N.GetString("I can't get to the park exit!"), Thought.Emotion.NEUTRAL, GameController.Instance.park));
        person.setCooldownOn(Person.COOLDOWN_LEAVE_PARK, 30);
    }

    public override bool canBeAbandoned() {
        return false;
    }

    public override string getDescription() {
        return I18N.GetString("Leaving the park");
    }
}
