/*
 * Plots up to three channels of integer samples as line waveforms. CMD_SetChannel picks a channel
 * and CMD_AddValue appends a sample to that channel's 1000-slot ring. Draw redraws the off-screen
 * bitmap only when NeedRefresh is set, then copies it to the screen. Dragging moves the zero line.
 * RefreshBaseData runs on Linker.StartRun and rebuilds the bitmap for the current size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using c_MyObjectSet;
using n_SG;
using n_SG_MyControl;
using Dongzr.MidiLite;


namespace n_SG_MyWaveBox
{
	public class MyWaveBox : MyControl
	{
		public delegate void D_TouchDownEvent(object sender);
		public D_TouchDownEvent TouchDownEvent;
		
		public int FontSize;
		
		/// <summary>
		/// DataBuffer is indexed as [channel][slot], and Number holds each channel's next write
		/// slot.
		/// </summary>
		private int[][] DataBuffer;
		private int[] Number;
		private int UserNumber;
		private int CurrentChannel;
		
		private Color[] ColorList;
		
		private int VisibleNumber;
		private int ZeroLineY;

		private int LastX,LastY;
		private Bitmap BackBitmap;
		private Graphics g;
		
		private bool NeedRefresh;

		public const int CMD_AddValue = 32;
		public const int CMD_SetChannel = 33;
		
		private const int v_Number = 32;
		private const int MaxLength = 1000;
		private const int CNumber = 3;
		
		public MyWaveBox(Color bc,int fs, Color fc, int x, int y, int w,int h) : base(x,y,w,h)
		{
			BackColor = bc;
			ForeColor = fc;
			
			FontSize = fs;
			
			DataBuffer = new int[CNumber][];
			for(int i = 0;i < DataBuffer.Length;i++)
			{
				DataBuffer[i] = new int[MaxLength];
			}
			
			Number = new int[CNumber];
			CurrentChannel = 0;
			
			
			UserNumber = CNumber;
			
			ColorList = new Color[CNumber];
			ColorList[0] = Color.OrangeRed;
			ColorList[1] = Color.Blue;
			ColorList[2] = Color.Green;

			VisibleNumber = 20;
			
			ZeroLineY = h/2;
			
			NeedRefresh = false;
			n_Linker.Linker.StartRun += RefreshBaseData;
			RefreshBaseData();
		}
	
		public void RefreshBaseData()
		{
			ZeroLineY = DL_Height/2;
			
			// Shows one sample per 5 pixels, so a width of 200 shows 40 samples.
			VisibleNumber = DL_Width/5;
			
			// The bitmap and graphics of the run before are let go.
			if(BackBitmap != null)
			{
				g.Dispose();
				BackBitmap.Dispose();
			}
			BackBitmap = new Bitmap(DL_Width,DL_Height);
			g = Graphics.FromImage(BackBitmap);
			
			g.SmoothingMode = SmoothingMode.HighQuality;
			
			NeedRefresh = true;
		}
		
		
		public override void Draw ()
		{
			int ax = GetAbsoluteStaX();
			int ay = GetAbsoluteStaY();
			
			if(NeedRefresh)
			{
				NeedRefresh = false;
				DrawData();
			}

			SG.MBitmap.Draw(BackBitmap,ax,ay);
			return;
		}
		

		private void DrawData()
		{
			
			// SG.SetObject(g) is paired with SG.SetPreObject at the end of this method.
			SG.SetObject(g);

			int i;
			int zl;
			int zl2;
			int j;
			int tn;
			int p1,p2;
			int x1,x2;
			int y1,y2;
						
			SG.MRectangle.Fill(BackColor,0,0,DL_Width,DL_Height);
			
			for(i = 1;;i++)
			{
				zl = ZeroLineY - i * 10;
				zl2 = ZeroLineY + i * 10;

				if(i % 10 == 0)
				{
					SG.MLine.Draw(Color.Gray,1,0,zl,DL_Width,zl);
					SG.MLine.Draw(Color.Gray,1,0,zl2,DL_Width,zl2);
				}
				else
				{
					SG.MLine.Draw(Color.Silver,1,0,zl,DL_Width,zl);
					SG.MLine.Draw(Color.Silver,1,0,zl2,DL_Width,zl2);
				}
				
				if(zl < 0 && zl2 > DL_Height)
					break;
			}
			
			SG.MLine.Draw(Color.Black,1,0,ZeroLineY,DL_Width,ZeroLineY);
			
			// Channels are drawn from last to first, so channel 0 ends up on top.
			for(i = UserNumber - 1;i >= 0;i--)
			{

				// tn starts at the newest sample and walks backwards, wrapping from -1 to 999. The
				// newest sample sits at the left edge, and older samples run to the right.
				tn = Number[i] - 1;
				for(j = 0;j < VisibleNumber;j++)
				{
					if(tn < 0){tn = 999;}
					
					p1 = tn - 1;
					if(p1 < 0){p1 = 999;}

					y1 = DataBuffer[i][tn];
					y2 = DataBuffer[i][p1];
					

					x1 = (j*DL_Width)/VisibleNumber;
					x2 = ((j+1)*DL_Width)/VisibleNumber;

					// Screen y grows downward, so each value is subtracted from ZeroLineY. One
					// unit is one pixel, and positive values plot above the line.
					SG.MLine.Draw(ColorList[i],1,x1,ZeroLineY - y1,x2,ZeroLineY - y2);
					
					tn--;
				}
				
			}
			
			SG.SetPreObject();
		}
		
		
		
		public override bool TouchDown(int x, int y)
		{
			if(Contain(x, y) == false)
			{
				isTouchDown = false;
				return false;
			}
			
			isTouchDown = true;
			LastX = x;LastY = y;

			if(TouchDownEvent != null)
			{
				TouchDownEvent(this);
			}
			
			return isTouchDown;
		}

		public override void TouchUp(int x, int y)
		{
			
			isTouchDown = false;
			
		}

		public override bool TouchMove(int x,int y)
		{
			if(isTouchDown)
			{
				ZeroLineY += (y - LastY);
				
				LastX = x;LastY = y;
			
				
				NeedRefresh = true;
			}
			return false;
		}

		public override void Decode(int Command, byte[] Buffer)
		{

			string tstr;
			Font tfont;

			if(Command == SetText || Command == SetFont)
			{
				tstr = DecodeGBK(Buffer);
				if(Command == SetFont)
				{
					tfont = Common.GetFontFromString(tstr);
					FontSize = (int)tfont.Size;
				}
			}
			else
			{
				if(Command == CMD_SetChannel)
				{
					// Channel numbers start at 1 and are clamped: 1 becomes 0, 0 or less becomes
					// 0, and 5 becomes 2.
					CurrentChannel = SwitchData(Buffer,4) - 1;
					if(CurrentChannel<0)
					{
						CurrentChannel = 0;
					}
					if(CurrentChannel >= CNumber)
					{
						CurrentChannel = CNumber - 1;
					}
					return;
				}
				
				if(Command == CMD_AddValue)
				{
					DataBuffer[CurrentChannel][Number[CurrentChannel]] = SwitchData(Buffer,4);
					Number[CurrentChannel]++;Number[CurrentChannel] %= MaxLength;
					NeedRefresh = true;
				}
				else
				{
					
					V_Decode(Command,Buffer);
					// After the base decode, channel 0's colour follows ForeColor.
					ColorList[0] = ForeColor;			
				}
			}
		}
	}
}
