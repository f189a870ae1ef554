/*
 * Holds a tab panel's tag and title; whenever the panel starts or is enabled, the translated title
 * becomes the subtitle of the enclosing UIWindowFrame, so the subtitle follows whichever panel
 * UITabGroup activates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Parkitect.UI
{
    public class UITabSettings : MonoBehaviour, IExtractString
    {
        /// <summary>
        /// Loads values saved under the old field name "tag".
        /// </summary>
        [FormerlySerializedAs("tag")]
        public string tabTag;

        public string title;

        void Start()
        {
            setWindowTitle();
        }

        void OnEnable()
        {
            setWindowTitle();
        }

        private void setWindowTitle()
        {
            UIWindowFrame windowFrame = GetComponentInParent<UIWindowFrame>();
            if (windowFrame != null)
            {
                windowFrame.setSubtitle(I18N.GetString(title));
            }
        }

        public IEnumerable<string> extractString()
        {
            yield return title;
        }
    }
}
