/*
 * Shows a popup bubble that asks the user to confirm an action. launch instantiates the prefab,
 * subscribes the handler and can place the bubble beside a RectTransform. Awake moves it under the
 * window controller and registers close with EscapeHierarchy. confirm raises OnConfirmed and then
 * closes. close raises OnClosed and plays a shrink animation that destroys the object.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ConfirmationBubble : MonoBehaviour
    {
        public delegate void OnClosedHandler();

        public delegate void OnConfirmedHandler();

        public RectTransform arrow;

        public bool closeWhenFocusIsLost = true;

        public RectTransform rectTransform { get; private set; }

        public event OnConfirmedHandler OnConfirmed;

        public event OnClosedHandler OnClosed;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Parenting with worldPositionStays false keeps the prefab's local layout. Moving it
            // to last sibling draws it above the other windows.
            rectTransform.SetParent(UIWindowsController.Instance.transform, false);
            rectTransform.SetAsLastSibling();
            // Escape closes the bubble; close removes this entry again.
            EscapeHierarchy.Instance.push(close);
        }

        private void Start()
        {
            StartCoroutine(animateOpen());
        }

        private void Update()
        {
            if (!closeWhenFocusIsLost)
            {
                return;
            }
            // Checks only on the frame a left or right button goes down.
            if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1))
            {
                return;
            }
            if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition))
            {
                close();
            }
        }

        public void close()
        {
            EscapeHierarchy.Instance.remove(close);
            // Stopping the open animation lets the close start from whatever scale it has reached.
            StopAllCoroutines();
            StartCoroutine(animateClose());
            if (OnClosed != null)
            {
                OnClosed();
            }
        }

        public void confirm()
        {
            if (OnConfirmed != null)
            {
                OnConfirmed();
            }
            close();
        }

        private System.Collections.IEnumerator animateOpen()
        {
            Vector3 scale = rectTransform.localScale;
            float t = 0f;
            while (t < 1f)
            {
                // The open takes about a sixth of a second of unscaled time, eased with
                // Mathfx.Berp on the y scale only.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 6f);
                scale.y = Mathfx.Berp(0f, 1f, t);
                rectTransform.localScale = scale;
                yield return null;
            }
            // Resets all axes, so the bubble ends at scale one whatever x and z were.
            rectTransform.localScale = Vector3.one;
        }

        private System.Collections.IEnumerator animateClose()
        {
            Vector3 scale = rectTransform.localScale;
            float t = 0f;
            while (t < 1f)
            {
                // Shrinks in about a twentieth of a second before the object is destroyed.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 20f);
                scale.y = 1f - t;
                rectTransform.localScale = scale;
                yield return null;
            }
            Destroy(gameObject);
        }

        public void positionTo(RectTransform positionedToTransform)
        {
            Vector3[] worldCorners = new Vector3[4];
            positionedToTransform.GetWorldCorners(worldCorners);
            // The target's centre, with an offset of half its width, so the bubble starts from the
            // target's right edge.
            Vector3 middle = worldCorners[0] + (worldCorners[2] - worldCorners[0]) / 2f;
            float width = worldCorners[2].x - worldCorners[0].x;
            positionTo(middle, Vector3.right * width / 2f);
        }

        public void positionTo(Vector3 position)
        {
            positionTo(position, Vector3.right * 20f);
        }

        public void positionTo(Vector3 position, Vector3 offset)
        {
            // Half the bubble's width plus the arrow's width, so the bubble's centre sits far
            // enough out for the arrow to fit between. A 200-wide bubble with a 20-wide arrow
            // gives 120.
            float attachingDistance = rectTransform.rect.width / 2f + arrow.rect.width;

            Vector3 pos = position + offset;
            pos.x += attachingDistance;
            rectTransform.position = pos;
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            // If the right edge passes the screen width, the bubble moves to the target's left
            // side. The arrow is mirrored via its y scale and anchored to the bubble's right edge
            // at x = 5.
            if (corners[2].x > Screen.width)
            {
                pos = position - offset;
                pos.x -= attachingDistance;
                rectTransform.position = pos;
                Vector3 scale = arrow.localScale;
                scale.y = -1f;
                arrow.localScale = scale;

                Vector2 anchorMin = arrow.anchorMin;
                anchorMin.x = 1f;
                arrow.anchorMin = anchorMin;
                arrow.anchorMax = anchorMin;

                Vector2 anchoredPos = arrow.anchoredPosition;
                anchoredPos.x = 5f;
                arrow.anchoredPosition = anchoredPos;
            }

            // A last clamp keeps the bubble inside the screen after either placement.
            rectTransform.ClampToScreenBounds();
        }

        /// <summary>
        /// Creates the bubble without positioning it; the overload below also places it beside a
        /// RectTransform.
        /// </summary>
        public static ConfirmationBubble launch(OnConfirmedHandler onConfirmedHandler)
        {
            ConfirmationBubble confirmationBubble = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.confirmationBubbleGO);
            confirmationBubble.OnConfirmed += onConfirmedHandler;
            return confirmationBubble;
        }

        public static ConfirmationBubble launch(RectTransform attachedTo, OnConfirmedHandler onConfirmedHandler)
        {
            ConfirmationBubble confirmationBubble = launch(onConfirmedHandler);
            confirmationBubble.positionTo(attachedTo);
            return confirmationBubble;
        }
    }
}
