/*
 * Shows one employee as a list row, with a fire action that needs confirmation and a zone dropdown
 * that follows the employee's assigned zone. setObject draws the zone and subscribes to zone
 * changes, and OnDisable removes that subscription.
 */
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.UI
{
    public class EmployeeEntry : PersonEntry<Employee>
    {
        [SerializeField] private ZoneSelectionDropdown zoneSelectionDropdown;
    
        public override void setObject(Employee listObject)
        {
            base.setObject(listObject);
            updateAssignedZoneUI();
            getObject().OnAssignedToZoneChanged += updateAssignedZoneUI;
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            getObject().OnAssignedToZoneChanged -= updateAssignedZoneUI;
        }

        public void fire(RectTransform buttonRectTransform)
        {
            // The employee is killed only if the bubble is confirmed.
            ConfirmationBubble.launch(buttonRectTransform, () => getObject().Kill());
        }

        private void updateAssignedZoneUI()
        {
            // Rows without a dropdown skip the zone display.
            if (zoneSelectionDropdown != null)
            {
                this.zoneSelectionDropdown.setSelectedZone(getObject().assignedToZone);
            }
        }

        public void setAssignedZone(Zone zone)
        {
            // The dropdown updates through OnAssignedToZoneChanged when the employee raises it,
            // not here.
            getObject().setAssignedToZone(zone);
        }
    }
}
