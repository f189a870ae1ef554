/*
 * setThoughtsTarget stores the object and rebuilds at once, and OnEnable rebuilds again whenever
 * the list is shown with a target set. rebuild clears the panel, then walks the guests in the
 * park's order and reads each guest's thoughts newest first. It adds one entry per thought about
 * the target until maxEntries is reached.
 */
using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// Lists the latest thoughts the guests in the park have about one object (a ride, a shop, the park).
    /// </summary>
    public class CollectedThoughtsList : MonoBehaviour
    {
        [SerializeField] private PersonThoughtEntry thoughtEntryGO;
        [SerializeField] private RectTransform contentPanel;
        [SerializeField] private int maxEntries = 30;

        private SerializedMonoBehaviour target;

        public void setThoughtsTarget(SerializedMonoBehaviour target)
        {
            this.target = target;
            rebuild();
        }

        private void OnEnable()
        {
            if (target != null)
                rebuild();
        }

        private void rebuild()
        {
            foreach (Transform child in contentPanel)
                Destroy(child.gameObject);
            int count = 0;
            foreach (Guest guest in GameController.Instance.park.getGuests())
            {
                // The count limit ends each later guest's loop immediately, so with maxEntries 30
                // the first guests in the park's order can fill the whole list.
                for (int i = guest.thoughts.Count - 1; i >= 0 && count < maxEntries; i--)
                {
                    Thought thought = guest.thoughts[i];
                    // Compared by reference, so only thoughts about this exact object are listed.
                    if (thought.thinkingAbout != target)
                        continue;
                    PersonThoughtEntry entry = Instantiate(thoughtEntryGO);
                    entry.setThought(thought);
                    entry.GetComponent<RectTransform>().SetParent(contentPanel, false);
                    count++;
                }
            }
        }
    }
}
