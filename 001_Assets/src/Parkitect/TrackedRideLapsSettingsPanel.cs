/*
 * Sets a tracked ride's lap count with a slider from 1 to 10, writes changes to the ride and marks
 * its stats outdated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackedRideLapsSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private Text lapsCountText;
		[SerializeField] private Slider lapsCountSlider;

		private TrackedRide trackedRide;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			trackedRide = attraction as TrackedRide;
			
			int laps = trackedRide.laps;
			lapsCountSlider.minValue = 1;
			lapsCountSlider.maxValue = 10;
			lapsCountSlider.value = laps;
			updateLapsCountLabel();
		}

		public void onLapsCountChanged(float value)
		{
			// Rounds the float slider value, and an unchanged count returns early so stats are not
			// marked outdated.
			int numLaps = Mathf.RoundToInt(value);
			if (numLaps == trackedRide.laps)
			{
				return;
			}
			
			trackedRide.laps = numLaps;
			trackedRide.statsAreOutdated = true;
			updateLapsCountLabel();
		}

		private void updateLapsCountLabel()
		{
			lapsCountText.text = trackedRide.laps.ToString();
		}
	}
}
