using System;
using n_SG_MyControl;
using n_KeyBoard;
using n_Linker;

namespace n_SG_MyKeyBoard
{
	/// <summary>
	/// Hidden module that takes every key and sends event 1 on down, 2 on up and 4 on repeat.
	/// </summary>
	public class MyKeyBoard : MyControl
	{
		const int v_Key = 0x20;
		const int v_Status = 0x21;
		
		int Key;
		/// <summary>
		/// KeyBoard's status of the last event: 1 down, 0 up, 2 repeat.
		/// </summary>
		int Status;
		
		public MyKeyBoard()
			: base(0, 0, 0, 0)
		{
			for(int i = 0; i < 256; i++)
			{
				int k = i;
				KeyBoard.SetKeyEvent(i, s => KeyEvent(k, s), 0);
			}
		}
		
		void KeyEvent(int k, int s)
		{
			Key = k;
			Status = s;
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
				case v_Status: return Status;
			}
			VCodeReadError(Addr);
			return 0;
		}
	}
}
