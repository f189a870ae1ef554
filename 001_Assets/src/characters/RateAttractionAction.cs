/*
 * Scores a person's visit to an attraction once, in initialize, and reacts to that score; run only
 * waits for any cheer to finish. The rating mixes price satisfaction, the happiness gained against
 * the attraction's excitement, and the excitement itself. It then widens the person's intensity
 * bracket, is passed to the attraction, may make a guest's favorite, picks a thought, and sets a
 * cooldown on the attraction.
 */
using BehaviourTree;
using UnityEngine;


/// <summary>
/// RateAttractionAction computes the rating for a person's last attraction, raises the attraction's rating,
/// and causes the person to think a related thought.
/// </summary>
public class RateAttractionAction : Node
{
	private string inAttraction;

	private Attraction attraction;
	private Person person;
	private float rating;
	private float cheerRemainingTime;

	public RateAttractionAction(string inAttraction)
	{
		this.inAttraction = inAttraction;
	}

	public override void initialize(DataContext dataContext)
	{
		attraction = dataContext.get<Attraction>(inAttraction);
		person = dataContext.person;

		float priceRating =
			person.ratePriceStatisfaction(attraction.entranceFee, attraction.calculateValueFor(person));

		// Happiness gained since entering is mapped to 0..1 against the excitement rating, so
		// gaining at least that much scores 1, and is then scaled by how well the intensity suits
		// the person.
		float excitementRating =
			Mathf.InverseLerp(0f, attraction.getExcitementRating(),
							  person.Happiness - person.happinessBeforeEnteringAttraction) *
			attraction.calculateIntensityBracketMatch(person);

		// Example: price 0.8, excitement score 0.5 and attraction excitement 2 give (0.8 + 0.5 +
		// 1.3) / 2.65 ≈ 0.98; the clamp keeps large excitement ratings from pushing past 1.
		this.rating =
			Mathf.Clamp01(
				(priceRating + excitementRating + attraction.getExcitementRating() * .65f) / 2.65f);

		person.widenIntensityBracket(this.rating);

		attraction.receiveRating(this.rating);

		if (this.rating > 0.5f)
		{
			Guest guest = person as Guest;
			if (guest != null)
			{
				if (this.rating > guest.favoriteAttractionSatisfaction)
				{
					guest.setFavoriteAttraction(attraction, this.rating);
				}

				// Only a guest whose favorite is now this attraction cheers; the half second keeps
				// run returning RUNNING until the cheer state has begun.
				if (guest.favoriteAttraction == attraction)
				{
					cheerRemainingTime = .5f;
					person.animator.Play(Person.animationCheer);
					Fabric.EventManager.Instance.PostEvent(person.voiceContainer.cheer.name, person.gameObject);
				}
			}
		}

		if (this.rating > 0.75f)
		{
			if (attraction.entranceFee > 0 && priceRating > 0.85f)
			{
				person.think(new Thought(I18N.GetString("{0} was a really good deal!",
											attraction.getCustomizedName()), Thought.Emotion.HAPPY, attraction));
			}
			else
			{
				person.think(new Thought(I18N.GetString("{0} was awesome!",
											attraction.getCustomizedName()), Thought.Emotion.HAPPY, attraction));
			}
		}
		else if (this.rating <= 0.25f)
		{
			if (priceRating < 0.5f)
			{
				person.think(new Thought(I18N.GetString("{0} was not worth the money!",
											attraction.getCustomizedName()), Thought.Emotion.ANGRY, attraction));
			}
			else
			{
				person.think(new Thought(I18N.GetString("{0} was a waste of time!",
											attraction.getCustomizedName()), Thought.Emotion.ANGRY, attraction));
			}

			Fabric.EventManager.Instance.PostEvent(person.voiceContainer.disappointed.name, person.gameObject);
		}

		// Falls from 1 at rating 0 to about 0 at rating 1; a rating of 0.6 gives 0.2, so the
		// cooldown is 0.2 × 3 × 60 = 36.
		float cooldownRating = Mathf.Clamp01(.833333f * this.rating * this.rating - 1.83333f * this.rating + 1f);

		person.setCooldownOn(attraction, Mathf.RoundToInt(cooldownRating * 3 * 60));
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		if (cheerRemainingTime > 0
		    || person.animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Person.animationCheer)
		{
			cheerRemainingTime -= deltaTime;
			return Result.RUNNING;
		}

		return Result.SUCCESS;
	}
}
