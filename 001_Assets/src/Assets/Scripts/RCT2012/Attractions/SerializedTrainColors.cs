using System.Collections.Generic;

public class SerializedTrainColors : SerializedRawObject {

	[Serialized]
	public List<SerializedColorPalette> carColorPalettes = new List<SerializedColorPalette>();

}
