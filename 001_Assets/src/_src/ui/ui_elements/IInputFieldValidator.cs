/*
 * When editing ends, parses the field as an invariant-culture float, clamps it to
 * minValue..maxValue, writes it back with two decimals and raises onValueSet with the clamped
 * value.
 */
using System;
using System.Globalization;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class InputFieldValidatorFloat : MonoBehaviour, IInputFieldValidator
	{
		public float minValue;

		public float maxValue;

		public OnFloatValueSetEvent onValueSet;

		private InputField inputField;

		private void Awake()
		{
			this.inputField = base.GetComponent<InputField>();
			this.inputField.onEndEdit.AddListener(new UnityAction<string>(this.validate));
		}

		public void validate(string text)
		{
			float value;
			bool parsed = float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
			if (!parsed)
			{
				// Unparsable text becomes 0 before clamping, so with a minValue above 0 it ends up
				// at minValue.
				value = 0f;
			}
			float clampedValue = Mathf.Clamp(value, this.minValue, this.maxValue);
			// Example: "1,234.5" with maxValue 1000 becomes "1,000.00"; the separator parses back
			// because AllowThousands is set.
			this.inputField.text = clampedValue.ToString("N2", CultureInfo.InvariantCulture);
			this.onValueSet.Invoke(clampedValue);
		}
	}
}
/// <summary>
/// A concrete subclass lets Unity serialize the event and show it in the Inspector.
/// </summary>
[Serializable]
public class OnFloatValueSetEvent : UnityEvent<float>
{
}
