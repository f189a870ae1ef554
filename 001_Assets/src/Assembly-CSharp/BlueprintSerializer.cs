/*
 * Writes a set of objects as a blueprint: a PNG preview whose pixels carry the serialized data in
 * their lowest bits. getSerialized builds the payload as gzipped JSON lines, the header first and
 * then one line per serializable object, wrapped in a binary frame with length and MD5. save
 * renders a screenshot, composites it between fixed background and foreground images, and embeds
 * the payload bits row by row while writing the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;

public class BlueprintSerializer {

	/// <summary>
	/// A 512 by 512 image holds 512 x 512 x 4 = 1,048,576 bits at one bit per channel, the value
	/// getAvailableBitsCount returns.
	/// </summary>
	public const int blueprintWidth = 512;
	public const int blueprintHeight = 512;

	private List<SerializedMonoBehaviour> serializedObjects;
	private string name;

	public BlueprintSerializer(List<SerializedMonoBehaviour> serializedObjects, string name) {
		this.serializedObjects = serializedObjects;
		this.name = name;
	}

	public byte[] getSerialized() {
		SerializationContext context = new SerializationContext(SerializationContext.Context.Blueprint);
		
        BlueprintHeader header = new BlueprintHeader();
        header.name = name;
        // 23 is also the highest version tryDeserialize accepts.
        header.savegameVersion = 23;
        header.gameVersion = 34;
        header.gameVersionName = "Alpha 10";
        header.date = DateTime.Now.Ticks;
        header.manufacturerName = Settings.Instance.blueprintManufacturerName;

        foreach (SerializedMonoBehaviour smb in serializedObjects) {
            if (!smb.canBeSerialized()) {
                continue;
            }

            if (smb is BuildableObject) {
                // Only BuildableObjects that can be serialized add to approximateCost.
                header.approximateCost += (smb as BuildableObject).getRealPrice();
            }

            header.addSerializedObject(smb);
        }

        byte[] gzipData;

        MemoryStream stream = new MemoryStream();
        using (stream) {
            Stream gz = new GZipOutputStream(stream);
            using (StreamWriter writer = new StreamWriter(gz)) {
                // The header is the first line, read back by tryDeserialize as the first object;
                // each later line is one object.
                writer.WriteLine(MiniJSON.Json.Serialize(Serializer.serialize(context, header)));

                for (int i = 0; i < serializedObjects.Count; i++) {
                    SerializedMonoBehaviour smb = serializedObjects[i];
                    if (!smb.canBeSerialized()) {
                        continue;
                    }

                    writer.WriteLine(smb.getJSONString(context));
                }
            }
        }

        // ToArray still works on a disposed MemoryStream, and disposing the writer has already
        // flushed and closed the gzip stream.
        gzipData = stream.ToArray();

        // Length of the gzipped payload in bytes, stored in the frame.
        uint headerLength = (uint) gzipData.Length;

        byte[] md5Bytes;

        // get md5 checksum of gzipped data
        using (MD5 md5Provider = MD5.Create()) {
            md5Bytes = md5Provider.ComputeHash(gzipData);
        }

        // Frame layout is 2 magic bytes, 1 revision byte, a 4-byte little-endian length, a 16-byte
        // MD5 and then the gzip bytes, so 23 bytes precede the payload. A 1000-byte payload gives
        // 1023 bytes, which is 8184 bits or 2046 pixels at 4 bits each.
        stream = new MemoryStream();
        using (stream) {
            using (BinaryWriter binaryWriter = new BinaryWriter(stream)) {
                // "magic code"
                binaryWriter.Write((byte) 'S');
                binaryWriter.Write((byte) 'M');

                // format revision
                byte revision = 1;
                binaryWriter.Write(revision);

                // write lenght of gzipData
                binaryWriter.Write(headerLength);

                // write md5 checksum
                binaryWriter.Write(md5Bytes);

                binaryWriter.Write(gzipData);
            }
        }

        byte[] finalBytes = stream.ToArray();

        return finalBytes;
	}

	public void save(string filePath) {
        byte[] finalBytes = getSerialized();

        long totalMemory = finalBytes.Length * 8;
        Debug.Log("total blueprint: " + finalBytes.Length / 1024 + " kb, " + finalBytes.Length * 8 + " bit");
        
        // write MemoryStream to a png file at the specified destination
        BlueprintScreenshotCamera screenshotCamera = UnityEngine.Object.Instantiate(AssetManager.Instance.blueprintScreenshotCameraGO);
        List<GameObject> gameObjects = new List<GameObject>();
        foreach (SerializedMonoBehaviour smb in serializedObjects) {
            gameObjects.Add(smb.gameObject);
        }
        Texture2D texture = screenshotCamera.takeScreenshot(BlueprintSerializer.blueprintWidth, BlueprintSerializer.blueprintHeight, gameObjects.ToArray());
        UnityEngine.Object.Destroy(screenshotCamera.gameObject);

        // The screenshot is written to a temporary PNG, read back row by row below and deleted at
        // the end.
        string tempImagePath = GameController.blueprintsPath + "/temp.png";

        File.WriteAllBytes(tempImagePath, texture.EncodeToPNG());

        UnityEngine.Object.Destroy(texture);

        // Both overlay images are indexed with the screenshot's row count and channel count, so
        // they must share its size and channel layout.
        PngReader pngrBg = FileHelper.CreatePngReader(System.IO.Path.Combine(Application.streamingAssetsPath, "designsave_bg.png"));
        PngReader pngrFg = FileHelper.CreatePngReader(System.IO.Path.Combine(Application.streamingAssetsPath, "designsave_fg.png"));

        PngReader pngr = FileHelper.CreatePngReader(tempImagePath);
        PngWriter pngw = FileHelper.CreatePngWriter(filePath, pngr.ImgInfo, true);

        int chunkMask = ChunkCopyBehaviour.COPY_ALL_SAFE;
        pngw.CopyChunksFirst(pngr, chunkMask);

        int channels = pngr.ImgInfo.Channels;
        
        int byteIndex = 0;
        int bitIndex = 0;

        int dataByte;

        for (int row = 0; row < pngr.ImgInfo.Rows; row++) {
            // writer:
            ImageLine l1 = pngr.ReadRowInt(row);
            ImageLine bgLine = pngrBg.ReadRowInt(row);
            ImageLine fgLine = pngrFg.ReadRowInt(row);
            for (int j = 0; j < pngr.ImgInfo.Cols; j++) {
                // Blends the screenshot over the background. For example, source alpha 0.5 on an
                // opaque background gives combined alpha 0.5 + 1 x 0.5 = 1, and each colour
                // channel is an even mix of the two.
                float alphaSource = (float) l1.Scanline[j * channels + 3] / 255f;
                float alphaDestination = (float) bgLine.Scanline[j * channels + 3] / 255f;
                
                float prevImgAlpha = (alphaSource + alphaDestination * (1f - alphaSource));
                
                for (int c = 0; c < 3; c++) {
                    l1.Scanline[j * channels + c] = Mathf.RoundToInt((l1.Scanline[j * channels + c] * alphaSource + bgLine.Scanline[j * channels + c] * alphaDestination * (1f - alphaSource)) / prevImgAlpha);
                }

                // The second pass puts the foreground over that result, using the combined alpha
                // as the destination alpha.
                alphaSource = fgLine.Scanline[j * channels + 3] / 255f;
                alphaDestination = prevImgAlpha;
                float newImgAlpha = (alphaSource + alphaDestination * (1f - alphaSource));

                l1.Scanline[j * channels + 3] = Mathf.RoundToInt(newImgAlpha * 255f);

                for (int c = 0; c < 3; c++) {
                    l1.Scanline[j * channels + c] = Mathf.RoundToInt((fgLine.Scanline[j * channels + c] * alphaSource + l1.Scanline[j * channels + c] * alphaDestination * (1f - alphaSource)) / newImgAlpha);
                }

                // Stores four bits per pixel, one in the lowest bit of each channel including
                // alpha, taking each byte low bit first, which is the order BlueprintReader
                // reassembles.
                if (byteIndex < finalBytes.Length) {
                    for (int c = 0; c < 4; c++) {
                        int color = l1.Scanline[j * channels + c];
                        byte b1 = (byte) finalBytes[byteIndex];
                        ushort dataBit = (ushort)((b1 >> bitIndex) & 1);

                        // Replaces bit 0 of the channel with dataBit; for example, 200 with bit 1
                        // becomes 201, and 201 with bit 0 becomes 200.
                        color = color ^ ((-dataBit ^ color) & (1 << 0));
                        l1.Scanline[j * channels + c] = color;

                        bitIndex++;

                        if (bitIndex >= 8) {
                            bitIndex = 0;
                            byteIndex++;
                            if (byteIndex >= finalBytes.Length) {
                                // This break only leaves the channel loop; the byteIndex check
                                // above stops writing for the remaining pixels, which keep their
                                // composited values.
                                break;
                            }
                        }
                    }
                }
            }
            pngw.WriteRow(l1, row);
        }

        // Once every byte is written, bitIndex is 0, so this prints the payload length times 8.
        Debug.Log("wrote " + (byteIndex * 8 + bitIndex) + " bit");

        pngw.CopyChunksLast(pngr, chunkMask);

        pngw.End();
        pngr.End();

        File.Delete(tempImagePath);
	}

	public static long getAvailableBitsCount() {
		return 1024 * 1024;
	}
}
