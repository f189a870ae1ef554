/// <summary>
/// After base setup, points the builder at the transport system prefab and resolves that prefab as
/// a buildable object.
/// </summary>
public class TransportSystemBuilder : ConnectedBlockBuilder
{
    protected override void Awake()
    {
        base.Awake();

        this.objectPrefab = Prefabs.TransportSystem;
        this.builtObjectGO = ScriptableSingleton<AssetManager>.Instance.getPrefab(this.objectPrefab) as BuildableObject;
    }
}
