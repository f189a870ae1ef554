/*
 * Singleton asset that only holds an array of textures.
 */
using UnityEngine;

public class BakedPreviewsManager : ScriptableSingleton<BakedPreviewsManager>
{
	public Texture[] bakedPreviews;
}
