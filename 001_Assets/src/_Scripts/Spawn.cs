/*
 * Marks a guest spawn point on a flat path tile that lies on unobtainable terrain. Initialize adds
 * it to the park's spawn list and subscribes to the OnKilled event of the path below, so the spawn
 * dies with its path. Kill removes it from the list and deletes the scenario editor indicator.
 * canBuild checks the placement rules and rejects a second spawn on the same tile by comparing
 * integer positions.
 */
using System.Linq;
using UnityEngine;

[SerializedPosition]
public class Spawn : BuildableObject
{
    public Vector3 centerPosition
    {
        get
        {
            // The value is cached after first use, but previews recompute it on every access. For
            // example, intPosition (3, 2, -2) gives the center (3.5, 2, -1.5).
            if (!cachedCenterPosition || isPreview)
            {
                _centerPosition = new Vector3()
                {
                    x = intPosition.x + .5f,
                    y = intPosition.y,
                    z = intPosition.z + .5f
                };
                cachedCenterPosition = true;
            }
            return _centerPosition;
        }
    }
    private Vector3 _centerPosition;

    public IntVector3 intPosition
    {
        get
        {
            if (!cachedIntPosition || isPreview)
            {
                // x and z are floored and y is rounded, so a position of (3.7, 2.4, -1.2) gives
                // (3, 2, -2).
                _intPosition = new IntVector3(Mathf.FloorToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), Mathf.FloorToInt(transform.position.z));
                cachedIntPosition = true;
            }
            return _intPosition;
        }
    }
    private IntVector3 _intPosition;
    private bool cachedCenterPosition = false;
    private bool cachedIntPosition = false;

    [SerializeField]
    private GameObject spawnIndicatorGO;
    [SerializeField]
    private Vector3 spawnIndicatorOffset;
    private GameObject spawnIndicator;

    /// <summary>
    /// Only the scenario editor may remove spawns.
    /// </summary>
    public override bool canBeDestroyed()
    {
        return gameController.isInScenarioEditor;
    }

    public override void Kill()
    {
        base.Kill();

        if (spawnIndicator != null)
        {
            Destroy(spawnIndicator);
        }

        // Previews are never added to the park list, so they skip removal.
        if (!isPreview)
        {
            gameController.park.spawns.Remove(this);
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        // The indicator exists only in the scenario editor. It is parented to the spawn, with
        // matching facing and a fixed local offset.
        if (gameController.isInScenarioEditor)
        {
            spawnIndicator = Instantiate(spawnIndicatorGO);
            spawnIndicator.transform.parent = transform;
            spawnIndicator.transform.forward = transform.forward;
            spawnIndicator.transform.localPosition = spawnIndicatorOffset;
        }

        if (!isPreview)
        {
            // The path under the spawn is looked up once here; from then on, killing that path
            // kills the spawn.
            Path block = gameController.park.blockData.getBlock(transform.position) as Path;

            if (block != null)
            {
                block.OnKilled += PathOnKilled;
            }

            gameController.park.spawns.Add(this);
        }
    }

    public override BuildableObject.CanBuild canBuild()
    {
        Block block = gameController.park.blockData.getBlock(transform.position);

        if (block is Path)
        {
            // Any ownership state other than NOT_OWNED rejects the spot.
            if (gameController.park.getTerrain(transform.position).Ownership != TerrainTile.OwnershipState.NOT_OWNED)
            {
                return new BuildableObject.CanBuild()
                {
                    message = I18N.GetString("This has to be placed on unobtainable terrain."),
                    result = false
                };
            }

            if (((Path) block).slope)
            {
                return new BuildableObject.CanBuild()
                {
                    message = I18N.GetString("This has to be placed on a flat path."),
                    result = false
                };
            }
            else
            {
                // The tile counts as taken if any registered spawn has the same integer position
                // as the path.
                bool alreadyOccupied = gameController.park.spawns.Any(spawn => spawn.intPosition == block.intPosition);

                return new BuildableObject.CanBuild()
                {
                    result = !alreadyOccupied,
                    message = alreadyOccupied ? I18N.GetString("This location is already occupied.") : null
                };
            }
        }
        else
        {
            return new BuildableObject.CanBuild()
            {
                message = I18N.GetString("This has to be placed on a path."),
                result = false
            };
        }
    }

    private void PathOnKilled()
    {
        Kill();
    }
}
