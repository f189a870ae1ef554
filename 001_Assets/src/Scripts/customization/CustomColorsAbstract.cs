/*
 * Base for color components. Subclasses supply the colors and the save format, while this class
 * applies the colors to a target transform and its children, defaulting to its own transform.
 * Loading ignores null data, marks the component as deserialized before the subclass reads the
 * values, and then reapplies the colors.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CustomColorsAbstract : MonoBehaviour {

    public Transform applyToTransform;
    public bool forceApplyToAllMaterials = false;

    public bool canPickColor = true;
    public bool canDrawColor = true;
    protected bool isDeserialized = false;

    public virtual void Start()
    {
        apply();
    }

    public abstract Color[] getColors();

    public void apply()
    {
        if (applyToTransform == null)
        {
            applyToTransform = transform;
        }
        recursiveApply(applyToTransform);
    }

    private void recursiveApply(Transform toTransform)
    {
        // Colors are fetched again on every apply, and a null result skips the update.
        Color[] colors = getColors();
        if (colors != null)
        {
            CustomColorsUtility.recursiveApply(colors, toTransform, forceApplyToAllMaterials);
        }
    }

    public object serialize()
    {
        return doSerialize();
    }

    public abstract object doSerialize();

    public void deserialize(List<object> values)
    {
        if (values == null)
        {
            return;
        }

        isDeserialized = true;
        doDeserialize(values);
        apply();
    }

    public abstract void doDeserialize(List<object> values);
}
