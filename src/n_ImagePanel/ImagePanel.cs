using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using n_M;
using n_SG;
using n_SYS;
using Timer = System.Windows.Forms.Timer;

namespace n_ImagePanel
{
	/// <summary>
	/// The panel that shows the program's scene: everything is drawn on a back buffer, which is
	/// copied with the message text onto the shown image whenever ReDraw is set.
	/// </summary>
	public class ImagePanel : Control
	{
		public bool ReDraw;
		public bool ShowMessage;
		public int MesStartY;
		public string SysMessage;
		public string ReceiveData;
		/// <summary>
		/// Held while the scene is drawn and while a sprite changes, so neither sees the other
		/// half done.
		/// </summary>
		public object InnerChanging = new object();

		Bitmap BackBitmap;
		Graphics BackG;
		Bitmap ShowBitmap;
		Graphics ShowG;
		Timer DrawTimer;
		Queue<int> MessageList = new Queue<int>();

		public ImagePanel(int w, int h)
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
			Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			BackBitmap = new Bitmap(w, h);
			BackG = Graphics.FromImage(BackBitmap);
			ShowBitmap = new Bitmap(w, h);
			ShowG = Graphics.FromImage(ShowBitmap);
			SG.g = BackG;

			ShowMessage = true;
			SysMessage = "";
			ReceiveData = "";
			SYS.V = this;
			M.Init(this);

			DrawTimer = new Timer();
			DrawTimer.Interval = 20;
			DrawTimer.Tick += DrawTimerTick;
			DrawTimer.Start();
		}

		public void SetSize(int w, int h)
		{
			Size = new Size(w, h);
		}

		/// <summary>
		/// Hands d to SYS.TrigDeal on the UI thread; calls from any thread keep their order, which
		/// Mono's BeginInvoke alone does not keep.
		/// </summary>
		public void SendEmptyMessage(int d)
		{
			lock(MessageList)
				MessageList.Enqueue(d);
			BeginInvoke(new MethodInvoker(DealMessages));
		}

		void DealMessages()
		{
			while(true)
			{
				int d;
				lock(MessageList)
				{
					if(MessageList.Count == 0)
						return;
					d = MessageList.Dequeue();
				}
				SYS.TrigDeal(d);
			}
		}

		public void Close()
		{
			DrawTimer.Stop();
			M.Close();
		}

		void DrawTimerTick(object sender, EventArgs e)
		{
			if(!ReDraw)
				return;
			lock(InnerChanging)
			{
				M.Draw(BackG);
				ShowG.DrawImage(BackBitmap, 0, 0);
			}
			if(ShowMessage)
			{
				SG.SetObject(ShowG);
				int w, h;
				SG.MString.MeasureSize(SysMessage, 14, Width, out w, out h);
				SG.MString.DrawAtRectangle(SysMessage, Color.Red, 14, 0, MesStartY, Width, h);
				SG.MString.DrawAtRectangle(ReceiveData, Color.Blue, 14, 0, MesStartY + h, Width, Height);
				SG.SetPreObject();
			}
			ReDraw = false;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawImage(ShowBitmap, 0, 0);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			if(e.Button == MouseButtons.Left)
				M.TouchDown(e.X, e.Y);
			if(e.Button == MouseButtons.Right)
				M.RightTouchDown(e.X, e.Y);
			ReDraw = true;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
				M.TouchUp(e.X, e.Y);
			if(e.Button == MouseButtons.Right)
				M.RightTouchUp(e.X, e.Y);
			ReDraw = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			M.TouchMove(e.X, e.Y);
			ReDraw = true;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			M.MouseWheel(e.X, e.Y, e.Delta);
			ReDraw = true;
		}
	}
}
