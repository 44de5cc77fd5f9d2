using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace n_SG
{
	/// <summary>
	/// The drawing surface that every control draws on: g is the current Graphics, and SetObject
	/// and SetPreObject change it as a stack, so a control can draw into its own bitmap while the
	/// scene is being drawn.
	/// </summary>
	public static class SG
	{
		public static Graphics g;
		public static bool Running;

		static Stack<Graphics> PreList = new Stack<Graphics>();
		static Stack<GraphicsState> StateList = new Stack<GraphicsState>();

		public static void Init()
		{
			Running = true;
		}

		/// <summary>
		/// Makes o current and keeps the one before; the state of o is kept too, so the
		/// transforms made while it is current are undone by SetPreObject.
		/// </summary>
		public static void SetObject(object o)
		{
			PreList.Push(g);
			g = (Graphics)o;
			StateList.Push(g.Save());
		}

		public static void SetPreObject()
		{
			g.Restore(StateList.Pop());
			g = PreList.Pop();
		}

		public static void Rotate(float x, float y, float angle)
		{
			g.TranslateTransform(x, y);
			g.RotateTransform(angle);
			g.TranslateTransform(-x, -y);
		}

		public static void Scale(float x, float y, float s)
		{
			g.TranslateTransform(x, y);
			g.ScaleTransform(s, s);
			g.TranslateTransform(-x, -y);
		}

		public static void Transfer(float dx, float dy)
		{
			g.TranslateTransform(dx, dy);
		}

		public static class MRectangle
		{
			public static void Draw(Color c, float w, int x, int y, int width, int height)
			{
				using(Pen p = new Pen(c, w))
					g.DrawRectangle(p, x, y, width, height);
			}
			public static void Fill(Color c, int x, int y, int width, int height)
			{
				using(Brush b = new SolidBrush(c))
					g.FillRectangle(b, x, y, width, height);
			}
		}

		public static class MLine
		{
			public static void Draw(Color c, float w, float x1, float y1, float x2, float y2)
			{
				using(Pen p = new Pen(c, w))
					g.DrawLine(p, x1, y1, x2, y2);
			}
			public static void DrawDot(Color c, float w, float x1, float y1, float x2, float y2)
			{
				using(Pen p = new Pen(c, w))
				{
					p.DashStyle = DashStyle.Dot;
					g.DrawLine(p, x1, y1, x2, y2);
				}
			}
		}

		/// <summary>
		/// Circles are given by their centre and radius.
		/// </summary>
		public static class MCircle
		{
			public static void Draw(Color c, float w, float x, float y, float r)
			{
				using(Pen p = new Pen(c, w))
					g.DrawEllipse(p, x - r, y - r, r * 2, r * 2);
			}
			public static void Fill(Color c, float x, float y, float r)
			{
				Fill(c, c.A, x, y, r);
			}
			public static void Fill(Color c, int alpha, float x, float y, float r)
			{
				using(Brush b = new SolidBrush(Color.FromArgb(alpha, c)))
					g.FillEllipse(b, x - r, y - r, r * 2, r * 2);
			}
		}

		public static class MEllipse
		{
			public static void Draw(Color c, float w, int x, int y, int width, int height)
			{
				using(Pen p = new Pen(c, w))
					g.DrawEllipse(p, x, y, width, height);
			}
			public static void Fill(Color c, int x, int y, int width, int height)
			{
				using(Brush b = new SolidBrush(c))
					g.FillEllipse(b, x, y, width, height);
			}
		}

		/// <summary>
		/// Font sizes are in pixels.
		/// </summary>
		public static class MString
		{
			static Font GetFont(float size)
			{
				return new Font(FontFamily.GenericSansSerif, size > 0 ? size : 1, GraphicsUnit.Pixel);
			}
			public static void MeasureSize(string s, float size, int maxWidth, out int w, out int h)
			{
				using(Font f = GetFont(size))
				{
					SizeF sf = g.MeasureString(s, f, maxWidth);
					w = (int)Math.Ceiling(sf.Width);
					h = (int)Math.Ceiling(sf.Height);
				}
			}
			public static void DrawAtRectangle(string s, Color c, float size, int x, int y, int w, int h)
			{
				Draw(s, c, size, new RectangleF(x, y, w, h), StringAlignment.Near, StringAlignment.Near);
			}
			public static void DrawAtLeft(string s, Color c, float size, float x, float y)
			{
				Draw(s, c, size, new RectangleF(x, y, 0, 0), StringAlignment.Near, StringAlignment.Center);
			}
			public static void DrawAtCenter(string s, Color c, float size, float x, float y)
			{
				Draw(s, c, size, new RectangleF(x, y, 0, 0), StringAlignment.Center, StringAlignment.Center);
			}
			static void Draw(string s, Color c, float size, RectangleF r, StringAlignment h, StringAlignment v)
			{
				if(s == null)
					return;
				using(Font f = GetFont(size))
				using(Brush b = new SolidBrush(c))
				using(StringFormat sf = new StringFormat())
				{
					sf.Alignment = h;
					sf.LineAlignment = v;
					// A rectangle of no size places the text at its point, aligned as asked.
					if(r.Width == 0)
					{
						sf.FormatFlags = StringFormatFlags.NoWrap;
						g.DrawString(s, f, b, r.Location, sf);
					}
					else
						g.DrawString(s, f, b, r, sf);
				}
			}
		}

		public static class MBitmap
		{
			public static void Draw(Image img, int x, int y)
			{
				g.DrawImage(img, x, y, img.Width, img.Height);
			}
			/// <summary>
			/// Draws img stretched over the rectangle with an opacity in percent.
			/// </summary>
			public static void Draw(Image img, int x, int y, int w, int h, int opacity)
			{
				using(ImageAttributes ia = new ImageAttributes())
				{
					ColorMatrix cm = new ColorMatrix();
					cm.Matrix33 = opacity / 100f;
					ia.SetColorMatrix(cm);
					g.DrawImage(img, new Rectangle(x, y, w, h), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
				}
			}
		}
	}
}
