/// <summary>
/// Prices and labels an advertising campaign for one shop; tick, start and end do nothing. Its cost
/// depends only on run time, medium and fixed constants, not on the chosen shop.
/// </summary>
internal class ShopAdvertisementCampaign : AdvertisingCampaign
{
    public ShopAdvertisementCampaign() {}

    public override void tick() {}

    public override void start() {}

    public override void end() {}

    public override float getCost()
    {
        float averageShopRideRevenue = 50; // about the average price of a shop
        float multiplier = 4;

        // For a run time of 600 on flyers (0.3): 2 × (50 × constant / 2) × 4 × 0.3 = 60 ×
        // constant.
        return runTime / 300 * ((averageShopRideRevenue * Global.AD_MAX_SHOP_INTEREST_INCREASEMENT) / 2) * multiplier * getMediumFactor();
    }

    public override string getName()
    {
        if (this.advertisable != null)
        {
            return I18N.GetString("{0} advertisement", this.advertisable.getAdvertisingName());
        }
        return I18N.GetString("Shop advertisement");
    }

    public override int[] getRuntimes()
    {
        return new int[]{300, 600, 900}; // 5, 10, 15 minutes
    }

    public override AdvertisingCampaign.Advertisable getAdvertisableType()
    {
        return AdvertisingCampaign.Advertisable.SHOP;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        ShopAdvertisementCampaign otherAdvertisementCampaign = other as ShopAdvertisementCampaign;
        if (otherAdvertisementCampaign == null) return false;

        // Only another shop campaign for the very same advertisable object counts as the same.
        return isAdvertisementFor(otherAdvertisementCampaign.advertisable);
    }
}
