/*
 * Janitor employee that counts swept paths, emptied trash bins and scrubbed toilets, and manages
 * its broom. changeBehaviour removes the broom whenever a tool is in hand and the new behaviour is
 * neither roaming nor sweeping. enableBroom and disableBroom act on the hand named by the broom
 * asset's handSide. Each raise method bumps one counter and then fires the completed-tasks
 * notification, whose text getCompletedTasksString builds.
 */
using UnityEngine;

public class Janitor : Employee {
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    [Serialized]
    public int footpathsSwept { get; private set; }

    [DontSerializeIn(SerializationContext.Context.Scenario)]
    [Serialized]
    public int toiletsScrubbed { get; private set; }

    [DontSerializeIn(SerializationContext.Context.Scenario)]
    [Serialized]
    public int trashBinsEmptied { get; private set; }

    [System.NonSerialized]
    public static readonly int animationSweepPath = Animator.StringToHash("Base Layer.SweepPath");
    [System.NonSerialized]
    public static readonly int animationParamIsSweepingPath = Animator.StringToHash("IsSweepingPath");

    protected override void setupRequiredBehaviours() {
        getBehaviour<EmptyTrashBinBehaviour>();
        getBehaviour<SweepPathBehaviour>();
        getBehaviour<CleanToiletBehaviour>();
    }

    public override void changeBehaviour(PersonBehaviour newBehaviour) {
        if (rightHand.ItemInHand is ToolItem) {
            System.Type newBehaviourType = newBehaviour.GetType();
            // Types are compared exactly, so a subclass of RoamingBehaviour or SweepPathBehaviour
            // would still remove the broom.
            if (newBehaviourType != typeof(RoamingBehaviour) && newBehaviourType != typeof(SweepPathBehaviour)) {
                disableBroom();
            }
        }
        base.changeBehaviour(newBehaviour);
    }

    public void enableBroom() {
        // Puts the broom in hand only when that hand does not already hold a ToolItem, so repeated
        // calls do not replace it.
        if (!(getHandForSide(ScriptableSingleton<AssetManager>.Instance.broomGO.handSide).ItemInHand is ToolItem)) {
            PutItemInHand(ScriptableSingleton<AssetManager>.Instance.broomGO.gameObject);
        }
    }

    public void disableBroom() {
        if (getHandForSide(ScriptableSingleton<AssetManager>.Instance.broomGO.handSide).ItemInHand is ToolItem) {
            getHandForSide(ScriptableSingleton<AssetManager>.Instance.broomGO.handSide).ItemInHand = null;
        }
    }

    public void raiseFootpathsSwept() {
        footpathsSwept++;
        raiseOnCompletedTasksStatChanged();
    }

    public void raiseToiletsScrubbed() {
        toiletsScrubbed++;
        raiseOnCompletedTasksStatChanged();
    }

    public void raiseTrashBinsEmptied() {
        trashBinsEmptied++;
        raiseOnCompletedTasksStatChanged();
    }

    public override string getCompletedTasksString() {
        string str = I18N.GetString("Footpaths swept: {0}", TextUtility.formatNumber(footpathsSwept));
        // Lines are joined with newline characters in the order swept, emptied, scrubbed.
        str += '\n' + I18N.GetString("Trash bins emptied: {0}", TextUtility.formatNumber(trashBinsEmptied));
        str += '\n' + I18N.GetString("Toilets scrubbed: {0}", TextUtility.formatNumber(toiletsScrubbed));
        return str;
    }

    public override string getJobName() {
        return I18N.GetString("Janitor");
    }
}
