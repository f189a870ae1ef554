/*
 * Fills a shop's info tab and keeps its status line current. setObject shows the entrance-fee
 * controls only for an AdmissionShop and paints the status. It also subscribes to a ProductShop's
 * shopkeeper and out-of-stock events and moves the shop's own info panels into the content area.
 * onWindowClose removes those subscriptions, so each setObject needs a matching window close. The
 * remaining public methods are UI callbacks that send fee, price-sync, camera and demolish actions
 * to the shop.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopInfoTab : ObjectInfoTab<Shop>
    {
        [SerializeField] private RectTransform entranceFeePanel;
        [SerializeField] private UIUnitInputField entranceFeeInput;
        [SerializeField] private Toggle syncedPriceToggle;
        [SerializeField] private Text statusText;
        [SerializeField] private Image statusBackground;
        [SerializeField] private RectTransform content;
        
        public override void setObject(Shop shop)
        {
            base.setObject(shop);
            
            if (shop is AdmissionShop)
            {
                var admissionShop = shop as AdmissionShop;
                entranceFeeInput.setValue(admissionShop.getPrice());
                syncedPriceToggle.isOn = ((AdmissionShopSettings) admissionShop.getSettings()).synchronizedPrice;
            }
            else
            {
                // A shop that is not an AdmissionShop gets no fee panel, since the fee callbacks
                // below act only on an AdmissionShop.
                entranceFeePanel.gameObject.SetActive(false);
            }
            
            updateStatusUI();
            var productShop = shop as ProductShop;
            if (productShop != null)
            {
                productShop.OnShopkeeperChanged += updateStatusUI;
                productShop.OnOutOfResourcesChanged += updateStatusUI;
            }
            
            foreach (var infoView in shop.getInfoUIPanels())
            {
                infoView.transform.SetParent(content, false);
                // The true argument includes inactive children, so sub-tabs inside each panel
                // receive the shop even while they are hidden.
                foreach(ObjectInfoTab<Shop> view in infoView.GetComponentsInChildren<ObjectInfoTab<Shop>>(true))
                    view.setObject(shop);
            }
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            var productShop = getObject() as ProductShop;
            if (productShop != null)
            {
                productShop.OnShopkeeperChanged -= updateStatusUI;
                productShop.OnOutOfResourcesChanged -= updateStatusUI;
            }
        }

        /// <summary>
        /// Starts from the good Open state and lets a ProductShop override it. Being out of stock
        /// wins over a missing shopkeeper, so a shop lacking both shows Out of stock. Shops that
        /// are not a ProductShop always read Open.
        /// </summary>
        private void updateStatusUI()
        {
            statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
            statusText.text = I18N.GetString("Open");
            
            var productShop = getObject() as ProductShop;
            if (productShop != null)
            {
                if (productShop.isOutOfResources)
                {
                    statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
                    statusText.text = I18N.GetString("Out of stock");
                }
                else if (productShop.requiresShopkeeper && productShop.shopkeeper == null)
                {
                    statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
                    statusText.text = I18N.GetString("No Shopkeeper");
                }
            }
        }
        
        public void demolish(RectTransform buttonRectTransform)
        {
            // Destruction runs only if the bubble is confirmed, and the BuildableObject is looked
            // up at that moment.
            ConfirmationBubble.launch(buttonRectTransform, () => getObject().GetComponent<BuildableObject>().destruct());
        }

        public void focusCamera()
        {
            GameController.Instance.cameraController.panTo(getObject().transform.position);
        }

        public void onEntranceFeeChanged(float entranceFee)
        {
            var admissionShop = getObject() as AdmissionShop;
            if (admissionShop != null) admissionShop.setPrice(entranceFee);
        }

        public void onSyncPrice(bool on)
        {
            var admissionShop = getObject() as AdmissionShop;
            if (admissionShop != null)
            {
                var settings = (AdmissionShopSettings) admissionShop.getSettings();
                settings.synchronizedPrice = on;
                // Turning sync on pushes this shop's stored price to the park-wide admission
                // price. Turning it off only clears the flag and leaves every price as it is.
                if(on) GameController.Instance.park.setSynchronizedAdmissionPrice(admissionShop, settings.price);
            }
        }
    }
}
