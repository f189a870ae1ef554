/*
 * Binds the generic employee management tab to handymen and their prefab.
 */
namespace Parkitect.UI {
	public class HandymanManagementTab : EmployeeManagementTab<Handyman> {

		protected override Prefabs getEmployeePrefab() { return Prefabs.Handyman; }
	}
}
