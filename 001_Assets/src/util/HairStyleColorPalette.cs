/*
 * Picks a hair color from weighted gradients: a weighted roll picks an entry, then a second draw
 * picks a point on its gradient. Example: weights 1 and 0.5 give a total of 1.5; a roll of 1.2
 * passes the first entry's cumulative 1 and lands on the second.
 */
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
        float totalProbability = 0f;
        HairStyleColor[] allColors = colors;
        for (int i = 0; i < allColors.Length; i++)
        {
            HairStyleColor hairStyleColor = allColors[i];
            totalProbability += hairStyleColor.probability;
        }
        float roll = randomGenerator.NextFloat(0f, totalProbability);
        // colors must have at least one entry; the first one is the fallback if no cumulative sum
        // reaches the roll.
        HairStyleColor chosenColor = colors[0];
        float cumulativeProbability = 0f;
        for (int j = 0; j < colors.Length; j++)
        {
            cumulativeProbability += colors[j].probability;
            if (cumulativeProbability >= roll)
            {
                chosenColor = colors[j];
                break;
            }
        }
        return chosenColor.colorGradient.Evaluate(randomGenerator.NextFloat(0f, 1f));
    }
}
