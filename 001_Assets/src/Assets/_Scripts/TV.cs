/*
 * Switches the screen material of a path-attached TV between the shared working and broken
 * instances held by TVImageController, following the vandalized state.
 */
using UnityEngine;

public class TV : PathAttachment
{
    public override void Initialize()
    {
        base.Initialize();

        // Previews and copies that are not serialized skip the shared controller setup.
        if (!isPreview && !dontSerialize)
        {
            TVImageController.Instance.setup();
        }
    }

    protected override void updateVandalizedState()
    {
        base.updateVandalizedState();

        if (hasBeenVandalized)
        {
            setMaterial(TVImageController.Instance.tvImageBrokenMaterialInstance);
        }
        else
        {
            setMaterial(TVImageController.Instance.tvImageMaterialInstance);
        }
    }

    private void setMaterial(Material material)
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>())
        {
            var materials = renderer.sharedMaterials;

            for (int i = 0; i < materials.Length; i++)
            {
                // A slot holding the base TV image material or either instance is replaced, so the
                // swap works in both directions and can be repeated.
                if (materials[i] == ScriptableSingleton<AssetManager>.Instance.tvImageMaterial ||
                    materials[i] == TVImageController.Instance.tvImageMaterialInstance ||
                    materials[i] == TVImageController.Instance.tvImageBrokenMaterialInstance)
                {
                    materials[i] = material;
                }
            }

            // Assigning the array back is what applies the change, because sharedMaterials returns
            // a copy.
            renderer.sharedMaterials = materials;
        }
    }
}
