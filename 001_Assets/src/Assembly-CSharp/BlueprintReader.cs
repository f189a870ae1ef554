/*
 * Reads back the bytes hidden in a blueprint PNG: the lowest bit of each of the first four channel
 * values of every pixel, row by row, eight bits to a byte, yielded lazily.
 */
using System;
using UnityEngine;
using Hjg.Pngcs;
using System.IO;
using System.Collections.Generic;
using Hjg.Pngcs.Chunks;

public class BlueprintReader : IDisposable {

	private MemoryStream memoryStream;
	private PngReader pngr;

	public BlueprintReader(string filePath) {
		this.pngr = FileHelper.CreatePngReader(filePath);
	}

	public IEnumerable<byte> readNextByte() {
		int bitIndex = 0;
		int byteIndex = 0;
		int dataByte = 0;
		int channels = pngr.ImgInfo.Channels;

		for (int row = 0; row < pngr.ImgInfo.Rows; row++) {
			ImageLine l1 = pngr.ReadRowInt(row);
			for (int j = 0; j < pngr.ImgInfo.Cols; j++) {
				for (int c = 0; c < 4; c++) {
					int color = l1.Scanline[j * channels + c];
					int dataBit = color & 1;

					// Sets bit bitIndex of dataByte to dataBit, so bits arrive least significant
					// first; for example bits 1,0,1,0,0,0,0,0 give 5.
					dataByte = dataByte ^ ((-dataBit ^ dataByte) & (1 << bitIndex));
					
					bitIndex++;

					if (bitIndex >= 8) {
						yield return (byte) dataByte;
						bitIndex = 0;
						dataByte = 0;
						byteIndex++;
					}
				}
			}

		}
	}

	/// <summary>
	/// Must be called when reading is finished to end the PNG reader.
	/// </summary>
	public void Dispose() {
		pngr.End();
	}
}
