/*
 * Shows one research category. setObject collects every research item whose category matches the
 * category's type, sorts them by name ignoring case, adds a ResearchRuleEntry row for each under
 * content, and shows the category name in bold rich text.
 */
namespace Parkitect.UI
{
	using System.Collections.Generic;
	using Model;
	using UnityEngine;
	using UnityEngine.UI;

	public class ResearchItemCategoryEntry : UIListPanelEntry<ResearchCategory>
	{
		[SerializeField]
		private ResearchRuleEntry entryGO;

		[SerializeField]
		private RectTransform content;

		[SerializeField]
		private Text categoryLabel;

		public override void setObject(ResearchCategory category)
		{
			List<ResearchItem> items = new List<ResearchItem>();

			// Scans the full item collection once per category, so building all categories visits
			// every item once for each category.
			foreach (ResearchItem item in GameController.Instance.park.scenario.research.getItems().Values)
			{
				if (item.category == category.categoryType)
				{
					items.Add(item);
				}
			}

			items.Sort((l, r) => string.Compare(l.name, r.name, System.StringComparison.OrdinalIgnoreCase));

			foreach (ResearchItem item in items)
			{
				ResearchRuleEntry instance = Object.Instantiate(this.entryGO);
				instance.setObject(item);
				instance.transform.SetParent(this.content, false);
			}

			this.categoryLabel.text = $"<b>{category.name}</b>";
			
			base.setObject(this.listObject);
		}
	}
}
