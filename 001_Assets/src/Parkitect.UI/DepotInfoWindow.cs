/*
 * Info window specialised to Depot objects; it adds no members of its own.
 */
namespace Parkitect.UI
{
	public class DepotInfoWindow : ObjectInfoWindow<Depot>
	{

	}
}
