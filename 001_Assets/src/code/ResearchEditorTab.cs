/*
 * Fills the research editor list in Awake. It copies the scenario's research categories into a new
 * list, sorts them by name using an ordinal, case-insensitive comparison, and adds one
 * ResearchItemCategoryEntry per category under content.
 */
namespace Parkitect.UI
{
	using System.Collections.Generic;
	using UnityEngine;

	public class ResearchEditorTab : MonoBehaviour
	{
		[SerializeField]
		private RectTransform content;

		[SerializeField]
		private ResearchItemCategoryEntry entryGO;

		private void Awake()
		{
			List<ResearchCategory> categories = new List<ResearchCategory>(GameController.Instance.park.scenario.research.getCategories());
			categories.Sort((l, r) => string.Compare(l.name, r.name, System.StringComparison.OrdinalIgnoreCase));

			foreach (ResearchCategory category in categories)
			{
				ResearchItemCategoryEntry instance = Object.Instantiate(this.entryGO);
				instance.setObject(category);
				instance.transform.SetParent(this.content, false);
			}
		}
	}
}
