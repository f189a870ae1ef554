/*
 * Advertises the whole park by adding a guest bonus to the park's advertisementGuestIncreasement,
 * recomputed each tick and removed at the end. The bonus is capped both by medium and park size
 * and by cost, then scaled by effectiveness.
 */
using UnityEngine;

internal class ParkAdvertisementCampaign : AdvertisingCampaign
{
    private const int averageMoneySpentPerGuest = 60;

    [Serialized] private int guestGrowth;

    public ParkAdvertisementCampaign() {}

    public override void tick()
    {
        // The previous tick's bonus is taken off first, so the park total holds only the current
        // value; end() takes off the last one.
        GameController.Instance.park.advertisementGuestIncreasement -= this.guestGrowth;

        int maxGuests = GameController.Instance.park.calculateMaxGuestCount(false);


        float guestIncreasement = Mathf.RoundToInt(maxGuests * Mathf.Lerp(0, Global.AD_MAX_PARK_INTEREST_INCREASEMENT, getMediumFactor()));
        // For 10000 max guests, sqrt / 100 + 1 = 2, so a 15000 cost allows 15000 / 60 × 2 = 500
        // guests, unless the medium cap is lower.
        this.guestGrowth = Mathf.RoundToInt(Mathf.Min(guestIncreasement, this.getCost() / averageMoneySpentPerGuest * (Mathf.Sqrt(maxGuests) / 100 + 1)));

        this.guestGrowth = Mathf.RoundToInt(this.guestGrowth * this.effectiveness);

        GameController.Instance.park.advertisementGuestIncreasement += this.guestGrowth;
    }

    public override void start()
    {
    }

    public override void end()
    {
        GameController.Instance.park.advertisementGuestIncreasement -= this.guestGrowth;
    }

    public override float getCost()
    {
        // 900 on TV costs 3 × 5000 × 1.0 = 15000.
        return this.runTime / 300 * 5000 * getMediumFactor();
    }

    public override string getName()
    {
        return I18N.GetString("Park Advertisement");
    }

    public override int[] getRuntimes()
    {
        return new int[]{900, 1800, 3600}; //15, 30, 60 minutes
    }

    public override AdvertisingCampaign.Advertisable getAdvertisableType()
    {
        return AdvertisingCampaign.Advertisable.PARK;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        return other is ParkAdvertisementCampaign;
    }
}
