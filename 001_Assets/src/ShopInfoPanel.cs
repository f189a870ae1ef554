/*
 * Info tab for a shop that rebuilds one block of statistics text whenever the shop's customer
 * counts change or, for a ProductShop, resources are ordered. setObject subscribes these handlers
 * and onWindowClose removes the same set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopInfoPanel : Parkitect.UI.ObjectInfoTab<Shop>
{
	[SerializeField] private Text infoText;

	public override void setObject(Shop shop)
	{
		base.setObject(shop);
		
		shop.OnCustomersCountChanged += updateInfoTextUI;
		shop.OnMissedCustomersCountChanged += updateInfoTextUI;
		// Only ProductShop has OnResourcesOrdered, so the cast is guarded by a type check here and
		// again when unsubscribing.
		if(shop is ProductShop)
			((ProductShop) shop).OnResourcesOrdered += updateInfoTextUI;

		updateInfoTextUI();
	}

	protected override void onWindowClose(Parkitect.UI.UIWindowFrame window)
	{
		base.onWindowClose(window);
		
		getObject().OnCustomersCountChanged -= updateInfoTextUI;
		getObject().OnMissedCustomersCountChanged -= updateInfoTextUI;
		if(getObject() is ProductShop)
			((ProductShop) getObject()).OnResourcesOrdered -= updateInfoTextUI;
	}

	private void updateInfoTextUI()
	{
		string text = I18N.GetString("<b>Constructed:</b> {0}", TextUtility.formatDate(getObject().spawnedAtTime));
		text +=  '\n' + I18N.GetString("<b>Customers:</b> {0}", TextUtility.formatNumber(getObject().customersCount));
		text += '\n' + I18N.GetString("<b>Missed customers last month:</b> {0}", TextUtility.formatNumber(getObject().missedCustomersLastMonthCount));
		text += '\n' + I18N.GetString("<b>Revenue last month:</b> {0}", TextUtility.formatMoney(getObject().getRevenueLastMonth()));
		text += '\n' + I18N.GetString("<b>Total revenue:</b> {0}", TextUtility.formatMoney(getObject().getTotalRevenue()));
		text += '\n' + I18N.GetString("<b>Profit last month:</b> {0}", TextUtility.formatMoney(getObject().getProfitLastMonth()));
		text += '\n' + I18N.GetString("<b>Total profit:</b> {0}", TextUtility.formatMoney(getObject().getTotalProfit()));
		
		// Extra stats are appended only when non-empty, so there is no trailing blank line.
		string additionalText = getObject().getAdditionalStatsString();
		if(!string.IsNullOrEmpty(additionalText))
			text += "\n" + additionalText;
		
		infoText.text = text;
	}
}
