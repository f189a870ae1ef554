
/// <summary>
/// A shop employee with a ProductShop reference. It starts at happiness 0.4 and tiredness 0, avoids
/// stepping from a non-queue block onto a Queue block, and reports empty completed-tasks text.
/// </summary>
public class Shopkeeper : Employee {
    [System.NonSerialized, Serialized]
    public ProductShop productShop;

    public override void Initialize() {
        base.Initialize();
        Happiness = 0.4f;
        Tiredness = 0f;
    }

    protected override void setupRequiredBehaviours() {
    }

    public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock) {
        if (toBlock is Queue && !(fromBlock is Queue)) {
            return true;
        }
        return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
    }

    public override string getCompletedTasksString() {
        return string.Empty;
    }

    public override string getJobName() {
        return I18N.GetString("Shopkeeper");
    }
}
