/*
 * Lists a ThoughtsResult's most common thoughts, highest count first, one line each.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;
using UnityEngine.UI;

namespace Parkitect.UI
{
    class ThoughtsController : MonoBehaviour
    {
        [SerializeField] private Text text;

        public void setThoughts(ThoughtsResult result)
        {
            List<KeyValuePair<string,int>> sortedEntries = new List<KeyValuePair<string, int>>(result.thoughtResults);
            // Comparing pair2 to pair1 sorts by count from highest to lowest. Entries with equal
            // counts come out in no set order.
            sortedEntries.Sort((pair1,pair2) => pair2.Value.CompareTo(pair1.Value));
            
            var builder = new StringBuilder();
            // Only the top 15 are shown. For example, counts 30 and 12 would give "30x …" on the
            // first line and "12x …" on the second.
            foreach (var pair in sortedEntries.Take(15))
            {
                builder.Append(string.Format("{0}x {1}\n", pair.Value, pair.Key));   
            }
            text.text = builder.ToString();
        }
    }
}
