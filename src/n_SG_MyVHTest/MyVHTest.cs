/*
 * Acts as a labelled button that wraps a serial port. Commands open a port by name, set the baud
 * rate and write one byte. A 10 ms timer appends the received bytes to a 1000-byte ring. Commands
 * 160, 161 and 162 read the next byte, count the bytes waiting, or peek at an offset, and put the
 * result into DL slots that ExRead returns by address. The timer starts only if SG.Running is set
 * at construction.
 */
using System;
using System.IO.Ports;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Management;

using System.Drawing;

using c_MyObjectSet;
using n_SG;
using n_Linker;
using n_SG_MyControl;
using n_SYS;
using n_VCODE;
using Dongzr.MidiLite;

namespace n_SG_MyVHTest{
	public class MyVHTest : MyControl
	{
		private const int CMD_SetValue = 16;

		private const int CMD_SendData = 17;
		private const int CMD_SetBaud  = 18;

		private const int CMD_SetStart = 19;
		private const int CMD_SetN = 20;
		private const int CMD_SetFont = 21;

		private const int v_Data = 32;
		private const int v_Number = 33;
		private const int v_CData = 34;

		public d_TouchDown TouchDownEvent;

		public delegate void d_TouchDown(object sender);

		/// <summary>
		/// DL is indexed by the v_ constants and read through ExRead.
		/// </summary>
		private int[] DL;

		private const int MaxLength = 1000;
		
		public float FontSize;

		private MmTimer t;
		protected SerialPort p;

		private byte[] SendBuffer;
		private int Baud;

		/// <summary>
		/// RBuffer is a ring: Start is the read position, Length is the write position, and both
		/// wrap modulo MaxLength.
		/// </summary>
		private byte[] RBuffer;
		private int Start;
		private int Length;

		private int cindex;
		private int N;

		public MyVHTest(Color bc,float fs,Color fc,int x, int y, int w, int h) : base(x, y, w, h)
		{
			SendBuffer = new byte[100];
			Baud = 9600;

			RBuffer = new byte[MaxLength];
			Start = 0;
			Length = 0;

			DL = new int[256];
			
			BackColor = bc;
			ForeColor = fc;
			
			FontSize = fs;
			
			t = new MmTimer();
			// Polls every 10 ms and takes every byte waiting at each tick.
			t.Interval = 10;
			t.Tick += TimerTick;
			if(SG.Running)
			{
				t.Start();
			}
		}
	
		public override void Draw ()
		{
			int ax = GetAbsoluteStaX();
			int ay = GetAbsoluteStaY();
			
			SG.MRectangle.Fill(BackColor,ax,ay,DL_Width, DL_Height);

			SG.MString.DrawAtCenter("设置串口", ForeColor, FontSize , ax + (DL_Width / 2),ay + (DL_Height / 2));
		}

		public override bool TouchDown(int x, int y)
		{
			if(Contain(x,y) == false)
			{
				isTouchDown = false;
				return false;
			}
			
			if(TouchDownEvent != null)
			{
				TouchDownEvent(this);
			}
			
			isTouchDown = true;
			return isTouchDown;
		}

		public override void TouchUp(int x, int y)
		{
		}

		public override bool TouchMove(int x,int y)
		{
			return false;
		}
	
		/// <summary>
		/// Commands 160, 161 and 162 set their DL value and are answered by the final V_Decode,
		/// which the control's own commands 16 to 21 skip.
		/// </summary>
		public override void Decode(int Command, byte[] Buffer)
		{
			string tstr;
			int cnumber;
			Font tfont;
			
			if(Command == CMD_SetValue)
			{
				tstr = DecodeGBK(Buffer);
				Open(tstr);
			}
			if(Command == CMD_SendData)
			{
				// Only the low 8 bits of the value are written.
				SendBuffer[0] = (byte)SwitchData(Buffer,4);
				if(p != null && p.IsOpen)
				{
					p.Write(SendBuffer,0,1);
				}
			}
			if(Command == CMD_SetBaud)
			{
				// The rate is kept in Baud so that a port opened later also uses it.
				Baud = SwitchData(Buffer,4);
				if(p != null)
				{
					p.BaudRate = Baud;
				}
			}
			if(Command == 160)
			{
				// An empty ring (Start at Length) answers 0 and leaves Start where it is.
				if(Start == Length)
				{
					DL[v_Data] = 0;
				}
				else
				{
					DL[v_Data] = RBuffer[Start];
					Start++;Start %= MaxLength;
				}
			}
			if(Command == 161)
			{
				// The write position may have wrapped past the read position. Start 990 and Length
				// 5 give -985, and adding 1000 gives 15 bytes waiting.
				DL[v_Number] = Length - Start;
				if(DL[v_Number] < 0)
				{
					DL[v_Number] += MaxLength;
				}
			}
			// cindex takes a snapshot of Start, so command 162 can peek relative to it without
			// consuming bytes.
			if(Command == CMD_SetStart)
			{
				cindex = Start;
			}
			
			if(Command == CMD_SetN)
			{
				N = SwitchData(Buffer,4);
			}
			
			if(Command == 162)
			{
				// For example cindex 998 and N 5 peek at slot 3.
				cnumber = (cindex + N) % MaxLength;
				
				DL[v_CData] = RBuffer[cnumber];
			}
			
			if(Command == CMD_SetFont)
			{
				tstr = DecodeGBK(Buffer);
				
				tfont = Common.GetFontFromString(tstr);
				// The font size is cut to a whole number.
				FontSize = (int)tfont.Size;
				return;
			}
			
			if(Command < CMD_SetValue || Command > CMD_SetFont)
			{
				V_Decode(Command,Buffer);
			}
		}
		
		protected override int ExRead(int Addr)
		{
			return DL[Addr];
		}
		
		public void Open(string Name)
		{
			try
			{
				// Any open port is closed before it is replaced.
				if(p != null && p.IsOpen)
				{
					p.Close();
				}
				
				p = new SerialPort(Name);
				
				p.BaudRate = Baud;
				p.DataBits = 8;
				p.Parity = Parity.None;
				p.StopBits = StopBits.One;
				
				p.ReadTimeout = 1;
				p.Open();
			}
			catch
			{
				SYS.AddMessage("SerialPort Open Error\n");
			}
		}
		
		private void TimerTick(object sender, EventArgs e)
		{
			try
			{
				if(p != null)
				{
					// Each tick drains every waiting byte into the ring.
					while(p.BytesToRead > 0)
					{
						RBuffer[Length] =(byte)p.ReadByte();
						Length++;Length %= MaxLength;
					}
				}
			}
			catch
			{
			}
		}
	}
}
