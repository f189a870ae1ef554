/*
 * Runs a market research campaign that acts only when it ends: it makes a fresh result set,
 * samples a quarter of the guests for each graph, and stores the results on the park as the
 * latest. Its cost follows three fixed price points, with a per-300 rate for any other run time.
 */
using UnityEngine;

public class MarketResearchCampaign : AbstractCampaign
{
    public ResearchResults results;

    public MarketResearchCampaign() {}
    public override void tick() {}
    public override void start() { }

    public override void end()
    {
        // Each finished research replaces the previous results, and researchedAt is set to the
        // park time at the end.
        this.results = new ResearchResults();

        // calculate research reach
        this.results.reach = this.reach();
        // Estimated size: 200 guests gives 50. The graphs draw their own random samples, so their
        // true counts can differ from this.
        this.results.population = Mathf.RoundToInt(GameController.Instance.park.getGuestCount() * reach());

        this.results.calculate();
        GameController.Instance.park.lastMarketResearchResults = this.results;
    }

    public override float getCost()
    {
        // 300 costs 500, 600 costs 750 and 900 costs 875. The run time of 1 from getRuntimes hits
        // the default, and 1 / 300 × 500 is 0 under integer division.
        switch (this.runTime)
        {
            case 5 * 60:
                return 500;
            case 10 * 60:
                return 750;
            case 15 * 60:
                return 875;
            default:
                return this.runTime / 300 * 500;
        }
    }

    public override string getName()
    {
        return I18N.GetString("Market research");
    }

    public override bool isFullySetUp()
    {
        return true;
    }

    public override int[] getRuntimes()
    {
        return new int[] { 1, 5 * 60, 10 * 60, 15 * 60 };
    }

    public override string getEndingNotificationText()
    {
        return I18N.GetString("Market research was finished");
    }

    public override string getEndingNotificationAdditionalText()
    {
        return string.Empty;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        // Any two market research campaigns count as the same, whatever their run time.
        return other is MarketResearchCampaign;
    }

    public float reach()
    {
        return 0.25f;
    }

    public class ResearchResults : SerializedRawObject
    {
        // when was this research performed
        [Serialized]
        public int researchedAt;

        // guests researched
        [Serialized]
        public int population;

        // researched % of guested
        public float reach;

        [Serialized]
        public readonly SatisfactionResult overallSatisfaction = new SatisfactionResult();

        [Serialized]
        public readonly PriceResult priceSatisfaction = new PriceResult();

        [Serialized]
        public readonly CleanlinessResult cleanlinessSatisfaction = new CleanlinessResult();

        [Serialized]
        public readonly IntensityDistributionResult intensityDistribution = new IntensityDistributionResult();

        [Serialized]
        public readonly HungerResult hunger = new HungerResult();

        [Serialized]
        public readonly ThirstResult thirst = new ThirstResult();

        [Serialized]
        public readonly VandalismResult vandalism = new VandalismResult();

        [Serialized]
        public readonly ThoughtsResult thoughts = new ThoughtsResult();

        public ResearchResults() {
            this.researchedAt = ParkInfo.ParkTime;
        }

        /// <summary>
        /// Every graph samples guests separately with the same reach, so each graph may cover
        /// different guests.
        /// </summary>
        public void calculate()
        {
            this.overallSatisfaction.calculate(reach);
            this.intensityDistribution.calculate(reach);
            this.priceSatisfaction.calculate(reach);
            this.cleanlinessSatisfaction.calculate(reach);
            this.hunger.calculate(reach);
            this.thirst.calculate(reach);
            this.vandalism.calculate(reach);
            this.thoughts.calculate(reach);
        }
    }
}
