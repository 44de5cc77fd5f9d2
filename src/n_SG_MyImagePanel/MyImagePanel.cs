using System;
using System.Drawing;
using n_SG_MyControl;
using n_CommonData;
using n_SG;

namespace n_SG_MyImagePanel
{
	/// <summary>
	/// An image stretched over the control's rectangle; sprites hit its pixels that are not
	/// fully transparent.
	/// </summary>
	public class MyImagePanel : MyControl
	{
		Bitmap Image;

		public MyImagePanel(int x, int y, int w, int h)
			: base(x, y, w, h)
		{
			Image = null;
		}

		public override void Draw()
		{
			if (Image != null)
				SG.MBitmap.Draw(Image, GetAbsoluteStaX(), GetAbsoluteStaY(), DL_Width, DL_Height, 100);
		}

		/// <summary>
		/// x and y are a point of the world.
		/// </summary>
		public bool isHited(int x, int y)
		{
			int StaX = GetAbsoluteStaX();
			int StaY = GetAbsoluteStaY();
			if (Image == null || x < StaX || y < StaY || x >= StaX + DL_Width || y >= StaY + DL_Height)
				return false;
			return Image.GetPixel((x - StaX) * Image.Width / DL_Width, (y - StaY) * Image.Height / DL_Height).A != 0;
		}

		public override bool TouchDown(int x, int y)
		{
			return false;
		}

		public override void TouchUp(int x, int y)
		{
		}

		public override bool TouchMove(int x, int y)
		{
			return false;
		}

		public override void Decode(int Command, byte[] Buffer)
		{
			if (Command == SetText)
			{
				string FullPath = CommonData.GetFullPath(DecodeGBK(Buffer));
				Image = null;
				if (FullPath != null)
				{
					// Copied so that the file is not kept open.
					using (Image simg = System.Drawing.Image.FromFile(FullPath))
						Image = new Bitmap(simg);
				}
			}
			else
				V_Decode(Command, Buffer);
		}
	}
}
