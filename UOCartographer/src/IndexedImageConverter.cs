using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// Reduces a 32-bit image to 8-bit indexed: an optional pixel visit pass, then the palette, then a
/// per-pixel index lookup.
/// </summary>
public abstract class IndexedImageConverter
{
    private bool _singlePass;

    public IndexedImageConverter(bool singlePass)
    {
        _singlePass = singlePass;
    }

    protected abstract unsafe byte GetPixelIndex(PixelValue* pixel);
    protected abstract ColorPalette BuildPalette(ColorPalette original);

    public Bitmap Convert(Image source)
    {
        int width = source.Width;
        int height = source.Height;

        Rectangle rect = new Rectangle(0, 0, width, height);
        // The source must be a Bitmap; any other Image type throws InvalidCastException here.
        Bitmap bitmap = (Bitmap)source;
        Bitmap output = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
        BitmapData data = null;

        try
        {
            // Locking as Format32bppArgb converts any source format, so every pixel fits the
            // 4-byte PixelValue layout.
            data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            if (!_singlePass)
            {
                // The visit pass runs only for converters built with singlePass false.
                PreprocessPixels(data, width, height);
            }

            // Palette is returned as a copy, so the built one must be assigned back; it is built
            // after the visit pass so it can use what was gathered there.
            output.Palette = BuildPalette(output.Palette);

            QuantizePixels(data, output, width, height, rect);
        }
        finally
        {
            bitmap.UnlockBits(data);
        }

        return output;
    }

    protected virtual unsafe void PreprocessPixels(BitmapData sourceData, int width, int height)
    {
        byte* ptr = (byte*)sourceData.Scan0.ToPointer();

        for (int i = 0; i < height; i++)
        {
            PixelValue* color32Ptr = (PixelValue*)ptr;
            for (int j = 0; j < width; j++)
            {
                VisitPixel(color32Ptr);
                color32Ptr++;
            }
            // Rows may be padded, so each row starts Stride bytes after the previous one rather
            // than width * 4.
            ptr += sourceData.Stride;
        }
    }

    protected virtual unsafe void QuantizePixels(BitmapData sourceData, Bitmap output, int width, int height, Rectangle bounds)
    {
        BitmapData outputData = null;
        try
        {
            outputData = output.LockBits(
                bounds,
                ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed
            );

            byte* pSourcePixel = (byte*)sourceData.Scan0.ToPointer();
            PixelValue* pPreviousPixel = (PixelValue*)pSourcePixel;
            PixelValue* pCurrentPixel = (PixelValue*)pSourcePixel;

            byte* pDestinationPixel = (byte*)outputData.Scan0.ToPointer();
            // Seeds the cached index from the first pixel, so the first comparison matches without
            // a second lookup.
            byte pixelValue = GetPixelIndex(pCurrentPixel);
            *pDestinationPixel = pixelValue;

            for (int y = 0; y < height; y++)
            {
                pCurrentPixel = (PixelValue*)pSourcePixel;
                pDestinationPixel = (byte*)outputData.Scan0.ToPointer() + (y * outputData.Stride);

                for (int x = 0; x < width; x++)
                {
                    if (pPreviousPixel->Argb != pCurrentPixel->Argb)
                    {
                        // Lookups happen only when the colour differs from the last looked-up
                        // pixel, so GetPixelIndex must give the same index for the same ARGB; a
                        // run of 1000 identical pixels costs one call.
                        pixelValue = GetPixelIndex(pCurrentPixel);
                        pPreviousPixel = pCurrentPixel;
                    }
                    *pDestinationPixel = pixelValue;

                    pCurrentPixel++;
                    pDestinationPixel++;
                }
                pSourcePixel += sourceData.Stride;
            }
        }
        finally
        {
            output.UnlockBits(outputData);
        }
    }

    protected virtual unsafe void VisitPixel(PixelValue* pixel)
    {
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct PixelValue
    {
        [FieldOffset(0x0)]
        public byte Blue;
        [FieldOffset(0x1)]
        public byte Green;
        [FieldOffset(0x2)]
        public byte Red;
        [FieldOffset(0x3)]
        public byte Alpha;
        /// <summary>
        /// Argb overlays the four bytes; in little-endian order B, G, R, A it reads 0xAARRGGBB,
        /// e.g. B=0x10, G=0x20, R=0x30, A=0xFF gives 0xFF302010.
        /// </summary>
        [FieldOffset(0x0)]
        public int Argb;
    }
}
