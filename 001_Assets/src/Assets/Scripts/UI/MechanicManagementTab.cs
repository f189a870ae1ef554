/*
 * Binds the generic employee management tab to mechanics and their prefab.
 */
namespace Parkitect.UI {
	public class MechanicManagementTab : EmployeeManagementTab<Mechanic> {

		protected override Prefabs getEmployeePrefab() { return Prefabs.Mechanic; }
	}
}
