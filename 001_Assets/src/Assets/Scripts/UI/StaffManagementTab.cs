/*
 * Lists every employee of any type in one panel. The list is rebuilt on enable and after any
 * removal, and a row is appended for each employee added while the tab is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class StaffManagementTab : MonoBehaviour {
		[SerializeField] private Transform employeesContentPanel;

		private void OnEnable() {
			this.updateEmployeeList();

			EventManager.Instance.OnEmployeeAdded += this.addEmployeeEntry;
			EventManager.Instance.OnEmployeeRemoved += this.onEmployeeRemoved;
		}

		private void OnDisable() {
            if (GameController.Instance.isQuittingGame) return;

			EventManager.Instance.OnEmployeeAdded -= this.addEmployeeEntry;
			EventManager.Instance.OnEmployeeRemoved -= this.onEmployeeRemoved;
		}

		private void updateEmployeeList() {
			//clear all children
			foreach (Transform child in employeesContentPanel) {
				// Destroy is deferred to the end of the frame, so old rows stay briefly beside the
				// rebuilt ones.
				Destroy(child.gameObject);
			}

			//add entries.
			foreach (Employee employee in GameController.Instance.park.getEmployees()) {
				this.addEmployeeEntry(employee);
			}
		}

		private void addEmployeeEntry(Employee employee) {
			EmployeeEntry entry = Instantiate<EmployeeEntry>(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);
			entry.setObject(employee);
            entry.transform.SetParent(employeesContentPanel, false);
		}

		private void onEmployeeRemoved(Employee employee) {
			// Rows are not tracked per employee, so a removal rebuilds everything.
			this.updateEmployeeList();
		}
	}
}
