/*
 * Renders strings into small textures with a bitmap font whose glyphs are indexed by character
 * code. renderString sizes a 16-pixel-high texture from calculateStringLength, fills it black, and
 * draws each glyph in white from left to right via renderChar. Characters beyond the glyph table
 * take an 8-pixel blank advance in both measuring and drawing.
 */
using System;
using UnityEngine;

public class BitmapFontManager : ScriptableSingleton<BitmapFontManager>
{
    public const int glyphHeight = 16;
    public const int blockWidth = 8;

    [HideInInspector]
    public Glyph[] glyphs;

    [System.Serializable]
    public class Glyph
    {
        public ulong[] bits;
        public int width;
    }

    public Texture2D renderString(string str)
    {
        if (string.IsNullOrEmpty(str)) {
            return null;
        }
        
        int pixels = calculateStringLength(str);
        int blocks = pixels / blockWidth;
        // Width rounds down to whole 8-pixel blocks plus 3 spare blocks, capped at 512: 50 pixels
        // gives 6 blocks, then 9 blocks, which is 72 pixels.
        int textureBlocks = blocks + 3;

        var texture = new Texture2D(Mathf.Min(512, textureBlocks * blockWidth), glyphHeight, TextureFormat.RGB565, true);
        
        for (int y = 0; y < texture.height; y++) {
            for (int x = 0; x < texture.width; x++) {
                texture.SetPixel(x, y, Color.black);
            }
        }

        int xOffset = 0;
        foreach (char c in str) {
            xOffset += renderChar(texture, c, xOffset);
            
            // Stops once less than one block of width remains.
            if (xOffset + blockWidth > texture.width) {
                break;
            }
        }

        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Determines the length of the string in pixels
    /// </summary>
    /// <param name="str">The string to calculate the length from.</param>
    /// <returns>The string length in pixels.</returns>
    public int calculateStringLength(string str)
    {
        if (string.IsNullOrEmpty(str)) {
            return 0;
        }
        
        int length = 0;
        foreach (char c in str) {
            if (c >= glyphs.Length) {
                length += blockWidth;
                continue;
            }
            length += glyphs[(int) c].width;
        }

        return length;
    }

    private int renderChar(Texture2D texture, char ch, int xOffset)
    {
        if (ch >= glyphs.Length) {
            return blockWidth;
        }
        Glyph glyph = glyphs[(int)ch];

        int bit = 0;
        for (int y = 0; y < glyphHeight; y++) {
            for (int x = 0; x < glyph.width; x++) {
                // Glyph bits are packed row by row, with width bits per row and 64 per ulong,
                // highest bit first: bit 70 tests word 1 with mask 1 << 57.
                ulong bitAtPos = (ulong)1 << (63 - (bit % 64));
                if ((glyph.bits[bit / 64] & bitAtPos) != 0) {
                    texture.SetPixel(x + xOffset, glyphHeight - y, Color.white);
                }

                bit++;
            }
        }

        return glyph.width;
    }
}
