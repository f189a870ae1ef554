/*
 * Shows a start countdown on a row of light renderers. A light is lit at full brightness and
 * dimmed to 0.3. While the station polls isReady, the lights fill in one per second. The last two
 * lights stay lit during the race until a train finishes its laps, and then the idle pattern
 * returns. Ride state changes reset the pattern, and a closed ride turns every light off.
 */
using UnityEngine;

public class StationStateDisplayGoKarts : StationStateDisplay
{
	private TrackedRide trackedRide;

	[SerializeField]
	private MeshRenderer[] lights;

	private float countdown;

	private MaterialPropertyBlock materialPropertyBlock;

	private int colorPropertyID;

	private void Start()
	{
		trackedRide = stationController.getAttraction() as TrackedRide;
		trackedRide.OnStateChanged += onRideStateChanged;
		materialPropertyBlock = new MaterialPropertyBlock();
		colorPropertyID = Shader.PropertyToID("_Color");
		// A station restored mid-ride shows the running pattern; any other state shows the idle
		// pattern of lights 0–2.
		if (stationController.getState() == StationController.State.ACTIVE)
		{
			setLightsOn(0, 3, false);
			setLightsOn(lights.Length - 2, lights.Length, true);
		}
		else
		{
			setLightsOn(0, 2, true);
			setLightsOn(3, lights.Length, false);
		}
	}

	private void OnDestroy()
	{
		// The handler is unsubscribed only when the game is not quitting and Start resolved a
		// tracked ride.
		if (!GameController.Instance.isQuittingGame && trackedRide != null)
		{
			trackedRide.OnStateChanged -= onRideStateChanged;
		}
	}

	private void onRideStateChanged(Attraction.State previousState)
	{
		if (trackedRide.state == Attraction.State.CLOSED)
		{
			setLightsOn(0, lights.Length, false);
			return;
		}
		setLightsOn(0, 2, true);
		setLightsOn(3, lights.Length, false);
	}

	public override bool isReady()
	{
		countdown += Time.deltaTime;
		// With 5 lights, a countdown of 1.5 lights 0–1 and dims 2–4; readiness is reported once
		// the countdown passes 3 seconds.
		if (countdown < (float)(lights.Length - 2))
		{
			setLightsOn(0, (int)countdown, true);
			setLightsOn((int)countdown + 1, lights.Length, false);
		}
		else
		{
			setLightsOn(0, 3, false);
			setLightsOn(lights.Length - 2, lights.Length, true);
		}
		return countdown > (float)(lights.Length - 2);
	}

	private void Update()
	{
		// Only runs after isReady has started the countdown and the ride is ACTIVE.
		if (!(countdown <= 0f) && stationController.getState() == StationController.State.ACTIVE)
		{
			countdown += Time.deltaTime;
			// The lap check starts only after the countdown passes the light count plus 5 seconds.
			if (!(countdown > (float)(lights.Length + 5)))
			{
				return;
			}
			for (int i = 0; i < trackedRide.Track.trains.Count; i++)
			{
				Train train = trackedRide.Track.trains[i];
				if (train.lap >= trackedRide.laps)
				{
					// Resetting to 0 stops this loop until isReady counts up again.
					countdown = 0f;
					setLightsOn(0, 2, true);
					setLightsOn(3, lights.Length, false);
				}
			}
		}
	}

	private void setLightsOn(int startIndex, int endIndex, bool isOn)
	{
		// endIndex is inclusive and clamped to the array length.
		for (int i = startIndex; i <= endIndex && i < lights.Length; i++)
		{
			setBrightness(lights[i], isOn ? 1f : 0.3f);
		}
	}

	private void setBrightness(MeshRenderer light, float brightness)
	{
		light.GetPropertyBlock(materialPropertyBlock);
		materialPropertyBlock.SetColor(colorPropertyID, new Color(brightness, brightness, brightness));
		light.SetPropertyBlock(materialPropertyBlock);
	}
}
