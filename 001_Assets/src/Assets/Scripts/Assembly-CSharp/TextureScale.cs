/*
 * All source pixels are read before the texture is resized, the new pixels are built in a separate
 * array, and only then are they written back and uploaded with Apply.
 */
using UnityEngine;

// Resizes a readable texture in place, sampling the source bilinearly at every new pixel's centre.
public static class TextureScale
{
	public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
	{
		Color[] source = texture.GetPixels();
		int width = texture.width;
		int height = texture.height;
		Color[] result = new Color[newWidth * newHeight];
		float ratioX = (float)width / newWidth;
		float ratioY = (float)height / newHeight;

		for (int y = 0; y < newHeight; y++)
		{
			// Maps the new pixel's centre into source space and clamps it to the edge pixels;
			// scaling 4 rows to 2, row 1 samples source row 2.5, blending rows 2 and 3 equally.
			float sourceY = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0, height - 1);
			int y0 = (int)sourceY;
			int y1 = Mathf.Min(y0 + 1, height - 1);
			float ty = sourceY - y0;
			for (int x = 0; x < newWidth; x++)
			{
				float sourceX = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0, width - 1);
				int x0 = (int)sourceX;
				int x1 = Mathf.Min(x0 + 1, width - 1);
				float tx = sourceX - x0;
				Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], tx);
				Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], tx);
				result[y * newWidth + x] = Color.Lerp(bottom, top, ty);
			}
		}

		texture.Resize(newWidth, newHeight);
		texture.SetPixels(result);
		texture.Apply();
	}
}
