/*
 * Draws the current time in a filled box and exposes hour, minute and second as readable addresses
 * 0x20 to 0x22. The constructor hooks Tick to M.SysTick. Tick compares the current second with the
 * last one seen and calls SYS.Refresh only when it has changed, so ticks within the same second
 * cause no redraw.
 */
using System;
using System.Drawing;
using n_SG_MyControl;
using n_Common;
using n_SG;
using n_M;
using n_SYS;

namespace n_SG_MyClock
{
	/// <summary>
	/// Shows the computer's time as HH:mm:ss; M.SysTick redraws the panel when the second changes.
	/// </summary>
	public class MyClock : MyControl
	{
		const int v_Hour = 0x20;
		const int v_Minute = 0x21;
		const int v_Second = 0x22;
		public float FontSize;
		int Second;

		public MyClock(Color bc, float fs, Color fc, int x, int y, int w, int h)
			: base(x, y, w, h)
		{
			BackColor = bc;
			FontSize = fs;
			ForeColor = fc;
			// -1 matches no real second, so the first tick always refreshes.
			Second = -1;
			M.SysTick += new M.D_SysTick(Tick);
		}

		void Tick()
		{
			if (DateTime.Now.Second != Second)
			{
				Second = DateTime.Now.Second;
				SYS.Refresh();
			}
		}

		public override void Draw()
		{
			int StaX = GetAbsoluteStaX();
			int StaY = GetAbsoluteStaY();
			SG.MRectangle.Fill(BackColor, StaX, StaY, DL_Width, DL_Height);
			SG.MString.DrawAtCenter(DateTime.Now.ToString("HH:mm:ss"), ForeColor, FontSize, StaX + DL_Width / 2, StaY + DL_Height / 2);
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
			if (Command == SetFont)
				FontSize = (int)Common.GetFontFromString(DecodeGBK(Buffer)).Size;
			else
				V_Decode(Command, Buffer);
		}

		protected override int ExRead(int Addr)
		{
			switch (Addr)
			{
				case v_Hour:
					return DateTime.Now.Hour;
				case v_Minute:
					return DateTime.Now.Minute;
				case v_Second:
					return DateTime.Now.Second;
				default:
					// Any other address is reported through VCodeReadError and reads as 0.
					VCodeReadError(Addr);
					return 0;
			}
		}
	}
}
