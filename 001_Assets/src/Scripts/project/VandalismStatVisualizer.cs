/*
 * VandalismStatVisualizer is a stat overlay that tints every vandalizable path attachment, red if
 * it has been vandalized and grey otherwise. It does this by attaching a material manager tagged
 * "VandalismVis" with a shared property block. The update coroutine rescans all serialized objects
 * and then waits 1.5 seconds. onDestroy removes the tagged managers from paths, trash bins and
 * toilets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VandalismStatVisualizer : StatVisualizer
{
    private MaterialPropertyBlock materialPropertyBlock;
    private int colorID;
    private Color notVandalizedColor = new Color(0.8f, 0.8f, 0.8f);
    private Color vandalizedColor = new Color(0.8f, 0.0f, 0.0f);

    protected override void initialize()
    {
        visualizerTag = "VandalismVis";
    }

    private void Awake()
    {
        // The property ID is looked up once, and the one property block is reused for every
        // object, so its colour is set again before each attach.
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
                PathAttachment pathAttachment = smbs[i] as PathAttachment;
                if (pathAttachment != null && pathAttachment.isVandalizable())
                {
                    if (updateVisualizationFor(pathAttachment))
                    {
                        // A frame is skipped after each object that already had a
                        // MaterialReplacementManager, which spreads re-tinting over several
                        // frames.
                        yield return null;
                    }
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

    private bool updateVisualizationFor(PathAttachment pathAttachment)
    {
        // This records whether a manager existed before the attach below; the result only decides
        // whether the caller skips a frame.
        bool updatedThisFrame = pathAttachment.gameObject.GetComponent<MaterialReplacementManager>() != null;
        materialPropertyBlock.SetColor(colorID, pathAttachment.hasBeenVandalized ? vandalizedColor : notVandalizedColor);
        Utility.attachMaterialManager(pathAttachment.transform, visualizerTag, material, materialPropertyBlock, false);

        return updatedThisFrame;
    }
}
