/*
 * One game-speed button: clicking sets the game speed to speedLevel, and the button turns orange
 * while the current speed matches.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class TimeSpeedControlButton : MonoBehaviour, IPointerClickHandler
	{
		public int speedLevel;
		public Image image;

		private Color selectedColor = new Color(1f, 0.65f, 0);

		void Awake()
		{
			EventManager.Instance.OnTimeSpeedChanged += onGameSpeedChanged;

			if (Time.timeScale == this.speedLevel)
			{
				this.image.color = this.selectedColor;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// With the BuildingChangeHeight key held, the speed-1 button sets a slow speed of 0.2
			// instead.
			if (this.speedLevel == 1 && InputManager.getKey("BuildingChangeHeight"))
			{
				GameController.Instance.setGameSpeed(0.2f);
			}
			else
			{
				GameController.Instance.setGameSpeed(speedLevel);
			}
		}

		private void onGameSpeedChanged(float oldSpeed, float newSpeed)
		{
			// The speed-1 button also highlights for any speed strictly between 0 and 1, such as
			// 0.2.
			if (newSpeed == this.speedLevel || (this.speedLevel == 1 && newSpeed < 1 && newSpeed > 0))
			{
				this.image.color = this.selectedColor;
			}
			else
			{
				this.image.color = Color.white;
			}
		}
	}
}
