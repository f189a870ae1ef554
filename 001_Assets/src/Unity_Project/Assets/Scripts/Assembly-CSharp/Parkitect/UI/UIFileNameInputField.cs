/*
 * Keeps an InputField free of characters the platform forbids in file names. Typed characters are
 * checked as they are entered, and text that is already present is cleaned once in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

namespace Parkitect.UI {
public class UIFileNameInputField : MonoBehaviour {
	private char[] invalidFileNameChars = null;

	public InputField inputField { get; private set; }

	protected virtual void Awake() {
		this.invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();

		inputField = GetComponent<InputField>();
		inputField.onValidateInput += validateInput;
	}

	protected virtual void Start() {
		string text = inputField.text;
		// Walks backwards so that Remove does not shift the indices still to be checked. A
		// forbidden character comes back from validateInput as '\0', which differs from the
		// original, so it is removed.
		for (int i = text.Length - 1; i >= 0; i--) {
			if (validateInput(text, i, text[i]) != text[i]) {
				text = text.Remove(i, 1);
			}
		}
		inputField.text = text;
	}

	private char validateInput(string text, int charIndex, char addedChar) {
		foreach (char invalidFileNameChar in this.invalidFileNameChars) {
			if (addedChar == invalidFileNameChar) {
				return '\0';
			}
		}
		return addedChar;
	}
}
}
