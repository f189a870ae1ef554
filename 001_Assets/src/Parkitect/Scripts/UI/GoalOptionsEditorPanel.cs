/*
 * Shows the options of an editable object in a dropdown and selects its current index on
 * setObject; the chosen index is written back when the dropdown reports a change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class GoalOptionsEditorPanel : UIListPanelEntry<IEditable> {
		[SerializeField] private Dropdown dropdown;

		private IEditableOptions options {
			get {
				return getObject() as IEditableOptions;
			}
		}
		
		public override void setObject(IEditable listObject) {
			base.setObject(listObject);
			
			dropdown.ClearOptions();
			dropdown.AddOptions(new List<string>(options.getOptions()));
			
			dropdown.value = options.optionIndex;
		}

		public void onValueChanged(int newIndex) {
			options.optionIndex = newIndex;
		}
	} 
}
