/*
 * Tracks the state of 256 key codes and turns raw down and up reports into key events with
 * auto-repeat. Init must run first, because it builds the KeyNote table and starts a 10 ms
 * MmTimer. TrigKeyEvent calls a key's handler with 0 on up, and with 1 then 2 on down. TimerTick
 * then keeps raising 2 every MaxTick ticks while the key is held. The KIgnore mode given to
 * SetKeyEvent decides how a key interacts with other held keys.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using n_ImagePanel;
using Dongzr.MidiLite;

namespace n_KeyBoard
{
	public static class KeyBoard
	{
		public class KeyNote
		{
			public bool isOpen;
			
			public delegate void D_KeyEvent(int Status);
			public D_KeyEvent KeyEvent;
			
			/// <summary>
			/// Tick counts 10 ms timer ticks since the last repeat, so the default MaxTick of 50
			/// gives a repeat every 500 ms.
			/// </summary>
			public int Tick;
			public int MaxTick;
			
			/// <summary>
			/// KIgnore modes as used below: 0 repeats on its own, 1 is dropped while another key is
			/// held, 2 releases every held key when pressed, and 3 stacks so that only the newest
			/// held key repeats.
			/// </summary>
			public int KIgnore;
			
			public bool isPress;
			public int Level;
			
			public bool isRealPress;
			
			public KeyNote()
			{
				isOpen = true;
				Tick = 0;
				MaxTick = 50;
				KIgnore = 0;
				 
				isPress = false;
				Level = 0;
			}
		}
		
		static KeyNote[] KeyNoteList;
		
		static MmTimer t;
		static int PressedNumber;
		
		static int StartLevel;
		
		public static void Init()
		{
			PressedNumber = 0;
			
			KeyNoteList = new KeyNote[256];
			
			for(int i = 0;i < KeyNoteList.Length;i++)
			{
				KeyNoteList[i] = new KeyNote();
			}
			
			t = new MmTimer();
			t.Interval = 10;
			t.Tick += TimerTick;
			t.Start();
		}
		
		public static void Open(int KeyValue)
		{
			KeyNoteList[KeyValue].isOpen = true;
		}
		
		public static void Close(int KeyValue)
		{
			KeyNoteList[KeyValue].isOpen = false;
		}
		
		public static void TrigKeyEvent(int KeyValue,int status)
		{
			// isRealPress holds the raw key state, so a second down without an up in between is
			// dropped.
			if(status == 0)
			{
				if(KeyNoteList[KeyValue].isRealPress == true)
				{
					KeyNoteList[KeyValue].isRealPress = false;
				}
			}
			else
			{
				if(KeyNoteList[KeyValue].isRealPress == true)
				{
					return;
				}
				else
				{
					KeyNoteList[KeyValue].isRealPress = true;
				}
			}
			
			// StartLevel restarts from zero whenever nothing is held.
			if(PressedNumber == 0)
			{
				StartLevel = 0;
			}
			
			if(status == 0) // up
			{
				if(KeyNoteList[KeyValue].isPress == true)
				{
					KeyNoteList[KeyValue].isPress = false;
					KeyNoteList[KeyValue].Level = 0;
					PressedNumber--;
				}
				else
				{
					if(KeyNoteList[KeyValue].KIgnore == 1 && PressedNumber > 0)
					{
						return;
					}
				}
			}
			
			if(status == 1) // Down
			{
				if(KeyNoteList[KeyValue].KIgnore == 1 && PressedNumber > 0)
				{
					return;
				}
				
				if(KeyNoteList[KeyValue].KIgnore == 2)
				{
					if(PressedNumber > 0)
					{
						PressedNumber = 0;
					
						for(int i = 0;i < KeyNoteList.Length;i++)
						{
							if(KeyNoteList[i].isPress)
							{
								KeyNoteList[i].isPress = false;
								KeyNoteList[i].Level = 0;
							}
						}
					}
				}
				
				// Each mode 3 press gets a higher Level than the keys already held. Holding A then
				// B repeats B, and releasing B (its Level drops to 0) lets A repeat again.
				if(KeyNoteList[KeyValue].KIgnore == 3)
				{
					StartLevel++;
					KeyNoteList[KeyValue].Level = StartLevel;
				}
				
				KeyNoteList[KeyValue].isPress = true;
				KeyNoteList[KeyValue].Tick = 0;
				PressedNumber++;
			}
			
			if(KeyNoteList[KeyValue].isOpen == true)
			{
				if(KeyNoteList[KeyValue].KeyEvent != null)
				{
					KeyNoteList[KeyValue].KeyEvent(status);
				
					// The down report is followed at once by a first repeat event, 2.
					if(status == 1)
						KeyNoteList[KeyValue].KeyEvent(2);
				}
			}
		}
		
		
		public static void SetKeyEvent(int KeyValue,KeyNote.D_KeyEvent KeyEvent, int KIgnore)
		{
			KeyNoteList[KeyValue].KeyEvent = KeyEvent;
			KeyNoteList[KeyValue].KIgnore = KIgnore;
		}
		
		/// <summary>
		/// t is given in milliseconds and stored as timer ticks, so 300 becomes 30 ticks.
		/// </summary>
		public static void SetKeyMaxTick(int KeyValue,int t)
		{
			KeyNoteList[KeyValue].MaxTick = t / 10;
		}
		
		private static void TimerTick(object sender, EventArgs e)
		{
			int tkey = -1;
			int tlevel = 0;
			
			for(int i = 0;i < KeyNoteList.Length;i++)
			{
				if(KeyNoteList[i].isPress && KeyNoteList[i].Level > tlevel)
				{
					tkey = i;
					tlevel = KeyNoteList[i].Level;
				}
			}
			
			if(tkey != -1)
			{
				KeyNoteList[tkey].Tick++;
				if(KeyNoteList[tkey].Tick >= KeyNoteList[tkey].MaxTick)
				{
					KeyNoteList[tkey].Tick = 0;
					if(KeyNoteList[tkey].isOpen == true)
					{
						if(KeyNoteList[tkey].KeyEvent != null)
							KeyNoteList[tkey].KeyEvent(2);
					}
				}
			}
			
			for(int i = 0;i < KeyNoteList.Length;i++)
			{
				if(KeyNoteList[i].isPress && KeyNoteList[i].KIgnore == 0)
				{
					KeyNoteList[i].Tick++;
					if(KeyNoteList[i].Tick >= KeyNoteList[i].MaxTick)
					{
						KeyNoteList[i].Tick = 0;
						if(KeyNoteList[i].isOpen == true)
						{
							if(KeyNoteList[i].KeyEvent != null)
								KeyNoteList[i].KeyEvent(2);
						}
					}
				}
			}
		}
	}
}
