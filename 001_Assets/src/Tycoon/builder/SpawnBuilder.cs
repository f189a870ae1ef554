/*
 * Spawns are built one after another at tile-rounded positions, without any change of height by
 * the player and without automatic turning.
 */
using System.Collections.Generic;
using UnityEngine;

// Places guest spawn points in the scenario editor: one per flat path tile on land that can't be bought.
public class SpawnBuilder : Builder
{
    public GameObject buildIndicatorGO;

    public GameObject noBuildIndicatorGO;

    protected override void OnEnable()
    {
        // The prefab is assigned before base.OnEnable() so the base setup finds it; onlyBuildOne
        // is assigned afterwards, so this value is the one left in effect.
        this.builtObjectGO = ScriptableSingleton<AssetManager>.Instance.getPrefab<Spawn>(Prefabs.Spawn);
        base.OnEnable();
        this.onlyBuildOne = false;
    }

    protected override bool canChangeHeight()
    {
        return false;
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override Vector3 makeValidPreviewPosition(Vector3 position)
    {
        return position.RoundToTile();
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        return position.RoundToTile();
    }

    protected override void instantiateBuildIndicator()
    {
        this.buildIndicator = Instantiate<GameObject>(this.buildIndicatorGO);
        this.buildIndicator.transform.parent = base.transform;
    }

    protected override void instantiateNoBuildIndicator()
    {
        // The no-build indicator is stored in the same buildIndicator field as the build
        // indicator.
        this.buildIndicator = Instantiate<GameObject>(this.noBuildIndicatorGO);
        this.buildIndicator.transform.parent = base.transform;
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        // The new spawn is placed, turned to face the builder's forward direction and initialized
        // before being handed back as the single built object.
        Spawn spawn = Instantiate<BuildableObject>(this.builtObjectGO) as Spawn;
        spawn.transform.position = position;
        spawn.transform.forward = this.forward;
        spawn.Initialize();
        yield return spawn;
    }
}
