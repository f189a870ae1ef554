/*
 * Land-buying tool: the player drags a rectangle over terrain and, on release, every for-sale
 * patch inside it is bought if the park can pay for all of them. OnEnable creates one highlight
 * for all for-sale land and one for the dragged rectangle. Each frame, Update raycasts the mouse,
 * tracks the drag, and redraws the rectangle and price tag. Releasing the mouse settles the
 * purchase and redraws the for-sale overlay.
 */
using UnityEngine;

public class LandOwnershipTools : TabbedBuilderBase {
	public Material forSaleMaterial;
	private Material forSaleMaterialInstance;

	private Parkitect.UI.MoneyLabel priceTag = null;

	private TerrainAreaHighlightRectangle landSelectionHighlight;
	private TerrainAreaHighlight availableLandHighlight;

	protected override void OnEnable() {
		base.OnEnable();

		// A copy, so setting alpha to 0.2 leaves the shared material asset unchanged.
		this.forSaleMaterialInstance = Instantiate<Material>(this.forSaleMaterial);
		this.forSaleMaterialInstance.color = new Color(1f, 1f, 1f, 0.2f);

		this.landSelectionHighlight = Instantiate<TerrainAreaHighlightRectangle>(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO);
		this.landSelectionHighlight.setMaterial(ghostMaterial);

		this.availableLandHighlight = Instantiate<TerrainAreaHighlight>(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightGO);
		this.availableLandHighlight.setMaterial(this.forSaleMaterialInstance);
		this.drawAvailableLand();
	}

	protected override void Update () {
		base.Update();
		
		// A drag starts only when the press is not over UI and the ray hits something; otherwise
		// mouseDown stays false and the release is ignored.
		if (Input.GetMouseButtonDown(0) && !UIUtility.isMouseOverUIElement()) {
			BuilderMousePositionInfo hitInfo = this.getHitInfo();
			if (hitInfo.hitSomething) {
				// The 0.0001 nudge changes flooring near tile edges: x = 4.99995 becomes 5.00005
				// and floors to tile 5.
				this.mouseDownWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0f, 0.0001f);
				this.setMouseDown(true);
			}
		}

		if (this.mouseDown) {
			BuilderMousePositionInfo hitInfo = this.getHitInfo();
			if (hitInfo.hitSomething) {
				this.currentMouseWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0f, 0.0001f);
			}
		}

		this.drawSelectionHighlight();

		if (Input.GetMouseButtonUp(0)) {
			if (!this.mouseDown) return;

			this.setMouseDown(false);

			// Tile bounds are inclusive: a press at (2.3, 7.8) and a release at (5.1, 4.2) give x
			// 2..5 and z 4..7, which is 16 tiles.
			int minX = Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
			int maxX = Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
			int minZ = Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));
			int maxZ = Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));

			// The first pass only counts; patches that are null or not for sale cost nothing.
			int amount = 0;
			for (int x = minX; x <= maxX; x++) {
				for (int z = minZ; z <= maxZ; z++) {
					LandPatch patch = GameController.Instance.park.getTerrain(x, z);
					if (patch == null) continue;

					if (patch.Ownership == LandPatch.OwnershipState.FOR_SALE) {
						amount++;
					}
				}
			}

			float costs = amount * this.gameController.park.parkInfo.landTilePrice;
			// The purchase is all-or-nothing: nothing changes unless 0 < costs <= money, so an
			// all-owned selection, or one the park cannot afford, destroys the price tag instead.
			// For example, 10 for-sale tiles at a price of 50 cost 500.
			if (costs > 0 && costs <= this.gameController.park.parkInfo.money) {
				for (int x = minX; x <= maxX; x++) {
					for (int z = minZ; z <= maxZ; z++) {
						LandPatch patch = GameController.Instance.park.getTerrain(x, z);
						if (patch == null) continue;

						if (patch.Ownership == LandPatch.OwnershipState.FOR_SALE) {
							patch.Ownership = LandPatch.OwnershipState.OWNED;
						}
					}
				}

				this.gameController.park.parkInfo.moneyTransaction(-costs, MonthlyTransactions.Transaction.LAND);

				//recycle price tag label.
				if (this.priceTag != null) {
					this.priceTag.floatAwayFast();
					this.priceTag = null;
				}
			}
			else {
				this.destroyPriceTag();
			}

			this.drawAvailableLand();
		}
	}

	protected override void onEscapeBuilding() {
		base.onEscapeBuilding();

		this.destroyPriceTag();
	}

	private void destroyPriceTag() {
		if (this.priceTag != null) {
			Destroy(this.priceTag.gameObject);
			this.priceTag = null;
		}
	}

	protected override void OnDisable() {
		base.OnDisable();

		EscapeHierarchy.Instance.remove(onEscapeBuilding);

        if (GameController.Instance.isQuittingGame) return;

        Destroy(availableLandHighlight.gameObject);
		Destroy(landSelectionHighlight.gameObject);
	}

	private BuilderMousePositionInfo getHitInfo() {
		BuilderMousePositionInfo info = new BuilderMousePositionInfo();

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 4096)) {
			info.hitPosition = hitInfo.point;
			info.hitSomething = true;
			info.hitObject = hitInfo.collider.gameObject;
			info.hitLayerMask = 1 << hitInfo.collider.gameObject.layer;
		}

		return info;
	}

	private void drawAvailableLand() {
		// Scans the full park grid from 0 to xSize-1 and zSize-1, rebuilding the overlay from
		// scratch.
		this.availableLandHighlight.clear();

		for (int x = 0; x < this.gameController.park.xSize; x++) {
			for (int z = 0; z < this.gameController.park.zSize; z++) {
				LandPatch patch = this.gameController.park.getTerrain(x, z);
				if (patch == null) continue;

				if (patch.Ownership == LandPatch.OwnershipState.FOR_SALE) {
					this.availableLandHighlight.addLandPatch(patch);
				}
			}
		}

		this.availableLandHighlight.render();
	}

	private void drawSelectionHighlight() {
		//draw new highlight if active.
		if (this.mouseDown) {
			// Uses the same bounds and count as the release path, recomputed every frame so the
			// tag shows the live price as negative money.
			int minX = Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
			int maxX = Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
			int minZ = Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));
			int maxZ = Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));
			this.landSelectionHighlight.setRectangle(minX, minZ, maxX, maxZ);

			int amount = 0;
			for (int x = minX; x <= maxX; x++) {
				for (int z = minZ; z <= maxZ; z++) {
					LandPatch patch = this.gameController.park.getTerrain(x, z);
					if (patch == null) continue;

					if (patch.Ownership == LandPatch.OwnershipState.FOR_SALE) {
						amount++;
					}
				}
			}

			float costs = amount * this.gameController.park.parkInfo.landTilePrice;

			//create priceTab label if not available yet.
			if (this.priceTag == null && !GameController.Instance.isInScenarioEditor) {
				this.priceTag = Instantiate<Parkitect.UI.MoneyLabel>(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
				this.priceTag.screenOffset = new Vector3(50, -30, 0);
				this.priceTag.useWorldPosition = false;
			}

			if (this.priceTag != null) {
				this.priceTag.setMoney(-costs);
				this.priceTag.screenPosition = Input.mousePosition;
			}
		}
		else {
			// Cleared but still rendered below, so the old rectangle disappears once the drag
			// ends.
			this.landSelectionHighlight.clear();
		}

		this.landSelectionHighlight.render();
	}
}
