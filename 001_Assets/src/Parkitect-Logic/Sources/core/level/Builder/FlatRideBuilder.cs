/*
 * Places a single flat ride whose rectangular footprint snaps to whole tiles. Build and no-build
 * indicators are grids of blueprint sprites, one per footprint tile, laid out in an unrotated
 * frame at the origin. flatRide is taken from the ghost in onNewGhostInstantiated, and the
 * indicator, snapping and sizing code reads it from there. After placement, dust bursts out from
 * every edge tile, and the camera shake and shock grow with the footprint area.
 */
using System.Collections.Generic;
using UnityEngine;
public class FlatRideBuilder : Builder
{
	public GameObject blueprintSpriteGO;

	public GameObject blueprintNoBuildSpriteGO;

	public GameObject noBuildIndicatorGO;

	private FlatRide flatRide;

	protected override void OnEnable()
	{
		base.OnEnable();
		acceleration=0.04f;
		drag=0.45f;
	}

	protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
	{
		base.onNewGhostInstantiated(buildableObjectInstance);
		flatRide=buildableObjectInstance as FlatRide;
	}

	protected override bool usesBlueprintRenderer()
	{
		return true;
	}

	private void instantiateBuildIndicatorBlueprints(GameObject bluePrintSprite)
	{
		buildIndicator=new GameObject("BuildIndicator");
		// Sizes use Vector3.forward and the tiles use origin zero, so the indicator is laid out
		// unrotated in its own local space.
		var xSizeReal=flatRide.getXSizeReal(Vector3.forward);
		var zSizeReal=flatRide.getZSizeReal(Vector3.forward);
		for (var i=0;i<xSizeReal;i++)
		{
			for (var j=0;j<zSizeReal;j++)
			{
				Vector3 tilePos = flatRide.getTilePos(i,j,Vector3.zero,Vector3.forward);
				GameObject gameObject = Object.Instantiate(bluePrintSprite);
				gameObject.transform.parent=buildIndicator.transform;
				gameObject.transform.position=tilePos;
				GameObject gridCellProjector = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
				gridCellProjector.transform.parent=buildIndicator.transform;
				// Each tile also gets a grid cell projector one unit above the tile position.
				gridCellProjector.transform.localPosition=tilePos+new Vector3(0f,1f,0f);
			}
		}
	}

	protected override void instantiateBuildIndicator()
	{
		instantiateBuildIndicatorBlueprints(blueprintSpriteGO);
		GameObject blueprintQuadInstance = blueprintRenderer.getBlueprintQuadInstance();
		blueprintQuadInstance.AddComponent<BuildIndicatorBounceAnimator>();
		blueprintQuadInstance.transform.parent=buildIndicator.transform;
		blueprintQuadInstance.transform.position=Vector3.zero;
		// The blueprint quad is rotated 90 degrees about x so it lies flat on the ground.
		blueprintQuadInstance.transform.Rotate(90f,0f,0f);
	}

	protected override void instantiateNoBuildIndicator()
	{
		instantiateBuildIndicatorBlueprints(blueprintNoBuildSpriteGO);
		GameObject gameObject = Object.Instantiate(noBuildIndicatorGO);
		gameObject.transform.parent=buildIndicator.transform;
		gameObject.transform.position=Vector3.zero;
		// Scales by the smaller side so the marker fits the footprint; a 3x5 ride scales it by 3.
		gameObject.transform.localScale*=Mathf.Min(flatRide.getXSizeReal(),flatRide.getZSizeReal());
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position)
	{
		FlatRide flatRideInstance = Object.Instantiate(builtObjectGO) as FlatRide;
		flatRideInstance.transform.position=position;
		flatRideInstance.transform.forward=forward;
		flatRideInstance.Initialize();
		// The ride's info window opens as soon as it is placed.
		flatRideInstance.onOpenInfoWindow();
		yield return flatRideInstance;
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		int xSizeReal=flatRide.getXSizeReal(forward);
		int zSizeReal=flatRide.getZSizeReal(forward);
		// size/2f - size/2 is 0.5 for odd sizes and 0 for even ones. A 3-wide ride gets 1.5 - 1 =
		// 0.5, so its center lands on a tile center; a 4-wide ride gets 0, so its center lands on
		// a tile corner. The sizes use the current facing, so a rotated ride swaps them.
		float xOffset=1 *(xSizeReal/ 2f - xSizeReal / 2);
		float zOffset=1 *(zSizeReal/ 2f - zSizeReal / 2);
		return new Vector3(Mathf.FloorToInt(position.x+0.0001f)+xOffset,getRoundedHeight(position.y),Mathf.FloorToInt(position.z+0.0001f)+zOffset);
	}

	protected override void spawnDust(BuildableObject builtObjectInstance, Vector3 position)
	{
		FlatRide flatRide = builtObjectInstance as FlatRide;
		var xSizeReal=flatRide.getXSizeReal();
		var zSizeReal=flatRide.getZSizeReal();
		// Dust goes out from every edge tile in the outward direction; corner tiles get two
		// bursts.
		for (var i=0;i<xSizeReal;i++)
		{
			spawnDustAt(flatRide,i,0,Vector3.back);
			spawnDustAt(flatRide,i,zSizeReal-1,Vector3.forward);
		}
		for (var j=0;j<zSizeReal;j++)
		{
			spawnDustAt(flatRide,0,j,Vector3.left);
			spawnDustAt(flatRide,xSizeReal-1,j,Vector3.right);
		}
	}

	private void spawnDustAt(FlatRide flatRideInstance, int x, int z, Vector3 direction)
	{
		Vector3 tilePos=flatRideInstance.getTilePos(x,z);
		GameObject dustParticles=Object.Instantiate(plopParticlesGO);
		// Each burst starts half a tile outward from the tile position, on the footprint's border.
		dustParticles.transform.position=tilePos+direction*0.5f;
		dustParticles.transform.forward=direction;
	}

	protected override Vector3 getAutoRotation()
	{
		return forward;
	}

	protected override float getShakeAmount(BuildableObject builtObjectInstance)
	{
		FlatRide flatRide = builtObjectInstance as FlatRide;
		// Shake grows with the area; a 4x4 ride gives 16 * 0.005 = 0.08.
		return flatRide.getXSizeReal()*flatRide.getZSizeReal()*0.005f;
	}

	protected override float getShockAmount(BuildableObject builtObjectInstance)
	{
		FlatRide flatRide = builtObjectInstance as FlatRide;
		// Integer division, floored at 1: 4x4 (16) gives 0, raised to 1; 6x6 (36) gives 1; 10x10
		// (100) gives 5.
		return Mathf.Max(1,flatRide.getXSizeReal()*flatRide.getZSizeReal()/20);
	}
}
