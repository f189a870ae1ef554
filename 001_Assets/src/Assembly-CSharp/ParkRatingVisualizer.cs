/*
 * Shows the park's overall rating as an image fill coloured from a gradient, with a tooltip placed
 * on an arc around it while the pointer hovers. Start sets the fill once; park-start and
 * rating-change events restart animateUpdateRating. That coroutine recalculates the ratings, then
 * eases the fill, the colour and, while the tooltip is active, the tooltip's position and values
 * toward the new rating.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ParkRatingVisualizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public ParkRatingTooltip parkRatingTooltip;
		
		public float tooltipLocationRadius = 180;
		public float minTooltipAngle = 26;
		public float maxTooltipAngle = 78f;

		public float tooltipArrowLength = 25f;

		public Gradient ratingLevelGradient;

		private Image image;

		private RectTransform rectTransform;

		void Awake()
		{
			this.image = this.GetComponent<Image>();
			this.rectTransform = this.GetComponent<RectTransform>();
			
			EventManager.Instance.OnStartPlayingPark += updateRating;
			EventManager.Instance.OnParkRatingChanged += updateRating;
		}

		private void Start()
		{
			this.image.fillAmount = GameController.Instance.park.parkInfo.getOverallRating();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.parkRatingTooltip.show();

			updateTooltip(GameController.Instance.park.parkInfo.getOverallRating(), 1f);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.parkRatingTooltip.hide();
		}

		private void updateRating()
		{
			// Starting the coroutine by name lets StopCoroutine end an animation already running,
			// so each event restarts from the current fill.
			this.StopCoroutine("animateUpdateRating");
			this.StartCoroutine("animateUpdateRating");
		}

		private IEnumerator animateUpdateRating()
		{
			GameController.Instance.park.parkInfo.triggerRecalculateCurrentRatings();

			float overallRating = GameController.Instance.park.parkInfo.getOverallRating();

			float t = 0;
			float lerpedOverallRating = this.image.fillAmount;
			while (t < 1)
			{
				// t grows by one tenth per unscaled second, so the loop runs about ten seconds.
				// Lerping from the already-lerped value with a rising t approaches the target
				// faster than a linear blend.
				t += Time.unscaledDeltaTime / 10;

				lerpedOverallRating = Mathf.Lerp(lerpedOverallRating, overallRating, t);

				if (parkRatingTooltip.getIsActive())
				{
					updateTooltip(lerpedOverallRating, t);
				}

				image.color = ratingLevelGradient.Evaluate(lerpedOverallRating);
				image.fillAmount = lerpedOverallRating;

				yield return null;
			}
		}

		private void updateTooltip(float overallRating, float t)
		{
			parkRatingTooltip.transform.position = this.getTooltipLocation(overallRating);

			parkRatingTooltip.overallRatingBar.value = overallRating;
			// For example, 0.8234 is displayed as "82.34%".
			parkRatingTooltip.overallRatingValueText.text = (overallRating*100).ToString("F2") + "%";

			parkRatingTooltip.updateRatings(t);
		}

		private Vector3 getTooltipLocation(float rating)
		{
			// Maps a rating from 0 to 1 onto 0 to 90 degrees. A rating of 0.5 gives 45 degrees,
			// while 0.1 gives 9 degrees, which is clamped up to 26.
			float angle = rating*Mathf.PI/2 * Mathf.Rad2Deg;
			angle = Mathf.Clamp(angle, this.minTooltipAngle, this.maxTooltipAngle);
			angle = angle * Mathf.Deg2Rad;

			Vector3 loc = new Vector3(this.tooltipLocationRadius * Mathf.Cos(angle),
										this.tooltipLocationRadius * Mathf.Sin(angle), 0);

			// Converts the local arc point into world space, because the tooltip's position is set
			// in world space.
			return this.transform.TransformPoint(loc);
		}

		private Vector3 getPointToLocation(float rating)
		{
			float angle = rating * Mathf.PI / 2;

			Vector3 loc = new Vector3(this.rectTransform.sizeDelta.x * Mathf.Cos(angle),
										this.rectTransform.sizeDelta.x * Mathf.Sin(angle), 0);

			loc = this.transform.TransformPoint(loc);

			Vector3 dirOriented = (loc - this.parkRatingTooltip.transform.position).normalized;

			return this.parkRatingTooltip.transform.position + dirOriented*tooltipArrowLength;
		}
	}
}
