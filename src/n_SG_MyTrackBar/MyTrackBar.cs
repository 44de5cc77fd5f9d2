/*
 * Implements a horizontal slider. Draw paints a track and a thumb placed by the value's share of
 * the min-max range. A touch or drag turns an x position into a value and fires ValueChanged when
 * it changes. Min and max are reachable as addresses 0x21 and 0x22, and writing them pulls the
 * value back inside.
 */
using System;
using n_SG_MyControl;
using System.Drawing;
using n_SG;
using n_M;

namespace n_SG_MyTrackBar
{
    public class MyTrackBar:MyControl
    {
        const int v_MinValue = 0x21;
        const int v_MaxValue = 0x22;

        int DL_MaxValue;
        int DL_MinValue;

        public delegate void d_ValueChanged(object sender);
        public d_ValueChanged ValueChanged;

        public MyTrackBar(Color bc, Color fc, int x, int y, int w, int h)
            : base(x, y, w, h)
        {
            DL_MaxValue = 100;
            DL_MinValue = 0;
            DL_Value = 0;
            BackColor = bc;
            ForeColor = fc;
        }

        public override void Draw()
        {
            int StaX = GetAbsoluteStaX();
            int StaY = GetAbsoluteStaY();
            // The bar is a third of the control's height, capped at both ends by circles whose
            // diameter equals the bar thickness.
            int RadiusL = DL_Height / 3;
            SG.MRectangle.Fill(BackColor, StaX, StaY + DL_Height / 2 - RadiusL / 2, DL_Width, RadiusL);
            SG.MCircle.Fill(BackColor, StaX,StaY+DL_Height/2, RadiusL/2);
            SG.MCircle.Fill(BackColor, StaX + DL_Width, StaY + DL_Height / 2, RadiusL / 2);

            // The thumb's x is the value's fraction of the range times the width. For width 200,
            // range 0 to 100 and value 25, XMid is StaX + 50.
            int XMid = StaX + DL_Width * (DL_Value - DL_MinValue) / (DL_MaxValue - DL_MinValue);
            SG.MCircle.Fill(ForeColor, 150, XMid, StaY + DL_Height / 2, DL_Height / 2);
            SG.MCircle.Fill(Color.WhiteSmoke, 50, XMid, StaY + DL_Height / 2, RadiusL / 2);
        }

        public override bool TouchDown(int x, int y)
        {
            if (this.Contain(x, y))
            {
                isTouchDown = true;
                // A press jumps the value to the touched x right away.
                SetValue(x);
            }
            else
            {
                isTouchDown = false;
            }

            return isTouchDown;
        }

        public override void TouchUp(int x, int y)
        {
            isTouchDown = false;
        }

        public override bool TouchMove(int x, int y)
        {
            if (isTouchDown)
            {
                // While dragging, x is clamped to the bar, so offset 0 gives the minimum and
                // offset DL_Width gives the maximum even when the pointer leaves the control.
                if (x < V_StaX) x = V_StaX;
                if (x >= V_StaX + DL_Width) x = V_StaX + DL_Width;
                SetValue(x);
                return true;
            }
            else
            {
                // Without a press, a move only reports whether the pointer is over the control.
                if (this.Contain(x, y))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        void SetValue(int x)
        {
            // Half the width is added to offset times range before the division, so that x rounds
            // to the nearest value instead of down. For example, width 200 and range 100 make
            // offset 199 map to 100 rather than 99, and width 150 makes offset 148 map to 99.
            x = (x - V_StaX) * (DL_MaxValue - DL_MinValue) + DL_Width / 2;
            int NewValue = DL_MinValue + x / DL_Width;
            // ValueChanged fires only when the rounded value actually changes.
            if (DL_Value != NewValue)
            {
                DL_Value = NewValue;
                if (ValueChanged != null)
                {
                    ValueChanged(this);
                }
            }
        }

        public override void Decode(int Command, byte[] Buffer)
        {
            // Every command goes to the base decoder.
            V_Decode(Command, Buffer);
        }

        /// <summary>
        /// »ñµÃ¹«¹²Ðé±äÁ¿
        /// </summary>
        protected override int ExRead(int Addr)
        {
            switch (Addr)
            {
                case v_MinValue:
                    return DL_MinValue;
                case v_MaxValue:
                    return DL_MaxValue;
                default:
                    VCodeReadError(Addr);
                    return 0;
            }
        }
        /// <summary>
        /// Éè¹²Ðé±äÁ¿
        /// </summary>
        protected override void ExWrite(int Addr, int Data)
        {
            switch (Addr)
            {
                case v_MinValue:
                    DL_MinValue = Data;
                    // Raising the minimum above the value pulls the value up, and lowering the
                    // maximum below it pulls it down. Neither raises ValueChanged.
                    if (DL_Value < DL_MinValue) DL_Value = DL_MinValue;
                    break;
                case v_MaxValue:
                    DL_MaxValue = Data;
                    if (DL_Value > DL_MaxValue) DL_Value = DL_MaxValue;
                    break;
                default:
                    VCodeWriteError(Addr);
                    break;
            }
        }
    }
}
