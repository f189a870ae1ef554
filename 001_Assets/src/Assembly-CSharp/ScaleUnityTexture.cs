/*
 * Scales an image stored as a row-major Color32 array in two separable passes. computeWeights
 * first finds, for each output column and row, the first source index and a normalized set of
 * Lanczos weights. A horizontal pass then produces float rows of the new width, and a vertical
 * pass combines those rows and rounds the result to bytes. Source indices past an edge are clamped
 * to the border pixel.
 */
using UnityEngine;

// Resamples pixel data with a Lanczos filter (3 lobes), widened when shrinking so every source pixel contributes.
public static class ScaleUnityTexture
{
	private const int lobes = 3;

	public static Color32[] ScaleLanczos(Color32[] source, int sourceWidth, int width, int height)
	{
		// The height is taken from the array length, so the source must hold whole rows, e.g. 1200
		// pixels with sourceWidth 40 gives 30.
		int sourceHeight = source.Length / sourceWidth;
		int[] firstX, firstY;
		float[][] weightsX, weightsY;
		computeWeights(sourceWidth, width, out firstX, out weightsX);
		computeWeights(sourceHeight, height, out firstY, out weightsY);

		// horizontal pass: sourceHeight rows of the new width
		float[] rows = new float[sourceHeight * width * 4];
		for (int y = 0; y < sourceHeight; y++)
		{
			for (int x = 0; x < width; x++)
			{
				float[] weights = weightsX[x];
				float r = 0, g = 0, b = 0, a = 0;
				for (int k = 0; k < weights.Length; k++)
				{
					Color32 c = source[y * sourceWidth + Mathf.Clamp(firstX[x] + k, 0, sourceWidth - 1)];
					r += c.r * weights[k];
					g += c.g * weights[k];
					b += c.b * weights[k];
					a += c.a * weights[k];
				}
				int i = (y * width + x) * 4;
				rows[i] = r;
				rows[i + 1] = g;
				rows[i + 2] = b;
				rows[i + 3] = a;
			}
		}

		// vertical pass
		Color32[] result = new Color32[width * height];
		for (int y = 0; y < height; y++)
		{
			float[] weights = weightsY[y];
			for (int x = 0; x < width; x++)
			{
				float r = 0, g = 0, b = 0, a = 0;
				for (int k = 0; k < weights.Length; k++)
				{
					int i = (Mathf.Clamp(firstY[y] + k, 0, sourceHeight - 1) * width + x) * 4;
					r += rows[i] * weights[k];
					g += rows[i + 1] * weights[k];
					b += rows[i + 2] * weights[k];
					a += rows[i + 3] * weights[k];
				}
				result[y * width + x] = new Color32(toByte(r), toByte(g), toByte(b), toByte(a));
			}
		}
		return result;
	}

	private static void computeWeights(int sourceSize, int size, out int[] first, out float[][] weights)
	{
		float scale = (float)sourceSize / size;
		// Shrinking 512 to 128 gives scale 4, so the kernel is stretched four times and reaches 12
		// source pixels to each side; enlarging keeps filterScale 1 and a support of 3.
		float filterScale = Mathf.Max(1f, scale);
		float support = lobes * filterScale;
		first = new int[size];
		weights = new float[size][];
		for (int i = 0; i < size; i++)
		{
			// Maps the output pixel's center back into source coordinates, e.g. scale 4 and i = 0
			// give 1.5, midway between source pixels 1 and 2.
			float center = (i + 0.5f) * scale - 0.5f;
			int start = Mathf.CeilToInt(center - support);
			float[] w = new float[Mathf.FloorToInt(center + support) - start + 1];
			float sum = 0;
			for (int k = 0; k < w.Length; k++)
			{
				w[k] = lanczos((start + k - center) / filterScale);
				sum += w[k];
			}
			for (int k = 0; k < w.Length; k++)
			{
				// After dividing, the weights sum to 1, so a uniform area keeps its color;
				// negative lobes can still push results outside 0..255, which toByte clamps.
				w[k] /= sum;
			}
			first[i] = start;
			weights[i] = w;
		}
	}

	private static float lanczos(float x)
	{
		if (x == 0)
		{
			return 1;
		}
		if (x <= -lobes || x >= lobes)
		{
			return 0;
		}
		float px = Mathf.PI * x;
		return lobes * Mathf.Sin(px) * Mathf.Sin(px / lobes) / (px * px);
	}

	private static byte toByte(float value)
	{
		return (byte)Mathf.Clamp(Mathf.RoundToInt(value), 0, 255);
	}
}
