/*
 * Person info window specialised to Employee objects; it adds no members.
 */
namespace Parkitect.UI
{
    public class EmployeeInfoWindow : PersonInfoWindow<Employee>
    {

    }
}
