/*
 * Draws a static label: a box filled with BackColor with Text centred in it at FontSize. The touch
 * methods do nothing and return false, so inside a MyPanel a press goes on to the controls below.
 * Decode sets the text and the font and passes other commands to V_Decode.
 */
using System;
using System.Drawing;
using n_SG_MyControl;
using n_Common;
using n_SG;

namespace n_SG_MyLabel
{
	/// <summary>
	/// Filled box with its text centred; it takes no presses.
	/// </summary>
	public class MyLabel : MyControl
	{
		public string Text;
		public float FontSize;

		public MyLabel(Color bc, string t, float fs, Color fc, int x, int y, int w, int h)
			: base(x, y, w, h)
		{
			BackColor = bc;
			Text = t;
			FontSize = fs;
			ForeColor = fc;
		}

		public override void Draw()
		{
			int StaX = GetAbsoluteStaX();
			int StaY = GetAbsoluteStaY();
			SG.MRectangle.Fill(BackColor, StaX, StaY, DL_Width, DL_Height);
			SG.MString.DrawAtCenter(Text, ForeColor, FontSize, StaX + DL_Width / 2, StaY + DL_Height / 2);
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
			// The font command keeps only the parsed font's size, truncated to a whole number.
			if (Command == SetText)
				Text = DecodeGBK(Buffer);
			else if (Command == SetFont)
				FontSize = (int)Common.GetFontFromString(DecodeGBK(Buffer)).Size;
			else
				V_Decode(Command, Buffer);
		}
	}
}
