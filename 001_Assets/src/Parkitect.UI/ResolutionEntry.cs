/*
 * One row of the resolution list: it shows width x height, starts selected when it matches the
 * current screen size, and raises OnSelected only when its toggle turns on, never when it turns
 * off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ResolutionEntry : MonoBehaviour
	{
		public Resolution resolution { get; private set; }

		public Text resolutionText;
		public Toggle toggle;

		public void setResolution(Resolution resolution)
		{
			this.resolution = resolution;
			
			// E.g. "1920x1080".
			resolutionText.text = resolution.width + "x" + resolution.height;

			if (resolution.width == Screen.width && resolution.height == Screen.height)
				toggle.isOn = true;
		}

		public void onSelectionChanged(bool enabled)
		{
			if(enabled && OnSelected != null)
				OnSelected(this);
		}

		public delegate void OnSelectedHandler(ResolutionEntry resolutionEntry);
		public event OnSelectedHandler OnSelected;
	}
}
