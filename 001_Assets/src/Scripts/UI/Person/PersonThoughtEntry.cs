/*
 * One row in a person's thought list, showing the text and an emotion icon. Clicking pans the
 * camera to where the thought arose.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class PersonThoughtEntry : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private Text thoughtText;
		
		[SerializeField] private Image emotionIcon;

		private Thought thought;

		public void setThought(Thought thought)
		{
			this.thought = thought;

			this.thoughtText.text = thought.text;
			// The emotion enum's integer value indexes the icon array.
			this.emotionIcon.sprite = ScriptableSingleton<UIAssetManager>.Instance.thoughtEmotionIcons[(int) thought.emotion];
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			GameController.Instance.cameraController.panTo(this.thought.location);
		}

		/// <summary>
		/// These empty handlers make pointer down and up events stop at this row instead of a
		/// parent handler.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnPointerUp(PointerEventData eventData)
		{
		}
	}
}
