/*
 * Shows a list of arbitrary objects as pooled row UIs under this transform, with optional sorting,
 * filtering and paging. Adding or removing entries and setting sort or filter callbacks only raise
 * flags. The rebuild runs at most once per frame, in LateUpdate. It copies the entry list, runs
 * the filters, picks the current page, spawns rows for newly visible entries, reorders siblings
 * and recycles rows that dropped out. setEntryUIGO must have been called before any row is shown,
 * since it supplies the row template.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Parkitect.UI {
public class UIListPanel : UIBehaviour, IFilterable {
	public delegate void OnEntryVisibilityChangedHandler(IUIListPanelEntry entryUI, bool visible);

	public delegate void FilterMethod(List<object> entries);

	public delegate IEnumerable<string> FilterWordsExtractor(object obj);

	public event OnEntryVisibilityChangedHandler OnEntryVisibilityChanged;

	public bool enablePages = true;

	[OnlyVisibleIf("enablePages", true)]
	public int entriesPerPage = 20;

	[OnlyVisibleIf("enablePages", true)]
	public RectTransform pagesPanel;

	[OnlyVisibleIf("enablePages", true)]
	public Button previousPageButton;

	[OnlyVisibleIf("enablePages", true)]
	public Button nextPageButton;

	[OnlyVisibleIf("enablePages", true)]
	public Text pageNumberText;

	/// <summary>
	/// The row template; every shown row is spawned from it.
	/// </summary>
	private IUIListPanelEntry entryUIGO;

	private int currentPage = 0;

	private WordFilter activeWordFilter = null;
	System.Comparison<object> sortMethod = null;
	private FilterWordsExtractor filterWordsExtractor = null;

	/// <summary>
	/// The master list, kept in sort order once a sort method is set. Rows only ever show a
	/// filtered, paged copy of it.
	/// </summary>
	private List<object> listEntries = new List<object>();
	/// <summary>
	/// Maps each shown entry to its row. A duplicate entry in the list gets one row, placed at its
	/// last visible position.
	/// </summary>
	private Dictionary<object, IUIListPanelEntry> activeEntryUIs = new Dictionary<object, IUIListPanelEntry>();

	private List<FilterMethod> filterMethods = new List<FilterMethod>();

	/// <summary>
	/// Set while listEntries may be out of order. While it is set, addEntry appends instead of
	/// inserting.
	/// </summary>
	private bool requiresResort;
	protected bool requiresUpdate;

	// Used when a panel is reactivated, e.g. as a window again.
	private bool rebindAllUIs;

	protected override void Awake() {
		base.Awake();
		if (this.enablePages) {
			// Paging is switched off, with a warning, unless all four paging references are set,
			// so later code can use them without null checks.
			if (this.pagesPanel == null || this.previousPageButton == null || this.nextPageButton == null || this.pageNumberText == null) {
				Debug.LogWarning("Panel has paging enabled but not all required components assigned. Disabling paging.");
				this.enablePages = false;
			}
		}
		if (this.enablePages) {
			previousPageButton.onClick.AddListener(()=>{
				this.showPreviousPage();
			});
			nextPageButton.onClick.AddListener(()=>{
				this.showNextPage();
			});
		}
	}

	protected override void OnEnable() {
		base.OnEnable();
		// Forces a rebuild on the first LateUpdate after the panel becomes active.
		this.requiresUpdate = true;
	}

	protected override void OnDisable() {
		base.OnDisable();
		// Rows kept while the panel was disabled get setObject again on the next rebuild.
		rebindAllUIs = true;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (GameController.Instance.isQuittingGame) {
			return;
		}

		foreach (IUIListPanelEntry entryUI in activeEntryUIs.Values) {
			entryUI.gameObject.Recycle();
		}
	}

	private void LateUpdate() {
		if (this.requiresUpdate) {
			this.updateView();
		}
	}

	protected virtual void updateView() {
		if (this.requiresResort) {
			this.resort();
		}

		// Filters work on a copy, so listEntries keeps every entry. Each FilterMethod removes
		// entries from this copy, in the order the filters were registered.
		List<object> filteredListEntries = new List<object>(listEntries);
		// apply any registered filters
		foreach (FilterMethod filterMethod in filterMethods) {
			filterMethod(filteredListEntries);
		}

		// apply string filter last, to have sane paging (paging is handled by panel)
		if (activeWordFilter != null) {
			filterByString(filteredListEntries, activeWordFilter.filterString);
		}

		int numEntriesToShow = 0;
		int startShowIndex = 0;
		// Without paging, the whole filtered list is shown. An empty list gives an end of -1, so
		// the loop below shows nothing.
		int endShowIndex = filteredListEntries.Count - 1;

		if (this.enablePages && this.entriesPerPage > 0) {
			// For example, 45 entries at 20 per page give 3 pages, and page 2 (zero-based) shows
			// indices 40 to 44. With no entries, numPages is 0: Clamp to (0, -1) yields -1, Max
			// brings the page back to 0, and the end stays -1. This clamp also corrects pages
			// pushed out of range by the page buttons.
			int numPages = Mathf.CeilToInt(filteredListEntries.Count / (float) this.entriesPerPage);
			currentPage = Mathf.Max(0, Mathf.Clamp(currentPage, 0, numPages - 1));

			startShowIndex = currentPage * entriesPerPage;
			endShowIndex = Mathf.Min(startShowIndex + entriesPerPage - 1, endShowIndex);

			bool pagesShown = numPages > 1;
			pagesPanel.gameObject.SetActive(pagesShown);
			if (pagesShown) {
				this.pageNumberText.text = I18N.GetString("{0} / {1}", currentPage + 1, numPages);
				this.previousPageButton.interactable = currentPage > 0;
				this.nextPageButton.interactable = currentPage < numPages - 1;
			}
		}

		// Every shown row starts out marked for removal. Each entry found on the page is struck
		// off, and the rest are hidden below.
		List<object> entriesToRemove = new List<object>(this.activeEntryUIs.Keys);

		int sortIndex = 0;
		for (int entryIndex = startShowIndex; entryIndex <= endShowIndex; entryIndex++) {
			object listEntry = filteredListEntries[entryIndex];
			if (!this.isEntryShown(listEntry)) {
				this.showEntry(listEntry);
			} else {
				entriesToRemove.Remove(listEntry);
				if (rebindAllUIs) {
					activeEntryUIs[listEntry].setObject(listEntry);
				}
			}
			// The sibling index follows the position on the page, so rows appear in sorted,
			// filtered order.
			activeEntryUIs[listEntry].gameObject.transform.SetSiblingIndex(sortIndex);
			sortIndex++;
		}

		for (int entryIndex = 0; entryIndex < entriesToRemove.Count; entryIndex++) {
			this.hideEntry(entriesToRemove[entryIndex]);
		}

		this.requiresUpdate = false;
		rebindAllUIs = false;
	}

	private void resort() {
		// With no sort method, requiresResort stays set and addEntry keeps appending.
		if (this.sortMethod == null) {
			return;
		}
		// List.Sort is not stable, so entries the comparer treats as equal may swap places on each
		// resort.
		this.listEntries.Sort(this.sortMethod);
		this.requiresResort = false;
	}

	public void setSortMethod(System.Comparison<object> sortMethod) {
		this.sortMethod = sortMethod;
		this.requiresResort = true;
		this.requiresUpdate = true;
	}

	public void addFilterMethod(FilterMethod filterMethod) {
		this.filterMethods.Add(filterMethod);
		this.requiresUpdate = true;
	}

	public void setFilterWordsExtractor(FilterWordsExtractor filterWordsExtractor) {
		// This does not set requiresUpdate, so the new extractor is used from the next rebuild
		// onward.
		this.filterWordsExtractor = filterWordsExtractor;
	}

	public void setEntryUIGO(IUIListPanelEntry entryUIGO) {
		this.entryUIGO = entryUIGO;
		// This must happen before the first rebuild that shows a row, since showEntry spawns rows
		// from this template.
		entryUIGO.gameObject.CreatePool();
	}

	public virtual void clear() {
		// Only the data is cleared; the rows disappear on the next rebuild because none of them is
		// found on the page.
		listEntries.Clear();
		this.requiresUpdate = true;
	}

	public virtual void refresh() {
		this.requiresResort = true;
		this.requiresUpdate = true;
	}

	public IEnumerable<IUIListPanelEntry> getActiveEntryUIs() {
		foreach (IUIListPanelEntry entry in this.activeEntryUIs.Values) {
			yield return entry;
		}
	}

	public virtual void addEntry(object entry) {
		// While the list is known to be sorted, the new entry goes in before the first entry that
		// sorts after it, so no full sort is needed. With names A, C and D, adding B lands at
		// index 1. A new entry equal to existing ones goes after them.
		if (!requiresResort && this.sortMethod != null) {
			int index = listEntries.Count;
			for (int i = 0; i < listEntries.Count; i++) {
				if (this.sortMethod(entry, listEntries[i]) < 0) {
					index = i;
					break;
				}
			}
			listEntries.Insert(index, entry);
		} else {
			listEntries.Add(entry);
			this.requiresResort = true;
		}

		this.requiresUpdate = true;
	}

	public void removeEntry(object entry) {
		// == on object compares references. Walking backwards removes every occurrence without
		// skipping indices.
		for (int i = this.listEntries.Count - 1; i >= 0 ; i--) {
			if (this.listEntries[i] == entry) {
				this.listEntries.RemoveAt(i);
			}
		}

		this.requiresUpdate = true;
	}

	private void showEntry(object entry) {
		if (this.isEntryShown(entry)) {
			return;
		}

		IUIListPanelEntry entryUI = entryUIGO.gameObject.Spawn().GetComponent<IUIListPanelEntry>();
		entryUI.setObject(entry);
		entryUI.gameObject.transform.SetParent(this.transform, false);

		this.activeEntryUIs.Add(entry, entryUI);

		// Listeners get each row with true when it appears and with false after it has been
		// recycled.
		if (this.OnEntryVisibilityChanged != null) {
			this.OnEntryVisibilityChanged(entryUI, true);
		}
	}

	private void hideEntry(object entry) {
		if (!isEntryShown(entry)) {
			return;
		}
		IUIListPanelEntry entryUI = this.activeEntryUIs[entry];
		entryUI.gameObject.Recycle();
		this.activeEntryUIs.Remove(entry);

		if (this.OnEntryVisibilityChanged != null) {
			this.OnEntryVisibilityChanged(entryUI, false);
		}
	}

	private bool isEntryShown(object entry) {
		return this.activeEntryUIs.ContainsKey(entry);
	}

	private void setEntryShown(object entry, bool show) {
		if (show) {
			showEntry(entry);
		} else {
			hideEntry(entry);
		}
	}

	public void filter(WordFilter filter) {
		// Keeps a reference to the filter object; its current filterString is read on each
		// rebuild.
		activeWordFilter = filter;
		requiresUpdate = true;
	}

	public void showNextPage() {
		// No bounds check here; updateView clamps the page into range.
		this.currentPage++;
		this.requiresUpdate = true;
	}

	public void showPreviousPage() {
		currentPage--;
		this.requiresUpdate = true;
	}

	private void applyFilters(List<object> entries) {
	}

	private void filterByString(List<object> entries, string filterString) {
		if (string.IsNullOrEmpty(filterString) || filterWordsExtractor == null) {
			return;
		}

		// A null separator splits on whitespace, so "red coaster" becomes two words.
		string[] filterWords = filterString.Split((char[]) null, System.StringSplitOptions.RemoveEmptyEntries);
		if (filterWords.Length <= 0) {
			return;
		}

		// An entry survives if any string from the extractor contains any filter word, ignoring
		// case. For example, "red coaster" keeps an entry named "Coaster 1". Walking backwards
		// keeps RemoveAt from skipping entries.
		for (int entryIndex = entries.Count - 1; entryIndex >= 0; entryIndex--) {
			bool matchesFilterWord = false;
			foreach (string searchedString in filterWordsExtractor(entries[entryIndex])) {
				foreach (string filterWord in filterWords) {
					if (searchedString.Contains(filterWord, System.StringComparison.CurrentCultureIgnoreCase)) {
						matchesFilterWord = true;
						break;
					}
				}
				if (matchesFilterWord) {
					break;
				}
			}
			if (!matchesFilterWord) {
				entries.RemoveAt(entryIndex);
			}
		}
	}
}
}
