using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VandalismResult : GraphResult
{
    // per guest: how bad he finds the vandalism he walked past, 1 being the point where he complains about it
    [Serialized]
    public List<Vector2> guestsVandalismPerception = new List<Vector2>();

    public VandalismResult() { }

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
            float perception = Mathf.Clamp01(guest.vandalismRunningAverage / (2.5f * Mathf.Lerp(1.5f, 1f, guest.Tidiness)));
            int startBucket = Mathf.Clamp(
                Mathf.FloorToInt((perception * 100 - 1 + Random.Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int endBucket = Mathf.Clamp(
                Mathf.FloorToInt((perception * 100 + 1 + Random.Range(0, fuzzyRange) + skew) / 10), 0, 9);

            for (int currentBucket = startBucket; currentBucket <= endBucket; ++currentBucket)
            {
                buckets[currentBucket] += 1f / (endBucket - startBucket + 1) / population * 100;
            }
        }

        //create a list of every bucket's count
        this.guestsVandalismPerception = buckets.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Perceived Vandalism");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Perceived Vandalism");
    }

    public override List<Vector2> getResults()
    {
        return this.guestsVandalismPerception;
    }
}
