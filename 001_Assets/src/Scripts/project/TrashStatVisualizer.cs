/*
 * Every 1.5 seconds the update coroutine walks all serialized objects. It turns the state of each
 * path, bin or toilet into a dirtiness from 0 to 1 and tags the object with a material tinted from
 * the palette gradient. onDestroy removes those tagged materials again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Colors paths by the trash lying on them, trash bins by how full they are and toilets by how dirty they are.
public class TrashStatVisualizer : StatVisualizer
{
    // the dirt at which guests find a path really disgusting (see Guest)
    private const float disgustingDirtCount = 2.5f;

    private MaterialPropertyBlock materialPropertyBlock;
    private int colorID;

    protected override void initialize()
    {
        visualizerTag = "TrashVis";
    }

    private void Awake()
    {
        colorID = Shader.PropertyToID("_Color");
        materialPropertyBlock = new MaterialPropertyBlock();
    }

    public override IEnumerator update()
    {
        while (true)
        {
            List<SerializedMonoBehaviour> smbs = GameController.Instance.getSerializedObjects();
            for (int i = 0; i < smbs.Count; i++)
            {
                float dirtiness;
                // A frame is yielded only after an object that already carried a
                // MaterialReplacementManager, spreading the recoloring over frames, while fresh
                // attachments all go through in the same frame.
                if (getDirtiness(smbs[i], out dirtiness) && updateVisualizationFor(smbs[i], dirtiness))
                {
                    yield return null;
                }
            }

            yield return new WaitForSeconds(1.5f);
        }
    }

    protected override void onDestroy()
    {
        foreach (SerializedMonoBehaviour smb in GameController.Instance.getSerializedObjects())
        {
            if (smb is Path || smb is TrashBin || smb is Toilet)
            {
                Utility.destroyMaterialManager(smb.transform, visualizerTag, true);
            }
        }
    }

    private static bool getDirtiness(SerializedMonoBehaviour smb, out float dirtiness)
    {
        dirtiness = 0;
        // Path dirt is scaled so that 2.5 counts as fully dirty: a dirtCount of 1 gives 0.4, and 5
        // gives 2, which is clamped to 1 below.
        if (smb is Path)
            dirtiness = ((Path)smb).dirtCount / disgustingDirtCount;
        else if (smb is TrashBin)
            dirtiness = ((TrashBin)smb).getFillPercentage();
        else if (smb is Toilet)
            dirtiness = ((Toilet)smb).dirtiness;
        else
            return false;

        dirtiness = Mathf.Clamp01(dirtiness);
        return true;
    }

    private bool updateVisualizationFor(SerializedMonoBehaviour smb, float dirtiness)
    {
        bool updatedThisFrame = smb.gameObject.GetComponent<MaterialReplacementManager>() != null;
        // The gradient is evaluated at 1 - dirtiness, so clean objects take its positive end and
        // fully dirty ones its negative end; the same property block is reused for every object.
        materialPropertyBlock.SetColor(colorID, ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(1f - dirtiness));
        Utility.attachMaterialManager(smb.transform, visualizerTag, material, materialPropertyBlock, true);

        return updatedThisFrame;
    }
}
