/*
 * Holds view settings and hands them to n_M.M: centre, scale and angle. It is drawn and takes
 * touches only in edit mode, where it shows a frame. Position comes from the base class, while
 * Offset and Angle are extra numbered addresses. After every write command Decode calls
 * RefreshToSys, which copies the values into n_M.M when not editing.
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

namespace n_SG_MyCamera
{
    public class MyCamera : MyControl
    {
        /// <summary>
        /// Extra addresses served by ExRead and ExWrite: writes use command 0x20 or 0x21, reads
        /// 0xA0 or 0xA1.
        /// </summary>
        const int v_Offset = 0x20;
        const int v_Angle = 0x21;
        public D_TouchDownEvent TouchDownEvent;
        public delegate void D_TouchDownEvent(object sender);
        #region 变量
        /// <summary>
        /// Reference distance for the scale, which is (StandardD - Offset) / StandardD.
        /// </summary>
        int StandardD = 1000;
        public bool DrawEdge;
        public Color EdgeColor;
        int Offset;
        int Angle;
        public string Text;
        public int FontSize;
        #endregion

        public MyCamera(Color bc, string t,int fs, Color fc, int x, int y, int w, int h)
            : base(x, y, w, h)
        {
            BackColor = bc;
            Text = t;
            ForeColor = fc;
            FontSize = fs;
            EdgeColor = Color.Black;
            StandardD = 1000;
        }
        public override void Draw()
        {
            if (EditEnable)
            {
                int StaX = GetAbsoluteStaX();
                int StaY = GetAbsoluteStaY();
                 SG.MRectangle.Draw(EdgeColor, 1, StaX, StaY, DL_Width, DL_Height);
            }
        }
        public override bool TouchDown(int x, int y)
        {
            // Like its frame, the camera is only there in edit mode.
            if (!EditEnable)
                return false;
            if (Contain(x, y))
            {
                isTouchDown = true;
                if (TouchDownEvent != null)
                {
                    TouchDownEvent(this);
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
                    FontSize = (int)font.Size;
                }
            }else
            {
                V_Decode(Command, Buffer);
                // Only writes (below 0x80) can change the camera, so only they push its state to
                // n_M.M; read replies are sent without it.
                if (Command < 0x80)
                {
                    RefreshToSys();  
                }
            }
        }
        protected override int ExRead(int Addr)
        {
            switch (Addr)
            {
                case v_Offset: return Offset;
                case v_Angle: return Angle;
                default:
                    VCodeReadError(Addr);
                    break;
            }
            return 0;
        }

        protected override void ExWrite(int Addr, int Data)
        {
            switch (Addr)
            {
                case v_Offset: Offset = Data; break;
                case v_Angle: Angle = Data; break;
                default:
                    VCodeWriteError(Addr);
                    break;
            }
        }
        public void RefreshToSys()
        {
            // While editing, n_M.M keeps its previous values.
            if(!EditEnable)
            {
                // The view is set on the camera's centre, not its corner.
                n_M.M.CamMidX = V_MidX; 
                n_M.M.CamMidY = V_MidY; 
                // The cast comes before the division, so the result keeps its fraction: Offset 200
                // gives 800 / 1000 = 0.8, Offset 0 gives 1, Offset 1000 gives 0, and a negative
                // Offset gives more than 1.
                n_M.M.CamScale = (float)(StandardD-Offset) / StandardD;
                n_M.M.CamAngle = Angle;
            }
        }
    }
}
