/*
 * launch spawns the window from its prefab, sets the question text and subscribes the handler to
 * OnConfirmed. It sets a title only when one is given. The buttons wired in Awake either fire
 * OnConfirmed and then close, or just close.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Asks the player a yes/no question; the action runs only when the player confirms.
	public class ConfirmationWindow : UIWindow
	{
		public delegate void OnConfirmedHandler();

		public event OnConfirmedHandler OnConfirmed;

		[SerializeField]
		private Text textComponent;
		[SerializeField]
		private Button confirmButton;
		[SerializeField]
		private Button cancelButton;

		protected override void Awake()
		{
			base.Awake();
			confirmButton.onClick.AddListener(confirm);
			cancelButton.onClick.AddListener(close);
		}

		public void close()
		{
			windowFrame.close();
		}

		public void confirm()
		{
			// launch may be given a null handler, which leaves the event empty; the window closes
			// either way.
			if (OnConfirmed != null)
			{
				OnConfirmed();
			}
			close();
		}

		public static ConfirmationWindow launch(string text, OnConfirmedHandler onConfirmed)
		{
			return launch(text, null, onConfirmed);
		}

		public static ConfirmationWindow launch(string text, string windowTitle, OnConfirmedHandler onConfirmed)
		{
			var window = UIWindowsController.Instance.spawnWindowFromPrefab<ConfirmationWindow>(UIAssetManager.Instance.confirmationWindowGO);
			window.textComponent.text = text;
			window.OnConfirmed += onConfirmed;
			if (windowTitle != null)
			{
				window.windowFrame.setTitle(windowTitle);
			}
			return window;
		}
	}
}
