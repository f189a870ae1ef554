/*
 * Connects a tracked ride's car and track color arrays to two color picker buttons, and hides a
 * picker's UI when the ride has no colors of that kind. Edits in a picker call the ride's matching
 * update method. Changes to all car colors made on the ride are pushed back into the car picker,
 * and that ride subscription is removed on destroy unless the game is quitting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackedRideColorsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private UIColorPickerButton carColorPickerButton;
		[SerializeField] private UIColorPickerButton trackColorPickerButton;
		[SerializeField] private RectTransform carColorsPanel;
		[SerializeField] private RectTransform trackColorsPanel;

		private TrackedRide trackedRide;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			// The cast result is used with no null check, so this tab expects only TrackedRide
			// attractions.
			trackedRide = attraction as TrackedRide;

			if (trackedRide.carColors != null && trackedRide.carColors.Length > 0)
			{
				carColorPickerButton.setColorSlots(trackedRide.carColors);
				carColorPickerButton.OnColorsChanged += this.onCarColorsChanged;
			}
			else
			{
				carColorsPanel.gameObject.SetActive(false);
			}

			if (trackedRide.trackColors != null && trackedRide.trackColors.Length > 0)
			{
				trackColorPickerButton.setColorSlots(trackedRide.trackColors);
				trackColorPickerButton.OnColorsChanged += this.onTrackColorsChanged;
			}
			else
			{
				trackColorPickerButton.gameObject.SetActive(false);
			}

			// This subscription is kept even when the car picker is hidden, and OnDestroy removes
			// it.
			trackedRide.OnAllCarColorsChanged += this.onAllCarColorsChanged;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (GameController.Instance.isQuittingGame)
			{
				return;
			}

			trackedRide.OnAllCarColorsChanged -= this.onAllCarColorsChanged;
		}

		private void onAllCarColorsChanged()
		{
			// Reloads the car picker's slots from the ride so the button reflects changes made
			// outside this panel.
			carColorPickerButton.setColorSlots(trackedRide.carColors);
		}

		private void onCarColorsChanged(Color[] newColors)
		{
			trackedRide.onUpdateCarColors();
		}

		private void onTrackColorsChanged(Color[] newColors)
		{
			trackedRide.onUpdateTrackColors();
		}
	}
}
