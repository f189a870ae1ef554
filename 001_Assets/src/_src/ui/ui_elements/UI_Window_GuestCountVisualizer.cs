/*
 * Shows the guest count with thousands separators, for example 12345 as "12,345" under an English
 * culture; the text is set only when a guest count change event arrives.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class GuestCountVisualizer : MonoBehaviour
	{
		private Text guestCountText;

		private void Awake()
		{
			this.guestCountText = base.GetComponent<Text>();
			EventManager.Instance.OnGuestCountChanged += new EventManager.OnGuestCountChangedHandler(this.updateGuestCount);
		}

		private void updateGuestCount(int newGuestCount)
		{
			this.guestCountText.text = newGuestCount.ToString("N0");
		}
	}
}
