/*
 * Displays an error overlay on a form element, keeps it for five seconds, then fades it out and
 * destroys it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class FormValidationMessage : MonoBehaviour
    {
        [SerializeField]
        private RectTransform messagePanel;

        [SerializeField]
        private RectTransform messagePanelBackground;

        [SerializeField]
        private Text text;

        private CanvasGroup canvasGroup;

        private void Awake()
        {
            // The fade needs a CanvasGroup on this same object; it is looked up once here.
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void setMessage(RectTransform formRectTransform, string message)
        {
            RectTransform messageRectTransform = GetComponent<RectTransform>();
            // Parented to the form element, drawn last so it sits on top, and sized to the form's
            // sizeDelta to cover it.
            messageRectTransform.SetParent(formRectTransform, false);
            messageRectTransform.SetAsLastSibling();
            messageRectTransform.sizeDelta = formRectTransform.sizeDelta;
            text.text = message;
            StartCoroutine(animateHide());
        }

        /// <summary>
        /// Waits five real seconds, unaffected by time scale, then fades over about one second and
        /// destroys the object.
        /// </summary>
        private System.Collections.IEnumerator animateHide()
        {
            yield return new WaitForSecondsRealtime(5f);
            float t = 0f;
            while (t < 1f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                canvasGroup.alpha = 1f - t;
                yield return null;
            }
            Destroy(gameObject);
        }
    }
}
