using UnityEngine;

public class SerializedColorPalette : SerializedRawObject {

	[Serialized]
	public Color[] colors;

}
