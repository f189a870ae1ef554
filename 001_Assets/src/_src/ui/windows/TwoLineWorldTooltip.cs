/*
 * Extends WorldTooltip with a second text field, keeping its placement, animation and controller
 * registration.
 */
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.UI
{
	public class TwoLineWorldTooltip : WorldTooltip
	{
		public UnityEngine.UI.Text secondaryTooltipText;
	}
}
