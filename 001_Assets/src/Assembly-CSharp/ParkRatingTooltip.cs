using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// The park rating's parts and the latest guests' ratings, shown while the mouse is over the rating gauge.
	public class ParkRatingTooltip : MonoBehaviour
	{
		public Slider overallRatingBar;
		public Text overallRatingValueText;

		public Slider priceSatisfactionBar;
		public Slider experiencesBar;
		public Slider cleanlinessBar;
		public Slider happinessBar;

		public RectTransform recentRatingsContainer;

		public bool getIsActive()
		{
			return gameObject.activeSelf;
		}

		public void show()
		{
			gameObject.SetActive(true);
			transform.SetAsLastSibling();

			foreach (Transform child in recentRatingsContainer)
			{
				Destroy(child.gameObject);
			}
			foreach (Rating rating in GameController.Instance.park.parkInfo.getRecentParkRatings())
			{
				ParkRatingEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.parkRatingGO);
				entry.transform.SetParent(recentRatingsContainer, false);
				entry.SetRating(rating);
			}
		}

		public void hide()
		{
			gameObject.SetActive(false);
		}

		// moves the part bars the fraction t of the way to the park's current ratings
		public void updateRatings(float t)
		{
			ParkInfo parkInfo = GameController.Instance.park.parkInfo;
			priceSatisfactionBar.value = Mathf.Lerp(priceSatisfactionBar.value, parkInfo.RatingPriceSatisfaction, t);
			experiencesBar.value = Mathf.Lerp(experiencesBar.value, parkInfo.RatingExperiences, t);
			cleanlinessBar.value = Mathf.Lerp(cleanlinessBar.value, parkInfo.RatingCleanliness, t);
			happinessBar.value = Mathf.Lerp(happinessBar.value, parkInfo.RatingHappiness, t);
		}
	}
}
