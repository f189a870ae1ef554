/*
 * Base list row for a person. setObject writes the name and status and subscribes to name and
 * favourite changes. Update refreshes the status every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public abstract class PersonEntry<T> : UIListPanelEntry<T> where T : Person
	{
		[SerializeField] protected Text nameText;
		[SerializeField] protected Text statusText;

		public override void setObject(T listObject)
		{
			base.setObject(listObject);
			this.updateNameUI(listObject);
			this.updateStatusUI();

			listObject.OnNameChanged += updateNameUI;
			listObject.OnIsFavoriteChanged += updateNameUI;
		}

		/// <summary>
		/// The events are subscribed only in setObject, so a row re-enabled after this stops name
		/// updates until setObject is called again.
		/// </summary>
		protected virtual void OnDisable()
		{
			listObject.OnNameChanged -= updateNameUI;
			listObject.OnIsFavoriteChanged -= updateNameUI;
		}

		protected virtual void Update()
		{
			this.updateStatusUI();
		}


		protected virtual void OnDestroy()
		{
		}

		private void updateStatusUI()
		{
			string statusMessage = this.listObject.currentBehaviour.getDescription();
			// An empty description, or no status text field, leaves the previous text showing.
			if (statusMessage.Length > 0 && this.statusText != null)
				this.statusText.text = statusMessage;
		}

		protected virtual void updateNameUI(Person person)
		{
			this.nameText.text = person.getNameForUI();
		}

		public void onClicked()
		{
			// Opens the person's info window.
			listObject.onOpenInfoWindow();
		}

		public void onFocusCameraClicked()
		{
			GameController.Instance.cameraController.lockOnto(listObject.gameObject);
		}

		public void pickUp()
		{
			PersonPickUpTool.Instance.pickUpPerson(this.listObject);
		}
	}
}
