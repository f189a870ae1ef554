/*
 * Caches the handle's RectTransform in Awake so the slider can reposition it directly.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UIBankingAngleSliderHandle : MonoBehaviour
	{
		public RectTransform rectTransform
		{
			get;
			private set;
		}

		public UIBankingAngleSliderHandle()
		{
		}

		private void Awake()
		{
			this.rectTransform = base.GetComponent<RectTransform>();
		}
	}
}
