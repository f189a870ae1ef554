/*
 * Toggle button for an eyedropper tool, which is ticked every frame while this component is
 * enabled. Picking a Deco or PathAttachment removes the tool and spawns a fresh prefab with the
 * same reference name. That copy gets the source's colours and size, is parked under a hidden
 * holder and gets a builder. The component's enabled flag follows the tool through its
 * OnEnabled/OnDisabled events, and the button image shows only while enabled. Disabling or
 * destroying the component tears down any live builder.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class ObjectPipetteButton : MonoBehaviour
{
    private Builder builder;
    public DecoBuilder decoBuilder;
    private GameObject hider;
    private ObjectPipetteTool objectPipetteTool;
    public PathAttachmentBuilder pathAttachmentBuilder;

    public Parkitect.UI.UITabGroup tabGroup;

    private void Awake()
    {
        objectPipetteTool = new ObjectPipetteTool();

        // The holder is inactive, so the copied object parented under it stays inactive and out of
        // view.
        hider = new GameObject("ObjectPipetteHider");
        hider.SetActive(false);

        objectPipetteTool.OnDisabled +=
            delegate { enabled = false; };

        objectPipetteTool.OnEnabled += delegate { enabled = true; };

        objectPipetteTool.OnObjectSelected += delegate(BuildableObject selectedObject)
        {
            // Any other picked type is ignored, and the tool stays active.
            if (!(selectedObject is Deco) && !(selectedObject is PathAttachment))
            {
                return;
            }

            GameController.Instance.removeMouseTool(objectPipetteTool);

            var instantiatedObject = copyBuildableObject(selectedObject,
                ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<BuildableObject>(selectedObject
                    .getReferenceName()));
            instantiatedObject.transform.parent = hider.transform;
            // Flagged so this temporary copy is excluded from serialization.
            instantiatedObject.dontSerialize = true;
            builder = instantiatedObject.instantiateBuilder();
        };
    }

    private void Update()
    {
        objectPipetteTool.tick();
    }

    private void OnDisable()
    {
        GetComponent<Image>().enabled = false;

        if (builder != null)
        {
            Destroy(builder.gameObject);
        }
        GameController.Instance.removeMouseTool(objectPipetteTool);
    }

    private void OnDestroy()
    {
        Destroy(hider);

        if (builder != null)
        {
            Destroy(builder.gameObject);
        }
    }

    private void OnEnable()
    {
        GetComponent<Image>().enabled = true;
    }

    private BuildableObject copyBuildableObject(BuildableObject from, BuildableObject to)
    {
        var fromCustomColors = from.GetComponent<CustomColors>();
        var toCustomColors = to.GetComponent<CustomColors>();
        var fromCustomColorsPaletted = from.GetComponent<CustomColorsPaletted>();
        var toCustomColorsPaletted = to.GetComponent<CustomColorsPaletted>();

        var fromSize = from.GetComponent<CustomSize>();
        var toSize = to.GetComponent<CustomSize>();

        if (fromCustomColors != null && toCustomColors != null)
        {
            toCustomColors.setColors(fromCustomColors.getColors());
        }

        if (fromCustomColorsPaletted != null && toCustomColorsPaletted != null)
        {
            // The index array is cloned, so later edits to the copy do not change the source
            // object's colours.
            toCustomColorsPaletted.customColorIndizes = (int[]) fromCustomColorsPaletted.customColorIndizes.Clone();
        }

        if (fromSize != null && toSize != null)
        {
            toSize.setValue(fromSize.getValue());
        }


        return to;
    }

    public void objectPipetteButtonClick()
    {
        // Flipping enabled first means the branch below sees the new state. Any builder from an
        // earlier pick is destroyed either way.
        enabled = !enabled;

        if (builder != null)
        {
            Destroy(builder.gameObject);
        }

        if (enabled)
        {
            GameController.Instance.enableMouseTool(objectPipetteTool);
        }
        else
        {
            GameController.Instance.removeMouseTool(objectPipetteTool);
        }
    }
}
