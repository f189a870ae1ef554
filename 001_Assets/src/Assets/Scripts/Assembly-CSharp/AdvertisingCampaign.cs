using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for campaigns that advertise one park, attraction or shop on one medium; a campaign counts
/// as set up once an advertisable is assigned.
/// </summary>
public abstract class AdvertisingCampaign : AbstractCampaign {
    /// <summary>
    /// Ordered from the cheapest medium to the most expensive. The labels are translated once, when
    /// the static field is initialised.
    /// </summary>
    public static readonly List<KeyValuePair<string, AdvertisingCampaign.Medium>> humanReadableMedia
        = new List<KeyValuePair<string, Medium>>
        {
            new KeyValuePair<string, AdvertisingCampaign.Medium>(I18N.GetString("Flyers"), AdvertisingCampaign.Medium.FLYERS),
            new KeyValuePair<string, AdvertisingCampaign.Medium>(I18N.GetString("Busstops"), AdvertisingCampaign.Medium.BUSSTOPS),
            new KeyValuePair<string, AdvertisingCampaign.Medium>(I18N.GetString("Radio"), AdvertisingCampaign.Medium.RADIO),
            new KeyValuePair<string, AdvertisingCampaign.Medium>(I18N.GetString("Billboards"), AdvertisingCampaign.Medium.BILLBOARDS),
            new KeyValuePair<string, AdvertisingCampaign.Medium>(I18N.GetString("Social media"), AdvertisingCampaign.Medium.SOCIAL_MEDIA),
            new KeyValuePair<string, AdvertisingCampaign.Medium>(I18N.GetString("Television"), AdvertisingCampaign.Medium.TV),
        };

    /// <summary>
    /// [Possible] Number between 0 and 1.
    /// 0 -> No one will see it. Completely useless.
    /// 1 -> Everyone will see it. Best possible result.
    /// </summary>
    [Serialized]
    public float effectiveness { get; private set; }

    [SerializedReference]
    public IAdvertisable advertisable { get; private set; }

    [Serialized]
    public AdvertisingCampaign.Medium medium { get; private set; }

    protected AdvertisingCampaign() {}

    /// <summary>
    /// true if this campaign advertises for the param:advertisable
    /// </summary>
    public bool isAdvertisementFor(IAdvertisable other)
    {
        // Interfaces cannot overload ==, so this compares references: only the same object
        // matches.
        return other == this.advertisable;
    }

    /// <summary>
    /// Medium this is advertised on
    /// </summary>
    public void setMedium(Medium medium)
    {
        this.medium = medium;
    }

    /// <summary>
    /// Sets the advertisable this campaign advertises for
    /// </summary>
    public void setAdvertisable(IAdvertisable advertisable)
    {
        this.advertisable = advertisable;
    }

    /// <summary>
    /// Set the effectiveness of this campaign.
    /// This has to be a number between 0 and 1.
    /// 0 -> No one will see it. Completely useless.
    /// 1 -> Everyone will see it. Best possible result.
    /// </summary>
    public virtual void setEffectiveness(float effectiveness)
    {
        // Stored as given, with no clamping; callers must keep it within 0 to 1.
        this.effectiveness = effectiveness;
    }

    public enum Advertisable
    {
        PARK,
        ATTRACTION,
        SHOP
    }

    /// <summary>
    /// Each value is a percentage read by getMediumFactor, so changing a value changes costs and
    /// guest growth. FLYERS gives 0.3 and TV gives 1.0.
    /// </summary>
    public enum Medium
    {
        FLYERS = 30,
        BUSSTOPS = 40,
        RADIO = 55,
        BILLBOARDS = 70,
        SOCIAL_MEDIA = 85,
        TV = 100
    }

    public abstract AdvertisingCampaign.Advertisable getAdvertisableType();

    /// <summary>
    /// Calculates a factor based on the medium used.
    /// Returns a number between 0 and 1
    /// </summary>
    public virtual float getMediumFactor() {
        // Integer value divided by a float, e.g. RADIO gives 55 / 100f = 0.55.
        return ((int)this.medium) / 100f;
    }

    public override string getEndingNotificationText() {
        return I18N.GetString("{0} ended.", this.getName());
    }

    public override string getEndingNotificationAdditionalText() {
        // Shown as a whole percent, e.g. 0.734 gives 73%.
        return I18N.GetString("Effectiveness: {0}%", Mathf.RoundToInt(this.effectiveness * 100));
    }

    public override bool isFullySetUp() {
        return this.advertisable != null;
    }
}
