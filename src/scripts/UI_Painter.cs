/*
 * Software canvas that draws into a Color32 array of w by h and copies it to a Texture2D only when
 * Apply is called. Init must run first to allocate both. fill, drawPoint, drawLine and drawCircle
 * write into the array; drawPoint skips coordinates outside the canvas and blends using the
 * opacity setting. moveLeftOnePixel scrolls the contents by one column, and Destroy frees the
 * texture.
 */
using UnityEngine;

public class UI_Painter
{
	private int total_size;
	private int w, h;

	bool is_enable_blend = true;
	int blend_factor;
	Texture2D _texture;
	Color32 pen = Color.white;
	Color32 brush = Color.white;
	Color32[] data_p;

	internal void fill(Color32 color)
	{
		for (int i = 0; i < total_size; i++)
		{
			data_p[i] = color;
		}
	}

	internal void Init(int setW, int setH, string setTexName)
	{
		w = setW;
		h = setH;
		// Pixels are stored row by row, so pixel (x, y) sits at index y * w + x.
		total_size = w * h;
		data_p = new Color32[total_size];
		_texture = new Texture2D(w, h, TextureFormat.ARGB32, false) { name = setTexName };
	}

	internal void Apply()
	{
		if (_texture)
		{
			_texture.SetPixels32(data_p);
			_texture.Apply(false, false);
		}
	}

	internal void moveLeftOnePixel()
	{
		for (int y = 0; y < h; y++)
		{
			int start = y * w;

			for (int x = 1; x < w; x++)
			{
				int prev = start + x - 1;
				int cur = start + x;
				// The last column keeps its old value, so it shows up twice until it is redrawn.
				data_p[prev] = data_p[cur];
			}
		}
	}

	internal void Destroy()
	{
		if (_texture) GameObject.Destroy(_texture);
		_texture = null;
	}

	internal Texture2D texture { get { return _texture; } }

	void drawPoint(int x, int y)
	{
		drawPoint(x, y, pen);
	}

	internal void drawPoint(int x, int y, Color32 color)
	{
		if (x >= 0 && y >= 0 && x < w && y < h)
		{
			int i = y * w + x;
			data_p[i] = Blend(data_p[i], color, blend_factor, is_enable_blend);
		}
	}

	#region -------------- Blend Color --------------
	Color32 Blend(Color32 c, Color32 c2)
	{
		if (c2.a == 255) return c2;

		int a = c2.a;

		int r = (int)(c.r + (((c2.r - c.r) * a) / 255));
		int g = (int)(c.g + (((c2.g - c.g) * a) / 255));
		int b = (int)(c.b + (((c2.b - c.b) * a) / 255));

		a += c.a;
		a = a > 255 ? 255 : a;

		return new Color32((byte)r, (byte)g, (byte)b, (byte)a);
	}

	/// <summary>
	/// With blending on, the new color's alpha is first reduced by blend_factor. A result below
	/// zero leaves the pixel unchanged, and full alpha or a fully transparent destination takes c2
	/// outright. Otherwise each channel moves toward c2 by a/255: c.r 100, c2.r 200 and a 128 give
	/// 100 + 12800/255 = 150. The two alphas add, capped at 255.
	/// </summary>
	static Color32 Blend(Color32 c, Color32 c2, int blend_factor, bool is_enable_blend)
	{
		if (is_enable_blend)
		{
			int a = c2.a;

			if (blend_factor > 0)
			{
				a -= blend_factor;
				if (a < 0) return c;
			}

			if (a == 255 || c.a == 0) return c2;

			int r = (int)(c.r + (((c2.r - c.r) * a) / 255));
			int g = (int)(c.g + (((c2.g - c.g) * a) / 255));
			int b = (int)(c.b + (((c2.b - c.b) * a) / 255));

			a += c.a;
			a = a > 255 ? 255 : a;

			return new Color32((byte)r, (byte)g, (byte)b, (byte)a);
		}

		return c2;
	}
	#endregion

	void drawCircle(Vector2 p, int rad)
	{
		drawCircle((int)p.x, (int)p.y, rad, pen);
	}

	void drawCircle(Vector2 p, int rad, Color32 color)
	{
		drawCircle((int)p.x, (int)p.y, rad, color);
	}

	void drawCircle(int x, int y, int rad)
	{
		drawCircle(x, y, rad, pen);
	}

	/// <summary>
	/// Midpoint circle: each step plots the eight symmetric octant points, and err decides when x
	/// steps inward.
	/// </summary>
	void drawCircle(int x0, int y0, int radius, Color32 color)
	{
		int x = radius;
		int y = 0;
		int err = 1 - x;

		while (x >= y)
		{
			drawPoint(x + x0, y + y0, color);
			drawPoint(y + x0, x + y0, color);
			drawPoint(-x + x0, y + y0, color);
			drawPoint(-y + x0, x + y0, color);
			drawPoint(-x + x0, -y + y0, color);
			drawPoint(-y + x0, -x + y0, color);
			drawPoint(x + x0, -y + y0, color);
			drawPoint(y + x0, -x + y0, color);
			y += 1;

			if (err < 0)
			{
				err += 2 * y + 1;
			}
			else
			{
				x -= 1;
				err += 2 * (y - x + 1);
			}
		}
	}

	void drawLine(Vector2 p0, Vector2 p1)
	{
		drawLine((int)p0.x, (int)p0.y, (int)p1.x, (int)p1.y);
	}

	void drawLine(Vector2 p0, Vector2 p1, Color32 color)
	{
		drawLine((int)p0.x, (int)p0.y, (int)p1.x, (int)p1.y, color);
	}

	void drawLine(int x, int y, int x2, int y2)
	{
		drawLine(x, y, x2, y2, pen);
	}

	internal void drawLine(int x, int y, int x2, int y2, Color32 color)
	{
		if (data_p == null || color.a <= 0) return;

		if (x == x2 && y == y2) { drawPoint(x, y, color); return; }

		if (y == y2)   // ---
		{
			if (y < 0 || y >= h) return;
			// The ends are clamped to w, not w - 1, because the loop stops before x2.
			x = Mathf.Clamp(x, 0, this.w);
			x2 = Mathf.Clamp(x2, 0, this.w);
			if (x > x2) { var t = x; x = x2; x2 = t; }

			for (int i = x; i < x2; i++)
				drawPoint(i, y, color);
		}
		else if (x == x2) // |
		{
			if (x < 0 || x >= w) return;
			y = Mathf.Clamp(y, 0, h);
			y2 = Mathf.Clamp(y2, 0, h);
			if (y > y2) { var t = y; y = y2; y2 = t; }

			for (int i = y; i < y2; i++)
				drawPoint(x, i, color);
		}
		else // /
		{
			Vector2 ps = new Vector2(x, y);
			Vector2 dir = new Vector2(x2, y2) - ps;
			// Walks the segment in unit-length steps. For (0,0) to (3,4) the length is 5 and the
			// step is (0.6, 0.8), so 6 points are plotted.
			int steps = (int)(dir.magnitude);
			if (steps <= 0) return;

			Vector2 one = dir / steps;
			for (int i = 0; i <= steps; i++)
			{
				drawPoint((int)ps.x, (int)ps.y, color);
				ps += one;
			}
		}
	}



	/// <summary>
	/// Rejects g when its bottom is below 0, its top above h, its right below 0 or its left beyond
	/// w; any other position counts as overlapping.
	/// </summary>
	bool isIntersect(Geom g)
	{
		if (g.GetBottom() < 0) return false;
		if (g.GetTop() > h) return false;
		if (g.GetRight() < 0) return false;
		if (g.GetLeft() > w) return false;
		return true;
	}

	internal void setPen(Color32 set_color)
	{
		pen = set_color;
	}

	internal void setBrush(Color32 set_color)
	{
		brush = set_color;
	}

	internal void setBrushAndPen(Color32 set_color)
	{
		pen = brush = set_color;
	}

	internal void setOpacity(float v)
	{
		// Opacity becomes the amount subtracted from each drawn alpha. For example, 0.5 gives 127
		// and a blend_factor of 128, so an opaque pen draws with alpha 127.
		int new_v = (int)(v * 255);
		blend_factor = 255 - Mathf.Clamp(new_v, 0, 255);
	}

	internal int GetW()
	{
		return w;
	}

	internal int GetH()
	{
		return h;
	}

	internal void SetEnableBlend(bool is_enable)
	{
		is_enable_blend = is_enable;
	}
}
