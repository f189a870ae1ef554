/*
 * Screen-space marker that follows a world object and draws an expanding, fading ring around it.
 * Start parents it under the world overlay and plays a scale-in animation, and each LateUpdate
 * projects the target's position through the main camera and advances the ring pulse. Kill
 * replaces any running animation with a shrink-out and destroys the object when that ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class InfoPip : MonoBehaviour
    {
        public RectTransform ring;
        
        [System.NonSerialized]
        public Vector3 worldOffset = Vector3.up;

        [System.NonSerialized]
        public Transform target;
        [System.NonSerialized]
        public Vector3 targetLocalOffset;

        private float pulse;
        private Image ringImage;
        
        private void Awake()
        {
            // Cached in Awake, which runs before Start and LateUpdate, so the pulse code never
            // reads it unset.
            ringImage = ring.GetComponent<Image>();
        }

        private void Start()
        {
            // target must already be assigned here, since animateSpawn reads its position on its
            // first step.
            StartCoroutine(animateSpawn());

            transform.SetParent(UIWorldOverlayController.Instance.transform, false);
        }

        private void LateUpdate()
        {
            if (target == null)
                return;
            
            transform.position = getCurrentPosition();

            // Unscaled time keeps the pulse independent of Time.timeScale; at half a unit per
            // second one cycle lasts two seconds. After one second pulse is 0.5, so the ring is at
            // half alpha and extends 2 units on each side.
            pulse += Time.unscaledDeltaTime * .5f;

            Color color = ringImage.color;
            color.a = 1f - pulse;
            ringImage.color = color;
            
            Vector2 pulseRadius = new Vector2(pulse * 4f, pulse * 4f);
            ring.offsetMin = -pulseRadius;
            ring.offsetMax = pulseRadius;

            if (pulse > 1f)
                pulse = 0;
        }

        private Vector3 getCurrentPosition()
        {
            // TransformVector applies the target's rotation and scale to the local offset but not
            // its position; the sine term adds a bob of 0.1 units up and down.
            return Camera.main.WorldToScreenPoint(target.position + target.TransformVector(targetLocalOffset) + worldOffset + Vector3.up * Mathf.Sin(Time.unscaledTime) * .1f);
        }

        private IEnumerator animateSpawn()
        {
            var targetScale = transform.localScale;
            transform.localScale = Vector3.zero;
            transform.position = Camera.main.WorldToScreenPoint(target.position);
        
            float t = 0;
            while (t < 1f)
            {
                // Adding half the frame time makes the spawn last about two seconds; lerping from
                // the current position with a growing t eases the pip into place.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 2f);
                transform.position = Vector3.Lerp(transform.position, getCurrentPosition(), t);
                transform.localScale = Mathfx.Berp(transform.localScale, targetScale, t);
                yield return null;
            }
            transform.localScale = targetScale;
        }

        public void Kill()
        {
            // Stopping the spawn coroutine first keeps it from growing the scale while the kill
            // animation shrinks it.
            StopAllCoroutines();
            StartCoroutine(animateKill());
        }

        private IEnumerator animateKill()
        {
            float t = 0;
            while (t < 1f)
            {
                // Full frame time per step makes the shrink take about one second; the target
                // check lets the pip finish even if its target was destroyed meanwhile.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                if(target != null)
                    transform.position = Vector3.Lerp(transform.position, Camera.main.WorldToScreenPoint(target.position), t);
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, t);
                yield return null;
            }
        
            Destroy(gameObject);
        }

        private void OnBecameVisible()
        {
            // Disabling the component stops LateUpdate while off screen, so no projection or pulse
            // work is done then.
            enabled = true;
        }

        private void OnBecameInvisible()
        {
            enabled = false;
        }
    }
}
