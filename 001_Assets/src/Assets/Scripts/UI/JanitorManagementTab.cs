/*
 * Binds the generic employee management tab to janitors and their prefab.
 */
namespace Parkitect.UI {
	public class JanitorManagementTab : EmployeeManagementTab<Janitor> {

		protected override Prefabs getEmployeePrefab() { return Prefabs.Janitor;}
	}
}
