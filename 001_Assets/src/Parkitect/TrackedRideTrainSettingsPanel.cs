/*
 * Edits a tracked ride's car type, train length and train count through a dropdown and two
 * sliders. Slider limits come from the ride's car instantiator and track. Length and count limit
 * each other, so changing one recomputes the other's maximum. The sliders are locked while the
 * ride is open. Each change marks stats outdated and, during testing, removes and re-places the
 * trains. While enabled, the panel also refreshes limits when the ride reports that its train
 * settings might have changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackedRideTrainSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private RectTransform closeFirstInfoPanel;
		[SerializeField] private RectTransform trainLengthPanel;
		[SerializeField] private Slider trainLengthSlider;
		[SerializeField] private Text trainLengthText;
		[SerializeField] private Slider trainCountSlider;
		[SerializeField] private Text trainCountText;
		[SerializeField] private Dropdown carTypesDropdown;

		private TrackedRide trackedRide;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			trackedRide = attraction as TrackedRide;

			carTypesDropdown.options.Clear();

			// Stays -1 when the ride's current car type matches no option, and the dropdown value
			// is then left as it was.
			int selectedCarTypeIndex = -1;
			int i = 0;
			foreach (CoasterCarInstantiator coasterCarInstantiator in trackedRide.carTypes)
			{
				Dropdown.OptionData data = new Dropdown.OptionData();
				data.text = coasterCarInstantiator.getDisplayName();
				carTypesDropdown.options.Add(data);

				if (coasterCarInstantiator.getReferenceName().Equals(trackedRide.carType))
				{
					selectedCarTypeIndex = i;
				}

				i++;
			}
			carTypesDropdown.RefreshShownValue();

			if (selectedCarTypeIndex >= 0)
			{
				carTypesDropdown.value = selectedCarTypeIndex;
			}

			// The length panel is hidden when the car type allows only one length.
			if (trackedRide.getCarInstantiator().maxTrainLength == 1 || trackedRide.getCarInstantiator().minTrainLength == trackedRide.getCarInstantiator().maxTrainLength)
			{
				trainLengthPanel.gameObject.SetActive(false);
			}
			// Listeners are added on each setObject call.
			trainLengthSlider.onValueChanged.AddListener(this.onTrainLengthChanged);
			trainCountSlider.onValueChanged.AddListener(this.onTrainCountChanged);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (trackedRide != null)
			{
				// Limits are set before the slider values because a slider clamps its value to its
				// current range.
				updateMinTrainLength();
				updateMaxTrainLength();
				updateMaxTrainCount();
				updateCanModify();
				trainLengthSlider.value = trackedRide.trainLength;
				trainCountSlider.value = trackedRide.trainCount;
				updateTrainCountLabel();
				updateTrainLengthLabel();
				trackedRide.OnTrainSettingsMightHaveChanged += this.onTrainSettingsMightHaveChanged;
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (trackedRide != null)
			{
				trackedRide.OnTrainSettingsMightHaveChanged -= this.onTrainSettingsMightHaveChanged;
			}
		}

		private void onTrainSettingsMightHaveChanged()
		{
			updateMinTrainLength();
			updateMaxTrainLength();
			updateMaxTrainCount();
		}

		private void updateCanModify()
		{
			trainLengthSlider.interactable = !trackedRide.isOpened();
			trainCountSlider.interactable =  !trackedRide.isOpened();
			closeFirstInfoPanel.gameObject.SetActive(trackedRide.isOpened());
		}

		public void onCarTypeChanged(int selectedCarTypeIndex)
		{
			// Ignores indices outside the ride's car type list, and picking the current type
			// changes nothing.
			if (selectedCarTypeIndex < 0 || selectedCarTypeIndex >= trackedRide.carTypes.Length)
			{
				return;
			}

			string newCarType = trackedRide.carTypes[selectedCarTypeIndex].getReferenceName();
			if (newCarType.Equals(trackedRide.carType))
			{
				return;
			}

			trackedRide.setCarType(newCarType);

			// A new car type can change the minimum length and what fits on the track, so every
			// limit is recomputed.
			updateMinTrainLength();
			updateMaxTrainLength();
			updateMaxTrainCount();
			onSettingsChanged();
		}

		public void onTrainLengthChanged(float value)
		{
			// The cast truncates the value, and an unchanged length returns early so the trains
			// and stats are left alone.
			int newTrainLength = (int) value;
			if (newTrainLength == trackedRide.trainLength)
			{
				return;
			}

			trackedRide.trainLength = newTrainLength;
			// Train length changes how many trains fit, so the count maximum is recomputed, and
			// onTrainCountChanged does the reverse for length.
			updateMaxTrainCount();
			onSettingsChanged();
			updateTrainLengthLabel();
		}

		public void onTrainCountChanged(float value)
		{
			int newTrainCount = (int) value;
			if (newTrainCount == trackedRide.trainCount)
			{
				return;
			}

			trackedRide.trainCount = newTrainCount;
			updateMaxTrainLength();
			onSettingsChanged();
			updateTrainCountLabel();
		}

		private void onSettingsChanged()
		{
			if (trackedRide.state == Attraction.State.TESTING)
			{
				// During testing the trains on the track are replaced so they match the new
				// settings at once.
				trackedRide.removeAllTrains();
				trackedRide.putTrainsOnTrack();
			}
			
			trackedRide.statsAreOutdated = true;
		}

		private void updateMaxTrainCount()
		{
			trainCountSlider.maxValue = trackedRide.Track.calculateMaxTrainCount();
			updateTrainCountLabel();
		}

		private void updateMinTrainLength()
		{
			trainLengthSlider.minValue = trackedRide.getCarInstantiator().minTrainLength;
			updateTrainLengthLabel();
		}

		private void updateMaxTrainLength()
		{
			trainLengthSlider.maxValue = trackedRide.Track.calculateMaxTrainLength();
			updateTrainLengthLabel();
		}

		private void updateTrainCountLabel()
		{
			// Label shows value over maximum, for example "3 / 5".
			trainCountText.text = trainCountSlider.value + " / " + trainCountSlider.maxValue;
		}

		private void updateTrainLengthLabel()
		{
			trainLengthText.text = trainLengthSlider.value + " / " + trainLengthSlider.maxValue;
		}
	}
}
