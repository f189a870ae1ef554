/*
 * Info window for a guest that also pops an emotion icon above the guest for each new thought. It
 * subscribes to OnNewThought when set up and unsubscribes on close.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class GuestInfoWindow : PersonInfoWindow<Guest>
	{
		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);

			// While the game is quitting, the unsubscribe is skipped.
			if (GameController.Instance.isQuittingGame)
				return;

			this.getObject().OnNewThought -= onNewThought;
		}

		private void onNewThought(Person person, Thought thought)
		{
			var emotiF = GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.emotiFloatGO);
			emotiF.position = this.getObject().transform.position + Vector3.up;
			// The emotion enum's integer value indexes the icon array, so both must stay in the
			// same order.
			emotiF.icon.sprite = ScriptableSingleton<UIAssetManager>.Instance.thoughtEmotionIcons[(int)thought.emotion];
		}

		protected override void onSetupWindow()
		{
			base.onSetupWindow();
			this.getObject().OnNewThought += onNewThought;
		}
	}
}
