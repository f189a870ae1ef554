/*
 * A stats block with a header, a divider line and body text; a null title hides both the header
 * and the line.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkStatsPanel : MonoBehaviour
    {
        [SerializeField] private Text header;
        [SerializeField] private Text content;
        [SerializeField] private RectTransform line;

        public string title
        {
            get { return header.text; }
            set
            {
                // The divider shows only with a header, so an untitled panel has neither.
                line.gameObject.SetActive(value != null);
                header.gameObject.SetActive(value != null);
                header.text = value;
            }
        }
            
        public string text
        {
            get { return content.text; }
            set{ content.text = value; }
        }
        
    }
}
