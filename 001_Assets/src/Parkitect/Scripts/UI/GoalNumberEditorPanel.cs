/*
 * Edits an editable integer through an input field. setObject copies its minimum, maximum and step
 * into the field's integer validator and unit helper and shows the formatted value; each value the
 * validator sets is written back to the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class GoalNumberEditorPanel : UIListPanelEntry<IEditable> {
		[SerializeField] private InputField inputField;

		private InputFieldValidatorInteger inputFieldValidator;
		private UIUnitInputField unitInputField;

		private IEditableNumber number {
			get {
				return getObject() as IEditableNumber;
			}
		}

		public override void setObject(IEditable editable) {
			base.setObject(editable);

			inputFieldValidator.minValue = number.minValue;
			inputFieldValidator.maxValue = number.maxValue;

			inputField.text = TextUtility.formatNumber(number.value);

			unitInputField.changeAmount = number.changeAmount;
		}

		private void onValueChanged(int newValue) {
			number.value = newValue;
		}

		private void Awake() {
			// Fetched here because setObject relies on both components already being set.
			inputFieldValidator = inputField.GetComponent<InputFieldValidatorInteger>();
			unitInputField = inputField.GetComponent<UIUnitInputField>();
			inputFieldValidator.onValueSet.AddListener(onValueChanged);
		}
	} 
}
