/*
 * Places one decoration per click and snaps it to a sub-tile grid when the deco requires it or the
 * snap key is held. The deco reference comes from onNewGhostInstantiated, and Update, the snapping
 * math and the tutorial hint read it, so a ghost must exist before they run. While the snap key is
 * held, Update lets digit keys change the subdivision and the center/corner mode.
 * makeValidBuildPosition then uses those two fields. Releasing the key, or destroying the builder
 * outside of quitting, returns the shared terrain projectors to a subdivision of 1 with low
 * intensity.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecoBuilder : Builder
{
	private Deco deco;

	private bool snapToGridCenter;

	/// <summary>
	/// Grid cells per world unit used for snapping; 4 gives 0.25-unit cells. Overwritten with the
	/// deco's default whenever a new ghost is created.
	/// </summary>
	private float gridSubdivision = 4;

	private GameObject snapIndicator;

	protected override void OnEnable()
	{
		base.OnEnable();
		onlyBuildOne=false;
		acceleration=0.10f;
		drag=0.85f;
	}

	protected override void Kill()
	{
		base.Kill();
		if (snapIndicator!=null)
		{
			Object.Destroy(snapIndicator.gameObject);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if ( ! gameController.isQuittingGame  )
		{
			resetToDefaultGrid();
		}		
	}

	protected override void Update()
	{
		base.Update();
		// Grid keys are ignored for decos that always build on the grid.
		if (!deco.buildOnGrid)
		{
			if (InputManager.getKey("BuildingSnapToGrid"))
			{
				if (Input.GetKeyDown(KeyCode.Alpha0))
				{
					// Key 0 restores the deco's own subdivision and snap mode.
					gridSubdivision=deco.defaultGridSubdivision;
					snapToGridCenter=deco.defaultSnapToGridCenter;
					gameController.terrainGridBuilderProjector.setGridSubdivision(gridSubdivision);
				}
				for (int i=1;i<=9;i++)
				{
					if (!Input.GetKeyDown(i+""))
					{
						continue;
					}
					// Pressing the digit already in use toggles center snapping instead. With
					// subdivision 4, pressing 4 flips the mode, while pressing 2 only switches to
					// 2.
					if (gridSubdivision==i)
					{
						snapToGridCenter=!snapToGridCenter;
					}
					gridSubdivision=i;
					gameController.terrainGridBuilderProjector.setGridSubdivision(gridSubdivision);
				}
			}
			// Key-down highlights both projectors and applies the current subdivision; key-up
			// undoes this through resetToDefaultGrid.
			if (InputManager.getKeyDown("BuildingSnapToGrid"))
			{
				gameController.terrainGridProjector.setHighIntensityEnabled(true);
				gameController.terrainGridBuilderProjector.setHighIntensityEnabled(true);
				gameController.terrainGridBuilderProjector.setGridSubdivision(gridSubdivision);
			}
			else if (InputManager.getKeyUp("BuildingSnapToGrid"))
			{
				resetToDefaultGrid();
			}
		}
	}

	private void resetToDefaultGrid()
	{
		gameController.terrainGridProjector.setHighIntensityEnabled(false);
		gameController.terrainGridBuilderProjector.setHighIntensityEnabled(false);
		gameController.terrainGridBuilderProjector.setGridSubdivision(1f);
	}

	protected override void onNewGhostTargetPosition(Vector3 worldPosition)
	{
		base.onNewGhostTargetPosition(worldPosition);
		if (deco.buildOnGrid || InputManager.getKey("BuildingSnapToGrid"))
		{
			repositionSnapIndicator();
		}
		else
		{
			hideSnapIndicator();
		}
	}

	private void repositionSnapIndicator()
	{
		if (snapIndicator==null)
		{
			// Created lazily on first use and reused after that; Kill destroys it.
			snapIndicator=Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.builderSnapIndicatorGO);
		}
		snapIndicator.SetActive(value: true);
		Vector3 position=ghostPos;
		// Sits 0.001 above the terrain height at the ghost's x/z so the indicator stays just over
		// the ground surface.
		position.y=gameController.park.getHeightAt(position)+0.001f;
		snapIndicator.transform.position=position;
	}

	private void hideSnapIndicator()
	{
		if (snapIndicator!=null)
		{
			snapIndicator.SetActive(value: false);
		}
	}

	protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
	{
		base.onNewGhostInstantiated(buildableObjectInstance);
		deco = buildableObjectInstance as Deco;
		gridSubdivision=deco.defaultGridSubdivision;
		snapToGridCenter=deco.defaultSnapToGridCenter;
		hitLayerMask=deco.buildOnLayerMask.value;
	}

	protected override void updateTutorial()
	{
		base.updateTutorial();
		Tutorial.Instance.setVisible("ObjectChangeGrid",!deco.buildOnGrid);
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		if (deco.buildOnGrid || InputManager.getKey("BuildingSnapToGrid"))
		{
			if (snapToGridCenter)
			{
				// Center mode floors into a cell and adds half a cell. With subdivision 4 and x =
				// 1.30: floor(5.2) = 5, 5/4 = 1.25, plus 0.125 gives 1.375.
				float halfCellSize=1f/gridSubdivision*0.5f;
				return new Vector3(Mathf.FloorToInt(position.x*gridSubdivision)/gridSubdivision+halfCellSize,position.y,Mathf.FloorToInt(position.z*gridSubdivision)/gridSubdivision+halfCellSize);
			}
			// Corner mode rounds to the nearest grid line instead; the same x = 1.30 gives
			// round(5.2)/4 = 1.25. The height stays unchanged in both modes.
			return new Vector3(Mathf.RoundToInt(position.x*gridSubdivision)/gridSubdivision,position.y,Mathf.RoundToInt(position.z*gridSubdivision)/gridSubdivision);
		}
		return base.makeValidBuildPosition(position);
	}

	protected override float getGhostOffsetY()
	{
		return 0f;
	}

	protected override float getHeightChangeDelta()
	{
		return deco.heightChangeDelta;
	}

	protected override void instantiateBuildIndicator()
	{
	}

	protected override void instantiateNoBuildIndicator()
	{
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position)
	{
		Deco decoInstance = Object.Instantiate(builtObjectGO) as Deco;
		decoInstance.transform.position=position;
		decoInstance.transform.forward=forward;
		decoInstance.Initialize();
		yield return decoInstance;
	}

	protected override Vector3 getAutoRotation()
	{
		return Vector3.zero;
	}

	protected override void startAnimateSpawn(BuildableObject builtObject)
	{
		// The animation waits for OnStarted, and ghostVelocity is read when the event fires, not
		// when the handler is attached.
		builtObject.OnStarted+=delegate
		{
			(builtObject as Deco).startAnimateSpawn(ghostVelocity);
		};
	}
}
