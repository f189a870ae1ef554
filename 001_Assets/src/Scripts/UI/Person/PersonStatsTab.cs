/*
 * Stats tab for one person. setObject writes a list of personality traits and the preferred
 * ride-intensity range. While enabled, a coroutine eases the six need bars toward the person's
 * live values and refreshes the trend arrows once per cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class PersonStatsTab : ObjectInfoTab<Person>
	{
		[SerializeField] private PersonStatusBar happinessStatusBar;
		[SerializeField] private PersonStatusBar tirednessStatusBar;
		[SerializeField] private PersonStatusBar hungerStatusBar;
		[SerializeField] private PersonStatusBar thirstStatusBar;
		[SerializeField] private PersonStatusBar toiletStatusBar;
		[SerializeField] private PersonStatusBar nauseaStatusBar;
		[SerializeField] private Text preferredRideIntensityText;
		[SerializeField] private Text traitsText;

		public override void setObject(Person person)
		{
			base.setObject(person);

			// Each of the five properties adds at most one trait: below 0.25 the low trait, above
			// 0.75 the high one, and nothing in between. Example: NauseaTolerance 0.1, Patience
			// 0.5 and Generosity 0.9 give "Weak Stomach, Generous".
			List<string> traits = new List<string>();

			if (person.NauseaTolerance < 0.25f)
				traits.Add(I18N.GetString("Weak Stomach"));
			else if (person.NauseaTolerance > 0.75f)
				traits.Add(I18N.GetString("Strong Stomach"));

			if (person.Patience < 0.25f)
				traits.Add(I18N.GetString("Impatient"));
			else if (person.Patience > 0.75f)
				traits.Add(I18N.GetString("Patient"));

			if (person.Grumpiness < 0.25f)
				traits.Add(I18N.GetString("Cheerful"));
			else if (person.Grumpiness > 0.75f)
				traits.Add(I18N.GetString("Grumpy"));

			if (person.Tidiness < 0.25f)
				traits.Add(I18N.GetString("Litterer"));
			else if (person.Tidiness > 0.75f)
				traits.Add(I18N.GetString("Tidy"));

			if (person.Generosity < 0.25f)
				traits.Add(I18N.GetString("Stingy"));
			else if (person.Generosity > 0.75f)
				traits.Add(I18N.GetString("Generous"));

			if (traits.Count > 0)
				traitsText.text = string.Join(", ", traits.ToArray());
			else
				traitsText.text = I18N.GetString("No special traits");

			// This text is optional, so a tab without it skips the intensity line.
			if (this.preferredRideIntensityText != null)
			{
				string minCategoryString = TextUtility.getRideRatingCategoryName(person.getMinIntensity());
				string maxCategoryString = TextUtility.getRideRatingCategoryName(person.getMaxIntensity());
				// Matching min and max categories give one name; otherwise "min - max".
				string categoryString = minCategoryString;
				if (maxCategoryString != minCategoryString)
					categoryString = minCategoryString + " - " + maxCategoryString;

				this.preferredRideIntensityText.text = I18N.GetString("Preferred ride intensity: {0}", categoryString);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// The coroutine runs at once up to its first yield, setting arrows against the old bar
			// values before the snap below.
			StartCoroutine(this.updateValues());
			// t = 1 snaps the bars to the current values.
			this.updateValues(1f);
			this.updateArrowIndicators();
		}

		private IEnumerator updateValues()
		{
			while (true)
			{
				// Arrows are set before easing starts, while the bars still show the previous
				// values.
				updateArrowIndicators();
				float t = 0f;
				while (t < 1f)
				{
					// Unlike the average tab, one pass takes about one second of game time. Each
					// frame reads the person's values again, so the target can move during the
					// pass.
					t += Time.deltaTime;
					updateValues(t);
					yield return null;
				}

				// A cycle is about two seconds of game time: one second of easing and one second
				// of waiting.
				yield return new WaitForSeconds(1f);
			}
		}

		private void updateValues(float t)
		{
			this.happinessStatusBar.lerpValue(this.getObject().Happiness, t);
			this.tirednessStatusBar.lerpValue(this.getObject().Tiredness, t);
			this.hungerStatusBar.lerpValue(this.getObject().Hunger, t);
			this.thirstStatusBar.lerpValue(this.getObject().Thirst, t);
			this.toiletStatusBar.lerpValue(this.getObject().ToiletUrgency, t);
			this.nauseaStatusBar.lerpValue(this.getObject().Nausea, t);
		}

		private void updateArrowIndicators()
		{
			this.happinessStatusBar.updateArrowIndicator(this.getObject().Happiness);
			this.tirednessStatusBar.updateArrowIndicator(this.getObject().Tiredness);
			this.hungerStatusBar.updateArrowIndicator(this.getObject().Hunger);
			this.thirstStatusBar.updateArrowIndicator(this.getObject().Thirst);
			this.toiletStatusBar.updateArrowIndicator(this.getObject().ToiletUrgency);
			this.nauseaStatusBar.updateArrowIndicator(this.getObject().Nausea);
		}
	}
}
