/// <summary>
/// Unity layer numbers (the ID_ constants) and matching single-layer bit masks. Each mask has only
/// its layer's bit set, e.g. PATHS is 1 &lt;&lt; 9 for ID_PATHS. Masks can be joined with |, so
/// PATHS | TERRAIN covers both layers.
/// </summary>
public abstract class LayerMasks
{
	public const int ID_DEFAULT = 0;
	public const int ID_WATER = 4;
	public const int ID_COASTER_CARS = 8;
	public const int ID_PATHS = 9;
	public const int ID_PEOPLE = 10;
	public const int ID_TERRAIN = 12;
	public const int ID_COASTER_TRACKS = 13;
	public const int ID_SHOPS = 14;
	public const int ID_SUPPORTS = 15;
	public const int ID_FLAT_RIDES = 16;
	public const int ID_BUILDVOLUMES = 17;
	public const int ID_BLUEPRINT = 19;
	public const int ID_MOUSECOLLIDERS = 21;
	public const int ID_PREVIEWRENDERER = 22;
	public const int ID_TERRAINCLIPS = 25;

	public const int WATER = 16; //layer 4				1 << 4
	public const int PATHS = 512; //layer 9 			1 << 9
	public const int PEOPLE = 1024; //layer 10 			1 << 10
	public const int TERRAIN = 4096; // layer 12				1 << 12
	public const int COASTER_TRACKS = 8192; //layer 13 	1 << 13
	public const int SHOPS= 16384; //layer 14 			1 << 14
	public const int SUPPORTS = 32768; //layer 15 		1 << 15
	public const int FLAT_RIDES = 65536; //layer 16	1 << 16
	public const int BUILDVOLUMES = 131072; //layer 17 	1 << 17
	public const int BLUEPRINT = 524288; //layer 19 	1 << 19
	public const int MOUSECOLLIDERS = 2097152; //layer 21 1 << 21
}
