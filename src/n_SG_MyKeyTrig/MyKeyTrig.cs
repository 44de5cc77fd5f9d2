using System;
using n_SG_MyControl;
using n_KeyBoard;
using n_Linker;

namespace n_SG_MyKeyTrig
{
	/// <summary>
	/// Hidden module for one key, with KeyBoard's mode, repeat time and open state; sends event 1
	/// on down, 2 on up and 4 on repeat.
	/// </summary>
	public class MyKeyTrig : MyControl
	{
		const int v_Key = 0x20;
		const int v_Mode = 0x21;
		const int v_Time = 0x22;
		const int v_Open = 0x23;
		
		int Key;
		/// <summary>
		/// KIgnore 0 to 3, taken when the key is written.
		/// </summary>
		int Mode;
		
		public MyKeyTrig()
			: base(0, 0, 0, 0)
		{
		}
		
		void KeyEvent(int s)
		{
			Linker.SendEventFlag(ID, (byte)(s == 1 ? 1 : (s == 0 ? 2 : 4)));
		}
		
		public override void Draw()
		{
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
			V_Decode(Command, Buffer);
		}
		
		protected override int ExRead(int Addr)
		{
			switch(Addr)
			{
				case v_Key: return Key;
			}
			VCodeReadError(Addr);
			return 0;
		}
		
		protected override void ExWrite(int Addr, int Data)
		{
			switch(Addr)
			{
				case v_Key:
					// The old key stops answering for this trigger.
					KeyBoard.SetKeyEvent(Key, null, 0);
					Key = Data;
					KeyBoard.SetKeyEvent(Key, KeyEvent, Mode);
					return;
				case v_Mode: Mode = Data; return;
				case v_Time: KeyBoard.SetKeyMaxTick(Key, Data); return;
				case v_Open:
					if(GetBool(Data))
						KeyBoard.Open(Key);
					else
						KeyBoard.Close(Key);
					return;
			}
			VCodeWriteError(Addr);
		}
	}
}
