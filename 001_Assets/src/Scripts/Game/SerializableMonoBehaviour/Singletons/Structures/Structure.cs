/*
 * Buildable object saved with position and rotation, placed through the asset manager's structure
 * builder, which receives this object as the one it builds.
 */
using UnityEngine;

[SerializedPosition]
[SerializedRotation]
public class Structure : BuildableObject
{
    public Structure( )
    {
    }

    public override Builder instantiateBuilder( )
    {
        var builderInstance = Instantiate( ScriptableSingleton<AssetManager>.Instance.structureBuilderGO );
        builderInstance.builtObjectGO = this;
        return builderInstance;
    }
}
