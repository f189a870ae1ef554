/*
 * Counts how often each distinct thought text appears among a random sample of guests and keeps
 * the result as two parallel arrays. thoughtResults pairs them back up by index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ThoughtsResult : SerializedRawObject
{
    [Serialized]
    private int[] counts;

    [Serialized]
    private string[] thoughts;

    public List<KeyValuePair<string, int>> thoughtResults
    {
        get
        {
            List<KeyValuePair<string, int>> result = new List<KeyValuePair<string, int>>();
            // counts is null until calculate has run, so this getter needs calculate first.
            for (int i = 0; i < this.counts.Length; i++)
            {
                result.Add(new KeyValuePair<string, int>(this.thoughts[i], this.counts[i]));
            }

            return result;
        }
    }

    public ThoughtsResult() {}

    public void calculate(float reach)
    {
        Dictionary<string, int> tmp = new Dictionary<string, int>();

        // Uses the same sampling rule as GraphResult.getPopulation, written inline because this
        // class does not derive from it.
        List<Guest> guests = GameController.Instance.park.getGuests()
            .Where(g => UnityEngine.Random.value > 1f - reach)
            .ToList();

        foreach (Guest g in guests)
        {
            foreach (Thought t in g.thoughts)
            {
                if (!tmp.ContainsKey(t.text))
                {
                    tmp.Add(t.text, 0);
                }

                // A text a guest holds twice counts twice.
                tmp[t.text]++;
            }
        }

        this.counts = new int[tmp.Count];
        this.thoughts = new string[tmp.Count];

        int i = 0;
        // Array order follows the dictionary's enumeration, so thoughts[i] and counts[i] always
        // belong together.
        foreach (KeyValuePair<string, int> keyValuePair in tmp)
        {
            this.thoughts[i] = keyValuePair.Key;
            this.counts[i] = keyValuePair.Value;
            i++;
        }
    }
}
