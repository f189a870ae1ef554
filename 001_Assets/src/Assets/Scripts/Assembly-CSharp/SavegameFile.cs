/*
 * Wraps the header of a savegame or scenario file for listing. The preview texture is decoded from
 * the header's screenshot on first request and destroyed by unloadPreviewImage. getName and type
 * read the header, so one must be set before they are called.
 */
using UnityEngine;

public class SavegameFile : AbstractGameContent
{
	public enum SavegameType
	{
		SAVEGAME,
		SCENARIO
	}

	public SavegameHeader savegameHeader;

	private Texture2D texture;

	public override Texture2D getPreviewImage()
	{
		if (texture == null && savegameHeader != null)
		{
			texture = savegameHeader.decodeScreenshotToTexture();
		}
		return texture;
	}

	public override string getName()
	{
		return savegameHeader.name;
	}

	public SavegameType type
	{
		get
		{
			return (!savegameHeader.isScenario) ? SavegameType.SAVEGAME : SavegameType.SCENARIO;
		}
	}

	public void unloadPreviewImage()
	{
		if (!(texture == null))
		{
			Object.Destroy(texture);
			texture = null;
		}
	}
}
