/*
 * A list panel that also builds a tree of category toggles from slash-separated tags and filters
 * the list by the selected category. addEntry gets each entry's tags from the extractor passed to
 * setCategoryTagsExtractor. It creates a hierarchy node for every path prefix and counts tags per
 * node. updateView rebuilds the toggle tree when the hierarchy changed and picks a selection
 * before the base view updates. filterByCategory is registered as a filter on the base list. The
 * extractor must be set before entries are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UICategorizedListPanel : UIListPanel
	{
		[SerializeField]
		private CategoryTagEntry categoryEntryGO;

		[SerializeField]
		private RectTransform categoriesContentPanel;

		private string currentlySelectedCategoryPath;

		private ToggleGroup categoriesToggleGroup;

		private UICategorizedListPanel.CategoryTagsExtractor categoryTagsExtractor;

		private List<UICategorizedListPanel.CategoryHierarchyEntry> categoryHierarchy = new List<UICategorizedListPanel.CategoryHierarchyEntry>();

		/// <summary>
		/// Maps each full sub-path, such as "A/B", to its node, so each level is found or created
		/// with a single lookup.
		/// </summary>
		private Dictionary<string, UICategorizedListPanel.CategoryHierarchyEntry> categorySubPathHierarchyEntryAssoc = new Dictionary<string, UICategorizedListPanel.CategoryHierarchyEntry>();

		private bool requiresCategoriesUpdate;

		/// <summary>
		/// Passed on to every created tag entry as its collapsedEntries.
		/// </summary>
		private List<string> collapsedCategoriesList;

		public UICategorizedListPanel()
		{
		}

		protected override void Awake()
		{
			base.Awake();
			// The toggle group exists only when a categories panel is assigned. Without that panel
			// no hierarchy is built, so the category filter keeps every entry.
			if (this.categoriesContentPanel != null)
			{
				this.categoriesToggleGroup = base.GetComponent<ToggleGroup>();
				if (this.categoriesToggleGroup == null)
				{
					this.categoriesToggleGroup = base.gameObject.AddComponent<ToggleGroup>();
				}
			}
			base.addFilterMethod(new UIListPanel.FilterMethod(this.filterByCategory));
		}

		private CategoryTagEntry addCategoryTagEntry(UICategorizedListPanel.CategoryHierarchyEntry categoryHierarchyEntry, CategoryTagEntry parent)
		{
			CategoryTagEntry categoryTagEntry = UnityEngine.Object.Instantiate<CategoryTagEntry>(this.categoryEntryGO);
			// The label shows the localized name followed by the node's count in parentheses.
			categoryTagEntry.nameText.text = string.Concat(new object[] { I18N.GetString(categoryHierarchyEntry.entryName), " (", categoryHierarchyEntry.entriesCount, ")" });
			categoryTagEntry.toggle.group = this.categoriesToggleGroup;
			categoryTagEntry.entryPath = categoryHierarchyEntry.subPath;
			categoryTagEntry.collapsedEntries = this.collapsedCategoriesList;
			// Turning a toggle on makes its path the current category; turning one off changes
			// nothing here.
			categoryTagEntry.toggle.onValueChanged.AddListener((bool selected) => {
				if (selected)
				{
					this.setCurrentlySelectedCategoryPath(categoryTagEntry.entryPath);
				}
			});
			if (parent == null)
			{
				categoryTagEntry.rectTransform.SetParent(this.categoriesContentPanel, false);
			}
			else
			{
				parent.addSubEntry(categoryTagEntry);
			}
			// Child nodes are created recursively under the new entry, sorted by localized name.
			foreach (UICategorizedListPanel.CategoryHierarchyEntry subEntry in 
				from item in categoryHierarchyEntry.subEntries
				orderby I18N.GetString(item.entryName)
				select item)
			{
				this.addCategoryTagEntry(subEntry, categoryTagEntry);
			}
			return categoryTagEntry;
		}

		public override void addEntry(object entry)
		{
			base.addEntry(entry);
			if (this.categoriesContentPanel != null)
			{
				// Each tag is a path such as "Rides/Coasters". Nodes for "Rides" and
				// "Rides/Coasters" are created if missing, and each gets one more count. A
				// parent's count therefore includes its children's tags.
				foreach (string categoryTag in this.categoryTagsExtractor(entry))
				{
					string[] pathParts = categoryTag.Split(new char[] { '/' });
					StringBuilder pathBuilder = new StringBuilder();
					string parentPath = null;
					for (int i = 0; i < pathParts.Length; i++)
					{
						if (pathBuilder.Length > 0)
						{
							pathBuilder.Append('/');
						}
						pathBuilder.Append(pathParts[i]);
						string subPath = pathBuilder.ToString();
						if (!this.categorySubPathHierarchyEntryAssoc.ContainsKey(subPath))
						{
							UICategorizedListPanel.CategoryHierarchyEntry categoryHierarchyEntry = new UICategorizedListPanel.CategoryHierarchyEntry()
							{
								entryName = pathParts[i],
								subPath = subPath
							};
							this.categorySubPathHierarchyEntryAssoc.Add(subPath, categoryHierarchyEntry);
							// Top-level nodes go into categoryHierarchy. Deeper ones go under the
							// previous prefix's node, which the earlier loop step guaranteed
							// exists.
							if (parentPath == null)
							{
								this.categoryHierarchy.Add(categoryHierarchyEntry);
							}
							else
							{
								this.categorySubPathHierarchyEntryAssoc[parentPath].subEntries.Add(categoryHierarchyEntry);
							}
							// A newly created node marks the toggle tree for rebuilding in the
							// next updateView.
							this.requiresCategoriesUpdate = true;
						}
						this.categorySubPathHierarchyEntryAssoc[subPath].entriesCount++;
						parentPath = subPath;
					}
				}
			}
		}

		private void filterByCategory(List<object> entries)
		{
			UICategorizedListPanel.CategoryHierarchyEntry selectedEntry = null;
			string subPathPrefix = null;
			if (this.currentlySelectedCategoryPath != null && this.categorySubPathHierarchyEntryAssoc.ContainsKey(this.currentlySelectedCategoryPath))
			{
				selectedEntry = this.categorySubPathHierarchyEntryAssoc[this.currentlySelectedCategoryPath];
				// The trailing slash makes "Rides/" match "Rides/Coasters" but not "RidesExtra".
				subPathPrefix = string.Concat(selectedEntry.subPath, '/');
			}
			// With no selection, or a selected path no longer in the hierarchy, every entry is
			// kept.
			if (selectedEntry == null)
			{
				return;
			}
			// Walking backwards keeps RemoveAt from shifting entries that are still to be checked.
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				bool matchesCategory = false;
				foreach (string categoryTag in this.categoryTagsExtractor(entries[i]))
				{
					// An entry matches if any of its tags equals the selected path or lies below
					// it.
					if (categoryTag != this.currentlySelectedCategoryPath && !categoryTag.StartsWith(subPathPrefix))
					{
						continue;
					}
					matchesCategory = true;
					break;
				}
				if (!matchesCategory)
				{
					entries.RemoveAt(i);
				}
			}
		}

		public override void clear()
		{
			// Nodes and counts are dropped together with the entries. The selected path is kept,
			// so it applies again if the same path reappears.
			base.clear();
			this.categoryHierarchy.Clear();
			this.categorySubPathHierarchyEntryAssoc.Clear();
			this.requiresCategoriesUpdate = true;
		}

		public override void refresh()
		{
			base.refresh();
			this.requiresCategoriesUpdate = true;
		}

		public void setCategoryTagsExtractor(UICategorizedListPanel.CategoryTagsExtractor categoryTagsExtractor)
		{
			this.categoryTagsExtractor = categoryTagsExtractor;
		}

		private void setCurrentlySelectedCategoryPath(string categoryPath)
		{
			// Only a real change requests a list update.
			if (this.currentlySelectedCategoryPath == categoryPath)
			{
				return;
			}
			this.currentlySelectedCategoryPath = categoryPath;
			this.requiresUpdate = true;
		}

		public void setCollapsedCategoriesList(List<string> collapsedCategoriesList)
		{
			this.collapsedCategoriesList = collapsedCategoriesList;
		}

		protected override void updateView()
		{
			if (this.requiresCategoriesUpdate && this.categoriesContentPanel != null)
			{
				// The old toggles are destroyed and the whole tree is rebuilt from the hierarchy.
				foreach (RectTransform child in this.categoriesContentPanel)
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
				int index = 0;
				foreach (UICategorizedListPanel.CategoryHierarchyEntry categoryHierarchyEntry in 
					from item in this.categoryHierarchy
					orderby I18N.GetString(item.entryName)
					select item)
				{
					CategoryTagEntry categoryTagEntry = this.addCategoryTagEntry(categoryHierarchyEntry, null);
					// With no selection, the first top-level category by localized name is chosen.
					// Otherwise, the top-level category whose path equals the selection is turned
					// on. A selected sub-category gets no toggle turned on here.
					if (string.IsNullOrEmpty(this.currentlySelectedCategoryPath) && index == 0 || !string.IsNullOrEmpty(this.currentlySelectedCategoryPath) && categoryHierarchyEntry.subPath == this.currentlySelectedCategoryPath)
					{
						categoryTagEntry.toggle.isOn = true;
						this.setCurrentlySelectedCategoryPath(categoryHierarchyEntry.subPath);
					}
					index++;
				}
				this.requiresCategoriesUpdate = false;
			}
			// Runs after the category rebuild, so the selection set above is in place when the
			// base view updates.
			base.updateView();
		}

		/// <summary>
		/// One node of the category tree. It holds its own path segment, the full path up to it,
		/// the number of tags passing through it, and its child nodes.
		/// </summary>
		private class CategoryHierarchyEntry
		{
			public string entryName;

			public string subPath;

			public int entriesCount;

			public List<UICategorizedListPanel.CategoryHierarchyEntry> subEntries = new List<UICategorizedListPanel.CategoryHierarchyEntry>();

			public CategoryHierarchyEntry()
			{
			}
		}

		/// <summary>
		/// Returns the category paths of a list entry, with segments separated by '/'.
		/// </summary>
		public delegate IEnumerable<string> CategoryTagsExtractor(object obj);
	}
}
