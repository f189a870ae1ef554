/*
 * Shows a product's summed ingredient costs for one shop, reading the shop's current settings on
 * each updateTotalCosts call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ProductTotalIngredientCostsEntry : MonoBehaviour
	{
		[SerializeField] private Text totalCostsText;

		private Product product;
		private ProductShop shop;

		public void setProduct(Product product, ProductShop shop)
		{
			this.product = product;
			this.shop = shop;
			
			updateTotalCosts();
		}

		public void updateTotalCosts()
		{
			var shopSettings = (ProductShopSettings) shop.getSettings();
			ProductSettings settings = shopSettings.getProductSettings(product);
			
			//calculate costs
			float newTotalCosts = 0f;

			// Same per-ingredient formula as the ingredient rows, e.g. 2 × 0.5 + 1 × 1 gives 2.
			foreach (Ingredient ingredient in product.ingredients)
			{
				var resourceSettings = settings.getResourceSetting(ingredient.resource);
				newTotalCosts += resourceSettings.resource.costs * resourceSettings.percentage;
			}

			totalCostsText.text = I18N.GetString("Total costs: {0}", TextUtility.formatMoney(newTotalCosts));
		}
	}
}
