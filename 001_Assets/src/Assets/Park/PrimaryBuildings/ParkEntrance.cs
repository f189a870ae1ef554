/*
 * Places a park entrance that sits on the park border and owns six path tiles: three plain paths
 * outside and three guest-entrance tiles on the park side. towardsPark finds the park side once,
 * by sampling the terrain just in front of the entrance. The offset generators and Initialize use
 * it to place the tiles, and onKill removes the tiles and unregisters the entrance again. canBuild
 * requires the footprint to be split between park and non-park land and to stay off purchasable
 * land. The tiles are excluded from saves and are created only by Initialize, and deserialize
 * migrates entrances from savegame version 5 or older.
 */
using Parkitect.UI;
using System.Collections.Generic;
using UnityEngine;

[SerializedPosition]
[SerializedRotation()]

public class ParkEntrance : UtilityBuilding
{
	/// <summary>
	/// Guest-entrance tiles on the park side, filled by Initialize and killed in onKill; not
	/// serialized, since the tiles themselves are excluded from saves.
	/// </summary>
	[System.NonSerialized]
	public List<Path> insideParkPathTiles = new List<Path>();
	/// <summary>
	/// Plain path tiles on the outside, kept only so onKill can remove them.
	/// </summary>
	readonly List<Path> outsideParkPathTiles = new List<Path>();

    /// <summary>
    /// Cache for towardsPark; null until first read and never cleared by this class.
    /// </summary>
    private Vector3? _towardsPark;
    public Vector3 towardsPark
    {
        get
        {
            if (_towardsPark != null) return _towardsPark.Value;
            var terrainTileInFront = gameController.park.getTerrain((transform.position + transform.forward*0.5f).RoundToTile()); // bit of fuzz to handle rotational issues
            // A missing tile, or one outside the park, means the park lies behind the entrance, so
            // the back direction is used instead.
            _towardsPark = terrainTileInFront != null && terrainTileInFront.BelongsToPark ? transform.forward : -transform.forward;
            return _towardsPark.Value;
        }
    }

	/// <summary>
	/// Centres of a row of three tiles half a tile towards the park: one in the middle and one a
	/// tile to each side.
	/// </summary>
	IEnumerable<Vector3> getInsideParkPathOffets()
	{
		// Offsets for the inner path tiles.
		yield return towardsPark * 0.5f;
		yield return towardsPark * 0.5f + transform.right;
		yield return towardsPark * 0.5f - transform.right;
	}

	/// <summary>
	/// Mirror of the inner row, half a tile away from the park.
	/// </summary>
	IEnumerable<Vector3> getOutsideParkPathOffets()
	{
		// Offsets for the outer path tiles.
		yield return -towardsPark * 0.5f;
		yield return -towardsPark * 0.5f + transform.right;
		yield return -towardsPark * 0.5f - transform.right;
	}

	public override void Initialize()
	{
		base.Initialize();

		// Previews skip this, so showing a ghost creates no paths and no registration.
		if(!isPreview)
		{
			// add 3 tiles outside the park and 3 tiles inside
			foreach (var p in getOutsideParkPathOffets())
			{
				outsideParkPathTiles.Add(
					addPathTile(Prefabs.Path, p)
				);
			}

			foreach (var p in getInsideParkPathOffets())
			{
				insideParkPathTiles.Add(
					addPathTile(Prefabs.GuestEntrance, p)
				);
			}


			gameController.park.parkEntrances.Add(this);
            // Flags fences for rebuilding now that the set of entrances has changed.
            gameController.park.hasDirtyFences = true;
		}
	}

	protected override void spawnPlatformTiles()
	{
		// Kills platforms from any earlier call first, so repeated calls don't stack tiles.
		foreach (UtilityBuildingPlatform submenuItemSelectedListener in platformTiles)
		{
			submenuItemSelectedListener.Kill();
		}
		platformTiles.Clear();
		// Spawns a 2x2 block at each x-end of the footprint, rows z 0 and 1; for example, xSize 6
		// gets columns 0, 1, 4 and 5 and leaves 2 and 3 bare.
		spawnPlatformTile(0, 0);
		spawnPlatformTile(0, 1);
		spawnPlatformTile(1, 0);
		spawnPlatformTile(1, 1);
		spawnPlatformTile(xSize - 1, 0);
		spawnPlatformTile(xSize - 1, 1);
		spawnPlatformTile(xSize - 2, 0);
		spawnPlatformTile(xSize - 2, 1);
	}

	/// <summary>
	/// Adds a path tile to the park entrance.
	/// </summary>
	/// <param name="prefab">Which prefab to use.</param>
	/// <param name="offset">The local position of the path.</param>
	/// <returns>The spawned path.</returns>
	Path addPathTile(Prefabs prefab, Vector3 offset)
	{
		var p = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(prefab);
		// Configured before Initialize: aligned with the entrance, snapped to the tile grid,
		// undestroyable, and excluded from saves and blueprints, since the entrance itself creates
		// and kills these tiles.
		p.walkableFlag = Block.WalkableFlagType.DIRECTIONAL;
		p.transform.forward = transform.forward;

		var finalPos = transform.position + offset;
		p.transform.position = finalPos.RoundToTile();
		p.setCanBeDestroyed(false);
		p.dontSerialize = true;
		p.canBeBlueprinted = false;
		// Initialize runs last, so the path starts with every setting above already in place.
		p.Initialize();

		return p;
	}

	public override bool canBeDestroyed()
	{
		// Players can't demolish the entrance; only the scenario editor can.
		return gameController.isInScenarioEditor;
	}

	public override void onOpenInfoWindow()
	{
		UIWindowsController.Instance.spawnWindowFromPrefab<ParkInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.parkInfoWindowGO, null);
	}

	protected override void onKill()
	{
		// Owned tiles go first, then the entrance unregisters and marks fences dirty, and base
		// cleanup runs last.
		foreach (Path insideParkPathTile in insideParkPathTiles)
		{
			insideParkPathTile.Kill();
		}
		foreach (Path path in outsideParkPathTiles)
		{
			path.Kill();
		}
		gameController.park.parkEntrances.Remove(this);
        gameController.park.hasDirtyFences = true;
        base.onKill();
	}

	protected bool isValidBuildPosition(Vector3 blockPosition)
	{
		return gameController.park.isValidPosition(blockPosition);
	}

	public override Builder instantiateBuilder()
	{
		// The builder prefab copy is bound to this entrance as the object it will place.
		var builder = Object.Instantiate<Builder>(ScriptableSingleton<AssetManager>.Instance.parkEntranceBuilderGO);
		builder.builtObjectGO = this;
		return builder;
	}

	public override bool isAvailable()
	{
		// Placeable only in the scenario editor, and even there only if the base rules allow it.
		return GameController.Instance.isInScenarioEditor && base.isAvailable();
	}

	public override CanBuild canBuild()
	{
		var canBuildBase = base.canBuild();
		if (!canBuildBase.result)
		{
			return canBuildBase;
		}

		// firstOccupiedBisection marks that tile (0,0) has been seen; firstIsParkBisection is the
		// park state the bisection half must have.
		bool firstOccupiedBisection = false;
		bool firstIsParkBisection = false;
		for (int x = 0; x < xSize; x++)
		{
			for(int z = 0; z < zSize; z++)
			{
				var tilePos = getTilePos(x, z);
				LandPatch terrain = GameController.Instance.park.getTerrain(tilePos);

				bool isPark = terrain.BelongsToPark;
				// if entrance is wider than it is deep, we look at bisection from rigth to left (x axis). otherwise the opposite
				bool bisection = xSize < zSize ? x < xSize / 2 : z < zSize / 2;

				// forsale
				if (terrain.Ownership == LandPatch.OwnershipState.FOR_SALE)
				{
					// A single purchasable tile rejects the whole placement at once.
					canBuildBase.result = false;
					canBuildBase.message = I18N.GetString("This cannot be placed on purchasable terrain.");
					return canBuildBase;
				}
				
				// The footprint is halved along z when xSize >= zSize, otherwise along x. The
				// bisection half must match firstIsParkBisection and the other half must differ.
				// For example, with xSize 4 and zSize 2, the z=0 tiles form the bisection half; if
				// (0,0) is park, every z=0 tile must be park and every z=1 tile non-park.
				if (firstOccupiedBisection)
				{
					// check bisection left/right
					if (bisection && isPark != firstIsParkBisection || !bisection && isPark == firstIsParkBisection)
					{
						canBuildBase.result = false;
						canBuildBase.message = I18N.GetString("This should be placed on the border of the park.");
						return canBuildBase;
					}
				}
				else
				{
					// The first visited tile is (0,0), which lies in the bisection half whenever
					// the split dimension is at least 2, so it sets the expectation for that half.
					firstOccupiedBisection = true;
					firstIsParkBisection = isPark && bisection; // we can start with a non-park x (only checking the right x's that will become park)
				}
			}
		}
		return canBuildBase;
	}

	/// <summary>
	/// Deserializes the object.
	/// </summary>
	/// <param name="context">The serialization context.</param>
	/// <param name="values">All serialized values.</param>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		#region Backwards compatibility

		// 5
		// == migrate park entrance yPos and target tiles
		if (context.header.savegameVersion <= 5)
		{
			// Shifts the entrance half a unit along world -x, then adds three ordinary, saved
			// paths two units in front of it: one centred a further half unit along -x, and one a
			// tile to each side.
			var pos = transform.position;
			pos.x -= 0.5f;
			transform.position = pos;

			var path = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(Prefabs.Path);
			pos = transform.position - new Vector3(0.5f, 0, 0) + transform.forward * 2;
			path.transform.position = pos.RoundToTile();
			path.Initialize();

			path = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(Prefabs.Path);
			pos = transform.position - new Vector3(0.5f, 0, 0) + transform.forward * 2 + transform.right;
			path.transform.position = pos.RoundToTile();
			path.Initialize();

			path = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(Prefabs.Path);
			pos = transform.position - new Vector3(0.5f, 0, 0) + transform.forward * 2 - transform.right;
			path.transform.position = pos.RoundToTile();
			path.Initialize();
		}

		#endregion
	}
}
