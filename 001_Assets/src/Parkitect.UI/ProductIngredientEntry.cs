/*
 * One ingredient row of a product shop panel. It shows the ingredient's stock and in-transit
 * amounts, which refresh whenever either container changes, and its cost, which is recalculated
 * from the slider percentage. setResourceSettings has to run first, since it stores the shop and
 * resource settings the other methods use and subscribes the events that OnDestroy removes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ProductIngredientEntry : MonoBehaviour
	{
		[SerializeField] private Text nameText;
		[SerializeField] private Text stockText;
		[SerializeField] private Text orderedText;
		[SerializeField] private Text costsText;
		[SerializeField] private Slider amountSlider;
		
		private ResourceSettings resourceSettings;
		private ProductShop shop;
		
		public void setResourceSettings(ResourceSettings resourceSettings, Ingredient ingredient, ProductShop shop)
		{
			this.resourceSettings = resourceSettings;
			this.shop = shop;
			shop.stock.OnContentChanged += updateStockContents;
			shop.resourcesInTransit.OnContentChanged += updateStockContents;

			nameText.text = resourceSettings.resource.getName();
			
			updateStockContents();
			updateCosts();

			// Only tweakable ingredients keep a visible slider; for the rest it is hidden and the
			// percentage stays as stored.
			if (ingredient.tweakable)
			{
				amountSlider.value = resourceSettings.percentage;
			}
			else
			{
				amountSlider.gameObject.SetActive(false);
			}
		}
		
		private void OnDestroy()
		{
			shop.stock.OnContentChanged -= updateStockContents;
			shop.resourcesInTransit.OnContentChanged -= updateStockContents;
		}

		public void onPercentageChanged(float value)
		{
			resourceSettings.percentage = value;
			
			updateCosts();
		}

		private void updateStockContents()
		{
			// Two decimals, e.g. 3 becomes "3.00".
			stockText.text = shop.stock.getAmount(resourceSettings.resource).ToString("F2");
			orderedText.text = shop.resourcesInTransit.getAmount(resourceSettings.resource).ToString("F2");
		}
		
		private void updateCosts()
		{
			// Cost is resource costs times percentage, e.g. 2 × 0.5 = 1; OnCostsChanged fires on
			// every update, including the first one in setResourceSettings.
			costsText.text = TextUtility.formatMoney(resourceSettings.resource.costs * resourceSettings.percentage);
			
			if(OnCostsChanged != null)
				OnCostsChanged();
		}

		public delegate void OnCostsChangedHandler();
		public event OnCostsChangedHandler OnCostsChanged;
	}
}
