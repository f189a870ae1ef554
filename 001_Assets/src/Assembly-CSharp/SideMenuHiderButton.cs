/*
 * Toggles the side menu's hidden flag in Settings. It rotates this button to 180 degrees when the
 * menu is hidden and to 0 when shown, and hides or shows each UIMenuButton under the side menu in
 * turn, 0.03 unscaled seconds apart. Start applies a saved hidden state to the buttons instantly,
 * while the button's rotation still animates.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class SideMenuHiderButton : MonoBehaviour
	{
		public Transform sideMenu;

		private UIMenuButton[] menuButtons;

		private RectTransform rectTransform;

		void Awake()
		{
			this.rectTransform = this.GetComponent<RectTransform>();
			this.menuButtons = this.sideMenu.GetComponentsInChildren<UIMenuButton>();
		}

		private void Start()
		{
			if (Settings.Instance.sideMenuIsHidden)
			{
				foreach (UIMenuButton button in this.menuButtons)
				{
					button.hideInstantly();
				}

				this.StartCoroutine(this.animateRotation(180));
			}
		}

		public void onClick()
		{
			// Clicks do nothing while the side menu object is inactive, and the setting is left
			// unchanged.
			if (!this.sideMenu.gameObject.activeSelf)
			{
				return;
			}

			Settings.Instance.sideMenuIsHidden = !Settings.Instance.sideMenuIsHidden;

			// Stops both an earlier rotation and an unfinished staggered sequence before new ones
			// start.
			this.StopAllCoroutines();

			if (Settings.Instance.sideMenuIsHidden)
			{
				this.StartCoroutine(this.animateRotation(180));
			}
			else
			{
				this.StartCoroutine(this.animateRotation(0));
			}

			StartCoroutine(staggeredShowHide());
		}

		private IEnumerator staggeredShowHide()
		{
			foreach (UIMenuButton menuButton in this.menuButtons)
			{
				// The flag is read on every step and has been flipped before the loop starts, so
				// all buttons move the same way.
				if (Settings.Instance.sideMenuIsHidden)
				{
					menuButton.hide();
				}
				else
				{
					menuButton.show();
				}

				yield return this.StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.03f));
			}
		}

		private IEnumerator animateRotation(float angle)
		{
			Vector3 rotation = this.rectTransform.localEulerAngles;

			// DeltaAngle handles wrap-around, so 359 and 0 count as 1 degree apart. The lerp eases
			// in until the gap is under 0.01 degrees, and then the angle snaps to the exact value.
			while (Mathf.Abs(Mathf.DeltaAngle(rotation.z, angle)) > 0.01f)
			{
				rotation.z = Mathf.Lerp(rotation.z, angle, Time.unscaledDeltaTime*5);

				this.rectTransform.localEulerAngles = rotation;

				yield return null;
			}

			rotation.z = angle;
			this.rectTransform.localEulerAngles = rotation;
		}
	}
}
