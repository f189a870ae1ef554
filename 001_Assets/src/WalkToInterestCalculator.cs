/// <summary>
/// Rates a Block's interest for a Person, and decides whether reaching a new block forces a
/// trigger.
/// </summary>
public interface WalkToInterestCalculator
{
    float calculateInterest(Block block, Person person);

    bool enforceTriggerOnReachNewBlock(Person person);
}
