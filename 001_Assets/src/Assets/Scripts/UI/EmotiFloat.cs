/*
 * Shows an icon in screen space that tracks a world point. Each frame the icon drifts upward and
 * fades out by unscaled time, and the object destroys itself once alpha drops below zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace  Parkitect.UI
{
	public class EmotiFloat : MonoBehaviour
	{
		public Image icon;

		public Vector3 position;

		private CanvasGroup canvasGroup;

		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			// Replaces any icon assigned in the inspector with the Image on this same object.
			icon = GetComponent<Image>();
		}
		
		private void Start()
		{
			transform.SetParent(UIWorldOverlayController.Instance.transform, false);

			updatePosition();
		}

		private void Update()
		{
			updatePosition();

			// Fading by 1/5 per unscaled second takes about five seconds from full alpha. The
			// world point rises by the same amount, one unit over that time.
			float a = Time.unscaledDeltaTime / 5f;
			canvasGroup.alpha -= a;
			position.y += a;

			if(canvasGroup.alpha < 0)
				Destroy(gameObject);
		}

		private void updatePosition()
		{
			transform.position = Camera.main.WorldToScreenPoint(position);
		}
	}
}
