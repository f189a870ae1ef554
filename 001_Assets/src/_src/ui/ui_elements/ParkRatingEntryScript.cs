/*
 * Fills one row of a park rating list with a guest's name and a happy, neutral or sad icon for
 * each of three ratings.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParkRatingEntry : MonoBehaviour
{
	public Text name;

	public Image cleanliness;

	public Image prices;

	public Image experiences;

	public Sprite happy;

	public Sprite neutral;

	public Sprite sad;

	public void SetRating(Rating rating)
	{
		this.name.text = rating.ratingPersonName;
		this.cleanliness.sprite = this.getEmojiFor(rating.cleanlinessRating);
		this.prices.sprite = this.getEmojiFor(rating.pricesRating);
		this.experiences.sprite = this.getEmojiFor(rating.experiencesRating);
	}

	private Sprite getEmojiFor(float rating)
	{
		// Thresholds are strict: 0.8 is happy, exactly 0.7 is neutral, and exactly 0.3 or below is
		// sad.
		if (rating > 0.7)
		{
			return this.happy;
		}
		if (rating > 0.3)
		{
			return this.neutral;
		}
		return this.sad;
	}
}
