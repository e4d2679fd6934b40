/*
 * Renders a map into a caller-supplied 32-bit pixel buffer from three files: terrain blocks, a
 * statics index and statics data. Colours come from a 16-bit palette file that LoadPalette decodes
 * into three static float arrays. LoadTextureIntoBuffer loads these arrays when they are missing
 * and clears them at the end, so each render rereads the palette. Terrain is drawn first in 8x8
 * blocks, statics are laid over it by height, and then a shading pass and an alpha reset run.
 */
using System;
using System.IO;
using System.Windows.Forms;

sealed class ClassicMapLoader
{
	/// <summary>
	/// Palette channels scaled to 0..1 and indexed by colour index; they stay null until
	/// LoadPalette fills them.
	/// </summary>
	static float[] red;
	static float[] green;
	static float[] blue;
	public ClassicMapLoader()
	{
	}
	/// <summary>
	/// The buffer holds rows of stride bytes with 4 bytes per pixel in blue, green, red, alpha
	/// order; while rendering, alpha holds each pixel's signed altitude.
	/// </summary>
	internal unsafe static void LoadTextureIntoBuffer(int mapIndex, int width, int height, IntPtr buffer, int stride, string dataPath, string mapFileName)
	{
		byte* pixels = (byte*)buffer.ToPointer();
		// If any channel array is missing, the palette is reloaded, and a failed load returns with
		// the buffer unchanged.
		if (red == null || green == null || blue == null)
		{
			if (!LoadPalette(dataPath))
			{
				return;
			}
		}
		string separator = StringDecryptor.DecodeString(-1095774372);
		BinaryReader mapReader = new BinaryReader(File.Open(dataPath + separator + mapFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
		BinaryReader indexReader = new BinaryReader(File.Open(dataPath + StringDecryptor.DecodeString(-1095776305) + mapIndex + StringDecryptor.DecodeString(-1095776271), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
		BinaryReader staticsReader = new BinaryReader(File.Open(dataPath + StringDecryptor.DecodeString(-1095776282) + mapIndex + StringDecryptor.DecodeString(-1095776271), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
		int column = 0;
		int row = 0;
		// Blocks are read in file order: row steps by 8 until it reaches height, then column steps
		// by 8 and row resets. For height 16 the order is (0,0), (0,8), (8,0), (8,8).
		while (column < width)
		{
			Application.DoEvents();
			// A 4-byte block header is skipped, then 64 cells of 3 bytes each (colour index,
			// altitude) follow.
			mapReader.ReadUInt32();
			for (int offsetY = 0; offsetY < 8; offsetY++)
			{
				for (int offsetX = 0; offsetX < 8; offsetX++)
				{
					ushort colorIndex = mapReader.ReadUInt16();
					sbyte altitude = mapReader.ReadSByte();
					pixels[(row + offsetY) * stride + (column + offsetX) * 4 + 3] = (byte)altitude;
					pixels[(row + offsetY) * stride + (column + offsetX) * 4 + 2] = (byte)(red[colorIndex] * 255f);
					pixels[(row + offsetY) * stride + (column + offsetX) * 4 + 1] = (byte)(green[colorIndex] * 255f);
					pixels[(row + offsetY) * stride + (column + offsetX) * 4] = (byte)(blue[colorIndex] * 255f);
				}
			}
			// Each index entry is 12 bytes: offset, byte length and a skipped value. An offset of
			// uint.MaxValue means the block has no statics.
			uint staticsOffset = indexReader.ReadUInt32();
			uint staticsLength = indexReader.ReadUInt32();
			indexReader.ReadUInt32();
			// When the setting is unset or not positive it becomes 16384, and that value is added
			// to every static's colour index.
			if (MainForm.settings.RCSOffset <= 0)
			{
				MainForm.settings.RCSOffset = 16384;
			}
			if (staticsOffset != uint.MaxValue)
			{
				staticsReader.BaseStream.Seek(staticsOffset, SeekOrigin.Begin);
				// Each static record is 7 bytes: colour index, x and y within the block, altitude
				// and 2 skipped bytes; the length counts down in bytes.
				for (; staticsLength > 0u; staticsLength -= 7u)
				{
					ushort colorIndex = staticsReader.ReadUInt16();
					int offsetX = staticsReader.ReadByte();
					int offsetY = staticsReader.ReadByte();
					sbyte altitude = staticsReader.ReadSByte();
					staticsReader.ReadUInt16();
					colorIndex += (ushort)MainForm.settings.RCSOffset;
					// Statics that land outside the image or index past the palette are skipped.
					if (column + offsetX >= width || row + offsetY >= height || colorIndex >= red.Length || colorIndex >= green.Length || colorIndex >= blue.Length)
					{
						continue;
					}
					// A static replaces the pixel only if it is at least as high as what is
					// already there and some channel exceeds 15. Its altitude is then stored, so
					// later statics compare against it. For example, a static at 5 over terrain at
					// 5 is drawn, but one at 4 is not.
					if (altitude >= (sbyte)pixels[(row + offsetY) * stride + (column + offsetX) * 4 + 3])
					{
						ushort r = (ushort)(red[colorIndex] * 255f);
						ushort g = (ushort)(green[colorIndex] * 255f);
						ushort b = (ushort)(blue[colorIndex] * 255f);
						if (r > 15 || g > 15 || b > 15)
						{
							pixels[(row + offsetY) * stride + (column + offsetX) * 4 + 3] = (byte)altitude;
							pixels[(row + offsetY) * stride + (column + offsetX) * 4 + 2] = (byte)r;
							pixels[(row + offsetY) * stride + (column + offsetX) * 4 + 1] = (byte)g;
							pixels[(row + offsetY) * stride + (column + offsetX) * 4] = (byte)b;
						}
					}
				}
			}
			row += 8;
			if (row >= height)
			{
				row = 0;
				column += 8;
			}
		}
		row = 1;
		// Compares each pixel's altitude with the pixel down-left and recolours the pixel
		// down-right. Because heightDifference ends at 0, a lower pixel scales that colour by
		// 80/100 (200 becomes 160) and a higher one by 100/80 (220 becomes 275, clamped to 255).
		// Only colour bytes change, so the altitude comparisons stay valid.
		while (row < height - 1)
		{
			Application.DoEvents();
			for (column = 1; column < width - 1; column++)
			{
				int altitude = (sbyte)pixels[row * stride + column * 4 + 3];
				int neighbour = (sbyte)pixels[(row + 1) * stride + (column - 1) * 4 + 3];
				int heightDifference = altitude - neighbour;
				if (heightDifference < 0)
				{
					heightDifference = -heightDifference;
				}
				if (heightDifference > 10)
				{
					heightDifference = 10;
				}
				heightDifference *= 2;
				heightDifference = 20 - heightDifference;
				heightDifference = 0;
				if (altitude < (sbyte)pixels[(row + 1) * stride + (column - 1) * 4 + 3])
				{
					ushort r = pixels[(row + 1) * stride + (column + 1) * 4 + 2];
					ushort g = pixels[(row + 1) * stride + (column + 1) * 4 + 1];
					ushort b = pixels[(row + 1) * stride + (column + 1) * 4];
					r = (ushort)(r * (80 + heightDifference) / 100);
					g = (ushort)(g * (80 + heightDifference) / 100);
					b = (ushort)(b * (80 + heightDifference) / 100);
					if (r > 255)
					{
						r = 255;
					}
					if (g > 255)
					{
						g = 255;
					}
					if (b > 255)
					{
						b = 255;
					}
					if (r < 0)
					{
						r = 0;
					}
					if (g < 0)
					{
						g = 0;
					}
					if (b < 0)
					{
						b = 0;
					}
					pixels[(row + 1) * stride + (column + 1) * 4 + 2] = (byte)r;
					pixels[(row + 1) * stride + (column + 1) * 4 + 1] = (byte)g;
					pixels[(row + 1) * stride + (column + 1) * 4] = (byte)b;
				}
				else if (altitude > (sbyte)pixels[(row + 1) * stride + (column - 1) * 4 + 3])
				{
					ushort r = pixels[(row + 1) * stride + (column + 1) * 4 + 2];
					ushort g = pixels[(row + 1) * stride + (column + 1) * 4 + 1];
					ushort b = pixels[(row + 1) * stride + (column + 1) * 4];
					r = (ushort)(r * 100 / (80 + heightDifference));
					g = (ushort)(g * 100 / (80 + heightDifference));
					b = (ushort)(b * 100 / (80 + heightDifference));
					if (r > 255)
					{
						r = 255;
					}
					if (g > 255)
					{
						g = 255;
					}
					if (b > 255)
					{
						b = 255;
					}
					if (r < 0)
					{
						r = 0;
					}
					if (g < 0)
					{
						g = 0;
					}
					if (b < 0)
					{
						b = 0;
					}
					pixels[(row + 1) * stride + (column + 1) * 4 + 2] = (byte)r;
					pixels[(row + 1) * stride + (column + 1) * 4 + 1] = (byte)g;
					pixels[(row + 1) * stride + (column + 1) * 4] = (byte)b;
				}
			}
			row++;
		}
		// Sets alpha to 255 for rows 2 to height-1 and columns 2 to width-1.
		row = 1;
		while (row < height - 1)
		{
			for (column = 1; column < width - 1; column++)
			{
				pixels[(row + 1) * stride + (column + 1) * 4 + 3] = byte.MaxValue;
			}
			row++;
		}
		Application.DoEvents();
		staticsReader.Close();
		indexReader.Close();
		mapReader.Close();
		mapReader = null;
		indexReader = null;
		staticsReader = null;
		// Clearing the palette makes the next call reload it.
		red = null;
		green = null;
		blue = null;
		GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
		Application.DoEvents();
	}
	/// <summary>
	/// Reads length/2 little-endian 16-bit entries, with 5-bit channels in bits 10-14 (red), 5-9
	/// (green) and 0-4 (blue). For example, 0x7C00 gives red 1, green 0 and blue 0. If the file is
	/// missing or cannot be opened, it shows a message and returns false.
	/// </summary>
	internal static bool LoadPalette(string dataPath)
	{
		string palettePath = dataPath + StringDecryptor.DecodeString(-1095776745);
		if (!File.Exists(palettePath))
		{
			MessageBox.Show(StringDecryptor.DecodeString(-1095776765), StringDecryptor.DecodeString(-1095778052));
			return false;
		}
		long length = new FileInfo(palettePath).Length;
		red = new float[length / 2L];
		green = new float[length / 2L];
		blue = new float[length / 2L];
		BinaryReader reader = null;
		try
		{
			reader = new BinaryReader(File.Open(palettePath, FileMode.Open));
		}
		catch
		{
			MessageBox.Show(StringDecryptor.DecodeString(-1095776641), StringDecryptor.DecodeString(-1095778052));
			return false;
		}
		for (int index = 0; index < length / 2L; index++)
		{
			byte value = reader.ReadByte();
			ushort color = value;
			value = reader.ReadByte();
			color |= (ushort)(value << 8);
			float r = color >> 10 & 31;
			float g = color >> 5 & 31;
			float b = color & 31;
			r /= 31f;
			g /= 31f;
			b /= 31f;
			red[index] = r;
			green[index] = g;
			blue[index] = b;
		}
		reader.Close();
		return true;
	}
}
