/*
 * Base of the screen widgets: holds position, size and colours, and lets any widget be moved or
 * resized in edit mode with eight handles. Positions are relative to owner and become absolute by
 * summing starts up the owner chain. Commands reach a control through Decode, and subclasses pass
 * those they do not handle to V_Decode. V_Decode treats command 0x80 and above as a read of
 * address Command - 0x80, answered over n_Linker, and lower commands as a write of the signed
 * value in Buffer[4..7]. Addresses 1 to 10 are served here; any other goes to ExRead or ExWrite,
 * which subclasses override.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using n_SG;

namespace n_SG_MyControl
{
    public abstract class MyControl
    {
        #region 变量参数
        /// <summary>
        /// Property addresses served by VRead and VWrite; a read command adds 0x80, so 0x81 reads
        /// c_RolX.
        /// </summary>
        public const int c_RolX = 1;
        public const int c_RolY = 2;
        const int c_Width = 3;
        const int c_Height = 4;
        public const int c_BackColor = 5;
        public const int c_ForeColor = 6;
        public const int c_FrameColor = 7;
        const int c_Value = 8;
        const int c_RolOffsetX = 9;
        const int c_RolOffsetY = 10;
        #endregion

        #region 本地命令ID
        public const int SetText = 16;
        public const int SetFont = 17;
        #endregion 

        /// <summary>
        /// Side of each handle square and the extra margin Contain gives a selected control; the
        /// loops run to SizePadding - 1, so this value also fixes the handle count at eight.
        /// </summary>
        const int SizePadding = 9;
        public MyControl owner = null;
        /// <summary>
        /// Static, so shared by every control; Init resets them.
        /// </summary>
        public static bool EditEnable=false;
        public static bool DebugMode=false;//系统是否处在调试状况
        public static bool Y_Default = false; //Y轴是否为正向下的方向,true为正下,false为倒下
        #region Edit时需要的变量 
        bool isMousePress = false;
        /// <summary>
        /// Pointer position of the last accepted step; during a resize it stays at the last point
        /// where the size was allowed to change.
        /// </summary>
        float LastX = 0, LastY = 0;
        /// <summary>
        /// Handle under the pointer, updated on every EditTouchMove, and the handle held since
        /// EditTouchDown; -1 means none, and a drag with no handle moves the whole control.
        /// </summary>
        int MouseOnSizePort = -1;
        int MouseSelectSizePort = -1;
        /// <summary>
        /// Geometry kept as floats during a resize and copied into the int fields after each step.
        /// </summary>
        float BaseStaX = 0, BaseStaY = 0;
        float BaseWidth = 0, BaseHeight = 0;
        #endregion 
        public int ID = 0;
        public string Name = "";
        /// <summary>
        /// Stored as float, but every property reads it truncated to int.
        /// </summary>
        protected float t_DL_StaX, t_DL_StaY;
        public int DL_Width, DL_Height;
        public Color BackColor, ForeColor, FrameColor;
        public int DL_Value;
        public int DL_RolOffsetX = 0, DL_RolOffsetY = 0;
        #region public 属性字段
        public int V_StaX
        {
            get
            {
                return (int)t_DL_StaX;
            }
            set
            {
                t_DL_StaX = value;
            }
        }
        public int V_MidX
        {
            get
            {
                // Centre is start + width / 2 with integer division: start 10 and width 11 give
                // 15; the setter moves the start so the centre lands on the value.
                return (int)t_DL_StaX+DL_Width/2;
            }
            set
            {
                t_DL_StaX = value-DL_Width/2;
            }
        }
        public int V_RolX
        {
            get
            {
                // The point DL_RolOffsetX right of the start; setting it moves the start, not the
                // offset.
                return (int)t_DL_StaX+DL_RolOffsetX;
            }
            set
            {
                t_DL_StaX = value-DL_RolOffsetX;
            }
        }
        public int V_StaY
        {
            set
            {
                t_DL_StaY = value;
            }
            get
            {
                return (int)t_DL_StaY;
            }
        }
        public int V_MidY
        {
            get
            {
                return (int)t_DL_StaY+DL_Height/2;
            }
            set
            {
                t_DL_StaY = value-DL_Height/2;
            }
        }
        public int V_RolY
        {
            get
            {
                return (int)t_DL_StaY + DL_RolOffsetY;
            }
            set
            {
                t_DL_StaY = value - DL_RolOffsetY;
            }
        }
        #endregion
        public bool isTouchDown = false;
        public bool Visible = true;
        public string Message = null;
        public bool isHidenModule = false;
        public bool isControlPad = false;//是否为控制组件.
        public abstract void Draw();
        public abstract bool TouchDown(int x , int y);
        public abstract void TouchUp(int x, int y);
        public abstract bool TouchMove(int x, int y);
        public abstract void Decode(int Command,Byte[] Buffer);
        public static void Init()
        {
            Y_Default = false;
            EditEnable = false;
            DebugMode = false;
        }
        /// <summary>
        /// Renews the shared StringBuilder that DecodeGBK and DecodeUnicode use.
        /// </summary>
        protected MyControl(int x, int y, int w, int h)
        {
            V_StaX = x;
            V_StaY = y;
            DL_Width = w;
            DL_Height = h;
            isTouchDown = false;
            isControlPad = false;
            Visible = true;
            isHidenModule = false;
            Message = null;
            sb=new StringBuilder(50);
            SendBuffer = new byte[9];
        }
        protected virtual bool Contain(int x,int y){
            // A selected control also takes touches on the handle margin around it, so handles
            // outside the bounds can be grabbed; the test uses V_StaX and V_StaY as they are,
            // without the owner chain.
            if(n_M.M.SelectedObj==this){
                if(x>=V_StaX-SizePadding && x<V_StaX+DL_Width+SizePadding && y>=V_StaY-SizePadding && y<V_StaY+DL_Height+SizePadding)
                {
                    return true;
                }
            }else{
                if(x>=V_StaX && x<V_StaX+DL_Width && y>=V_StaY && y<V_StaY+DL_Height)
                {
                    return true;
                }
            } 
            return false;
        }
        public void DrawSizePorts()
        { 
            // Only the selected control draws handles, and the one under the pointer is
            // highlighted.
            for(int i=0;i<SizePadding-1;i++){
                if(this==n_M.M.SelectedObj){
                    Rectangle rect = GetRectangleOfSizePort(i);
                    if(MouseOnSizePort == i)
                    {
                        SG.MRectangle.Fill(Color.OrangeRed, rect.X, rect.Y, rect.Width-1 , rect.Height-1);
                        SG.MRectangle.Draw(Color.Red, 1, rect.X, rect.Y, rect.Width-1, rect.Height-1);
                    }else{
                        SG.MRectangle.Fill(Color.LightGreen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                        SG.MRectangle.Draw(Color.Green, 1, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                    }
                }
            }
        }
        public bool EditTouchDown(int x , int y){
            if (Contain(x, y))
            {
                isMousePress = true;
                LastX = x;
                LastY = y;
                // The handle chosen at press stays in force for the whole drag, even after the
                // pointer leaves it.
                MouseSelectSizePort = MouseOnSizePort;
                // The geometry at press is the base that EditTouchMove changes step by step.
                BaseStaX = V_StaX;
                BaseStaY = V_StaY;
                BaseWidth = DL_Width;
                BaseHeight = DL_Height;

                return true;
            }else return false;
        }

        public void EditTouchUp(int x , int y){
            isMousePress = false;
        }
        /// <summary>
        /// Refreshes the hovered handle on every move, even without a press, so DrawSizePorts can
        /// highlight it.
        /// </summary>
        public bool EditTouchMove(int x , int y){
            MouseOnSizePort = GetNumberOfSizePort(x, y);
            if(!isMousePress){
                return false;
            }
            // No handle held: the whole control follows the pointer by the change since the last
            // move.
            if (MouseSelectSizePort == -1)
            {
                V_StaX += (int)(x - LastX);
                V_StaY += (int)(y - LastY);

                LastX = x;
                LastY = y;
                return false;
            }
            // Handles are numbered clockwise from the top-left corner (0), as in
            // GetRectangleOfSizePort, and each changes the edges it sits on; a top or left edge
            // moves the start and shrinks the size by the same amount, so the opposite edge stays
            // put.
            float baseWidth = BaseWidth;
            float baseHeight = BaseHeight;
            float baseStaX = BaseStaX;
            float baseStaY = BaseStaY;
            switch (MouseSelectSizePort)
            {
                case 0:
                    baseStaY += y - LastY;
                    baseHeight -= y - LastY;
                    baseStaX += x - LastX;
                    baseWidth -= x - LastX;
                    break;
                case 1:
                    baseStaY += y - LastY;
                    baseHeight -= y - LastY;
                    break;
                case 2:
                    baseStaY += y - LastY;
                    baseHeight -= y - LastY;
                    baseWidth += x-LastX;
                    break;
                case 3:
                    baseWidth += x - LastX;
                    break;
                case 4:
                    baseWidth += x - LastX;
                    baseHeight += y - LastY;
                    break;
                case 5:
                    baseHeight += y - LastY;
                    break;
                case 6:
                    baseHeight += y - LastY;
                    baseStaX += x - LastX;
                    baseWidth -= x - LastX;
                    break;
                case 7:
                    baseStaX += x - LastX;
                    baseWidth -= x - LastX;
                    break;
            }
            // Each axis is accepted only if its size stays at 11 or more, and only then does LastX
            // or LastY advance. When refused, the change keeps adding up from the old point: width
            // 15 with LastX 100, dragging handle 3 to 90 gives 5 and is refused, and the width
            // changes again only once the pointer is back at 96 or beyond.
            if (baseWidth >= 11)
            {
                BaseWidth = baseWidth;
                LastX = x;
                BaseStaX = baseStaX;
            }
            if (baseHeight >= 11)
            {
                BaseHeight = baseHeight;
                LastY = y;
                BaseStaY = baseStaY;
            }
            DL_Width = (int)BaseWidth;
            DL_Height = (int)BaseHeight;
            // Handles that move the left or top edge correct the start by the fraction lost when
            // the size was truncated; the others take the base start as it is.
            switch (MouseSelectSizePort)
            {
                case 0:
                    V_StaX = (int)(BaseStaX - (DL_Width - BaseWidth));
                    V_StaY = (int)(BaseStaY - (DL_Height - BaseHeight));
                    break;
                case 1:
                    V_StaX = (int)BaseStaX;
                    V_StaY = (int)(BaseStaY - (DL_Height - BaseHeight));
                    break;
                case 2:
                    V_StaX = (int)(BaseStaX);
                    V_StaY = (int)(BaseStaY - (DL_Height - BaseHeight));
                    break;
                case 3:
                    V_StaX = (int)(BaseStaX);
                    V_StaY = (int)(BaseStaY);
                    break;
                case 4:
                    V_StaX = (int)(BaseStaX);
                    V_StaY = (int)(BaseStaY);
                    break;
                case 5:
                    V_StaX = (int)(BaseStaX);
                    V_StaY = (int)(BaseStaY);
                    break;
                case 6:
                    V_StaX = (int)(BaseStaX - (DL_Width - BaseWidth));
                    V_StaY = (int)(BaseStaY);
                    break;
                case 7:
                    V_StaX = (int)(BaseStaX - (DL_Width - BaseWidth));
                    V_StaY = (int)(BaseStaY);
                    break;
            }
            // Edit moves never claim the touch.
            return false;
        }
        private int GetNumberOfSizePort(int mX , int mY){
            // The first handle whose square holds the point wins; -1 if none does.
            for(int i=0;i<SizePadding-1;i++){
                Rectangle rect = GetRectangleOfSizePort(i);
                if(rect.Contains(mX , mY)){
                    return i;
                }
            }
            return -1;
        }
        private Rectangle GetRectangleOfSizePort(int Index){
            int staX = GetAbsoluteStaX();
            int staY = GetAbsoluteStaY();
            int midX = GetAbsoluteMidX();
            int midY = GetAbsoluteMidY();
            // Handles sit outside the bounds: corner squares touch the corners, and side squares
            // are offset by SizePadding / 2 = 4 so the 9-pixel square spans the midpoint.
            switch(Index){
                case 0:
                    return new Rectangle(staX - SizePadding, staY - SizePadding, SizePadding, SizePadding);
                case 1:
                    return new Rectangle(midX - SizePadding / 2, staY - SizePadding, SizePadding, SizePadding);
                case 2:
                    return new Rectangle(staX + DL_Width, staY - SizePadding, SizePadding, SizePadding);
                case 3:
                    return new Rectangle(staX + DL_Width, midY - SizePadding / 2, SizePadding, SizePadding);
                case 4:
                    return new Rectangle(staX + DL_Width, staY + DL_Height, SizePadding, SizePadding);
                case 5:
                    return new Rectangle(midX -SizePadding/2, staY + DL_Height, SizePadding, SizePadding);
                case 6:
                    return new Rectangle(staX - SizePadding, staY + DL_Height, SizePadding, SizePadding);
                case 7:
                    return new Rectangle(staX - SizePadding, midY - SizePadding/2, SizePadding, SizePadding);
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Each form adds the owner's absolute start, summing starts up the chain; the Mid and Rol
        /// forms add the owner's start, not its centre.
        /// </summary>
        protected int GetAbsoluteStaX(){ return owner == null ? V_StaX : V_StaX + owner.GetAbsoluteStaX(); }
        protected int GetAbsoluteStaY(){ return owner == null ? V_StaY : V_StaY + owner.GetAbsoluteStaY(); }
        protected int GetAbsoluteMidX(){ return owner == null ? V_MidX : V_MidX + owner.GetAbsoluteStaX(); }
        protected int GetAbsoluteMidY(){ return owner == null ? V_MidY : V_MidY + owner.GetAbsoluteStaY(); }
        protected int GetAbsoluteRolX(){ return owner == null ? V_RolX : V_RolX + owner.GetAbsoluteStaX(); }
        protected int GetAbsoluteRolY() { return owner == null ? V_RolY : V_RolY + owner.GetAbsoluteStaY(); }
        protected void V_Decode(int Command, Byte[] Buffer)
        {
            // Read: the value goes back in a nine-byte frame with the low byte of ID in byte 3 and
            // the value, low byte first, in bytes 4 to 7.
            if (Command >= 0x80)
            {
                Command -= 0x80;
                int data = VRead(Command);
                Byte d0 = 0;
                Byte d1 = 0;
                Byte d2 = 0;
                Byte d3 = 0;
                IntToByte(data, out d0, out d1, out d2, out d3);
                SendBuffer[0] = 0x55;
                SendBuffer[1] = 0x6;
                SendBuffer[2] = 0x0;
                SendBuffer[3] = (Byte)ID;
                SendBuffer[4] = d0;
                SendBuffer[5] = d1;
                SendBuffer[6] = d2;
                SendBuffer[7] = d3;
                SendBuffer[8] = 0;
                n_Linker.Linker.SendData(9, SendBuffer);
            }
            else
            {
                // Write: bytes 4 to 7 are read as a signed little-endian int.
                int data = SwitchData(Buffer, 4);
                VWrite(Command, data);
            }
        }
        private int VRead(int addr)
        {
            switch (addr)
            {
                case c_RolX:
                    return V_RolX;
                case c_RolY:
                    // Unless Y_Default is set, Y is reported negated, so V_RolY 50 reads as -50;
                    // VWrite negates back, so a written value reads back unchanged.
                    return Y_Default ? V_RolY : -V_RolY;
                case c_Width:
                    return DL_Width;
                case c_Height:
                    return DL_Height;
                case c_Value:
                    return DL_Value;
                case c_RolOffsetX:
                    return DL_RolOffsetX;
                case c_RolOffsetY:
                    return DL_RolOffsetY;
                case c_BackColor:
                    // Colours travel as ARGB ints.
                    return BackColor.ToArgb();
                case c_ForeColor:
                    return ForeColor.ToArgb();
                case c_FrameColor:
                    return FrameColor.ToArgb();
                default:
                    return ExRead(addr);
            }
        }
        private void VWrite(int addr , int Data)
        {
            switch (addr)
            {
                case c_RolX:
                    V_RolX = Data; 
                    break;
                case c_RolY:
                    V_RolY = Y_Default ? Data : -Data; 
                    break;
                case c_Width:
                    DL_Width = Data;
                    break;
                case c_Height:
                    DL_Height = Data;
                    break;
                case c_Value:
                    DL_Value = Data;
                    break;
                case c_RolOffsetX:
                    DL_RolOffsetX = Data;
                    break;
                case c_RolOffsetY:
                    DL_RolOffsetY = Data;
                    break;
                case c_BackColor:
                    BackColor = Color.FromArgb(Data);
                    break;
                case c_ForeColor:
                    ForeColor = Color.FromArgb(Data);
                    break;
                case c_FrameColor:
                    FrameColor = Color.FromArgb(Data);
                    break;
                default:
                    ExWrite(addr,Data);
                    break;
            }
        }
        /// <summary>
        /// addr=[16,128);
        /// </summary>
        virtual protected int ExRead(int Addr){
            VCodeReadError(Addr);
            return 0;
        } 
        virtual protected void ExWrite(int Addr , int Data){
            VCodeWriteError(Addr);
        }
        /// <summary>
        /// Errors are not thrown; they become system messages naming the control ID and the
        /// address.
        /// </summary>
        protected void VCodeReadError(int c)
        {
            n_SYS.SYS.AddMessage("E_vR(ID"+ID+"):" + c +" ");
        }
         protected void VCodeWriteError(int c)
         {
             n_SYS.SYS.AddMessage("E_vW(ID" + ID + "):" + c + " ");
        }
         protected bool GetBool(int d)
         {
             // Only the low byte counts: 0x100 gives false.
             return (d & 0xff) != 0;
         }
         protected int GetInt(bool b)
         {
             return b ? 1 : 0;
         }
         public static String DecodeGBK(Byte[] Buffer)
         {
             int count = 0;
             // Text starts at byte 4 and ends at the first zero byte or at the end of the buffer.
             for (int i = 4; i < Buffer.Length; i++)
             {
                 int ch = Buffer[i];
                 if (ch == 0x0)
                     break;
                 count++;
             }
             // Code page 936 is GBK; two-byte characters make the char count smaller than the byte
             // count.
             char[] cs = Encoding.GetEncoding(936).GetChars(Buffer, 4, count);
             sb.Length = 0;
             for(int i=0;i<cs.Length;i++){
                 sb.Append(cs[i].ToString());
             }
             return sb.ToString();
         }
         public static string DecodeUnicode(Byte[] Buffer)
         {
             sb.Length = 0;
             // Reads little-endian UTF-16 pairs from byte 4 until a zero character; an odd last
             // byte is ignored. Bytes 0x41, 0x00 give 'A'.
             for (int i = 4; i + 1 < Buffer.Length; i+=2)
             {
                 int c1 = Buffer[i];
                 int c2 = Buffer[i + 1];
                 char c = (char)(c1 + c2*256);
                 if (c == 0)
                     break;
                 sb.Append(c);
             }
             return sb.ToString();
         }
      
         private static void IntToByte(int D,out Byte d0 , out Byte d1 , out Byte d2 , out Byte d3)
         {
             long dat= D;
             // Negative values are shifted by 2^32 so the bytes come out as two's complement: -1
             // becomes 0xFFFFFFFF, four bytes of 0xFF.
             if (dat < 0)
             {
                 dat += 0x100000000;
             }
             // Bytes come out low first, the order SwitchData reads them in.
             d0 = (Byte)(dat % 256);
             dat /= 256;
             d1 = (Byte)(dat % 256);
             dat /= 256;
             d2 = (Byte)(dat % 256);
             dat /= 256;
             d3 = (Byte)(dat % 256);
             dat /= 256;
             
         }
         protected static int SwitchData(Byte[] buffer, int StartIndex)
         {
             long d = 0;
             long d0 = buffer[StartIndex + 0];
             long d1 = buffer[StartIndex + 1];
             long d2 = buffer[StartIndex + 2];
             long d3 = buffer[StartIndex + 3];
             // Builds the unsigned little-endian value, then wraps anything at or above 2^31 to
             // negative: FF FF FF FF gives 4294967295 - 4294967296 = -1.
             d = d0 + d1 * 256 + d2 * 256 * 256 + d3 * 256 * 256 * 256;
             long dmax = 0x100000000;
             if (d >= dmax / 2)
             {
                 d -= dmax;
             }
             return (Int32)d;
         }
        /// <summary>
        /// Static buffer used by DecodeGBK and DecodeUnicode and emptied at the start of each call.
        /// </summary>
        private static StringBuilder sb = new StringBuilder(50);
        /// <summary>
        /// Reply frame reused for every read answer of this control.
        /// </summary>
        private byte[] SendBuffer;
    }
}
