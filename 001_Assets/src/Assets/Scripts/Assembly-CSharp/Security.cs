/*
 * A security employee that counts the vandals it has caught and shows that count as its
 * completed-tasks text. Each new block it reaches is recorded in the park's patrol times.
 */
using UnityEngine;

public class Security : Employee {
    [System.NonSerialized]
    public static readonly int animationBanVandal = Animator.StringToHash("Base Layer.BanVandal");
    [System.NonSerialized]
    public static readonly int animationLookForVandal = Animator.StringToHash("Base Layer.LookForVandal");

    /// <summary>
    /// Saved with the game, but left out of scenario saves.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
    public int vandalsCaught { get; private set; }

    protected override void setupRequiredBehaviours() {
    }

    public const float patrolTimeDuration = 150f;

    protected override void onReachedNewBlock() {
        base.onReachedNewBlock();
        gameController.park.securityPatrolTimes.ping(currentPosition);
    }

    public void raiseVandalsCaught() {
        vandalsCaught++;
        // Notifies listeners that the completed-tasks text has changed.
        raiseOnCompletedTasksStatChanged();
    }

    public override string getCompletedTasksString() {
        string countString = I18N.GetString("Vandals caught: {0}", TextUtility.formatNumber(vandalsCaught));
        return countString;
    }

    public override string getJobName() {
        return I18N.GetString("Security");
    }
}
