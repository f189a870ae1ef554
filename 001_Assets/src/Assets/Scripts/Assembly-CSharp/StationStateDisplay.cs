/*
 * Base for a display that gates when a station may start its ride.
 */
using UnityEngine;

public abstract class StationStateDisplay : MonoBehaviour
{
	public StationController stationController;

	public abstract bool isReady();
}
