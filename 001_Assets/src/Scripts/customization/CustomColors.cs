/*
 * Holds the custom color slots of an object and pushes them to its renderers through the base
 * class. Slots not loaded from a save can be randomized in Start, before the base Start applies
 * them. Setters either apply at once or cross-fade from the previous colors; all of them keep each
 * slot's existing alpha and raise OnColorsChanged. Only RGB goes into the save data, and loading
 * fills at most four slots.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * Applies a series of colors at its transform and all children that contain a CustomColorReceiver
 */
[DisallowMultipleComponent]
public class CustomColors : CustomColorsAbstract
{
    [SerializeField]
    private Color[] customColors;
    /// <summary>
    /// Only the first four slots have an initialization option; any further slots keep their
    /// serialized colors.
    /// </summary>
    public InitializationOption slot0Initialization;
    public InitializationOption slot1Initialization;
    public InitializationOption slot2Initialization;
    public InitializationOption slot3Initialization;
    private Coroutine fadeCoroutine;

    public delegate void OnColorsChangedHandler();


    public enum InitializationOption
    {
        IGNORE,
        RANDOMIZE_SATURATED
    }

    public event OnColorsChangedHandler OnColorsChanged;
    
    public override void Start()
    {
        // initialize custom colors that haven't been deserialized from a save file.
        // Do that before Start() is invoked from the base class, as it applies the colors.
		if (!isDeserialized && customColors != null)
        {
            if (customColors.Length > 0)
            {
                initializeColor(0, slot0Initialization);
            }
            if (customColors.Length > 1)
            {
                initializeColor(1, slot1Initialization);
            }
            if (customColors.Length > 2)
            {
                initializeColor(2, slot2Initialization);
            }
            if (customColors.Length > 3)
            {
                initializeColor(3, slot3Initialization);
            }
        }
		
		base.Start();
	}

    private void initializeColor(int slot, InitializationOption initializationOption)
    {
        if (initializationOption == InitializationOption.RANDOMIZE_SATURATED)
        {
			// The random color replaces RGB only, and the slot's alpha is restored.
			float originalAlpha = customColors[slot].a;
            customColors[slot] = Utility.RandomSaturatedColor();
			customColors[slot].a = originalAlpha;
        }
    }

    public override Color[] getColors()
    {
        return customColors;
    }

    public void setColors(Color[] customColors)
    {
        setColorsArray(customColors);
        apply();
        if (OnColorsChanged != null)
        {
            OnColorsChanged();
        }
    }

    public void setColorsAndFade(Color[] customColors)
    {
        // The previous array is kept as the fade's starting colors.
        Color[] oldColors = this.customColors;
        setColorsArray(customColors);
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(crossFadeFromOldColors(oldColors));
        // Listeners are notified right away, before the fade has finished.
        if (OnColorsChanged != null)
        {
            OnColorsChanged();
        }
    }

    private void setColorsArray(Color[] customColors)
    {
        // keep current color's alpha
        Color[] currentColors = this.customColors;
        if (currentColors != null && customColors != null)
        {
            for (int i = 0; i < currentColors.Length && i < customColors.Length; i++)
            {
                // Copies the current alphas into the caller's array, which then becomes the stored
                // array itself.
                customColors[i].a = currentColors[i].a;
            }
        }

        this.customColors = customColors;
    }

    private IEnumerator crossFadeFromOldColors(Color[] oldColors)
    {
        float t = 0;
        // Uses the same default target as apply in the base class.
        if (applyToTransform == null)
        {
            applyToTransform = transform;
        }

        Color[] fadedColors = new Color[customColors.Length];
        while (t < 1)
        {
            // Advances by four times the unscaled frame time, so the fade lasts about a quarter
            // second and still runs when the time scale is zero.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4);
            for (int i = 0; i < fadedColors.Length; i++)
            {
                // Slots that did not exist before snap straight to the new color.
                if (i >= oldColors.Length)
                {
                    fadedColors[i] = this.customColors[i];
                }
                else
                {
                    fadedColors[i] = Color.Lerp(oldColors[i], this.customColors[i], Mathfx.Hermite(0, 1, t));
                }
            }
			// Faded colors go straight to the renderers, because customColors already holds the
			// final values.
			CustomColorsUtility.recursiveApply(fadedColors, applyToTransform, forceApplyToAllMaterials);

            yield return null;
        }
    }

    public void setColor(Color color, int colorIndex)
    {
        if (colorIndex < 0 || colorIndex >= customColors.Length)
        {
            Debug.LogWarning("Tried to set custom color at index " + colorIndex + ", but object only has " + customColors.Length + " custom colors.");
            return;
        }
        // The slot's stored alpha overrides the alpha of the passed color.
        color.a = customColors[colorIndex].a;
        customColors[colorIndex] = color;
        apply();
        if (OnColorsChanged != null)
        {
            OnColorsChanged();
        }
    }

    public override object doSerialize()
    {
        if (customColors == null)
        {
            return null;
        }

        // Each color is saved as an r, g, b float triple; alpha is not stored.
        return customColors.Select(color => new float[] { color.r, color.g, color.b }).ToArray();
    }

    public override void doDeserialize(List<object> values)
    {
        if (customColors == null || customColors.Length < values.Count)
        {
            // A fresh array has all-zero colors, so slots created here get alpha 0; at most four
            // slots are made.
            customColors = new Color[Mathf.Min(4, values.Count)];
        }

        int i = 0;
        foreach(object valueMissing in values)
        {
            List<object> value = (List<object>)valueMissing;
            // Each value must be a list whose first three items are boxed doubles, or the casts
            // throw.
            customColors[i] = new Color((float)(double)value[0], (float)(double)value[1], (float)(double)value[2], customColors[i].a);
            i++;
            if (i >= 4)
            {
                break;
            }
        }
    }
}
