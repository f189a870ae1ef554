using System;
using UnityEngine;

public class HairStyleColorPalette : MonoBehaviour
{
    [Serializable]
    public class HairStyleColor
    {
        public Gradient colorGradient;

        [Range(0f, 1f)]
        public float probability = 1f;
    }

    public HairStyleColor[] colors;

    public Color getRandomColor(System.Random randomGenerator)
    {
        float num = 0f;
        HairStyleColor[] array = colors;
        for (int i = 0; i < array.Length; i++)
        {
            HairStyleColor hairStyleColor = array[i];
            num += hairStyleColor.probability;
        }
        float num2 = randomGenerator.NextFloat(0f, num);
        HairStyleColor hairStyleColor2 = colors[0];
        float num3 = 0f;
        for (int j = 0; j < colors.Length; j++)
        {
            num3 += colors[j].probability;
            if (num3 >= num2)
            {
                hairStyleColor2 = colors[j];
                break;
            }
        }
        return hairStyleColor2.colorGradient.Evaluate(randomGenerator.NextFloat(0f, 1f));
    }
}
