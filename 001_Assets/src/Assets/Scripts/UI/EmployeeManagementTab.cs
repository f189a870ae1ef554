/*
 * Runs the management panel for one employee type T: it lists the park's employees of that type,
 * marks each in the world with an info pip, and lets the player pick a costume and its colors
 * before hiring. Awake builds the pip prefab map, Start fills the costume dropdown and color
 * picker from the subclass's prefab, and OnEnable rebuilds the list, gates hiring on spawn points
 * and subscribes to employee events. OnDisable undoes those subscriptions and removes the pips.
 * The pips dictionary is shared by all these paths and holds at most one pip per employee.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public abstract class EmployeeManagementTab<T> : MonoBehaviour where T : Employee {
		[SerializeField] private Transform employeesContentPanel;
		[SerializeField] private Dropdown costumeSelectionDropdown;
		[SerializeField] private UIColorPickerButton colorPickerButton;
		[SerializeField] private Button hireButton;

		/// <summary>
		/// Template set in Start; dropdown option i is built from its costumes[i], so the dropdown
		/// value serves as a costume index everywhere below.
		/// </summary>
		private Employee employeeGO;
		private UITooltip needSpawnTooltip;

		private Dictionary<Type, InfoPip> employeePipSwitch;
		private Dictionary<Employee, InfoPip> pips = new Dictionary<Employee, InfoPip>();

		private void Awake() {
			this.employeePipSwitch = new Dictionary<Type,InfoPip>() {
				{ typeof(Janitor), ScriptableSingleton<AssetManager>.Instance.infoPipJanitor },
				{ typeof(Handyman), ScriptableSingleton<AssetManager>.Instance.infoPipHauler },
				{ typeof(Mechanic), ScriptableSingleton<AssetManager>.Instance.infoPipMechanic },
				{ typeof(Security), ScriptableSingleton<AssetManager>.Instance.infoPipSecurity },
				{ typeof(Entertainer), ScriptableSingleton<AssetManager>.Instance.infoPipEntertainer },
			};
		}

		private void Start() {
			employeeGO = ScriptableSingleton<AssetManager>.Instance.getPrefab<Employee>(this.getEmployeePrefab());

			if (employeeGO.costumes.Length > 1) {
				costumeSelectionDropdown.gameObject.SetActive(true);

				// Cleared and re-added in costume order so indices line up; RefreshShownValue
				// updates the caption after the options list is edited directly.
				costumeSelectionDropdown.ClearOptions();
				for (int i = 0; i < employeeGO.costumes.Length; i++) {
					costumeSelectionDropdown.options.Add((new Dropdown.OptionData(I18N.GetString(employeeGO.costumes[i].costumeName))));
				}

				costumeSelectionDropdown.RefreshShownValue();
			} else {
				costumeSelectionDropdown.gameObject.SetActive(false);
			}

			this.updateColorPickerForCostume(employeeGO.costumes[0]);
			colorPickerButton.OnColorsChanged += this.onEmployeeColorsChanged;
		}

        private void OnEnable() {
	        this.updateEmployeeList();

	        // Without a spawn point, hiring is disabled and a tooltip says why; the tooltip is
	        // created once, reused, and destroyed on a later enable once spawns exist.
	        if (GameController.Instance.park.spawns.Count > 0) {
		        hireButton.interactable = true;

		        if (this.needSpawnTooltip != null) {
			        Destroy(this.needSpawnTooltip);
			        this.needSpawnTooltip = null;
		        }
	        } else {
		        hireButton.interactable = false;

		        if (this.needSpawnTooltip == null) {
			        this.needSpawnTooltip = hireButton.gameObject.AddComponent<UITooltip>();
		        }
		        this.needSpawnTooltip.text = I18N.GetString("You need at least 1 spawn point before you can hire an employee.");
	        }

	        EventManager.Instance.OnEmployeeAdded += this.addEmployeeEntry;
	        EventManager.Instance.OnEmployeeRemoved += this.onEmployeeRemoved;

	        // The rows built above already marked their T employees, so markEmployee's ContainsKey
	        // check makes this pass skip them.
	        this.markEmployees();
        }

        private void OnDisable() {
	        if (GameController.Instance.isQuittingGame) return;

	        EventManager.Instance.OnEmployeeAdded -= this.addEmployeeEntry;
			EventManager.Instance.OnEmployeeRemoved -= this.onEmployeeRemoved;

			this.unmarkEmployees();
		}

		private void updateEmployeeList() {
			//clear all children
			foreach (Transform child in employeesContentPanel) {
				// Destroy is deferred to the end of the frame, so destroying children does not
				// disturb this loop.
				Destroy(child.gameObject);
			}

			//add entries.
			foreach (Employee employee in GameController.Instance.park.getEmployees()) {
				this.addEmployeeEntry(employee);
			}
		}

		private void addEmployeeEntry(Employee employee) {
			// Events and the park list deliver every employee type; only T gets a row and a pip.
			if (!(employee is T)) return;

			EmployeeEntry entry = Instantiate<EmployeeEntry>(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);
            entry.setObject(employee);
            entry.transform.SetParent(employeesContentPanel, false);

			this.markEmployee(employee);
		}

		/// <summary>
		/// Rows are not tracked per employee, so after killing the pip the whole list is rebuilt.
		/// </summary>
		private void onEmployeeRemoved(Employee employee) {
			this.unmarkEmployee(employee);

			this.updateEmployeeList();
		}

		private void onEmployeeColorsChanged(Color[] newColors) {
            // Saved on the park under the selected costume's reference name, where
            // updateColorPickerForCostume reads it back; then existing T employees in that costume
            // refresh their colors.
            GameController.Instance.park.employeeCostumeNameColorAssoc[employeeGO.costumes[costumeSelectionDropdown.value].getReferenceName()] = newColors;

			foreach (Employee employee in GameController.Instance.park.getEmployees()) {
				if (!(employee is T) || employee.costume != employeeGO.costumes[costumeSelectionDropdown.value]) continue;

				employee.updateCustomColors();
			}
		}

		private void updateColorPickerForCostume(EmployeeCostume costume) {
			//add default colors for the costume.
			if (costume.customColors.Length > 0) {
				// Cloned so overrides never write into the costume's defaults. With 3 defaults and
				// 2 stored colors, slots 0 and 1 change and slot 2 stays default; a fourth stored
				// color would be dropped.
				Color[] colors = (Color[])costume.customColors.Clone();

				//override with colors if stored.
				string referenceName = costume.getReferenceName();
				if (GameController.Instance.park.employeeCostumeNameColorAssoc.ContainsKey(referenceName)) {
                    Color[] newColors = GameController.Instance.park.employeeCostumeNameColorAssoc[referenceName];

					for (int i = 0; i < newColors.Length; i++) {
						if(i >= colors.Length) break;
						colors[i] = newColors[i];
					}
				}

				//set the color of the employeeGO color picker.
				colorPickerButton.gameObject.SetActive(true);
				colorPickerButton.setColorSlots(colors);
			} else {
				colorPickerButton.gameObject.SetActive(false);
			}
		}

		public void onCostumeChanged(int index) {
			this.updateColorPickerForCostume(employeeGO.costumes[index]);
		}

		public void hire() {
            Employee employee = (Employee)GameController.Instance.park.spawnUnInitializedPerson(this.getEmployeePrefab());
			employee.applyCostume(employeeGO.costumes[costumeSelectionDropdown.value]);

			//initialize the employee after the custom color + costume have been applied.
			employee.Initialize();
		}

		private void markEmployees() {
			foreach (Employee employee in GameController.Instance.park.getEmployees()) {
				this.markEmployee(employee);
			}
		}

		private void unmarkEmployees() {
			foreach (Employee employee in GameController.Instance.park.getEmployees()) {
				this.unmarkEmployee(employee);
			}
		}

		private void markEmployee(Employee employee) {
			if (!(employee is T)) return;
			if (this.pips.ContainsKey(employee)) return;

			InfoPip pip = Instantiate<InfoPip>(this.employeePipSwitch[employee.GetType()]);
			pip.target = employee.transform;

			this.pips.Add(employee, pip);
		}

		private void unmarkEmployee(Employee employee) {
			if (!(employee is T)) return;
			if (!this.pips.ContainsKey(employee)) return;

			this.pips[employee].Kill();
			this.pips.Remove(employee);
		}

		/// <summary>
		/// Supplies the prefab used as the costume template in Start and as the spawn source in
		/// hire.
		/// </summary>
		protected abstract Prefabs getEmployeePrefab();
	}
}
