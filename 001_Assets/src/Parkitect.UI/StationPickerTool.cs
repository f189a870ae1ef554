/*
 * Lets the player click a ride to choose one of its stations. On a left click, tick finds the
 * attraction under the mouse and resolves it to a StationController. It then notifies
 * OnStationPicked subscribers and asks the GameController to remove this tool. The picking cursor
 * is set while the tool is enabled.
 */
using UnityEngine;

namespace Parkitect.UI
{
	internal class StationPickerTool : AbstractMouseTool
	{
		public delegate void OnStationPickedHandler(StationController pickedStation);

		public StationPickerTool()
		{
		}

		public event StationPickerTool.OnStationPickedHandler OnStationPicked;

		public void tick()
		{
			if (Input.GetMouseButtonDown(0))
			{
				Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse();
				if (objectBelowMouse.hitObject != null)
				{
					Attraction componentInParent = objectBelowMouse.hitObject.GetComponentInParent<Attraction>();
					if (componentInParent != null)
					{
						StationController stationController = null;
						if (componentInParent is FlatRide)
						{
							// Flat rides always use their first station controller, so
							// getStationControllers must return at least one entry.
							stationController = componentInParent.getStationControllers()[0];
						}
						else if (componentInParent is TrackedRide)
						{
							// For tracked rides, the Station part under the cursor decides the
							// station. Clicking a part with no Station parent picks nothing, and
							// the tool stays active.
							Station station = objectBelowMouse.hitObject.GetComponentInParent<Station>();
							if (station != null)
							{
								stationController = station.stationController;
							}
						}
						if (stationController != null)
						{
							// Copied to a local before the null check, so a subscriber leaving
							// between the check and the call cannot cause a null invoke.
							StationPickerTool.OnStationPickedHandler onStationPicked = this.OnStationPicked;
							if (onStationPicked != null)
							{
								onStationPicked(stationController);
							}
							// The tool removes itself only after a successful pick. Clicks that
							// resolve to no station leave it running.
							GameController.Instance.removeMouseTool(this);
						}
					}
				}
			}
		}

		public override bool canEscapeMouseTool()
		{
			return true;
		}

		public override GameController.GameFeature getDisallowedFeatures()
		{
			return GameController.GameFeature.Picking;
		}

		public override void onMouseToolDisable()
		{
			base.onMouseToolDisable();
			// The cursor is reset only if it is still the picking cursor, so a cursor set by
			// someone else in the meantime is left alone.
			if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING)
			{
				ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
			}
		}

		public override void onMouseToolEnable()
		{
			base.onMouseToolEnable();
			ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
		}
	}
}
