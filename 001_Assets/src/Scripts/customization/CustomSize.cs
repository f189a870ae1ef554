/*
 * Stores a uniform scale factor and saves it as a float.
 */
using UnityEngine;

/**
 * A simple size component that can be serialized and deserialized
 */
public class CustomSize : MonoBehaviour
{
    [SerializeField]
    private float size = 1;
    public float minSize = 1;
    public float maxSize = 1;

    public void setValue(float value)
    {
        // Clamps, then scales evenly: with min 0.5 and max 2, a value of 3 gives a scale of (2, 2,
        // 2).
        size = Mathf.Clamp(value, minSize, maxSize);
        transform.localScale = Vector3.one * size;
    }

    public float getValue()
    {
        return size;
    }

    public object serialize()
    {
        return size;
    }

    public void deserialize(double size)
    {
        setValue((float)size);
    }
}
