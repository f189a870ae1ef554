/*
 * Keeps a global reference to the most recently awakened instance and its RectTransform, logs an
 * error when a second one appears, and fills in the fixed version label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
public class UIMenuController : MonoBehaviour {
	public static UIMenuController Instance { get; private set; }
	
	[SerializeField]
	private Text versionText;

	public RectTransform rectTransform {
		get;
		private set;
	}

	private void Awake() {
		if (Instance != null) {
			Debug.LogError("There already is an existing UIMenuController instance!");
		}
		Instance = this;
		this.rectTransform = GetComponent<RectTransform>();
		this.versionText.text = "Alpha 10";
	}
}
}
