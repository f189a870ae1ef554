/*
 * Info tab for an employee. It moves the employee's own settings panel into this tab and fills the
 * info text and zone dropdown. Both are kept current through employee events that are subscribed
 * in setObject and removed when the window closes. The tab also offers firing behind a
 * confirmation bubble and changing costume by index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class EmployeeInfoTab : PersonInfoTab<Employee>
    {
        [SerializeField] private RectTransform employeeSettingsContent;
        [SerializeField] private Dropdown costumeSelectionDropdown;
        [SerializeField] private ZoneSelectionDropdown zoneSelectionDropdown;
        [SerializeField] private Text infoText;

        public override void setObject(Employee employee)
        {
            base.setObject(employee);

            // The employee may offer no settings panel, in which case the content area stays
            // empty.
            RectTransform employeeSettingPanel = employee.getSettingsUIPanel();
            if (employeeSettingPanel != null)
            {
                employeeSettingPanel.transform.SetParent(employeeSettingsContent, false);
            }

            // The costume dropdown is hidden for every employee.
            costumeSelectionDropdown.gameObject.SetActive(false);

            updateAssignedZoneUI();
            updateInfoTextUI();
            
            // Subscribed after the first manual update; onWindowClose removes the same handlers,
            // so the employee no longer calls into a closed tab.
            employee.OnCompletedTasksStatChanged += updateInfoTextUI;
            employee.OnAssignedToZoneChanged += updateAssignedZoneUI;
        }

        public void setAssignedZone(Zone zone)
        {
            getObject().setAssignedToZone(zone);
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            getObject().OnCompletedTasksStatChanged -= updateInfoTextUI;
            getObject().OnAssignedToZoneChanged -= updateAssignedZoneUI;
        }

        private void updateInfoTextUI()
        {
            string infoString = I18N.GetString("Hired: {0}", TextUtility.formatDate(getObject().spawnedAtTime));
            infoString += "\n" + getObject().getCompletedTasksString();

            infoText.text = infoString;
        }

        private void updateAssignedZoneUI()
        {
            zoneSelectionDropdown.setSelectedZone(getObject().assignedToZone);
        }

        public void fire(RectTransform buttonRectTransform)
        {
            // Kill runs only after the player confirms in the bubble anchored at the button.
            ConfirmationBubble.launch(buttonRectTransform,
                delegate
                {
                    getObject().Kill();
                }
            );
        }

        public void onCostumeChanged(int index)
        {
            // index is the dropdown position and must be a valid index into costumes.
            EmployeeCostume costume = getObject().costumes[index];
            getObject().applyCostume(costume);
        }
    }
}
