/*
 * One row of the key binding list. setKeyIdentifier ties it to an InputManager mapping and shows
 * its name, and the rebind button switches a listening mode in which Update takes the next key
 * press and stores it in Settings. onKeySet is raised with the new key before it is stored, and
 * resetKeyIfEquals matches that delegate's signature, so another row can clear a duplicate binding
 * through it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class KeyRebindEntry : MonoBehaviour
	{
		[SerializeField] private Text keyName;
		[SerializeField] private Text keyDescription;

		[SerializeField] private Button rebindButton;
		[SerializeField] private Button resetButton;

		private bool isListening;
		// identifier representing the key mapping in the input manager
		private string keyIdentifier;

		public void setKeyIdentifier(string keyIdentifier)
		{
			this.keyIdentifier = keyIdentifier;

			KeyMapping mapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier);
			if(mapping.keyName != null)
				keyName.text = I18N.GetString(mapping.keyName);
			if(mapping.keyDescription != null)
				keyDescription.text = I18N.GetString(mapping.keyDescription);
			
			updateKeyUI();
		}

		private void updateKeyUI()
		{
			// The reset button is hidden and made non-interactable while the stored key equals the
			// mapping's default, so it only shows after a change; this needs a CanvasGroup on the
			// reset button.
			KeyCode key = Settings.Instance.getKeyMapping(keyIdentifier);
			rebindButton.GetComponentInChildren<Text>().text = key.ToString();
			
			CanvasGroup canvasGroup = resetButton.GetComponent<CanvasGroup>();
			if (key == ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier).defaultKeyCode)
			{
				canvasGroup.alpha = 0f;
				canvasGroup.interactable = false;
			}
			else
			{
				canvasGroup.alpha = 1f;
				canvasGroup.interactable = true;
			}
		}
		
		private void Update()
		{
			// A left click on the rebind button returns early, which leaves the button's own
			// handler to switch listening so that click isn't captured as a key.
			if(Input.GetMouseButtonDown(0) && RectTransformUtility.RectangleContainsScreenPoint(rebindButton.GetComponent<RectTransform>(), Input.mousePosition))
				return;

			if (!isListening)
				return;

			// Keys are checked in KeyCode enum order and the first one down wins; frames with a
			// left or right mouse press are skipped, so those clicks can't become bindings.
			foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
			{
				if(Input.GetKeyDown(keyCode) && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1))
				{
					if(onKeySet != null)
						onKeySet(keyCode);
					
					Settings.Instance.setKeyMapping(keyIdentifier, keyCode);
					
					updateKeyUI();
					
					isListening = false;
					break;
				}
			}
		}

		public void toggleIsListening()
		{
			isListening = !isListening;

			if (isListening)
				rebindButton.GetComponentInChildren<Text>().text = I18N.GetString("Press key to rebind or click here to cancel...");
			else
				updateKeyUI();
		}

		public void resetKey()
		{
			KeyCode keyCode = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier).defaultKeyCode;
			
			if(onKeySet != null)
				onKeySet(keyCode);
			
			Settings.Instance.setKeyMapping(keyIdentifier, keyCode);
			
			updateKeyUI();
		}

		/// <summary>
		/// Binds KeyCode.None and, unlike resetKey, doesn't raise onKeySet.
		/// </summary>
		public void clearKey()
		{
			Settings.Instance.setKeyMapping(keyIdentifier, KeyCode.None);
			
			updateKeyUI();
		}

		
		public delegate void OnKeySetHandler(KeyCode key);
		public OnKeySetHandler onKeySet; //This event is fired when a keybinding is changed
		public void resetKeyIfEquals(KeyCode key)
		{
			if (Settings.Instance.getKeyMapping(keyIdentifier) == key)
				clearKey(); 
		} 
	}
}
