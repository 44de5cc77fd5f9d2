using System.Drawing;

using n_SG_MyVHTest;

namespace n_SG_MySerialPort
{
	/// <summary>
	/// The serial control of type 23: MyVHTest under the name Linker uses, whose Open can also
	/// raise RTS and DTR.
	/// </summary>
	public class MySerialPort : MyVHTest
	{
		public MySerialPort(Color bc,float fs,Color fc,int x, int y, int w, int h) : base(bc, fs, fc, x, y, w, h)
		{
		}
		
		public void Open(string Name, bool isRts)
		{
			Open(Name);
			if(isRts)
			{
				p.RtsEnable = true;
				p.DtrEnable = true;
			}
		}
	}
}
