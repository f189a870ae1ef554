/*
 * Scenario editor tool for painting land ownership. OnEnable creates a terrain selection tool and
 * a highlight that draws all for-sale patches in a translucent blue copy of the material, and
 * OnDisable destroys both. Each selected rectangle sets its patches to the state chosen by the
 * three toggles with mouse button 0, or to NONE with any other button. Patches under spawns, park
 * entrances or deliveries buildings are skipped. The highlight is updated patch by patch and
 * rendered once per selection.
 */
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
	using UnityEngine;
	using UnityEngine.UI;

	public class ScenarioLandTools : MonoBehaviour
	{
		[SerializeField]
		private TerrainSelectionTool selectionToolGO;

		[SerializeField]
		private Material highlightMaterial;

		[SerializeField]
		private Toggle noneToggle;

		[SerializeField]
		private Toggle forSaleToggle;

		[SerializeField]
		private Toggle ownedToggle;

		private Material highlightMaterialInstance;

		private TerrainAreaHighlight availableLandHighlight;

		private TerrainSelectionTool selectionTool;

		private LandPatch.OwnershipState applyOwnerShipState = LandPatch.OwnershipState.OWNED;

		private void OnEnable()
		{
			this.ownedToggle.isOn = true;

			// Instantiating gives a material copy, so setting the colour does not change the
			// assigned material asset.
			this.highlightMaterialInstance = Instantiate(highlightMaterial);
			this.highlightMaterialInstance.color = new Color(0.2f, 0.2f, 1f, 0.5f);

			this.selectionTool = Instantiate(this.selectionToolGO);
			this.selectionTool.OnSelected += this.onTerrainSelected;
			this.selectionTool.interactable = true;

			this.availableLandHighlight = Instantiate(AssetManager.Instance.terrainAreaHighlightGO);
			this.availableLandHighlight.setMaterial(this.highlightMaterialInstance);

			this.drawAvailableLand();
		}

		private void OnDisable()
		{
			// No cleanup is done while GameController reports that the game is quitting.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}

			Destroy(this.availableLandHighlight.gameObject);
			Destroy(this.selectionTool.gameObject);
		}

		private void onTerrainSelected(int mouseButton, int fromX, int toX, int fromZ, int toZ)
		{
			// Mouse button 0 applies the selected state, and any other button sets NONE. The
			// ranges are inclusive, so fromX 2 to toX 4 covers three columns.
			LandPatch.OwnershipState state = mouseButton == 0 ? this.applyOwnerShipState : LandPatch.OwnershipState.NONE;
			
			for (int x = fromX; x <= toX; x++)
			{
				for (int z = fromZ; z <= toZ; z++)
				{
					LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);
					// Coordinates that have no patch are skipped.
					if (landPatch == null)
					{
						continue;
					}

					// Patches that are already in the target state, or are blocked, are left
					// alone. A patch moving to FOR_SALE is added to the highlight, and any other
					// change removes it.
					if (landPatch.Ownership != state && this.canChangeOwnershipPatch(landPatch))
					{
						landPatch.Ownership = state;
						
						if (state == LandPatch.OwnershipState.FOR_SALE)
						{
							this.availableLandHighlight.addLandPatch(landPatch);
						}
						else
						{
							this.availableLandHighlight.removeLandPatch(landPatch);
						}
					}
				}
			}

			this.availableLandHighlight.render();
		}

		private bool canChangeOwnershipPatch(LandPatch patch)
		{
			// intersection with spawns

			foreach (Spawn spawn in GameController.Instance.park.spawns)
			{
				if (spawn.intPosition.x == patch.x && spawn.intPosition.z == patch.z)
				{
					return false;
				}
			}

			// intersection with entrances

			foreach (ParkEntrance parkEntrance in GameController.Instance.park.parkEntrances)
			{
				// Tests the patch centre, so patch (3, 7) becomes (3.5, y, 7.5). Using the
				// building's own height means only the horizontal position decides.
				Vector3 position = new Vector3(patch.x + 0.5f, parkEntrance.transform.position.y, patch.z + 0.5f);
				
				if (parkEntrance.isPositionInside(position))
				{
					return false;
				}
			}

			// intersection with deliveries

			foreach (DeliveriesBuilding deliveriesBuilding in GameController.Instance.park.deliveriesBuildings)
			{
				Vector3 position = new Vector3(patch.x + 0.5f, deliveriesBuilding.transform.position.y, patch.z + 0.5f);

				if (deliveriesBuilding.isPositionInside(position))
				{
					return false;
				}
			}

			return true;
		}

		private void drawAvailableLand()
		{
			// Full rebuild: clears the highlight and scans every patch of the park grid.
			this.availableLandHighlight.clear();

			for (int x = 0; x < GameController.Instance.park.xSize; x++)
			{
				for (int z = 0; z < GameController.Instance.park.zSize; z++)
				{
					LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);
					if (landPatch.Ownership == LandPatch.OwnershipState.FOR_SALE)
					{
						this.availableLandHighlight.addLandPatch(landPatch);
					}
				}
			}

			this.availableLandHighlight.render();
		}

		public void onOwnershipNone(bool on)
		{
			// The toggle handlers act only on the toggle being turned on, so the off event from
			// the previous choice does not reset the state.
			if (on)
			{
				this.applyOwnerShipState = LandPatch.OwnershipState.NONE;
			}
		}
		
		public void onOwnershipForSale(bool on)
		{
			if (on)
			{
				this.applyOwnerShipState = LandPatch.OwnershipState.FOR_SALE;
			}
		}

		public void onOwnershipOwned(bool on)
		{
			if (on)
			{
				this.applyOwnerShipState = LandPatch.OwnershipState.OWNED;
			}
		}
	}
}
