/*
 * Abstract plan that a person follows as a queue of expected experiences. Initialize runs
 * setupPreconditions, then setupExpectedExperiences, then the first step, and skips the later
 * stages once onPlanFailed has set failed. The person reports behaviour changes and experiences
 * through onBehaviourChange and onNewExperience. A matching experience advances the queue, and an
 * empty queue calls onNoExpectedExperiencesLeft, which finishes the plan by default.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class LongTermPlan {
    protected Person person;
    private Queue<ExpectedExperience> expectedExperiences;
    private bool failed;

    public LongTermPlan(Person person) {
        this.person = person;
    }

    public void Initialize() {
        setupPreconditions();
        if (!failed) {
            expectedExperiences = setupExpectedExperiences();
        }
        if (!failed) {
            // GoToPlan relies on this: a walking-only path yields no steps, so the person walks
            // straight to the target.
            if (expectedExperiences.Count <= 0) {
                onNoExpectedExperiencesLeft();
            }
            else {
                takeAction();
            }
        }
    }

    protected virtual void setupPreconditions() {}

    protected abstract Queue<ExpectedExperience> setupExpectedExperiences();

    public virtual PersonStatus getStatus() {
        return new PersonStatus(getDescription());
    }

    public abstract string getDescription();

    public void onBehaviourChange(PersonBehaviour oldBehaviour, PersonBehaviour newBehaviour) {
        var next = getNextExpectedExperience();
        if (!next.HasValue) {
            return;
        }
        if (next.Value.OnBehaviourChanged != null) {
            next.Value.OnBehaviourChanged(oldBehaviour, newBehaviour);
        }
    }

    public void onNewExperience(Experience experience) {
        var next = getNextExpectedExperience();
        if (!next.HasValue) {
            return;
        }
        if (experience.isEqualTo(next.Value.experience)) {
            advance();
        }
    }

    protected void advance() {
        // Requires a non-empty queue, because Queue.Dequeue throws InvalidOperationException when
        // empty; onNewExperience peeks first to ensure this.
        ExpectedExperience expectedExperience = expectedExperiences.Dequeue();
        if (expectedExperience.onFinishedTakeAction != null) {
            expectedExperience.onFinishedTakeAction();
        }
        takeAction();
    }

    private void takeAction() {
        var next = getNextExpectedExperience();
        if (!next.HasValue) {
            onNoExpectedExperiencesLeft();
            return;
        }
        if (next.Value.onStartedTakeAction != null) {
            next.Value.onStartedTakeAction();
        }
    }

    protected virtual void onPlanFailed() {
        // Setting failed first lets Initialize stop midway and makes abandonDueToTiredness act at
        // most once.
        failed = true;
        person.startLongTermPlan(null);
        person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    protected virtual void onPlanFinished() {
        person.startLongTermPlan(null);
    }

    protected virtual void onNoExpectedExperiencesLeft() {
        onPlanFinished();
    }

    public ExpectedExperience? getNextExpectedExperience() {
        if (expectedExperiences == null || expectedExperiences.Count <= 0) {
            return null;
        }
        return expectedExperiences.Peek();
    }

    public virtual bool canBeAbandoned() {
        return true;
    }

    public void abandonDueToTiredness() {
        if (!failed) {
            onPlanFailed();
            person.think(new Thought(I18N.GetString("I'm too tired..."), Thought.Emotion.NEUTRAL, null));
        }
    }
}
