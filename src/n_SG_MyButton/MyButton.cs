/*
 * Draws a filled button with centred text and reports presses. TouchDown marks the button held
 * when the point is inside and fires TouchDownEvent. TouchUp fires TouchUpEvent only for a press
 * that started on the button. Decode handles the text and font commands itself and passes every
 * other command to V_Decode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using n_SG_MyControl;
using n_Common;
using n_SG;

namespace n_SG_MyButton
{
	/// <summary>
	/// Filled box with its text centred; drawn darker while it is held.
	/// </summary>
	public class MyButton : MyControl
	{
		public delegate void d_TouchDown(object sender);
		public d_TouchDown TouchDownEvent;
		public delegate void d_TouchUp(object sender);
		public d_TouchUp TouchUpEvent;
		public string Text;
		public float FontSize;

		public MyButton(Color bc, string t, float fs, Color fc, int x, int y, int w, int h)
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
			// ControlPaint.Dark gives the darker shade while the button is held; the fill covers
			// the control's absolute rectangle.
			SG.MRectangle.Fill(isTouchDown ? ControlPaint.Dark(BackColor) : BackColor, StaX, StaY, DL_Width, DL_Height);
			SG.MString.DrawAtCenter(Text, ForeColor, FontSize, StaX + DL_Width / 2, StaY + DL_Height / 2);
		}

		public override bool TouchDown(int x, int y)
		{
			isTouchDown = Contain(x, y);
			if (isTouchDown && TouchDownEvent != null)
				TouchDownEvent(this);
			return isTouchDown;
		}

		public override void TouchUp(int x, int y)
		{
			// The release counts wherever the pointer is now, as long as the press began inside,
			// so one press gives at most one up event.
			if (isTouchDown)
			{
				isTouchDown = false;
				if (TouchUpEvent != null)
					TouchUpEvent(this);
			}
		}

		public override bool TouchMove(int x, int y)
		{
			return false;
		}

		public override void Decode(int Command, byte[] Buffer)
		{
			if (Command == SetText)
				Text = DecodeGBK(Buffer);
			else if (Command == SetFont)
				FontSize = (int)Common.GetFontFromString(DecodeGBK(Buffer)).Size;
			else
				V_Decode(Command, Buffer);
		}
	}
}
