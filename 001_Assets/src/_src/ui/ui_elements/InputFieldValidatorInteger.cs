/*
 * Restricts an input field to digits while typing. When editing ends, it parses the text, clamps
 * it to minValue..maxValue, writes the result back and raises onValueSet.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class InputFieldValidatorInteger : MonoBehaviour, IInputFieldValidator
	{
		public int minValue;

		public int maxValue;

		public OnIntValueSetEvent onValueSet;

		private InputField inputField;

		private void Awake()
		{
			this.inputField = base.GetComponent<InputField>();
			this.inputField.onValidateInput += new InputField.OnValidateInput(this.validateInput);
			this.inputField.onEndEdit.AddListener(new UnityAction<string>(this.validate));
		}

		private char validateInput(string text, int charIndex, char addedChar)
		{
			if (addedChar >= '0' && addedChar <= '9')
			{
				return addedChar;
			}
			// Returning '\0' makes the InputField drop the character, so minus signs and
			// separators cannot be typed.
			return '\0';
		}

		public void validate(string text)
		{
			int value;
			bool parsed = int.TryParse(text, out value);
			if (!parsed)
			{
				// Text too large for an int also fails to parse; the resulting 0 is then clamped,
				// so an empty field yields minValue when minValue is above 0.
				value = 0;
			}
			int clampedValue = Mathf.Clamp(value, this.minValue, this.maxValue);
			this.inputField.text = clampedValue.ToString();
			this.onValueSet.Invoke(clampedValue);
		}
	}
}
[Serializable]
public class OnIntValueSetEvent : UnityEvent<int>
{
}
