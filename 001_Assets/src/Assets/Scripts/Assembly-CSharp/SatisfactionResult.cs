/*
 * Builds a ten-bucket histogram of overall guest satisfaction, taken as the mean of the price,
 * cleanliness and experience ratings, over a random guest sample. Each guest is spread across a
 * randomly widened run of buckets, and the whole histogram sums to 100 percent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SatisfactionResult : GraphResult
{
    [Serialized]
    public List<Vector2> satisfactionRatings = new List<Vector2>();

    public SatisfactionResult() {}

    public override void calculate(float reach)
    {
        Dictionary<int, float> buckets = new Dictionary<int, float>();

        for (int i = 0; i < 10; i++)
        {
            buckets.Add(i, 0);
        }

        List<Guest> guests = this.getPopulation(reach);
        int population = guests.Count;

        //spread the count of every guest through his bucket and neighbors
        foreach (Guest guest in guests)
        {
            // Equal weights: ratings 0.6, 0.9 and 0.3 give 0.6.
            float rating = (guest.getPriceSatisfactionRating() + guest.getCleanlinessRating() + guest.getExperiencesRating()) / 3;
            // With 0.6, draws −7 and +4 and skew 1, the range is floor(5.3) = 5 to floor(6.6) = 6.
            // Ratings near 0 or 1 pile into the end buckets through the clamp.
            int startBucket = Mathf.Clamp(
                Mathf.FloorToInt((rating * 100 - 1 + UnityEngine.Random.Range(-15, 0) + skew) / 10), 0, 9);
            int endBucket = Mathf.Clamp(
                Mathf.FloorToInt((rating * 100 + 1 + UnityEngine.Random.Range(0, 15) + skew) / 10), 0, 9);

            for (int currentBucket = startBucket; currentBucket <= endBucket; ++currentBucket)
            {
                // The loop is skipped when no guests are sampled, so population is never 0 here.
                buckets[currentBucket] += 1f / (endBucket - startBucket + 1) / population * 100;
            }
        }

        //create a list of every bucket's count
        this.satisfactionRatings = buckets.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Guest Satisfaction Rate");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Guest Satisfaction Rate");
    }

    public override List<Vector2> getResults()
    {
        return this.satisfactionRatings;
    }
}
