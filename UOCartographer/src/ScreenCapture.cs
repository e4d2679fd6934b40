using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class ScreenCapture
{
    public struct ScreenSize
    {
        public int Width;
        public int Height;
    }

    /// <summary>
    /// Copies the desktop into a new GDI+ bitmap; returns null if the compatible bitmap cannot be
    /// created.
    /// </summary>
    private static Bitmap captureScreen()
    {
        IntPtr desktopWindow = User32.GetDesktopWindow();
        IntPtr windowDC = User32.GetDC(desktopWindow);
        IntPtr memoryDC = Gdi32.CreateCompatibleDC(windowDC);
        ScreenSize size = default(ScreenSize);
        size.Width = User32.GetSystemMetrics(0);
        size.Height = User32.GetSystemMetrics(1);
        IntPtr bitmapHandle = Gdi32.CreateCompatibleBitmap(windowDC, size.Width, size.Height);
        if (bitmapHandle != IntPtr.Zero)
        {
            IntPtr previousObject = Gdi32.SelectObject(memoryDC, bitmapHandle);
            Gdi32.BitBlt(memoryDC, 0, 0, size.Width, size.Height, windowDC, 0, 0, 13369376);
            // The captured bitmap must be deselected from the memory DC before it is converted and
            // deleted.
            Gdi32.SelectObject(memoryDC, previousObject);
            Gdi32.DeleteDC(memoryDC);
            User32.ReleaseDC(desktopWindow, windowDC);
            // FromHbitmap builds a separate GDI+ bitmap, so the GDI bitmap can be deleted straight
            // after.
            Bitmap result = Bitmap.FromHbitmap(bitmapHandle);
            Gdi32.DeleteObject(bitmapHandle);
            GC.Collect();
            return result;
        }
        return null;
    }

    private static Bitmap captureCursor(ref int x, ref int y)
    {
        User32.CURSORINFO cursorinfo = default(User32.CURSORINFO);
        cursorinfo.cbSize = Marshal.SizeOf(cursorinfo);

        // Only flags equal to 1 yield a cursor image; otherwise null is returned and the capture
        // has no pointer.
        if (User32.GetCursorInfo(out cursorinfo) && cursorinfo.flags == 1)
        {
            IntPtr hicon = User32.CopyIcon(cursorinfo.hCursor);
            if (User32.GetIconInfo(hicon, out User32.ICONINFO iconinfo))
            {
                // The reported position is the hotspot, so the image's top-left is offset by it;
                // pointer at (500, 300) with hotspot (10, 10) draws at (490, 290).
                x = cursorinfo.ptScreenPos.x - iconinfo.xHotspot;
                y = cursorinfo.ptScreenPos.y - iconinfo.yHotspot;
                Icon icon = Icon.FromHandle(hicon);
                return icon.ToBitmap();
            }
        }
        return null;
    }

    public static Bitmap CaptureWithCursor()
    {
        int x = 0;
        int y = 0;
        Bitmap bitmap = captureScreen();
        // The cursor is sampled after the screen, so a pointer that moved in between is drawn
        // where it ended up.
        Bitmap cursor = captureCursor(ref x, ref y);
        if (bitmap != null)
        {
            if (cursor != null)
            {
                Rectangle dstRect = new Rectangle(x, y, cursor.Width, cursor.Height);
                Graphics graphics = Graphics.FromImage(bitmap);
                graphics.DrawImage(cursor, dstRect);
                graphics.Flush();
            }
            return bitmap;
        }
        return null;
    }
}
