/*
 * A toggle with a square box and a text label, flipped by touch or by a write to its Checked
 * address. Each press inside the bounds flips Checked and raises CheckChanged, while a write
 * through ExWrite sets it without raising the event. Text and font arrive as GBK strings through
 * Decode, and other commands go to the base class.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using n_SG_MyControl;
using n_Common;
using n_SG;
using n_M;
namespace n_SG_MyCheckBox
{
    /// <summary>
    /// 这是一个开关
    /// </summary>
    public class MyCheckBox: MyControl
    {
        const int v_Checked = 0x20;
        public d_CheckChanged CheckChanged;
        public delegate void d_CheckChanged(object sender);
        #region 变量
        public string Text;
        public float FontSize;
        public bool Checked;
        #endregion

        public MyCheckBox(Color bc , string t , float fs , Color fc, int x, int y, int w, int h)
            : base(x, y, w, h)
        {
            BackColor = bc;
            Text = t;
            ForeColor = fc;
            FontSize = fs;
            Checked=false;
            
        }
        public override void Draw()
        {
            int StaX = GetAbsoluteStaX();
            int StaY = GetAbsoluteStaY();
            // While pressed the whole area is filled with the back colour; otherwise only a
            // one-pixel frame is drawn.
            if (!isTouchDown)
            {
                SG.MRectangle.Draw(ForeColor , 1, StaX, StaY, DL_Width, DL_Height);
                
            }
            else
            {
                SG.MRectangle.Fill(BackColor , StaX , StaY , DL_Width , DL_Height);
            }
            // The box is a square of half the height, centred vertically at the left edge: height
            // 40 gives a 20-pixel box starting 10 pixels down, and when checked a 16-pixel square
            // inset by 2.
            int radius = DL_Height / 2;
            SG.MRectangle.Draw(ForeColor, 2 , StaX, StaY + DL_Height / 2 - radius / 2, radius, radius);
            if (Checked)
            {
                SG.MRectangle.Fill(ForeColor, StaX + 2, StaY + 2 + DL_Height / 2 - radius / 2, radius - 4, radius - 4);
            }
            // The label starts 10 pixels right of the box.
            SG.MString.DrawAtLeft(Text, ForeColor, FontSize, StaX + radius + 10, StaY + DL_Height / 2);
           
        }
        public override bool TouchDown(int x, int y)
        {
            if (Contain(x, y))
            {
                isTouchDown = true;
                // The state flips on press, not on release, so TouchUp only clears the pressed
                // flag.
                Checked = !Checked;
                if (CheckChanged != null)
                {
                    CheckChanged(this);
                }
            }
            else
            {
                isTouchDown = false;
            }
            return isTouchDown;
        }
        public override void TouchUp(int x, int y)
        {
            if (isTouchDown)
            {
            }
            isTouchDown = false;
        }
        public override bool TouchMove(int x, int y)
        {
            return false;
        }

        public override void Decode(int Command,Byte[] Buffer)
        {
            if (Command == SetText || Command == SetFont)
            {
                string str = MyControl.DecodeGBK(Buffer);
                if (Command == SetText)
                    Text = str;
                if (Command == SetFont)
                {
                    Common.Font font = Common.GetFontFromString(str);
                    // The size is cut to a whole number before it goes into the float field.
                    FontSize = (int)font.Size;
                }
            }
            else V_Decode(Command, Buffer);
        }
        protected override int ExRead(int Addr)
        {
            switch (Addr)
            {
                // Reads 1 when checked, 0 otherwise.
                case v_Checked: return GetInt(Checked);
            }
            VCodeReadError(Addr);
            return 0;
        }
        protected override void ExWrite(int Addr, int Data)
        {
            switch (Addr)
            {
                // GetBool looks only at the low byte, so writing 256 clears the box; CheckChanged
                // is not raised.
                case v_Checked: Checked = GetBool(Data); return;
            }
            VCodeWriteError(Addr);
        }
        
    }
}
