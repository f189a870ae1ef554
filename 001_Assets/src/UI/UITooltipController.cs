/*
 * Drives one shared tooltip that fades in near the mouse and out again. showTooltip sets the text
 * and, unless a show is already running, cancels any hide and starts animateShow; hideTooltip
 * cancels a running show or keep-open wait and starts animateHide. isShowing and isHiding keep a
 * repeated call from restarting its own animation, and isActive marks the tooltip as visible,
 * which skips the appear delay and gates the mouse-following Update.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class UITooltipController : MonoBehaviour
    {
        private const float delayAppear = .5f;
        private const float delayKeepOpen = 4f;
        private const float delayDisappear = .15f;

        public static UITooltipController Instance;

        private Text tooltipText;
        private CanvasGroup canvasGroup;

        private bool isActive;

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UITooltipController instance!");
            }

            Instance = this;
            tooltipText = GetComponentInChildren<Text>();
            canvasGroup = GetComponent<CanvasGroup>();
            rectTransform = transform.GetChild(0).GetComponent<RectTransform>();

            // Hidden from the start; only showTooltip activates the object again.
            gameObject.SetActive(false);
            canvasGroup.alpha = 0f;
        }

        private RectTransform rectTransform;

        void Update()
        {
            if (!isActive)
            {
                return;
            }

            //move ot mouse position but accounting every size of the tooltip
            Vector2 pos = Input.mousePosition + (new Vector3(15,-15,0) - transform.position); //snap to mouse
            Vector3[] v = new Vector3[4];
            rectTransform.GetWorldCorners(v);
            // v holds the panel's corners as bottom-left, top-left, top-right, bottom-right. Each
            // check tests an edge after moving by pos and trims pos so that edge lands on the
            // screen border, e.g. a left edge ending at -20 gives pos.x = -v[1].x, putting it at
            // 0.
            if (v[1].x + pos.x < 0)
            {
                pos.x = 0-v[1].x;
            }
            if (v[3].y + pos.y < 0)
            {
                pos.y = 0-v[3].y;
            }
            if (v[3].x + pos.x > Screen.width)
            {
                pos.x = Screen.width-v[3].x;
            }
            if (v[1].y + pos.y > Screen.height)
            {
                pos.y = Screen.height-v[1].y;
            }
            transform.position += new Vector3(pos.x,pos.y);
        }

        public void showTooltip(UITooltip tooltip)
        {
            showTooltip(I18N.GetString(tooltip.text));
        }

        public void showTooltip(string text, bool instantly = false)
        {
            // Null or empty text changes nothing, neither showing nor hiding the tooltip.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            tooltipText.text = text;

            if (!isShowing)
            {
                isHiding = false;
                StopAllCoroutines();
                gameObject.SetActive(true);
                StartCoroutine(animateShow(instantly));
            }
        }

        public void hideTooltip()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (!isHiding)
            {
                isShowing = false;
                StopAllCoroutines();
                StartCoroutine(animateHide());
            }
        }

        private bool isHiding;
        private bool isShowing;
        private IEnumerator animateShow(bool instantly)
        {
            isShowing = true;

            // The delay applies only when the tooltip isn't already visible, so moving between
            // elements or interrupting a fade-out shows the new text without waiting.
            if (!isActive && !instantly)
            {
                yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(delayAppear));
            }

            isActive = true;
            float t = 0;
            while (t < 1f)
            {
                // t grows by twice the unscaled frame time, so the fade lasts about half a second,
                // and lerping from the current alpha eases it out.
                t += Time.unscaledDeltaTime * 2;
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, t);
                yield return null;
            }
            canvasGroup.alpha = 1f;

            isShowing = false;
            yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(delayKeepOpen));

            // After delayKeepOpen seconds fully shown, the tooltip hides itself even if the
            // pointer stays.
            hideTooltip();
        }

        private IEnumerator animateHide()
        {
            isHiding = true;

            yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(delayDisappear));
            float t = 0;
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime * 3;
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, t);
                yield return null;
            }
            canvasGroup.alpha = 0f;
            isActive = false;
            gameObject.SetActive(isActive);

            isHiding = false;
        }
    }
}
