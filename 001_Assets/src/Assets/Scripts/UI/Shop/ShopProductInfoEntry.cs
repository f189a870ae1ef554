/*
 * Builds and maintains one product row in a product shop's panel. The row holds a preview image,
 * the price, sync and color options, an ingredient list with a totals row, and sales, satisfaction
 * and stock readouts. setProductSettings must run first: it stores the settings and shop that
 * every other method reads, creates the child entries, subscribes to settings and stock events,
 * and draws each readout once. OnDestroy removes those subscriptions. Input callbacks write price,
 * price sync and colors back to the ProductSettings, and synchronized prices are routed through
 * the park.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopProductInfoEntry : MonoBehaviour
    {
        [SerializeField] private RawImage productImage;
        [SerializeField] private GameObject outOfStockIndicator;
        [SerializeField] private Text nameText;
        [SerializeField] private UIUnitInputField priceInput;
        [SerializeField] private Transform ingredientsParent;
        [SerializeField] private Text satisfactionText;
        [SerializeField] private Text salesNumbersText;
        [SerializeField] private Text profitsText;
        [SerializeField] private Toggle synchronizedPricesToggle;
        [SerializeField] private UIColorPickerButton colorPickerButton;
        [SerializeField] private RectTransform productOptionsRect;
        [SerializeField] private Toggle customColorsToggle;

        /// <summary>
        /// Created after the ingredient rows. Each ingredient's cost change asks it to recompute
        /// the total.
        /// </summary>
        private ProductTotalIngredientCostsEntry totalCostsEntry;

        private ProductSettings productSettings;
        private ProductShop shop; 
        
        public void setProductSettings(ProductSettings productSettings, Product product, ProductShop shop)
        {
            this.productSettings = productSettings;
            this.shop = shop;
            nameText.text = I18N.GetString(product.getName());
            synchronizedPricesToggle.isOn = productSettings.synchronizedPrice;
            // Stored colors mean the product already uses custom colors.
            customColorsToggle.isOn = productSettings.colors != null;

            CustomColors customColors = product.GetComponent<CustomColors>();
            // If all four color slots are fixed rather than RANDOMIZE_SATURATED, custom colors are
            // forced on and the toggle is hidden.
            if (customColors != null && customColors.slot0Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED
                                     && customColors.slot1Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED
                                     && customColors.slot2Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED
                                     && customColors.slot3Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED)
            {
                customColorsToggle.isOn = true;
                customColorsToggle.gameObject.gameObject.SetActive(false);
            }
            
            // The preview image arrives later through onItemRendered rather than as a return
            // value.
            PreviewRenderer.Instance.render(product.gameObject, onItemRendered, true);

            //Add ingredients
            foreach (Ingredient ingredient in product.ingredients)
            {
                // Each ingredient row gets this product's resource settings for that ingredient's
                // resource.
                ResourceSettings resourceSetting = productSettings.getResourceSetting(ingredient.resource);
                var ingredientEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productIngredientEntryGO);
                ingredientEntry.setResourceSettings(resourceSetting, ingredient, shop);
                ingredientEntry.OnCostsChanged += onIngredientCostsChanged;

                ingredientEntry.transform.SetParent(ingredientsParent, false);
            }

            totalCostsEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productTotalIngredientCostsEntryGO);
            totalCostsEntry.setProduct(product, shop);
            totalCostsEntry.transform.SetParent(ingredientsParent, false);

            productSettings.OnSalesNumbersChanged += updateSalesNumbers;
            productSettings.OnSatisfactionChanged += updateSatisfaction;
            productSettings.OnPriceChanged += updatePrice;
            // Stock changes can change whether the product can be made, which drives the
            // out-of-stock marker.
            shop.stock.OnContentChanged += updateCanProduce;
            
            // Draws every readout once here, since the events above only fire on later changes.
            updatePrice();
            updateSalesNumbers();
            updateSatisfaction(productSettings.satisfactionRate);
            updateCanProduce();
            updateProductOptions();
        }

        private void OnDestroy()
        {
            productSettings.OnSalesNumbersChanged -= updateSalesNumbers;
            productSettings.OnSatisfactionChanged -= updateSatisfaction;
            productSettings.OnPriceChanged -= updatePrice;
            shop.stock.OnContentChanged -= updateCanProduce;
        }

        private void updateProductOptions()
        {
            CustomColors customColors = productSettings.product.GetComponent<CustomColors>();

            // If the component is missing or does not allow picking, the whole options area is
            // hidden.
            if (customColors == null || !customColors.canPickColor)
            {
                productOptionsRect.gameObject.SetActive(false);
                return;
            }

            // Saved colors are used if present. Otherwise the picker starts from a copy of the
            // array that getColors returns, so picker edits go to the copy.
            colorPickerButton.setColorSlots(productSettings.colors ?? (Color[]) customColors.getColors().Clone());
            // Any pick turns the custom-colors toggle on and saves the new colors to the settings.
            colorPickerButton.OnColorsChanged += delegate(Color[] colors)
            {
                customColorsToggle.isOn = true;
                productSettings.setColors(colors);   
            };
        }

        private void updatePrice()
        {
            priceInput.setValue(productSettings.price);
        }

        public void updateCanProduce()
        {
            // The marker shows whenever the shop cannot currently produce this product.
            outOfStockIndicator.gameObject.SetActive(!shop.canProduce(productSettings.product));
        }
        
        public void updateSalesNumbers()
        {
            salesNumbersText.text = I18N.GetString("Sales#: {0}", TextUtility.formatNumber((long) productSettings.salesNumbers));
            profitsText.text = I18N.GetString("Profits: {0}", TextUtility.formatMoney(productSettings.profits));
        }

        public void updateSatisfaction(float newSatisfaction)
        {
            // Multiplies the rate by 100 for display, with two decimals requested; for example,
            // 0.85 becomes 85.
            satisfactionText.text = I18N.GetString("Satisfaction: {0}%", TextUtility.formatNumber(newSatisfaction*100, 2));
        }

        public void onPriceChanged(float price)
        {
            // A synchronized price is set through the park so it reaches every shop sharing it.
            // Otherwise only this product's own settings change.
            if (productSettings.synchronizedPrice)
            {
                GameController.Instance.park.setSynchronizedProductPrice(productSettings.product, price);
            }
            else
            {
                productSettings.setPrice(price);
            }
        }

        public void onSynchronizePriceChanged(bool enable)
        {
            productSettings.synchronizedPrice = enable;
            
            // Runs both when sync is enabled and when it is disabled. A negative return means the
            // park has no price to offer, and the current price is kept.
            float currentPrice = GameController.Instance.park.getSynchronizedProductPrice(productSettings.product, shop);

            if (currentPrice >= 0)
            {
                productSettings.setPrice(currentPrice);   
            }
        }

        public void onCustomColorsToggleChanged(bool enable)
        {
            if (enable)
            {
                CustomColors customColors = productSettings.product.GetComponent<CustomColors>();
                // Enabling seeds the settings with a copy of the component's current colors.
                // Disabling sets them to null, which setProductSettings reads as no custom colors.
                productSettings.setColors((Color[]) customColors.getColors().Clone());
            }
            else
            {
                productSettings.setColors(null);   
            }
        }

        private void onIngredientCostsChanged()
        {
            totalCostsEntry.updateTotalCosts();
        }

        protected void onItemRendered(GameObject prefab, Texture texture)
        {
            // Unity objects compare equal to null once destroyed, so a missing or destroyed image
            // drops the texture.
            if (productImage != null)
            {
                productImage.texture = texture;
            }
        }
    }
}
