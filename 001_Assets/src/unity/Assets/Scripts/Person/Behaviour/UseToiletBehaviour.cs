/*
 * Lets a person use a toilet block in two phases. As a reach-block listener, onReachNewBlock runs
 * when the person enters a block. It turns the person around, with a cooldown on that toilet, if
 * the toilet is unusable, full, unaffordable or judged too pricey; otherwise it charges the price
 * and switches to this behaviour. Initialize then stops the person on the toilet and draws a stay
 * length, and tick counts it down, soils the toilet and turns the person around. calculateInterest
 * scores toilets for walking toward them.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class UseToiletBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
    private Toilet toilet;

    private float remainingTime;

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        toilet = person.currentBlock as Toilet;
        if (toilet == null)
        {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0);
        // Random.Range on floats includes both ends, so the stay lasts between 5 and 10 seconds of
        // ticked time.
        remainingTime = Random.Range(5f, 10f);
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        remainingTime -= deltaTime;
        if (remainingTime > 0)
            return;

        // The toilet is soiled by the stronger of the two needs: urgency 0.3 with nausea 0.8 soils
        // it by 0.8. Urgency is then cleared, while nausea is only halved, and only when above the
        // sick threshold.
        toilet.soil(Mathf.Max(person.ToiletUrgency, person.Nausea));
        person.ToiletUrgency = 0f;
        if (person.Nausea > Person.nauseaThresholdIsSick)
            person.Nausea *= 0.5f;

        if (toilet.requiresCleaning())
        {
            person.think(new Thought(I18N.GetString("{0} is really disgusting!", toilet.getCustomizedName()), Thought.Emotion.SAD, toilet));
            person.Happiness -= 0.1f;
        }

        // The cooldown keeps calculateInterest from steering the person straight back to this
        // toilet.
        person.setCooldownOn(toilet, 60);
        person.instantlyChangeBehaviour<TurnAroundBehaviour>();
    }

    public float calculateInterest(Block block, Person person)
    {
        var toilet = block as Toilet;
        // Zero interest rules out blocks that are not toilets, toilets still on cooldown for this
        // person, and ones that cannot be used.
        if (toilet == null || person.hasCooldownOn(block) || !toilet.canBeUsed())
            return 0;

        return toilet.gaugeInterest(person);
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        return person.currentBlock is Toilet;
    }

    public void onReachNewBlock(Person person)
    {
        if (!enforceTriggerOnReachNewBlock(person))
            return;

        var toilet = (Toilet) person.currentBlock;

        if (!toilet.canBeUsed() || toilet.isFull())
        {
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(toilet, 60);
            return;
        }

        float price = toilet.getPrice();
        if (price > person.Money)
        {
            person.think(new Thought(I18N.GetString("I can't afford to use {0}!", toilet.getCustomizedName()), Thought.Emotion.ANGRY, toilet));
            person.neededMoreMoneyTimes++;
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(toilet, 60);
            toilet.onGuestReject();
            return;
        }

        // A paid toilet whose price satisfaction falls under 0.2 is refused even when affordable,
        // with a 120-second cooldown instead of 60.
        if (price > 0 && person.calculatePriceStatisfaction(price, toilet.calculatePerceivedValueFor(person)) < 0.2f)
        {
            person.think(new Thought(I18N.GetString("I'm not paying that much to use {0}!", toilet.getCustomizedName()), Thought.Emotion.ANGRY, toilet));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(toilet, 120);
            toilet.onGuestReject();
            return;
        }

        // The person only pays after passing every refusal check above, and only then switches to
        // this behaviour.
        person.makePurchase(MonthlyTransactions.Transaction.SHOP_ADMISSION, price);
        person.ratePriceStatisfaction(price, toilet.calculateRealisticValueFor(person));

        person.instantlyChangeBehaviour<UseToiletBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Using {0}", toilet.getCustomizedName());
    }
}
