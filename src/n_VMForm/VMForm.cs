/*
 * Runs a virtual machine's program in a window. Loading the form reads a file into
 * VM.ByteCodeList, and one timer tick later a background thread starts, which calls VM.运行 in an
 * endless loop. Received serial bytes and a 1 ms timer queue interrupt events for the VM, and both
 * take the same lock to do so. A 50 ms timer drives M.TimeTick, and keys are passed on to
 * KeyBoard. Closing the form stops the 1 ms timer and aborts the thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Dongzr.MidiLite;
using Timer = System.Windows.Forms.Timer;

using n_VM;
using n_VMForm;
using n_M;
using n_V;
using n_IO;
using n_SG;
using n_SG_MyControl;
using n_CommonData;
using n_ImagePanel;
using n_SG_MyControlPanel;
using n_KeyBoard;


namespace n_VMForm
{
	public partial class VMForm : Form
	{
	    const bool CanResize = true;
	    
	    /// <summary>
	    /// Static so that Clear, ShowImage and the resize handler can reach it. The constructor
	    /// sizes it to the screen's working area and then shows it at the client size.
	    /// </summary>
	    public static ImagePanel GPanel;
		public static string FilePath;
		
		private Timer StartTimer;
		
		public static Thread t;
		MmTimer Mmt;
		private Timer SystickTimer;
		
		/// <summary>
		/// Set true when the thread starts and false on closing. Errors from the VM loop are shown
		/// only while it is true, so the abort on close raises no message box.
		/// </summary>
		bool IsRunning;
		
		Object locker = new Object();
		
		public static bool myKeyDown;
		public static bool myKeyPress;
		public static bool myKeyUp;
		public static bool myMouseDown;
		public static bool myMouseEnter;
		public static bool myMouseHover;
		public static bool myMouseLeave;
		public static bool myMouseMove;
		public static bool myMouseUp;
		
		/// <summary>
		/// These are event numbers for VM.添加中断事件; this file raises 16 and 17.
		/// </summary>
		public const int myKeyDownIndex=1;
		public const int myKeyPressIndex=2;
		public const int myKeyUpIndex=3;
		public const int myMouseDownIndex=4;
		public const int myMouseEnterIndex=5;
		public const int myMouseHoverIndex=6;
		public const int myMouseLeaveIndex=7;
		public const int myMouseMoveIndex=8;
		public const int myMouseUpIndex=9;
		public const int myReadData=10;
		
		public const int mySerialPortReceivedIndex=16;
		public const int myTimerEnableIndex=17;
		
		/// <summary>
		/// While these are false, received bytes and timer ticks are dropped rather than queued.
		/// </summary>
		public static bool mySerialPortReceived;
		public static bool myTimerEnable;
		
		/// <summary>
		/// When true, the editor panel is removed, and SetSize does not add its width.
		/// </summary>
		private bool UserMode=true;
		
	    
		public VMForm(string vFilePath)
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			string s;
			if(UserMode)
			{
			  this.Controls.Remove(this.panel1);
			}
			this.listBoxLibList.SelectedIndex=0;
			if(vFilePath!=null)
			{
			  FilePath=vFilePath;
			
			  // Keeps everything up to and including the last directory separator ('\' on Windows,
			  // '/' on Linux), so "C:\a\b.bin" gives the base path "C:\a\". A path with no separator
			  // gives LastIndexOf -1, Remove(0) and an empty base path.
			  s=FilePath.Remove(FilePath.LastIndexOf(Path.DirectorySeparatorChar)+1);
			  n_CommonData.CommonData.SetBasePath(s);
			}
			GPanel=new ImagePanel(Screen.PrimaryScreen.WorkingArea.Width,Screen.PrimaryScreen.WorkingArea.Height);
			GPanel.SetSize(this.ClientSize.Width,this.ClientSize.Height);
			this.Controls.Add(GPanel);
			this.panel1.SendToBack();
			

			VM.Init();
			// Run enables this timer. Its first tick switches it off and starts the VM thread, so
			// the thread starts only after Load has returned.
			StartTimer=new Timer();
			StartTimer.Interval=1;
			StartTimer.Tick+=new System.EventHandler(this.StartTimerTick);
			StartTimer.Enabled=false;
			
			SystickTimer=new Timer();
			SystickTimer.Interval=50;
			SystickTimer.Tick+=new System.EventHandler(this.SystickTimerTick);
			SystickTimer.Enabled=true;
			
			
			Mmt=new MmTimer();
			Mmt.Mode= MmTimerMode.Periodic;
			Mmt.Interval=1;
			Mmt.Tick+=new System.EventHandler(SysTimerTick);
			Mmt.Start();
			
			
			// M resizes the window by calling back through this delegate.
			M.SetSizeEvent=new M.D_SetSizeEvent(this.SetSize);
			
			
			KeyBoard.Init();
			// The panel has the focus, so the form sees its keys only by previewing them.
			this.KeyPreview=true;
			this.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.UserkeyDown);
			this.KeyUp+=new System.Windows.Forms.KeyEventHandler(this.UserkeyUp);
		}
		
		/// <summary>
		/// Installs the serial callback and resets the VM before filling ByteCodeList. OpenOrCreate
		/// creates a missing file, and that empty file then gives no bytes. Bytes past the end of
		/// the file are not written into the buffer.
		/// </summary>
		public void Run(string FilePath)
		{
			IO.SendDataEvent=new IO.D_SendDataEvent(this.SendDataEvent);
			VM.复位();
			FileStream FStream=File.Open(FilePath,FileMode.OpenOrCreate);
			FStream.Read(VM.ByteCodeList,0,VM.ByteCodeList.Length);
			FStream.Close();
			
			
			
			t=new Thread(ThreadProc);
			StartTimer.Enabled=true;

		}
		
		
		
		
		/// <summary>
		/// Each byte becomes its own event 16, carrying that byte as its only parameter; for
		/// example, n=3 queues three events.
		/// </summary>
		private void SendDataEvent(int n,byte[] Buffer)
		{
		 if(mySerialPortReceived==true)
		 {
		  lock(locker)
		  {
		  for(int i=0;i<n;i++)
		  {
		  	VM.清空系统参数();
		  	VM.添加系统参数_uint(Buffer[i]);
		  	VM.添加中断事件(mySerialPortReceivedIndex);
		  }
		  }
		 }
		}
		
		
		
		private void SysTimerTick(Object sender,EventArgs e)
		{
		  if(myTimerEnable==true)
		  {
		  lock(locker)
		  {
		    	VM.清空系统参数();
		    	
		  	VM.添加中断事件(myTimerEnableIndex);
		  }
		  }
		}
		
		
		/// <summary>
		/// Centers the form on the working area. For example, a width of 1920 and a form width of
		/// 800 give X=560.
		/// </summary>
		public void SetSize(int w,int h)
		{
		  if(UserMode)
		  {
		   this.ClientSize=new Size(w,h);
		  }
		  else
		  {
		   this.ClientSize=new Size(w+panel1.Width,h);
		  }
		  this.Location=new Point(Screen.PrimaryScreen.WorkingArea.Width/2-this.Width/2,Screen.PrimaryScreen.WorkingArea.Height/2-this.Height/2);
		}
		
		/// <summary>
		/// Waits without sleeping while GPanel.ReDraw is still set by ShowImage, and only then
		/// fills the panel.
		/// </summary>
		public void Clear(Color c)
		{
		  while(GPanel.ReDraw)
		  {
		  }
		  n_SG.SG.MRectangle.Fill(c,0,0,GPanel.Width,GPanel.Height);
		}
		
		public void ShowImage()
		{
		  GPanel.ReDraw=true;
		}
		
		
		/// <summary>
		/// Once VM.isQuit is set, the loop keeps running without calling the VM. Only the Abort
		/// done on closing ends the thread.
		/// </summary>
		void ThreadProc()
		{
		  while(true)
		  {
		    if(!VM.isQuit)
		    {
		  	try
		  		{
		  	        VM.运行();
		  		}
		  		catch (Exception e)
		  		{
		  			if(IsRunning)
		  		  		MessageBox.Show(e.ToString());
		  		}
		    }
		  }

		}
		void StartTimerTick(object sender, EventArgs e)
		{
		  StartTimer.Enabled=false;
		  t.Start();
		  IsRunning=true;
		  
		  GPanel.Focus();
		}
		
		void SystickTimerTick(object sender, EventArgs e)
		{
		  M.TimeTick();
		}
		void MainFormClientSizeChanged(object sender, EventArgs e)
		{
			
		}
		
		
		void VMFormLoad(object sender, EventArgs e)
		{
		  
		  if(FilePath!=null)
		    Run(FilePath);
		}
		
		/// <summary>
		/// IsRunning is cleared first so the abort exception stays silent. Join then waits for the
		/// thread to end before the panel is closed.
		/// </summary>
		void MainFormFormClosing(object sender, FormClosingEventArgs e)
		{
			IsRunning=false;
			Mmt.Stop();
			if(t!=null)
			  if(t.IsAlive)
			  {
			    t.Abort();
			    t.Join();
			  }
			GPanel.Close();
			n_V.V.VMBox=null;
		}
		
		void UserkeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		  KeyBoard.TrigKeyEvent((int)e.KeyCode,1);
		}
		
		void UserkeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		  KeyBoard.TrigKeyEvent((int)e.KeyCode,0);
		}
		
		
		
		
		
		/// <summary>
		/// GPanel is null until the constructor creates it, and size events can arrive before that.
		/// </summary>
		void VMFormSizeChanged(object sender, EventArgs e)
		{
		  if(GPanel!=null)
		    M.SetCamSize(GPanel.Width,GPanel.Height);
		}
		
		void Timer1Tick(object sender, EventArgs e)
		{
		    if(!VM.isQuit)
		    {
		  	try
		  		{
		  	        VM.运行();
		  		}
		  		catch (Exception ex)
		  		{
		  			if(IsRunning)
		  		  		MessageBox.Show(ex.ToString());
		  		}
		    }
		}
		void ButtonStatusClick(object sender, EventArgs e)
		{
		  myControlPanel1.AutoRefresh=!myControlPanel1.AutoRefresh;
		  if(myControlPanel1.AutoRefresh==true)
		    buttonStatus.Text="暂停刷新";
		  else
		    buttonStatus.Text="继续刷新";
		  
		}
		void ButtonRestoreClick(object sender, EventArgs e)
		{
		  myControlPanel1.Restore();
		}
		void CheckBoxEditEnableCheckedChanged(object sender, EventArgs e)
		{
		  n_SG_MyControl.MyControl.EditEnable=this.checkBoxEditEnable.Checked;
		}
		void CheckBoxDebugModeCheckedChanged(object sender, EventArgs e)
		{
		  n_SG_MyControl.MyControl.DebugMode=this.checkBoxDebugMode.Checked;
		}
		



		/// <summary>
		/// Index 0 selects nothing rather than MyControlList[0].
		/// </summary>
		void ListBox1SelectedIndexChanged(object sender, EventArgs e)
		{
		  if(this.listBoxCurList.SelectedIndex>0)
			    M.SelectedObj=M.MyControlList[this.listBoxCurList.SelectedIndex];
			else
			    M.SelectedObj=null;
		}
		void ListBoxLibListClick(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

	}
}
