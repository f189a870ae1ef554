/*
 * Holds the summary data written at the start of a save and read back when saves are listed.
 * serialize renders the main camera at 1600×1600, scales the image down to 200×200 and stores it
 * as base64 PNG next to the other fields; deserialize decodes it again. tryDeserialize opens a
 * file and accepts it only if its first object is a SavegameHeader whose version is in range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SavegameHeader : FileHeader
{
	[Serialized]
	public int parkDate;

	[Serialized]
	public float money;

	[Serialized]
	public int guestCount;

	[Serialized]
	public float parkRating;

	[DontSerializeIn(SerializationContext.Context.Scenario)]
	[Serialized]
	public float timePlayed;

	[Serialized]
	public bool isScenario;

	[Serialized]
	public ParkSettings parkSettings;

	[Serialized]
	public Scenario scenario;

	public byte[] screenshot;

	/// <summary>
	/// Reads only the first object. Its enumerator is disposed right afterward, and the header
	/// remains available through serializationContext.header.
	/// </summary>
	public static SavegameDeserializer tryDeserialize(string filePath)
	{
		SavegameDeserializer savegameDeserializer = null;
		try
		{
			savegameDeserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Savegame));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed instantiating deserializer for " + filePath + ": " + ex);
			return null;
		}
		ISerialized iSerialized = null;
		using (IEnumerator<ISerialized> enumerator = savegameDeserializer.loadNextObject().GetEnumerator())
		{
			if (enumerator.MoveNext())
			{
				iSerialized = enumerator.Current;
			}
		}
		SavegameHeader savegameHeader = iSerialized as SavegameHeader;
		// Rejects versions outside 0 to 23 and any first object that is not a SavegameHeader.
		if (savegameHeader == null || savegameHeader.savegameVersion < 0 || savegameHeader.savegameVersion > 23)
		{
			return null;
		}
		return savegameDeserializer;
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		int width = 200;
		int height = 200;
		// Renders at 8× the 200-pixel size, which is 1600×1600, then scales down bilinearly.
		int superSampling = 8;
		RenderTexture renderTexture = new RenderTexture(width * superSampling, height * superSampling, 24);
		// The main camera targets the texture only for this single render and is reset right
		// after.
		Camera.main.targetTexture = renderTexture;
		Texture2D texture2D = new Texture2D(width * superSampling, height * superSampling, TextureFormat.ARGB32, false);
		Camera.main.Render();
		RenderTexture.active = renderTexture;
		texture2D.ReadPixels(new Rect(0f, 0f, width * superSampling, height * superSampling), 0, 0);
		TextureScale.Bilinear(texture2D, width, height);
		Camera.main.targetTexture = null;
		RenderTexture.active = null;
		UnityEngine.Object.Destroy(renderTexture);
		screenshot = texture2D.EncodeToPNG();
		UnityEngine.Object.Destroy(texture2D);
		// The PNG is stored as base64 text so it fits in the one-line JSON record.
		values.Add("screenshot", Convert.ToBase64String(screenshot));
		base.serialize(context, values);
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (values.ContainsKey("screenshot"))
		{
			screenshot = Convert.FromBase64String((string)values["screenshot"]);
		}
		// If the file has no savegame version, the header's game version is used instead.
		if (savegameVersion <= 0)
		{
			savegameVersion = gameVersion;
		}
	}

	public Texture2D decodeScreenshotToTexture()
	{
		if (screenshot != null && screenshot.Length > 0)
		{
			Texture2D texture2D = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			texture2D.filterMode = FilterMode.Bilinear;
			if (!texture2D.LoadImage(screenshot))
			{
				UnityEngine.Object.Destroy(texture2D);
				return null;
			}
			// Images 8 pixels wide or less count as no screenshot.
			if (texture2D.width <= 8)
			{
				UnityEngine.Object.Destroy(texture2D);
				return null;
			}
			return texture2D;
		}
		return null;
	}
}
