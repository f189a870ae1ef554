/*
 * Base info window for a person. On setup it titles the window with the person's name, adds rename
 * and favorite controls to the title bar, hands the person to every person info tab, places a
 * highlighter under the person and starts a random countdown to a special thought. Favorite and
 * name events keep the toggle and title current, and closing drops those handlers and the
 * highlighter unless the game is quitting.
 */
using Parkitect.UI;
using Fabric;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI {
	public abstract class PersonInfoWindow<P> : ObjectInfoWindow<P> where P:Person {
		private GameObject highlightedObject;
		private float specialThoughtCountdown;

		private Toggle favoriteToggle;

		protected override void onWindowClose(UIWindowFrame window) {
			base.onWindowClose(window);
			
			if(GameController.Instance.isQuittingGame)
				return;
			
			getObject().OnIsFavoriteChanged -= onFavoriteChanged;
			getObject().OnNameChanged -= updateWindowTitle;
			
			if(highlightedObject != null)
				Destroy(highlightedObject);
		}

		protected override void onSetupWindow() {
			base.onSetupWindow();
			
			updateWindowTitle(getObject());

			Button renameButton = Instantiate(UIAssetManager.Instance.titlebarRenameButtonGO);
			renameButton.onClick.AddListener(rename);
			windowFrame.addTitlebarButton(renameButton.gameObject);

			favoriteToggle = Instantiate(UIAssetManager.Instance.titlebarFavoriteToggleGO);
			favoriteToggle.isOn = getObject().isFavorite;
			favoriteToggle.onValueChanged.AddListener(changeFavorite);
			windowFrame.addTitlebarButton(favoriteToggle.gameObject);
			
			getObject().OnIsFavoriteChanged += onFavoriteChanged;
			getObject().OnNameChanged += updateWindowTitle;
			
			foreach(ObjectInfoTab<Person> tab in GetComponentsInChildren<ObjectInfoTab<Person>>(true))
				tab.setObject(getObject());
			
			instantiateSelectedPersonHighlighter();
			
			resetSpecialThoughtCountdown();
		}

		
		void instantiateSelectedPersonHighlighter() {
			// Any previous highlighter is destroyed, so a repeated setup leaves only one.
			if(highlightedObject != null)
				Destroy(highlightedObject);
		
			highlightedObject = Instantiate(UIAssetManager.Instance.personHighlighterGO);
			// Parented to the person so it follows them, placed 0.01 above their origin.
			highlightedObject.transform.parent = getObject().transform;
			highlightedObject.transform.localPosition = new Vector3(0, 0.01f, 0);
			highlightedObject.transform.localRotation = Quaternion.identity;
			CustomColors colors = getObject().GetComponent<CustomColors>();
			// Uses the third custom color only when at least three exist; for example, a length of
			// 2 keeps the prefab's color.
			if(colors != null && colors.getColors().Length > 2)
				highlightedObject.GetComponentInChildren<SpriteRenderer>().color = colors.getColors()[2];
		}

		private void updateWindowTitle(Person person) {
			windowFrame.setTitle(person.getNameForUI());
		}

		private void rename() {
			PersonRenameWindow renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<PersonRenameWindow>(UIAssetManager.Instance.personRenameWindowGO);
			renameWindow.setName(getObject().forename, getObject().nickname, getObject().surname);
			renameWindow.OnConfirmed += onNameChanged;
		}

		private void onFavoriteChanged(Person person) {
			favoriteToggle.isOn = person.isFavorite;
			// Refreshes the title along with the toggle whenever the favorite flag changes.
			updateWindowTitle(person);
		}

		private void changeFavorite(bool enabled) {
			getObject().setIsFavorite(enabled);
		}

		public void onNameChanged(string firstName, string nickname, string lastName) {
			getObject().setName(firstName, nickname, lastName);
		}

		private void resetSpecialThoughtCountdown() {
			// This is the integer overload of Random.Range, so the countdown is a whole number of
			// seconds from 30 to 159.
			specialThoughtCountdown = UnityEngine.Random.Range(30, 160);
		}

		protected virtual void Update() {
			// Unscaled time keeps the countdown running at real speed while the game is paused or
			// sped up.
			specialThoughtCountdown -= Time.unscaledDeltaTime;
			if(specialThoughtCountdown < 0) {
				resetSpecialThoughtCountdown();
				getObject().thinkSpecialThought();
			}
		}
	} 
}
