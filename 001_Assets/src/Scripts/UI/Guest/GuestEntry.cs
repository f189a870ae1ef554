/*
 * List row for a guest; every behaviour comes from PersonEntry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class GuestEntry : PersonEntry<Guest>
	{
	}
}
