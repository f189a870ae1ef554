/*
 * Shows one collected thought with how often it occurred, for example a count of 3 with its text,
 * through the localized "{0}x" pattern.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CollectedThoughtsEntry : UnityEngine.MonoBehaviour
    {
        [SerializeField]
        private Text text;

        public void setData(string thoughtText, int count)
        {
            text.text = I18N.GetString("{0}x \"{1}\"", count, thoughtText);
        }
    }
}
