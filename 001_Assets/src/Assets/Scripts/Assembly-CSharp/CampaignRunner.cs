/*
 * Moves each campaign through three lists: running, then cooldown once runningFor reaches runTime,
 * then past once endedFor reaches runTime again, and finally drops it once it has been ended for
 * 7200. startCampaign checks the funds, sets the effectiveness of advertising campaigns from
 * similar running and cooling-down ones, starts and stamps the campaign and charges its cost. tick
 * must be called regularly to drive these moves, and endCampaign also posts a notification.
 * Listeners learn of each start and end through the two events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using Random = UnityEngine.Random;

public class CampaignRunner : SerializedRawObject {
    [Serialized]
    private List<AbstractCampaign> _runningCampaigns = new List<AbstractCampaign>();
    [Serialized]
    private List<AbstractCampaign> _cooldownCampaigns = new List<AbstractCampaign>();
    [Serialized]
    private List<AbstractCampaign> _pastCampaigns = new List<AbstractCampaign>();

    public List<AdvertisingCampaign> advertisingCampaigns = new List<AdvertisingCampaign>
    {
        new AttractionAdvertisementCampaign() as AdvertisingCampaign,
        new ShopAdvertisementCampaign() as AdvertisingCampaign,
        new ParkAdvertisementCampaign() as AdvertisingCampaign
    };

    public ReadOnlyCollection<AbstractCampaign> runningCampaigns
    {
        get { return this._runningCampaigns.AsReadOnly(); }
    }

    public ReadOnlyCollection<AbstractCampaign> cooldownCampaigns
    {
        get { return this._cooldownCampaigns.AsReadOnly(); }
    }

    /// <summary>
    /// Cooldown entries come first, then past ones.
    /// </summary>
    public IEnumerable<AbstractCampaign> endedCampaigns
    {
        get
        {
            return new List<AbstractCampaign>(this._cooldownCampaigns).Concat(this._pastCampaigns);
        }
    }

    public void startCampaign(AbstractCampaign campaign)
    {
        // If the park may not pay, nothing happens and no event fires.
        if (!GameController.Instance.park.parkInfo.mayDoPurchase(campaign.getCost())) return;

        AdvertisingCampaign advertisingCampaign = campaign as AdvertisingCampaign;
        if (advertisingCampaign != null)
        {
            // Effectiveness is computed before the campaign joins the running list, so it is never
            // compared with itself.
            float effectiveness = calculateEffectiveness(advertisingCampaign);
            advertisingCampaign.setEffectiveness(effectiveness);
        }

        campaign.start();
        campaign.started = ParkInfo.ParkTime;

        this._runningCampaigns.Add(campaign);
        // The cost is charged after start(), as a negative ADVERTISING transaction.
        GameController.Instance.park.parkInfo.moneyTransaction(-campaign.getCost(), MonthlyTransactions.Transaction.ADVERTISING);

        if (OnCampaignStart != null)
        {
            OnCampaignStart(campaign);
        }
    }

    /// <summary>
    /// Starts at 1 and divides once per similar campaign: a running one half through its run
    /// divides by Lerp(2, 1.5, 0.5) = 1.75, a cooling one a quarter through by Lerp(1.5, 1, 0.25) =
    /// 1.375. Both together give about 0.416, and the random factor makes it 0.208 to 0.416.
    /// Mathf.Lerp clamps its t, so elapsed time past runTime keeps the divisor at its lower end.
    /// </summary>
    private float calculateEffectiveness(AdvertisingCampaign advertisingCampaign)
    {
        float result = 1f;

        //a running campaign reduces the result
        IEnumerable<AbstractCampaign> similarRunningCampaigns
                = this.runningCampaigns.Where(c => c.sameCampaign(advertisingCampaign));
        foreach (AbstractCampaign v in similarRunningCampaigns)
        {
            result /= Mathf.Lerp(2.0f, 1.5f, (float)Mathf.Max(ParkInfo.ParkTime - v.started, 1) / v.runTime);
        }

        //ended running campaign reduces the result by their duration
        IEnumerable<AbstractCampaign> similarCooldownCampaigns
            = this.cooldownCampaigns.Where(c => c.sameCampaign(advertisingCampaign));
        foreach (AbstractCampaign v in similarCooldownCampaigns)
        {
            result /= Mathf.Lerp(1.5f, 1f, (float)v.endedFor / v.runTime);
        }

        //random
        result *= Random.Range(0.5f, 1f);
        return result;
    }

    public void tick()
    {
        // Backwards, because endCampaign removes from the same list the read-only view wraps, and
        // removing index i leaves lower indexes in place.
        for (int i = this.runningCampaigns.Count - 1; i >= 0; i--)
        {
            AbstractCampaign cl = this.runningCampaigns[i];
            cl.tick();

            if (cl.runningFor >= cl.runTime)
            {
                this.endCampaign(cl);
            }
        }

        for (int i = this._cooldownCampaigns.Count - 1; i >= 0; i--)
        {
            AbstractCampaign cl = this.cooldownCampaigns[i];

            // A campaign cools down for as long as it ran.
            if (cl.endedFor >= cl.runTime)
            {
                this._cooldownCampaigns.Remove(cl);
                this._pastCampaigns.Add(cl);
            }
        }

        for (int i = this._pastCampaigns.Count - 1; i >= 0; i--)
        {
            AbstractCampaign cl = this._pastCampaigns[i];

            // Past campaigns are forgotten after 120 × 60 = 7200, in the same units as runTime.
            if (cl.endedFor >= 120 * 60)
            {
                this._pastCampaigns.Remove(cl);
            }
        }
    }

    public void endCampaign(AbstractCampaign campaign)
    {
        // end() runs before the move, so the campaign can undo its effects while still in the
        // running list.
        campaign.end();
        this._runningCampaigns.Remove(campaign);
        this._cooldownCampaigns.Add(campaign);

        NotificationBar.Instance.addNotification(new Notification(campaign.getEndingNotificationText(), campaign.getEndingNotificationAdditionalText(), Notification.Type.AD_CAMPAIGN, null), false);

        if (OnCampaignEnd != null)
        {
            OnCampaignEnd(campaign);
        }
    }

    public delegate void OnCampaignStartHandler(AbstractCampaign campaign);
    public event OnCampaignStartHandler OnCampaignStart;

    public delegate void OnCampaignEndHandler(AbstractCampaign campaign);
    public event OnCampaignEndHandler OnCampaignEnd;
}
