/*
 * Forwards status text, received text and redraw requests to the ImagePanel in V, which must be
 * assigned before these calls. Each Set method replaces the text and each Add method appends to
 * it, and both then set ReDraw.
 */
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Management;


using n_ImagePanel;
using n_VCODE;

namespace n_SYS
{
	public static class SYS
	{
		public delegate void D_DealMessage(int d);//内部信息
		
		public static D_DealMessage DealMessage;

		public static ImagePanel V;
		
		public static void Init()
		{
		}

		public static void SetTitle(string s)
		{
			// The title goes through n_V.V.VMBox and not through the V field.
			n_V.V.VMBox.Text = s;
		}
		
		public static void SendMessageFromThread(int d)
		{
			V.SendEmptyMessage(d);
		}

		/// <summary>
		/// Does nothing when no DealMessage handler is attached.
		/// </summary>
		public static void TrigDeal(int d)
		{
			if(DealMessage != null)
			{
				DealMessage(d);
			}
		}
		
		public static void Refresh()
		{
			V.ReDraw = true;
		}
		
		public static void SetMessageVisible(bool b)
		{
			V.ShowMessage = b;
		}
		
		public static void SetStartY(int y)
		{
			V.MesStartY = y;
			
		}
		
		public static void SetReceiveData(string e)
		{
			V.ReceiveData = e;
			
			Refresh();
		}
		
		public static void AddReceiveData(string e)
		{
			V.ReceiveData += e;
			
			Refresh();
		}
		
		public static void SetMessage(string e)
		{
			V.SysMessage = e;

			Refresh();
		}
		
		public static void AddMessage(string e)
		{
			V.SysMessage += e;

			Refresh();
		}
		
		//Ime
		public static void SwitchIme()
		{
			
		}

		public static void CloseIme()
		{
		}
	}
}
