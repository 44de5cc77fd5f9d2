/*
 * Shows DL_Value as centred text in a filled box. A press inside sets isTouchDown and fires
 * TouchDownEvent, and any release clears the flag. Font commands set FontSize, and all other
 * commands go to V_Decode.
 */
using System;
using System.Drawing;
using n_SG_MyControl;
using n_Common;
using n_SG;

namespace n_SG_MyNumberBox
{
	/// <summary>
	/// Filled box showing DL_Value; a press raises TouchDownEvent, on which Linker asks for a
	/// new value.
	/// </summary>
	public class MyNumberBox : MyControl
	{
		public delegate void D_TouchDownEvent(object sender);
		public D_TouchDownEvent TouchDownEvent;
		public float FontSize;

		public MyNumberBox(Color bc, int v, float fs, Color fc, int x, int y, int w, int h)
			: base(x, y, w, h)
		{
			BackColor = bc;
			DL_Value = v;
			FontSize = fs;
			ForeColor = fc;
		}

		public override void Draw()
		{
			int StaX = GetAbsoluteStaX();
			int StaY = GetAbsoluteStaY();
			SG.MRectangle.Fill(BackColor, StaX, StaY, DL_Width, DL_Height);
			SG.MString.DrawAtCenter(DL_Value.ToString(), ForeColor, FontSize, StaX + DL_Width / 2, StaY + DL_Height / 2);
		}

		public override bool TouchDown(int x, int y)
		{
			// Returning true for a point inside tells the caller the press was taken, so a MyPanel
			// stops offering it to the controls below.
			isTouchDown = Contain(x, y);
			if (isTouchDown && TouchDownEvent != null)
				TouchDownEvent(this);
			return isTouchDown;
		}

		public override void TouchUp(int x, int y)
		{
			// Unlike MyButton there is no up event, and the flag is cleared on any release.
			isTouchDown = false;
		}

		public override bool TouchMove(int x, int y)
		{
			return false;
		}

		public override void Decode(int Command, byte[] Buffer)
		{
			if (Command == SetFont)
				FontSize = (int)Common.GetFontFromString(DecodeGBK(Buffer)).Size;
			else
				V_Decode(Command, Buffer);
		}
	}
}
