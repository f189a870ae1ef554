using Parkitect.UI;
using UnityEngine;

// Tells the player why an action failed: an error bubble next to the mouse cursor and the build error sound.
public static class ErrorMessageController
{
	private static MessageBubble currentMessageBubble;

	public static void showErrorMessage(string message)
	{
		if (string.IsNullOrEmpty(message))
		{
			return;
		}

		if (currentMessageBubble != null)
		{
			currentMessageBubble.close();
		}

		currentMessageBubble = MessageBubble.launch(message);
		currentMessageBubble.setBackgroundColor(ScriptableSingleton<UIAssetManager>.Instance.colorMessageBubbleBackgroundError);
		currentMessageBubble.positionTo(Input.mousePosition);

		Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.buildError.name);
	}
}
