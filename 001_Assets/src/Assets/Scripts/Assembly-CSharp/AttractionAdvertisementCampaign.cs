/*
 * Prices and labels an advertising campaign for one attraction; its tick, start and end do
 * nothing, so its only effect comes through the cost it charges and the effectiveness the runner
 * sets. Cost scales with the chosen run time, the attraction's monthly capacity and a value taken
 * from the attraction for a matching rider.
 */
using UnityEngine;

internal class AttractionAdvertisementCampaign : AdvertisingCampaign
{
    public AttractionAdvertisementCampaign() {}

    public override void tick()
    {
    }

    public override void start()
    {
    }

    public override void end()
    {
    }

    public override float getCost()
    {
        Attraction attraction = this.advertisable as Attraction;

        // No advertisable set, or one that is not an Attraction, makes the campaign free.
        if (attraction == null)
            return 0;

        // The dummy rider prefers exactly the attraction's own intensity, so calculateValueFor is
        // asked for the value to a rider it suits.
        DummyAttractionRider rider = new DummyAttractionRider();
        rider.setPreferredIntensity(attraction.getIntensityRating());

        float attractionPrice = attraction.calculateValueFor(rider) * 0.8f; // about 80% of the tickets costs
        // runTime / 300f is a float factor, so 900 gives 3; on TV (factor 1.0) the cost is round(3
        // × round(capacity × constant / 2) × price).
        return Mathf.Round(this.runTime / 300f * Mathf.Round(attraction.getMaxCustomersPerMonth()
                           * Global.AD_MAX_ATTRACTION_INTEREST_INCREASEMENT / 2)
                           * attractionPrice * getMediumFactor());
    }

    public override string getName()
    {
        if (this.advertisable != null)
        {
            return I18N.GetString("{0} advertisement", this.advertisable.getAdvertisingName());
        }
        return I18N.GetString("Attraction advertisement");
    }

    public override int[] getRuntimes()
    {
        return new int[] { 300, 900, 1800 };
    }

    public override AdvertisingCampaign.Advertisable getAdvertisableType()
    {
        return AdvertisingCampaign.Advertisable.ATTRACTION;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        AttractionAdvertisementCampaign otherAdvertisementCampaign = other as AttractionAdvertisementCampaign;
        if (otherAdvertisementCampaign == null) return false;

        // Only another attraction campaign for the very same advertisable object counts as the
        // same.
        return isAdvertisementFor(otherAdvertisementCampaign.advertisable);
    }
}
