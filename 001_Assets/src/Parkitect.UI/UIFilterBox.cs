using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
public class UIFilterBox : MonoBehaviour {
	[SerializeField]
	private Transform root;

	[SerializeField]
	private InputField filterTextInput;

	private Component[] filteredComponents;

	private WordFilter filter = new WordFilter();

	private void Start() {
		// Collected once, including inactive children. Filterables added under root after Start
		// are never filtered.
		this.filteredComponents = this.root.GetComponentsInChildren(typeof(IFilterable), true);
	}

	public void onFilterStringChanged(string filterString) {
		this.filter.filterString = filterString;

		// For some strange damn reason, after a scene change (trying from MainMenu to a map basically), isActiveAndEnabled returns false, until awake is called again.
		// This is also the reason why I haven't figured a better way to get the filterables in start, since this filter method will never even be called until Start is called on this.
		foreach (Component component in this.filteredComponents) {
			// Inactive filterables are skipped and keep their old filter state until the string
			// changes again.
			if (component.gameObject.activeInHierarchy) {
				(component as IFilterable).filter(this.filter);
			}
		}
	}

	public void clear() {
		this.filterTextInput.text = string.Empty;
	}
}
}
