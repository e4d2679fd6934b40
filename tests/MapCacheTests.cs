using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Xunit;

public class MapCacheTests
{
    static void Call(string name, params object[] args)
    {
        MainForm form = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
        GC.SuppressFinalize(form);
        typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
    }

    static Bitmap Source(int width, int height, Func<int, int, Color> colour)
    {
        Bitmap b = new Bitmap(width, height, PixelFormat.Format32bppRgb);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                b.SetPixel(x, y, colour(x, y));
        return b;
    }

    // The colours an 8-bit indexed bitmap gives back: each pixel's index looked up in its palette.
    static Color[] Indexed(Bitmap b)
    {
        Assert.Equal(PixelFormat.Format8bppIndexed, b.PixelFormat);
        BitmapData d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
        byte[] row = new byte[b.Width];
        Color[] entries = b.Palette.Entries;
        Color[] result = new Color[b.Width * b.Height];
        for (int y = 0; y < b.Height; y++)
        {
            Marshal.Copy(d.Scan0 + y * d.Stride, row, 0, b.Width);
            for (int x = 0; x < b.Width; x++)
                result[y * b.Width + x] = entries[row[x]];
        }
        b.UnlockBits(d);
        return result;
    }

    [Fact]
    public void QuantizerKeepsFewColoursExactlyAndMapsManyToNearEntries()
    {
        Color[] few = { Color.FromArgb(10, 200, 30), Color.FromArgb(10, 200, 31), Color.FromArgb(250, 0, 128), Color.Black, Color.White };
        Bitmap a = Source(7, 5, (x, y) => few[(x + 2 * y) % few.Length]);
        Color[] got = Indexed(new Quantizer(256).Convert(a));
        for (int i = 0; i < got.Length; i++)
            Assert.Equal(a.GetPixel(i % 7, i / 7).ToArgb(), got[i].ToArgb());

        // 256 colours into 16: they fill 16 octree cubes of side 64, each entry its cube's mean.
        Bitmap b = Source(16, 16, (x, y) => Color.FromArgb(x * 16, y * 16, 255 - x * 8));
        got = Indexed(new Quantizer(16).Convert(b));
        Assert.Equal(16, got.Select(c => c.ToArgb()).Distinct().Count());
        for (int i = 0; i < got.Length; i++)
        {
            Color c = b.GetPixel(i % 16, i / 16);
            Assert.InRange(Math.Max(Math.Abs(got[i].R - c.R), Math.Max(Math.Abs(got[i].G - c.G), Math.Abs(got[i].B - c.B))), 0, 32);
        }
    }

    [Fact]
    public void CacheFileIsEncodedAndReadsBack()
    {
        Bitmap map = new Quantizer(256).Convert(Source(9, 6, (x, y) => Color.FromArgb(x * 28, y * 40, (x * y) % 256)));
        string path = Path.Combine(Path.GetTempPath(), "uoc-cache-" + Guid.NewGuid().ToString("N") + ".bin");
        try
        {
            Call("WriteBmpToFile", path, map);
            byte[] file = File.ReadAllBytes(path);
            Assert.False(file[0] == 'B' && file[1] == 'M');

            object[] read = { path, null };
            Call("ReadToBmp", read);
            Bitmap back = (Bitmap)read[1];
            Assert.Equal(Indexed(map), Indexed(back));
            Assert.Equal(map.Palette.Entries, back.Palette.Entries);
            Assert.Equal(256, back.Palette.Entries.Length);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void DecompressDxt1DecodesFourColourAndThreeColourBlocks()
    {
        // color0 0xA50A (r20 g40 b10) and color1 0x18FD (r3 g7 b29) expand to (164,162,82) and (25,28,238).
        // Four-colour block: 2/3 and 1/3 mixes, each term rounded down: (117,117,133) and (70,72,185).
        // Three-colour block (endpoints swapped): half of each, rounded down (94,95,160), index 3 black.
        int[][] four = { new[] { 164, 162, 82 }, new[] { 25, 28, 238 }, new[] { 117, 117, 133 }, new[] { 70, 72, 185 } };
        int[][] three = { new[] { 25, 28, 238 }, new[] { 164, 162, 82 }, new[] { 94, 95, 160 }, new[] { 0, 0, 0 } };
        byte[] rows = { 0xE4, 0x1B, 0x4E, 0xB1 };
        int[,] index = { { 0, 1, 2, 3 }, { 3, 2, 1, 0 }, { 2, 3, 0, 1 }, { 1, 0, 3, 2 } };

        string path = Path.Combine(Path.GetTempPath(), "uoc-dxt-" + Guid.NewGuid().ToString("N") + ".dds");
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write(new byte[128]);
            w.Write((ushort)0xA50A); w.Write((ushort)0x18FD); w.Write(rows);
            w.Write((ushort)0x18FD); w.Write((ushort)0xA50A); w.Write(rows);
        }
        byte[] pixels = new byte[8 * 4 * 4];
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = 0xFF;
        GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        try
        {
            Call("DecompressDXT1_File", path, 8, 4, pin.AddrOfPinnedObject());
        }
        finally
        {
            pin.Free();
            File.Delete(path);
        }

        byte[] expected = new byte[pixels.Length];
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 8; x++)
            {
                int[] rgb = (x < 4 ? four : three)[index[y, x % 4]];
                int at = (y * 8 + x) * 4;
                expected[at] = (byte)rgb[2];
                expected[at + 1] = (byte)rgb[1];
                expected[at + 2] = (byte)rgb[0];
            }
        Assert.Equal(expected, pixels);
    }
}
