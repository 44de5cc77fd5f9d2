/*
 * Shows a grid of square cells, each on or off, set by commands over the link. Cell states live in
 * ImageBuffer as one byte per column per band of eight rows, and ChangeList marks the bytes that
 * still need painting. Decode writes bytes and marks them, DrawData paints only marked bytes into
 * the off-screen BackBitmap, and Draw copies that bitmap to the screen. RefreshBaseData rebuilds
 * the bitmap, grid and buffers from the current size, once at construction and again on every
 * Linker.StartRun.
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

namespace n_SG_MyBitmapBox
{
    public class MyBitmapBox:MyControl
    {
        #region Comand
        /// <summary>
        /// Read address for DL_MapValue: through V_Decode a read command of 0x80 + 16 = 0x90
        /// reaches ExRead and returns it.
        /// </summary>
        const int v_MapValue = 16;
        /// <summary>
        /// Command numbers handled by Decode itself; any other command goes to V_Decode.
        /// </summary>
        const int CMD_Clear = 17;
        const int CMD_SetValue = 18;
        const int CMD_SetAddr = 19;
        #endregion 
        /// <summary>
        /// Byte latched by CMD_SetAddr and returned by a later read of v_MapValue, or 0 if that
        /// address was out of range.
        /// </summary>
        int DL_MapValue;
        Brush BackBrush, ForeBrush;
        Bitmap BackBitmap;
        Graphics g;
        bool NeedRefresh = false;
        int CurrentArea = 0;
        int CurrentLine = 0;
        /// <summary>
        /// Indexed [column, band]; bit t of an entry is the cell in row band * 8 + t, with bit 0 on
        /// top.
        /// </summary>
        int[,] ImageBuffer;
        /// <summary>
        /// Dirty flags with the same indices as ImageBuffer; DrawData repaints only flagged bytes
        /// and clears their flags.
        /// </summary>
        bool[,] ChangeList;
        public int LineNumber = 0;
        public int AreaNumber = 0;
        /// <summary>
        /// Cell pitch in pixels, grid line included.
        /// </summary>
        int PerWidth;
        public MyBitmapBox(Color bc , Color fc , int x, int y, int w, int h)
            : base(x, y, w, h)
        {
            BackColor = bc;
            ForeColor = fc;
            PerWidth = 8;
            CurrentArea = 0;
            CurrentLine = 0;
            NeedRefresh = false;
            n_Linker.Linker.StartRun += new n_Linker.Linker.D_StartRun(RefreshBaseData);
            RefreshBaseData();
        }
        public void RefreshBaseData()
        {
            // The bitmap, graphics and brushes of the run before are let go.
            if (BackBitmap != null)
            {
                g.Dispose();
                BackBitmap.Dispose();
                BackBrush.Dispose();
                ForeBrush.Dispose();
            }
            BackBrush = new SolidBrush(BackColor);
            ForeBrush = new SolidBrush(ForeColor);
            BackBitmap = new Bitmap(DL_Width, DL_Height);
            g = Graphics.FromImage(BackBitmap);
            g.SmoothingMode = SmoothingMode.HighSpeed;
            g.Clear(Color.Transparent);
            // One pixel is held back for the closing grid line: width 129 gives 128 / 8 = 16
            // columns but width 128 only 15, and height 65 gives 64 / 8 / 8 = 1 band of eight
            // rows.
            LineNumber = (DL_Width - 1) / PerWidth;
            AreaNumber = (DL_Height - 1) / PerWidth / 8;
            ImageBuffer = new int[LineNumber, AreaNumber];
            ChangeList = new bool[LineNumber, AreaNumber];
            // Centres the grid: with width 130 and 16 columns the grid is 128 wide and starts at
            // (130 - 128) / 2 = 1.
            int offsetX = (DL_Width - LineNumber * PerWidth) / 2;
            int offsetY = (DL_Height - AreaNumber * 8 * PerWidth) / 2;
            // The <= draws LineNumber + 1 lines, so every column has a line on both sides.
            for (int i = 0; i <= LineNumber; i++)
            {
                int tx = offsetX + i * PerWidth;
                g.DrawLine(Pens.Gray, tx, offsetY, tx, offsetY + AreaNumber * 8 * PerWidth);
            }
            for (int i = 0; i <= AreaNumber * 8; i++)
            {
                int ty = offsetY + i * PerWidth;
                g.DrawLine(Pens.Gray, offsetX, ty, offsetX + LineNumber * PerWidth, ty);
            }
            // ClearImage marks every byte dirty and paints at once, so the new bitmap shows the
            // cells and not just the grid.
            ClearImage();
            NeedRefresh = true;
        }
        private void ClearImage()
        {
            for (int x = 0; x < LineNumber; x++)
            {
                for (int y = 0; y < AreaNumber; y++)
                {
                    ImageBuffer[x, y] = 0;
                    ChangeList[x, y] = true;
                }
            }
            // Outside a run, and only when the grid has at least 8 columns and one band, a fixed
            // start pattern is put in columns 1 to 6 of the first band.
            if (!SG.Running && LineNumber >= 8 && AreaNumber >= 1)
            {
                ImageBuffer[1, 0] = 0x24;
                ImageBuffer[2, 0] = 0x40;
                ImageBuffer[3, 0] = 0x80;
                ImageBuffer[4, 0] = 0x80;
                ImageBuffer[5, 0] = 0x40;
                ImageBuffer[6, 0] = 0x24;
            }
            DrawData();
        }
        public override void Draw()
        {
            int StaX = GetAbsoluteStaX();
            int StaY = GetAbsoluteStaY();
            // Cells changed by CMD_SetValue since the last frame are painted here, just before the
            // bitmap is copied out.
            if (NeedRefresh)
            {
                NeedRefresh = false;
                DrawData();
            }
                SG.MBitmap.Draw(BackBitmap, StaX, StaY);
        }
        private void DrawData()
        {
            // Painting is bracketed by SG.SetObject(g) and SG.SetPreObject(); the fills themselves
            // go straight to g.
            SG.SetObject(g);
            int offsetX = (DL_Width - LineNumber * PerWidth) / 2;
            int offsetY = (DL_Height - AreaNumber * 8 * PerWidth) / 2;
            for (int i = 0; i < LineNumber; i++)
            {
                for (int j = 0; j < AreaNumber ; j++)
                {
                    if (!ChangeList[i, j]) continue;
                    ChangeList[i, j] = false;
                    int data = ImageBuffer[i, j];
                    for (int t = 0; t < 8; t++)
                    {
                        int tx = i;
                        int ty = j * 8 + t;
                        // The +1 offset and the PerWidth - 1 size keep each fill inside its grid
                        // lines.
                        tx = offsetX + tx * PerWidth + 1;
                        ty = offsetY + ty * PerWidth + 1;

                        // The byte is read from bit 0 up, one row per shift: data 0x05 fills rows
                        // 0 and 2 of the band with the fore brush and the other six with the back
                        // brush.
                        if ((data & 0x01) != 0)
                        {
                            g.FillRectangle(ForeBrush, tx, ty, PerWidth - 1, PerWidth - 1);
                        }
                        else
                        {
                            g.FillRectangle(BackBrush, tx, ty, PerWidth - 1, PerWidth - 1);
                        }
                        data >>= 1;
                    }
                }
            }
            SG.SetPreObject();
        }
        public override bool TouchDown(int x, int y)
        {
            // The grid takes no touch input, so touches always pass through.
            return false;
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
            if (Command == CMD_Clear)
            {
                ClearImage();
            }
            else if (Command == CMD_SetValue)
            {
                // Bytes 4 and 5 are the column, low byte first, byte 6 the band and byte 7 the
                // cell bits: 0x02, 0x01, 0x00, 0xFF means column 258, band 0, all eight cells on.
                Byte d0 = Buffer[4];
                Byte d1 = Buffer[5];
                Byte d2 = Buffer[6];
                Byte d3 = Buffer[7];
                int line = d0 + d1 * 256;
                // Out-of-range addresses are dropped without a message.
                if (IsInBuffer(line, d2))
                {
                    ImageBuffer[line, d2] = d3;
                    ChangeList[line, d2] = true;
                    NeedRefresh = true;
                }
            }
            else if (Command == CMD_SetAddr)
            {
                Byte d0 = Buffer[4];
                Byte d1 = Buffer[5];
                // Sets the address for the next v_MapValue read and latches its byte now; a later
                // CMD_SetValue to that cell does not update DL_MapValue.
                CurrentLine = d0 + 256 * d1;
                CurrentArea = Buffer[6];
                DL_MapValue = IsInBuffer(CurrentLine, CurrentArea) ? ImageBuffer[CurrentLine, CurrentArea] : 0;
            }else V_Decode(Command , Buffer);
        }
        private bool IsInBuffer(int line, int area)
        {
            // Checks against the array sizes, so it stays right after RefreshBaseData rebuilds the
            // buffers.
            return line >= 0 && line < ImageBuffer.GetLength(0) && area >= 0 && area < ImageBuffer.GetLength(1);
        }
        protected override int ExRead(int Addr)
        {
            switch(Addr){
                case v_MapValue:return DL_MapValue;
            }
            // Every other address is reported through VCodeReadError and reads as 0.
            VCodeReadError(Addr);
            return 0;
        }
    }
}
