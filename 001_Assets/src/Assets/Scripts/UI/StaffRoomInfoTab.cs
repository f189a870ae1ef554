/*
 * Info tab for one staff room, showing its construction date, the number of people served, how
 * many staff are inside, and a row for each employee on a break there. setObject subscribes to the
 * room's served-count and inside-count events and fills both views; OnDestroy unsubscribes before
 * the base cleanup. The tab also offers demolition behind a confirmation bubble and a camera pan
 * to the room.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class StaffRoomInfoTab : ObjectInfoTab<StaffRoom> {
		[SerializeField]
		private Text infoText;
		[SerializeField]
		private Text statusText;
		[SerializeField]
		private RectTransform empolyeesContent;


		public override void setObject(StaffRoom staffRoom) {
			base.setObject(staffRoom);

			// Subscribed after base.setObject, so getObject returns the room just set.
			this.getObject().OnStaffServedCountChanged += this.updateInfoTextUI;
			this.getObject().OnStaffInsideCountChanged += this.updatedEmployees;

			this.updateInfoTextUI();
			this.updatedEmployees();
		}

		protected override void OnDestroy() {
			this.getObject().OnStaffServedCountChanged -= this.updateInfoTextUI;
			this.getObject().OnStaffInsideCountChanged -= this.updatedEmployees;

			base.OnDestroy();
		}

		public void demolish(RectTransform buttonRectTransform) {
			// destruct runs only from the confirmation callback, not when the bubble opens.
			ConfirmationBubble.launch(buttonRectTransform,
				() => {
					this.getObject().GetComponent<BuildableObject>().destruct();
				});
		}

		public void focusCamera() {
			GameController.Instance.cameraController.panTo(this.getObject().transform.position);
		}

		private void updateInfoTextUI() {
			string text = I18N.GetString("<b>Constructed:</b> {0}", TextUtility.formatDate(this.getObject().spawnedAtTime));
			text += '\n' + I18N.GetString("<b>People served:</b> {0}", TextUtility.formatNumber(this.getObject().staffServedCount));
			this.infoText.text = text;
		}

		private void updatedEmployees() {
			this.statusText.text = I18N.GetString("People inside: {0}", TextUtility.formatNumber(this.getObject().staffInsideCount));

            //clear all children
            foreach (Transform child in this.empolyeesContent) {
                Destroy(child.gameObject);
            }

            //add entries.
            foreach (Employee employee in GameController.Instance.park.getEmployees()) {
                // Rows come from the park's employees whose current behaviour is a break in this
                // room; the count text uses staffInsideCount rather than this filter.
                TakeBreakBehaviour behaviour = employee.currentBehaviour as TakeBreakBehaviour;
                if(behaviour != null && behaviour.staffRoom == this.getObject()) this.addEmployeeEntry(employee);
            }
        }

        private void addEmployeeEntry(Employee employee) {
            EmployeeEntry entry = Instantiate<EmployeeEntry>(ScriptableSingleton<UIAssetManager>.Instance.employeeStaffRoomEntryGO);
            entry.setObject(employee);
            entry.transform.SetParent(this.empolyeesContent, false);
        }
	}
}
