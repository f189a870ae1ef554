/*
 * Money popup that follows a world point or a fixed screen point and then floats away. Its state
 * lives in a MoneyLabelMerger.MoneyLabel struct, and the properties read and write that stored
 * struct. Callers set the struct and then call floatAwayFast or floatAwaySlow. Each shows the
 * coloured amount and runs a coroutine that moves the label 10 pixels up for zero or more and down
 * for a loss, fades it and destroys it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace  Parkitect.UI
{
    public class MoneyLabel : MonoBehaviour
    {
        [SerializeField] private Text moneyText;
        [SerializeField] private Text additionalText;
        [SerializeField] private Color positiveColor;
        [SerializeField] private Color negativeColor;

        /// <summary>
        /// Assigning this replaces the whole struct, including the defaults written in Awake.
        /// </summary>
        public MoneyLabelMerger.MoneyLabel label;

        private Vector3 screenOffsetTarget = Vector3.up * 10;

        private CanvasGroup canvasGroup;

        public bool useWorldPosition
        {
            get { return label.useWorldPosition; }
            set { label.useWorldPosition = value; }
        }

        public Vector3 screenOffset
        {
            get { return label.screenOffset; }
            set { label.screenOffset = value; }
        }

        public Vector3 worldPosition
        {
            get { return label.worldPosition; }
            set { label.worldPosition = value; }
        }

        public Vector3 screenPosition
        {
            get { return label.screenPosition; }
            set { label.screenPosition = value; }
        }

        public float money
        {
            get { return label.money; }
            set { label.money = value; }
        }

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            // The label stays hidden until setMoney or a floatAway call activates it.
            gameObject.SetActive(false);
            additionalText.gameObject.SetActive(false);
            useWorldPosition = true;
            screenOffset = Vector3.zero;
        }

        private void Start()
        {
            // The overlay controller's transform becomes the parent, and false keeps the local
            // values, so the label lives in that overlay's screen space.
            transform.SetParent(UIWorldOverlayController.Instance.transform, false);

            updatePosition();
        }

        private void Update()
        {
            updatePosition();
        }

        public void floatAwayFast()
        {
            updateMoneyColor();
            // The object is activated before StartCoroutine, because a coroutine cannot be started
            // on an inactive GameObject.
            gameObject.SetActive(true);

            // Stopping first lets a repeated call restart the animation instead of running two at
            // once.
            StopAllCoroutines();
            StartCoroutine(animateFast());
        }

        public void floatAwaySlow()
        {
            updateMoneyColor();
            gameObject.SetActive(true);

            StopAllCoroutines();
            StartCoroutine(animateSlow());
        }

        private IEnumerator animateFast()
        {
            Vector3 startScreenOffset = screenOffset;
            // Mathf.Sign returns 1 for zero, so only negative amounts move downward.
            Vector3 targetScreenOffset = startScreenOffset + screenOffsetTarget * Mathf.Sign(money);

            float t = 0;
            while (t < 1)
            {
                // Unscaled time keeps the animation running when the game's time scale changes. At
                // 2 per second, the move and fade take half a second together.
                t += Time.unscaledDeltaTime * 2;

                screenOffset = Vector3.Lerp(startScreenOffset, targetScreenOffset, Mathfx.Sinerp(0, 1, t));
                canvasGroup.alpha = 1f - t;

                yield return null;
            }

            Destroy(gameObject);
        }

        private IEnumerator animateSlow()
        {
            Vector3 startScreenOffset = screenOffset;
            Vector3 targetScreenOffset = startScreenOffset + screenOffsetTarget * Mathf.Sign(money);

            float t = 0;
            while (t < 1)
            {
                // Moving at 5 per second takes 0.2 seconds. The label then holds for one second
                // and fades at 8 per second, about 0.125 seconds.
                t += Time.unscaledDeltaTime * 5;

                screenOffset = Vector3.Lerp(startScreenOffset, targetScreenOffset, Mathfx.Sinerp(0, 1, t));

                yield return null;
            }

            yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(1f));

            t = 0;
            while (t < 1)
            {
                t += Time.unscaledDeltaTime * 8;

                canvasGroup.alpha = 1f - t;

                yield return null;
            }

            Destroy(gameObject);
        }

        private void updatePosition()
        {
            if (useWorldPosition)
            {
                // The world point is projected every frame so the label follows camera movement.
                // The offset is added in pixels.
                transform.position = Camera.main.WorldToScreenPoint(worldPosition) + screenOffset;
            }
            else
            {
                transform.position = screenPosition + screenOffset;
            }
        }

        public void setMoney(float money)
        {
            gameObject.SetActive(true);
            this.money = money;
            updateMoneyColor();
            // Positioned right away so the label does not appear for a frame at a stale spot.
            updatePosition();
        }

        public void updateMoneyColor()
        {
            // Zero counts as positive and gets positiveColor.
            if (money < 0)
            {
                moneyText.color = negativeColor;
            }
            else
            {
                moneyText.color = positiveColor;
            }

            moneyText.text = TextUtility.formatMoney(money);
        }

        public void setAdditionalText(string text)
        {
            // Null or empty text hides the extra line instead of showing an empty one.
            if (string.IsNullOrEmpty(text))
            {
                additionalText.gameObject.SetActive(false);
            }
            else
            {
                additionalText.gameObject.SetActive(true);
                additionalText.text = text;
            }
        }
    }
}
