/*
 * Keeps a SpawnBuilder instance alive only while the tab is enabled: each OnEnable instantiates a
 * fresh copy of the prefab, and each OnDisable destroys it and clears the reference.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SpawnBuilderTab : UIBehaviour
{
    public SpawnBuilder spawnBuilderGO;
    private SpawnBuilder spawnBuilder;

    protected override void OnEnable()
    {
        base.OnEnable();
        spawnBuilder = Instantiate(this.spawnBuilderGO);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Destroy(spawnBuilder.gameObject);
        spawnBuilder = null;
    }
}
