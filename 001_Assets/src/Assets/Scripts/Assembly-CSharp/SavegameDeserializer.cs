/*
 * Reads a save file as one JSON object per line and turns each line into a header, the park or a
 * new MonoBehaviour, yielding them lazily so callers can report progress with getProgress.
 * getStreamReader picks the decoding by file extension: gzip for .park and .scenario, an embedded
 * gzip payload checked for length and MD5 for .png blueprints, and plain text for anything else.
 * loadNextObject owns the reader and closes it when enumeration ends or its enumerator is
 * disposed. Dispose covers the case where enumeration never started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using Object = UnityEngine.Object;

public class SavegameDeserializer : IDisposable
{
	private StreamReader streamReader;

	private bool disposed;

	/// <summary>
	/// This is the base stream's position after the last line was read. StreamReader buffers ahead,
	/// so the value can be ahead of the text actually parsed.
	/// </summary>
	private long readBytes;

	public SerializationContext serializationContext { get; private set; }

	public SavegameDeserializer(string filePath, SerializationContext serializationContext)
		: this(getStreamReader(filePath), serializationContext)
	{
	}

	public SavegameDeserializer(StreamReader streamReader, SerializationContext serializationContext)
	{
		this.streamReader = streamReader;
		this.serializationContext = serializationContext;
	}

	private static StreamReader getStreamReader(string filePath)
	{
		// A missing file gives a null reader, and loadNextObject then yields nothing.
		if (!File.Exists(filePath))
		{
			return null;
		}
		if (System.IO.Path.GetExtension(filePath).Equals(".park") || System.IO.Path.GetExtension(filePath).Equals(".scenario"))
		{
			return new StreamReader(new GZipInputStream(new FileStream(filePath, FileMode.Open, FileAccess.Read)));
		}
		if (System.IO.Path.GetExtension(filePath).Equals(".png"))
		{
			using (BlueprintReader blueprintReader = new BlueprintReader(filePath))
			{
				// One enumerator is shared between header and payload, so payload reading
				// continues right after the header bytes.
				IEnumerator<byte> enumerator = blueprintReader.readNextByte().GetEnumerator();
				uint dataLength;
				byte[] expectedHash;
				using (MemoryStream headerStream = new MemoryStream())
				{
					while (enumerator.MoveNext())
					{
						headerStream.WriteByte(enumerator.Current);
						// The header is 23 bytes: two ID bytes, one skipped byte, a 4-byte data
						// length and a 16-byte MD5 hash.
						if (headerStream.Length >= 23)
						{
							break;
						}
					}
					if (headerStream.Length < 23)
					{
						Debug.LogWarning("Couldn't read header, data too short.");
						return null;
					}
					headerStream.Position = 0L;
					BinaryReader binaryReader = new BinaryReader(headerStream);
					try
					{
						byte idByte1 = binaryReader.ReadByte();
						byte idByte2 = binaryReader.ReadByte();
						if (idByte1 != 83 || idByte2 != 77)
						{
							Debug.LogWarning("Header ID bytes don't match (" + idByte1 + ", " + idByte2 + ").");
							return null;
						}
						binaryReader.ReadByte();
						dataLength = binaryReader.ReadUInt32();
						expectedHash = binaryReader.ReadBytes(16);
					}
					finally
					{
						binaryReader?.Dispose();
					}
				}
				MemoryStream dataStream = new MemoryStream();
				while (enumerator.MoveNext())
				{
					dataStream.WriteByte(enumerator.Current);
					// Stops at exactly dataLength bytes; any bytes after the payload are ignored.
					if (dataStream.Length >= dataLength)
					{
						break;
					}
				}
				dataStream.Position = 0L;
				if (dataStream.Length < dataLength)
				{
					Debug.LogWarning("Data is shorter than expected.");
					dataStream.Dispose();
					return null;
				}
				byte[] computedHash;
				using (MD5 md5 = MD5.Create())
				{
					// Hashes from position 0 to the end of the stream, which is exactly dataLength
					// bytes after the loop above.
					computedHash = md5.ComputeHash(dataStream);
				}
				if (expectedHash.Length != computedHash.Length)
				{
					Debug.LogWarning("Unexpected MD5 hash length.");
					dataStream.Dispose();
					return null;
				}
				for (int i = 0; i < expectedHash.Length; i++)
				{
					if (expectedHash[i] != computedHash[i])
					{
						Debug.LogWarning("MD5 hashs don't match.");
						dataStream.Dispose();
						return null;
					}
				}
				// Rewinds because hashing left the stream at its end.
				dataStream.Position = 0L;
				return new StreamReader(new GZipInputStream(dataStream));
			}
		}
		// Any other extension is read as uncompressed text.
		return new StreamReader(filePath);
	}

	public IEnumerable<ISerialized> loadNextObject()
	{
		if (streamReader == null || disposed)
		{
			yield break;
		}
		using (StreamReader reader = streamReader)
		{
			int lineNumber = 1;
			for (string jsonString = readLine(reader); jsonString != null; jsonString = readLine(reader))
			{
				// Updated before parsing so getProgress already counts this line.
				readBytes = reader.BaseStream.Position;
				Dictionary<string, object> values = (Dictionary<string, object>)MiniJSON.Json.Deserialize(jsonString);
				if (values == null || !values.ContainsKey("@type"))
				{
					Debug.LogWarning("Not a valid JSON string! Skipping line number #" + lineNumber + ": " + jsonString);
					// A bad first line ends the whole load; a bad later line is only skipped.
					if (lineNumber == 1)
					{
						Debug.LogWarning("First line of the file needs to be a valid JSON string. Might not be a savegame at all? Aborting.");
						break;
					}
					continue;
				}
				ISerialized deserializedObject = null;
				switch ((string)values["@type"])
				{
				case "SavegameHeader":
					deserializedObject = new SavegameHeader();
					break;
				case "BlueprintHeader":
					deserializedObject = new BlueprintHeader();
					break;
				case "Park":
					// No park is created here; the existing GameController park receives the
					// values.
					deserializedObject = GameController.Instance.park;
					break;
				default:
					// Any other @type goes through Serializer, which can return null; the null is
					// still yielded below.
					deserializedObject = Serializer.instantiateMonoBehaviour(serializationContext, values);
					break;
				}
				if (deserializedObject != null)
				{
					Serializer.deserialize(serializationContext, deserializedObject, values);
					SerializedMonoBehaviour serializedMonoBehaviour = deserializedObject as SerializedMonoBehaviour;
					if (serializedMonoBehaviour != null)
					{
						// Loaded objects start inactive, so activating them is left to the caller.
						serializedMonoBehaviour.gameObject.SetActive(false);
						serializedMonoBehaviour.setDebugLoadedFromLineNumber(lineNumber);
					}
					else if (deserializedObject is FileHeader)
					{
						// Headers are stored on the context, which is how tryDeserialize and its
						// callers read them back.
						serializationContext.header = deserializedObject as FileHeader;
					}
				}
				yield return deserializedObject;
				lineNumber++;
			}
			reader.Close();
		}
	}

	private string readLine(StreamReader reader)
	{
		string result = null;
		try
		{
			result = reader.ReadLine();
			return result;
		}
		catch (Exception ex)
		{
			// A read error is logged and returns null, which ends the loop in loadNextObject just
			// like end of file.
			Debug.LogError("Exception when trying to read from file: " + ex);
			return result;
		}
	}

	private long getLength()
	{
		if (streamReader == null || streamReader.BaseStream == null || !streamReader.BaseStream.CanSeek)
		{
			return 0L;
		}
		return streamReader.BaseStream.Length;
	}

	/// <summary>
	/// Without a seekable base stream there is no length, so progress is reported as 1. Otherwise,
	/// for example, 3000 of 12000 bytes read gives 0.25.
	/// </summary>
	public float getProgress()
	{
		long length = getLength();
		if (length == 0L)
		{
			return 1f;
		}
		return (float)readBytes / (float)length;
	}

	public virtual void Dispose()
	{
		// Only the first call disposes the reader; later calls do nothing.
		if (!disposed)
		{
			if (streamReader != null)
			{
				streamReader.Dispose();
			}
			disposed = true;
		}
	}
}
