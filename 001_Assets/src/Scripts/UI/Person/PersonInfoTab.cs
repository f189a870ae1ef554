/*
 * Status tab for a person that polls the person's status every frame. It copies the status colour
 * and text and keeps a row of action buttons in step with the status's button list. buttonGOs
 * holds the status's source buttons, not the spawned copies, so it detects a changed button set by
 * reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class PersonInfoTab<T> : ObjectInfoTab<T> where T : Person
	{
		[SerializeField] private Text statusText;
		[SerializeField] private Image statusBackground;
		[SerializeField] private RectTransform statusButtonsContainer;

		private readonly List<Button> buttonGOs = new List<Button>();

		protected virtual void Update()
		{
			PersonStatus personStatus = this.getObject().getStatus();
			this.statusBackground.color = personStatus.color;

			// An empty status text leaves the previous text showing.
			if (personStatus.text.Length > 0)
				this.statusText.text = personStatus.text;

			bool rebuildButtons = false;
			// A null button array counts as zero buttons. Example: two shown and two in the
			// status, but a different first one, skips this branch and the loop below sets a
			// rebuild.
			if ((personStatus.buttons == null ? 0 : personStatus.buttons.Length) != this.buttonGOs.Count)
			{
				rebuildButtons = true;
			}
			else if (personStatus.buttons != null)
			{
				for (int j = 0; j < this.buttonGOs.Count; j++)
				{
					if (this.buttonGOs[j] != personStatus.buttons[j].gameObject)
					{
						rebuildButtons = true;
						break;
					}
				}
			}

			if (rebuildButtons)
			{
				this.buttonGOs.Clear();
				// Every Button under the container is destroyed and new copies are spawned, each
				// wired to its source's action.
				foreach (Button c in statusButtonsContainer.GetComponentsInChildren<Button>())
					GameObject.Destroy(c.gameObject);
				
				if (personStatus.buttons != null)
				{
					foreach (PersonStatusButton b in personStatus.buttons)
					{
						this.buttonGOs.Add(b.gameObject);
						var button = GameObject.Instantiate(b.gameObject);
						button.transform.SetParent(this.statusButtonsContainer, false);
						
						button.onClick.AddListener(b.action);
					}
				}
			}
		}

		public void follow()
		{
			// Locks the camera onto the person.
			GameController.Instance.cameraController.lockOnto(this.getObject().gameObject);
		}

		public void pickUp()
		{
			PersonPickUpTool.Instance.pickUpPerson(this.getObject());
		}
	}
}
