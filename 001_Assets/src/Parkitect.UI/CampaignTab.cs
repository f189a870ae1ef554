/*
 * Drives the advertising panel. The player picks a campaign template, a runtime and a medium from
 * dropdowns, and for shop or attraction campaigns also picks a target in the world with a picker
 * tool that this component ticks from Update. Every choice is written into selectedCampaign, a
 * fresh instance of the chosen template's type. updateLabels then recomputes the cost, the target
 * label and whether starting is allowed. Starting hands that instance to the campaign runner and
 * replaces it with a new one of the same type. Running and ended rows are rebuilt on campaign
 * start and end events and every five seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CampaignTab : MonoBehaviour
    {
        public Dropdown campaignDropdown;
        public Dropdown runtimeDropdown;
        public Dropdown mediaDropdown;
        public Text costsLabel;
        public Button shopSelectButton;
        public Button attractionSelectButton;
        public Button startButton;
        public Text advertisingForLabel;
        public UITooltip tooltip;
        public RectTransform runningCampaignsHolder;
        public RectTransform endedCampaignsHolder;
        /// <summary>
        /// Always a new instance created from a template's type, never the runner's template object
        /// itself, so setting the medium, runtime and target leaves the list behind the dropdown
        /// unchanged.
        /// </summary>
        private AdvertisingCampaign selectedCampaign;
        /// <summary>
        /// Created on the first request to pick a shop and reused afterwards; null until then,
        /// which Update checks.
        /// </summary>
        private AdvertisablePickerTool<Shop> shopPickerTool;
        private AdvertisablePickerTool<Attraction> attractionPickerTool;
        private void Awake()
        {
            // Option order matches humanReadableMedia, which updateSelectedMedium relies on by
            // indexing that collection with the dropdown value.
            this.mediaDropdown.AddOptions(new List<string>(from a in AdvertisingCampaign.humanReadableMedia
                select a.Key));
            // selectedCampaign is still null at this point, so this call only sets both labels to
            // "-"; the medium is applied once onCampaignSelected creates the instance.
            this.onMediumSelected(0);
            // Option indexes line up with advertisingCampaigns, which onCampaignSelected indexes
            // directly.
            this.campaignDropdown.AddOptions(new List<string>(from a in GameController.Instance.park.campaignRunner.advertisingCampaigns
                select a.getName()));
            this.onCampaignSelected(0);
            // Periodic rebuild so that the time-left and time-ago texts advance even when no
            // campaign starts or ends.
            base.StartCoroutine(this.refreshCampaigns());
            this.tooltip.enabled = false;
        }

        private IEnumerator refreshCampaigns()
        {
            while (true)
            {
                // Rows are thrown away and recreated in full rather than updated in place.
                this.refreshCampaignLists(null);
                yield return new WaitForSeconds(5f);
            }
        }

        private void OnEnable()
        {
            // The handlers pass the started or ended campaign, which refreshCampaignLists ignores;
            // it always rebuilds both lists.
            GameController.Instance.park.campaignRunner.OnCampaignStart += new CampaignRunner.OnCampaignStartHandler(this.refreshCampaignLists);
            GameController.Instance.park.campaignRunner.OnCampaignEnd += new CampaignRunner.OnCampaignEndHandler(this.refreshCampaignLists);
            // A change in money can change affordability, so the start button and tooltip are
            // recomputed on every money change.
            EventManager.Instance.OnMoneyChanged += new EventManager.OnMoneyChangedHandler(this.updateStartButtonAndTooltip);
            this.refreshCampaignLists(null);
        }

        private void OnDisable()
        {
            GameController.Instance.park.campaignRunner.OnCampaignStart -= new CampaignRunner.OnCampaignStartHandler(this.refreshCampaignLists);
            GameController.Instance.park.campaignRunner.OnCampaignEnd -= new CampaignRunner.OnCampaignEndHandler(this.refreshCampaignLists);
            EventManager.Instance.OnMoneyChanged -= new EventManager.OnMoneyChangedHandler(this.updateStartButtonAndTooltip);
            // Closing the panel takes both picker tools out of the GameController, so neither
            // stays active after the panel is gone.
            GameController.Instance.removeMouseTool(this.shopPickerTool);
            GameController.Instance.removeMouseTool(this.attractionPickerTool);
        }

        private void refreshCampaignLists(AbstractCampaign c = null)
        {
            // Destroy takes effect at the end of the frame, so the old rows briefly coexist with
            // the new ones added below.
            foreach (Transform runningChild in this.runningCampaignsHolder.transform)
            {
                UnityEngine.Object.Destroy(runningChild.gameObject);
            }
            foreach (Transform endedChild in this.endedCampaignsHolder.transform)
            {
                UnityEngine.Object.Destroy(endedChild.gameObject);
            }
            // OfType keeps only advertising campaigns, so other kinds of running campaigns get no
            // row here.
            foreach (AdvertisingCampaign runningCampaign in GameController.Instance.park.campaignRunner.runningCampaigns.OfType<AdvertisingCampaign>())
            {
                CampaignEntry campaignEntry = UnityEngine.Object.Instantiate<CampaignEntry>(ScriptableSingleton<UIAssetManager>.Instance.campaignEntryGO);
                campaignEntry.setCampaign(runningCampaign);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the new parent.
                campaignEntry.transform.SetParent(this.runningCampaignsHolder.transform, false);
            }
            foreach (AdvertisingCampaign endedCampaign in GameController.Instance.park.campaignRunner.endedCampaigns.OfType<AdvertisingCampaign>())
            {
                CampaignEntry endedCampaignEntry = UnityEngine.Object.Instantiate<CampaignEntry>(ScriptableSingleton<UIAssetManager>.Instance.campaignEntryGO);
                endedCampaignEntry.setCampaign(endedCampaign);
                endedCampaignEntry.transform.SetParent(this.endedCampaignsHolder.transform, false);
            }
        }

        private void Update()
        {
            // tick returns early unless its tool is the active mouse tool, so ticking both pickers
            // every frame only lets the active one react.
            if (this.shopPickerTool != null)
            {
                this.shopPickerTool.tick();
            }
            if (this.attractionPickerTool != null)
            {
                this.attractionPickerTool.tick();
            }
        }

        public void onCampaignSelected(int index)
        {
            // Both pick buttons are hidden first, and the switch below shows only the one that
            // matches the new template's target type.
            this.attractionSelectButton.gameObject.SetActive(false);
            this.shopSelectButton.gameObject.SetActive(false);
            this.selectedCampaign = (AdvertisingCampaign)Activator.CreateInstance(GameController.Instance.park.campaignRunner.advertisingCampaigns[index].GetType());
            // Re-applies the currently chosen medium, because the new instance starts without one.
            this.updateSelectedMedium();
            this.runtimeDropdown.ClearOptions();
            this.runtimeDropdown.AddOptions((from r in this.selectedCampaign.getRuntimes()
                select TextUtility.formatTimespan(r)).ToList<string>());
            // The runtime resets to the first option; updateSelectedRuntime reads
            // runtimeDropdown.value rather than the index argument.
            this.runtimeDropdown.value = 0;
            this.onRuntimeSelected(0);
            switch (this.selectedCampaign.getAdvertisableType())
            {
                case AdvertisingCampaign.Advertisable.PARK:
                    // Park campaigns need no picking and get the park as their target at once.
                    this.selectedCampaign.setAdvertisable(GameController.Instance.park);
                    break;
                case AdvertisingCampaign.Advertisable.ATTRACTION:
                    this.attractionSelectButton.gameObject.SetActive(true);
                    break;
                case AdvertisingCampaign.Advertisable.SHOP:
                    this.shopSelectButton.gameObject.SetActive(true);
                    break;
            }
            this.updateLabels();
        }

        public void onRuntimeSelected(int index)
        {
            this.updateSelectedRuntime();
            this.updateLabels();
        }

        private void updateSelectedRuntime()
        {
            if (this.selectedCampaign == null)
            {
                return;
            }
            // Indexes the same getRuntimes list the runtime options were built from, so dropdown
            // value 2 selects the third runtime.
            this.selectedCampaign.setRunTime(this.selectedCampaign.getRuntimes()[this.runtimeDropdown.value]);
        }

        public void onMediumSelected(int index)
        {
            this.updateSelectedMedium();
            this.updateLabels();
        }

        private void updateSelectedMedium()
        {
            if (this.selectedCampaign == null)
            {
                return;
            }
            this.selectedCampaign.setMedium(AdvertisingCampaign.humanReadableMedia[this.mediaDropdown.value].Value);
        }

        public void updateLabels()
        {
            if (this.selectedCampaign == null)
            {
                this.costsLabel.text = "-";
                this.advertisingForLabel.text = "-";
                return;
            }
            // The cost is shown only once the campaign is fully set up; otherwise the label shows
            // "-".
            if (this.selectedCampaign.isFullySetUp())
            {
                this.costsLabel.text = TextUtility.formatMoney(this.selectedCampaign.getCost());
            }
            else
            {
                this.costsLabel.text = "-";
            }
            if (this.selectedCampaign.advertisable != null)
            {
                this.advertisingForLabel.text = this.selectedCampaign.advertisable.getAdvertisingName();
            }
            else
            {
                this.advertisingForLabel.text = "-";
            }
            // Label updates also refresh the start button, so every selection change re-checks
            // setup and duplicates.
            this.updateStartButtonAndTooltip(0f);
        }

        /// <summary>
        /// The money value is not used; the parameter only lets this method serve as an
        /// OnMoneyChanged handler.
        /// </summary>
        private void updateStartButtonAndTooltip(float newmoney = 0f)
        {
            bool isSetUp = this.selectedCampaign.isFullySetUp();
            bool alreadyAdvertised = this.campaignForAdvertisableExists(this.selectedCampaign);
            // Example: a fully set-up shop campaign whose shop is already advertised gives a
            // disabled button with the tooltip showing; a set-up campaign with no duplicate gives
            // an enabled button and no tooltip.
            this.startButton.interactable = (isSetUp && !alreadyAdvertised);
            this.tooltip.enabled = (!isSetUp || alreadyAdvertised);
            if (alreadyAdvertised)
            {
                this.tooltip.text = I18N.GetString("You already have a campaign for {0}", new object[]
                {
                    this.selectedCampaign.advertisable.getAdvertisingName()
                });
            }
            // The money check only rewrites the tooltip text, replacing the duplicate message if
            // both apply. It changes neither the button's state nor the tooltip's visibility.
            if (!GameController.Instance.park.parkInfo.mayDoPurchase(this.selectedCampaign.getCost()))
            {
                this.tooltip.text = I18N.GetString("You don't have enough money");
            }
        }

        private bool campaignForAdvertisableExists(AdvertisingCampaign campaign)
        {
            // Returns true at the first running campaign whose target this campaign would
            // advertise, according to isAdvertisementFor.
            foreach (AdvertisingCampaign runningCampaign in GameController.Instance.park.campaignRunner.runningCampaigns)
            {
                if (campaign.isAdvertisementFor(runningCampaign.advertisable))
                {
                    return true;
                }
            }
            return false;
        }

        public void onStart()
        {
            GameController.Instance.park.campaignRunner.startCampaign(this.selectedCampaign);
            // The started instance now belongs to the runner; a new instance of the same type
            // replaces it so that later edits in the panel cannot change the running campaign.
            this.selectedCampaign = (AdvertisingCampaign)Activator.CreateInstance(this.selectedCampaign.GetType());
            this.updateStartButtonAndTooltip(0f);
            this.updateLabels();
        }

        public void onStartSelectingShop()
        {
            // The tool is created and its handler subscribed only once, so repeated clicks do not
            // stack handlers.
            if (this.shopPickerTool == null)
            {
                this.shopPickerTool = new AdvertisablePickerTool<Shop>();
                this.shopPickerTool.OnAdvertisablePicked += new AdvertisablePickerTool<Shop>.OnAdvertisablePickedHandler(this.onAdvertisableSelected);
            }
            // The button toggles: the first press activates the picker, and a press while it is
            // active removes it.
            if (!GameController.Instance.isActiveMouseTool(this.shopPickerTool))
            {
                GameController.Instance.enableMouseTool(this.shopPickerTool);
                return;
            }
            GameController.Instance.removeMouseTool(this.shopPickerTool);
        }

        public void onStartSelectingAttraction()
        {
            if (this.attractionPickerTool == null)
            {
                this.attractionPickerTool = new AdvertisablePickerTool<Attraction>();
                this.attractionPickerTool.OnAdvertisablePicked += new AdvertisablePickerTool<Attraction>.OnAdvertisablePickedHandler(this.onAdvertisableSelected);
            }
            if (!GameController.Instance.isActiveMouseTool(this.attractionPickerTool))
            {
                GameController.Instance.enableMouseTool(this.attractionPickerTool);
                return;
            }
            GameController.Instance.removeMouseTool(this.attractionPickerTool);
        }

        private void onAdvertisableSelected(IAdvertisable advertisable)
        {
            if (this.selectedCampaign == null)
            {
                return;
            }
            // After the target is set, the medium and runtime are re-applied from the dropdowns
            // before the labels and button are recomputed.
            this.selectedCampaign.setAdvertisable(advertisable);
            this.updateSelectedMedium();
            this.updateSelectedRuntime();
            this.updateLabels();
            // Both pickers are removed whichever one did the picking, which ends picking mode.
            GameController.Instance.removeMouseTool(this.shopPickerTool);
            GameController.Instance.removeMouseTool(this.attractionPickerTool);
        }
    }
}
