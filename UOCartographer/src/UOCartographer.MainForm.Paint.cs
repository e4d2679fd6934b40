using System;
using System.Drawing;
using System.Drawing.Imaging;

internal sealed partial class MainForm
{
	/// <summary>
	/// Draws the whole view: the map around cmapx, cmapy (turned by 45 degrees with Tilt, as
	/// Form_coord_transform does with rotation 1), the markers, the server's users, the player,
	/// the mark and the hovered tile.
	/// </summary>
	unsafe void Form_Paint(Graphics g)
	{
		int w = ClientSize.Width;
		int h = ClientSize.Height;
		LoadFacetMap(cmapf);
		Bitmap map = facetMaps[cmapf];
		if (map == null) {
			g.Clear(Color.Black);
			g.DrawImageUnscaled(startupImage, (w - startupImage.Width) / 2, (h - startupImage.Height) / 2);
		} else {
			// Cache column and row for each scratch pixel. A negative tile shifts to a negative
			// index, so -1 marks off-map on both sides.
			int size = gfxgreyedmap.Width;
			int[] cols = new int[size];
			int[] rows = new int[size];
			for (int i = 0; i < size; i++) {
				int offset = (int)Math.Floor((i - size / 2) / settings.Zoom);
				cols[i] = ((int)cmapx + offset) >> settings.MapScale;
				rows[i] = ((int)cmapy + offset) >> settings.MapScale;
				if (cols[i] >= map.Width) cols[i] = -1;
				if (rows[i] >= map.Height) rows[i] = -1;
			}
			BitmapData src = map.LockBits(new Rectangle(0, 0, map.Width, map.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			BitmapData dst = gfxgreyedmap.LockBits(new Rectangle(0, 0, size, size), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
			for (int y = 0; y < size; y++) {
				byte* line = (byte*)src.Scan0 + rows[y] * src.Stride;
				uint* pixel = (uint*)((byte*)dst.Scan0 + y * dst.Stride);
				for (int x = 0; x < size; x++)
					pixel[x] = rows[y] < 0 || cols[x] < 0 ? 0xFF000000u : m_PalToARGB[line[cols[x]]];
			}
			gfxgreyedmap.UnlockBits(dst);
			map.UnlockBits(src);

			g.TranslateTransform(w / 2, h / 2);
			if (settings.Tilt)
				g.RotateTransform(45f);
			g.DrawImageUnscaled(gfxgreyedmap, -size / 2, -size / 2);
			g.ResetTransform();
		}

		DrawMarkers(ref g);

		if (settings.ShowServer) {
			for (int i = 1; i < 40; i++) {
				if (clients[i].Name.Length < 1 || clients[i].Facet != cmapf)
					continue;
				int sx = clients[i].X - (int)cmapx;
				int sy = clients[i].Y - (int)cmapy;
				Form_coord_transform(ref sx, ref sy, settings.Zoom, 1);
				sx += w / 2;
				sy += h / 2;
				g.FillEllipse(labelBrush, sx - 2, sy - 2, 5, 5);
				g.DrawString(clients[i].Name, labelFont, shadowBrush, sx + 6, sy - 6);
				g.DrawString(clients[i].Name, labelFont, labelBrush, sx + 4, sy - 8);
			}
		}

		Form_position(ref g, clients[activeClientIndex].X, clients[activeClientIndex].Y, clients[activeClientIndex].Facet);
		if (markX != -1)
			Form_position(ref g, markX, markY, markF);

		if (showpos) {
			string text;
			if (settings.ShowCoors == 0)
				text = hoverX.ToString("X") + ", " + hoverY.ToString("X");
			else if (settings.ShowCoors == 1)
				text = hoverX + ", " + hoverY;
			else
				text = FormatCoordinates(hoverX, hoverY, cmapf);
			SizeF textSize = g.MeasureString(text, labelFont);
			float tx = (w - textSize.Width) / 2;
			float ty = h - textSize.Height - 4;
			g.DrawString(text, labelFont, shadowBrush, tx + 2, ty + 2);
			g.DrawString(text, labelFont, labelBrush, tx, ty);
		}
	}
}
