/*
 * Binds the generic employee management tab to security staff and their prefab.
 */
namespace Parkitect.UI {
    public class SecurityManagementTab : EmployeeManagementTab<Security> {

	    protected override Prefabs getEmployeePrefab() {
		    return Prefabs.Security;
	    }
    }
}
