/*
 * Thoughts tab that redraws the whole list on enable and on every new thought, newest first. It
 * subscribes to OnNewThought in OnEnable and removes the handler in OnDisable.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class PersonThoughtsTab : ObjectInfoTab<Person>
	{
		public PersonThoughtEntry personThoughtEntryGO;
		public RectTransform thoughtsContentPanel;

		protected override void OnEnable()
		{
			base.OnEnable();

			this.updateAllThoughts();
			
			this.getObject().OnNewThought += onNewThought;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			this.getObject().OnNewThought -= onNewThought;
		}

		private void onNewThought(Person person, Thought thought)
		{
			this.updateAllThoughts();
		}

		private void updateAllThoughts()
		{
			foreach (Transform trans in thoughtsContentPanel)
				Destroy(trans.gameObject);
			
			// Walking backwards lists the newest first. Example: thoughts [a, b, c] give rows c,
			// b, a.
			for (int i = getObject().thoughts.Count - 1; i >= 0 ; i--)
				addThoughtEntry(getObject().thoughts[i]);
		}

		private void addThoughtEntry(Thought thought)
		{
			// Each row is spawned from the prefab and then parented under the panel, keeping its
			// local layout.
			PersonThoughtEntry logEntry = GameObject.Instantiate<PersonThoughtEntry>(this.personThoughtEntryGO);

			logEntry.setThought(thought);

			var rt = logEntry.GetComponent<RectTransform>();
			rt.SetParent(this.thoughtsContentPanel, false);
		}
	}
}
