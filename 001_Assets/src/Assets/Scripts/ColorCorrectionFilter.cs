/*
 * Serializable data record holding a name, an identifier and a texture.
 */
using UnityEngine;
using System;

[Serializable]
public class ColorCorrectionFilter {

	public string name;
	public string identifier;
	public Texture2D lut;

}
