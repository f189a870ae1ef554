/*
 * Toggle button for one theme filter: Awake caches the Toggle and tooltip on the same object, and
 * setTheme, which must come after Awake, shows the theme's sprite and localized name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ThemeFilterToggle : MonoBehaviour
	{
		[SerializeField] private Image image;

		public Toggle toggle { get; private set; }
		public ThemeContainer theme { get; private set; }

		private UITooltip tooltip;

		private void Awake()
		{
			toggle = GetComponent<Toggle>();
			tooltip = GetComponent<UITooltip>();
		}
		
		public void setTheme(ThemeContainer theme)
		{
			this.theme = theme;
			image.sprite = theme.sprite;
			tooltip.text = I18N.GetString(theme.displayName);
		}
	}
}
