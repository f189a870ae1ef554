/*
 * Stores colors as indices into a palette and looks them up into a new array on every getColors
 * call. The indices themselves are the save data.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomColorsPaletted : CustomColorsAbstract
{
    public Palette colorPalette;
    public int[] customColorIndizes;

    public override Color[] getColors()
    {
        Color[] workArray = new Color[customColorIndizes.Length];
        for (int i = 0; i < workArray.Length; i++)
            workArray[i] = colorPalette.colors[customColorIndizes[i]];
        return workArray;
    }

    public override object doSerialize()
    {
        return customColorIndizes;
    }

    public override void doDeserialize(List<object> values)
    {
        int i = 0;
        if (customColorIndizes == null || customColorIndizes.Length < values.Count)
        {
            customColorIndizes = new int[Mathf.Min(4, values.Count)];
        }

        foreach (object valueObject in values)
        {
            // Values must be boxed longs. At most four indices are read, and a new array is made
            // only when the current one is null or too short.
            customColorIndizes[i] = (int)(long)valueObject;
            i++;
            if (i >= 4)
            {
                break;
            }
        }
    }
}
