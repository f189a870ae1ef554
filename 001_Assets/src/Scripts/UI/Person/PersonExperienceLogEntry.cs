/*
 * One row in a person's experience log. It shows when the experience happened, counted from the
 * person's park entry, and its description. Hovering shows the tooltip in the world, and clicking
 * pans the camera to the experience's position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class PersonExperienceLogEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		[SerializeField] private Text timestampText;
		[SerializeField] private Text experienceText;

		private PersonExperienceTooltip tooltip;

		public void setPersonExerienceTooltip(PersonExperienceTooltip tooltip)
		{
			this.tooltip = tooltip;
			// Example: entered at 300, experience at 420 gives formatTime(120).
			this.timestampText.text = TextUtility.formatTime(tooltip.experience.timeStamp - tooltip.person.parkEnterTime);
			this.experienceText.text = tooltip.experience.getDescription();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			WorldTooltipController.Instance.setActive(this.tooltip);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// Leaving the row clears whatever world tooltip is active.
			WorldTooltipController.Instance.setActive(null);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			GameController.Instance.cameraController.panTo(this.tooltip.experience.position);
		}

		/// <summary>
		/// These empty handlers make pointer down and up events stop at this row instead of
		/// reaching a handler higher in the hierarchy.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnPointerUp(PointerEventData eventData)
		{
		}
	}
}
