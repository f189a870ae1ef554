/*
 * Edits an editable money value through a float input field. setObject copies its limits and step
 * into the field's validator and unit helper and shows the value with two decimals; each value the
 * validator sets is written back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class GoalMoneyEditorPanel : UIListPanelEntry<IEditable> {
		[SerializeField] private InputField inputField;

		private InputFieldValidatorFloat inputFieldValidator;
		private UIUnitInputField unitInputField;

		private IEditableMoney money {
			get {
				return getObject() as IEditableMoney;
			}
		}

		public override void setObject(IEditable editable) {
			base.setObject(editable);

			inputFieldValidator.minValue = money.minValue;
			inputFieldValidator.maxValue = money.maxValue;
			
			unitInputField.changeAmount = money.changeAmount;
			
			inputField.text = TextUtility.formatNumber(money.value, 2);
		}

		private void onValueChanged(float newValue) {
			money.value = newValue;
		}

		private void Awake() {
			// Awake must run before setObject, which uses both of these components.
			inputFieldValidator = inputField.GetComponent<InputFieldValidatorFloat>();
			unitInputField = inputField.GetComponent<UIUnitInputField>();
			inputFieldValidator.onValueSet.AddListener(onValueChanged);
		}
	} 
}
