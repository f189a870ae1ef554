/*
 * Edits an editable percentage with a slider and a label. setObject shows the stored value, and
 * each slider change stores the new value and relabels it with no decimals.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class GoalPercentageEditorPanel : UIListPanelEntry<IEditable> {
		[SerializeField] private Slider slider;
		[SerializeField] private Text valueLabel;

		private IEditablePercentage percentage {
			get {
				return getObject() as IEditablePercentage;
			}
		}
		
		public override void setObject(IEditable editable) {
			base.setObject(editable);
			slider.value = percentage.value;
			valueLabel.text = TextUtility.formatPercentage(percentage.value, 0);
		}

		public void onValueChanged(float newValue) {
			percentage.value = newValue;
			valueLabel.text = TextUtility.formatPercentage(newValue, 0);
		}
	} 
}
