/*
 * Binds the generic employee management tab to entertainers and their prefab.
 */
namespace Parkitect.UI {
	public class EntertainerManagementTab : EmployeeManagementTab<Entertainer> {

		protected override Prefabs getEmployeePrefab() { return Prefabs.Entertainer; }
	}
}
