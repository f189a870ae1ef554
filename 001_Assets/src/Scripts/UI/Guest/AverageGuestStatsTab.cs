/*
 * Shows the park-wide average of six guest needs on six status bars while the tab is enabled. A
 * coroutine loops forever: recalculateAverages stores the mean of each need over all guests,
 * updateArrowIndicators compares those means with the values the bars show, and updateValues then
 * eases the bars toward the means. Arrows are set before the bars move, because the comparison
 * reads the bar's displayed value.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
	public class AverageGuestStatsTab : MonoBehaviour
	{
		[SerializeField] private PersonStatusBar happinessStatusBar;
		[SerializeField] private PersonStatusBar tirednessStatusBar;
		[SerializeField] private PersonStatusBar hungerStatusBar;
		[SerializeField] private PersonStatusBar thirstStatusBar;
		[SerializeField] private PersonStatusBar toiletStatusBar;
		[SerializeField] private PersonStatusBar nauseaStatusBar;

		private float averageHappiness;
		private float averageTiredness;
		private float averageHunger;
		private float averageThirst;
		private float averageToilet;
		private float averageNausea;

		private void OnEnable()
		{
			// StartCoroutine runs the loop body straight away up to its first yield, so one
			// recalculation, one arrow update and a first small easing step happen before the next
			// line.
			StartCoroutine(this.updateValues());
			// Recalculating and then easing with t = 1 snaps every bar onto the current mean.
			this.recalculateAverages();
			this.updateValues(1f);
			this.updateArrowIndicators();
		}

		private IEnumerator updateValues()
		{
			while (true)
			{
				recalculateAverages();
				updateArrowIndicators();
				float t = 0f;
				while (t < 1f)
				{
					// Dividing scaled time by 10 makes one easing pass take about 10 seconds of
					// game time; at 60 fps t grows by about 0.0017 per frame. Each step lerps from
					// the bar's already-moved value, so bars close in faster than linearly.
					t += Time.deltaTime / 10f;
					updateValues(t);
					yield return null;
				}

				// WaitForSeconds also counts scaled time, so the means are recomputed about every
				// 20 seconds of game time.
				yield return new WaitForSeconds(10f);
			}
		}

		private void recalculateAverages()
		{
			this.averageHappiness = 0f;
			this.averageTiredness = 0f;
			this.averageHunger = 0f;
			this.averageThirst = 0f;
			this.averageToilet = 0f;
			this.averageNausea = 0f;

			int guestCount = 0;
			
			foreach (Guest guest in GameController.Instance.park.getGuests())
			{
				this.averageHappiness += guest.Happiness;
				this.averageTiredness += guest.Tiredness;
				this.averageHunger += guest.Hunger;
				this.averageThirst += guest.Thirst;
				this.averageToilet += guest.ToiletUrgency;
				this.averageNausea += guest.Nausea;

				guestCount++;
			}

			// With no guests the sums stay 0, so every average shows 0 and there is no division by
			// zero.
			if (guestCount > 0)
			{
				this.averageHappiness /= guestCount;
				this.averageTiredness /= guestCount;
				this.averageHunger /= guestCount;
				this.averageThirst /= guestCount;
				this.averageToilet /= guestCount;
				this.averageNausea /= guestCount;
			}
		}

		private void updateValues(float t)
		{
			this.happinessStatusBar.lerpValue(this.averageHappiness, t);
			this.tirednessStatusBar.lerpValue(this.averageTiredness, t);
			this.hungerStatusBar.lerpValue(this.averageHunger, t);
			this.thirstStatusBar.lerpValue(this.averageThirst, t);
			this.toiletStatusBar.lerpValue(this.averageToilet, t);
			this.nauseaStatusBar.lerpValue(this.averageNausea, t);
		}

		private void updateArrowIndicators()
		{
			this.happinessStatusBar.updateArrowIndicator(this.averageHappiness);
			this.tirednessStatusBar.updateArrowIndicator(this.averageTiredness);
			this.hungerStatusBar.updateArrowIndicator(this.averageHunger);
			this.thirstStatusBar.updateArrowIndicator(this.averageThirst);
			this.toiletStatusBar.updateArrowIndicator(this.averageToilet);
			this.nauseaStatusBar.updateArrowIndicator(this.averageNausea);
		}
	}
}
