/*
 * Fills one row of the campaign list. A running campaign (negative endedFor) shows its target name
 * with the medium's display label and the time left. An ended one shows its target name with its
 * effectiveness as a percentage and how long ago it ended.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CampaignEntry : MonoBehaviour
    {
        public Text campaignText;
        public Text timeLeftText;

        public void setCampaign(AdvertisingCampaign campaign)
        {
            if (campaign.endedFor < 0)
            {
                // Reverse lookup of the medium's display key in humanReadableMedia; First throws
                // if no entry matches the medium.
                string key = (from m in AdvertisingCampaign.humanReadableMedia
                    where m.Value == campaign.medium
                    select m).First<KeyValuePair<string, AdvertisingCampaign.Medium>>().Key;
                this.campaignText.text = campaign.advertisable.getAdvertisingName() + " - " + key;
                this.timeLeftText.text = TextUtility.formatTimespan(campaign.runTime - campaign.runningFor);
                return;
            }
            // For example, an effectiveness of 0.734 gives RoundToInt(73.4) = 73, shown as "73%".
            this.campaignText.text = campaign.advertisable.getAdvertisingName() + " - " + Mathf.RoundToInt(campaign.effectiveness * 100f) + "%";
            this.timeLeftText.text = I18N.GetString("{0} ago", new object[]
            {
                TextUtility.formatTimespan(campaign.endedFor)
            });
        }
    }
}
