/*
 * Window that shows an error message; launch spawns it from a prefab, sets the text and title, and
 * returns it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ErrorWindow : UIWindow
	{
		[SerializeField]
		protected Text textComponent;

		public void close()
		{
			windowFrame.close();
		}

		public void initialize(string text)
		{
			textComponent.text = text;
			// The message is also copied to the system clipboard so it can be pasted elsewhere.
			GUIUtility.systemCopyBuffer = text;
		}

        public static ErrorWindow launch(string text, string windowTitle = null)
		{
			var errorWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ErrorWindow>(UIAssetManager.Instance.errorWindowGO);
			errorWindow.initialize(text);
		    errorWindow.windowFrame.setTitle(windowTitle);
			return errorWindow;
		}
	}
}
