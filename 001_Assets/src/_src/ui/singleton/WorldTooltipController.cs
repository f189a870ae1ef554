/*
 * Tracks every live WorldTooltip, restacks them each frame by depth, and shows at most one
 * collapsible tooltip at a time: the one whose anchor is nearest the mouse on screen, within 20
 * pixels. Tooltips register themselves, and the instance is created on first access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
	public class WorldTooltipController : MonoBehaviour
	{
		private static WorldTooltipController __instance;

		private const float maxMouseDistToTooltip = 20f;

		private List<WorldTooltip> worldTooltips = new List<WorldTooltip>();

		private List<WorldTooltip> worldTooltipsCollapsible = new List<WorldTooltip>();

		private WorldTooltip activeTooltip;

		public static WorldTooltipController Instance
		{
			get
			{
				if (WorldTooltipController.__instance == null)
				{
					GameObject gameObject = new GameObject("WorldTooltipController");
					WorldTooltipController.__instance = gameObject.AddComponent<WorldTooltipController>();
				}
				return WorldTooltipController.__instance;
			}
		}

		public void add(WorldTooltip worldTooltip)
		{
			// Duplicates are ignored, so registering twice keeps one entry.
			if (this.worldTooltips.Contains(worldTooltip))
			{
				return;
			}
			this.worldTooltips.Add(worldTooltip);
		}

		public void remove(WorldTooltip worldTooltip)
		{
			this.worldTooltips.Remove(worldTooltip);
			// Removal takes the tooltip out of both lists.
			this.removeCollapsible(worldTooltip);
		}

		public void addCollapsible(WorldTooltip worldTooltip)
		{
			if (this.worldTooltipsCollapsible.Contains(worldTooltip))
			{
				return;
			}
			this.worldTooltipsCollapsible.Add(worldTooltip);
		}

		public void removeCollapsible(WorldTooltip worldTooltip)
		{
			this.worldTooltipsCollapsible.Remove(worldTooltip);
		}

		public void setActive(WorldTooltip worldTooltip)
		{
			if (this.activeTooltip != null)
			{
				this.activeTooltip.hide();
			}
			this.activeTooltip = worldTooltip;
			if (this.activeTooltip != null)
			{
				this.activeTooltip.show();
			}
		}

		private void Update()
		{
			this.sortTooltips();
			// While the pointer is over UI, hover selection is skipped and the current active
			// tooltip stays.
			if (UIUtility.isMouseOverUIElement())
			{
				return;
			}
			WorldTooltip worldTooltip = null;
			float closestDistance = float.MaxValue;
			foreach (WorldTooltip current in this.worldTooltipsCollapsible)
			{
				float sqrMagnitude = ((Vector2)Camera.main.WorldToScreenPoint(current.worldPosition) - (Vector2)Input.mousePosition).sqrMagnitude;
				// Squared distances are compared with 400, which is 20 pixels squared. Anchors 10
				// and 15 pixels away give 100 and 225, so the first wins; one 25 pixels away gives
				// 625 and is ignored.
				if (sqrMagnitude < closestDistance && sqrMagnitude < 400f)
				{
					worldTooltip = current;
					closestDistance = sqrMagnitude;
				}
			}
			// When nothing is near, or a different tooltip is nearer, the current one is hidden
			// first, and the next block then shows the new one.
			if (this.activeTooltip != null && worldTooltip != this.activeTooltip)
			{
				this.setActive(null);
			}
			if (worldTooltip != null && worldTooltip != this.activeTooltip)
			{
				this.setActive(worldTooltip);
			}
		}

		private void sortTooltips()
		{
			// Ascending depth puts the farthest tooltip at sibling index 0, so nearer ones render
			// above it.
			this.worldTooltips.Sort((WorldTooltip x, WorldTooltip y) => x.depth.CompareTo(y.depth));
			for (int i = 0; i < this.worldTooltips.Count; i++)
			{
				this.worldTooltips[i].transform.SetSiblingIndex(i);
			}
		}
	}
}
