using System;
using System.Windows.Forms;
using n_M;
using Timer = System.Windows.Forms.Timer;

namespace n_SG_MyControlPanel
{
	/// <summary>
	/// Lists the properties of the control selected in M, on the window's developer side panel.
	/// </summary>
	public class MyControlPanel : UserControl
	{
		PropertyGrid Grid;
		Timer RefreshTimer;

		public MyControlPanel()
		{
			Grid = new PropertyGrid();
			Grid.Dock = DockStyle.Fill;
			Controls.Add(Grid);
			RefreshTimer = new Timer();
			RefreshTimer.Interval = 500;
			RefreshTimer.Tick += delegate { Restore(); };
			AutoRefresh = true;
		}

		public bool AutoRefresh
		{
			get { return RefreshTimer.Enabled; }
			set { RefreshTimer.Enabled = value; }
		}

		public void Restore()
		{
			if(Grid.SelectedObject != M.SelectedObj)
				Grid.SelectedObject = M.SelectedObj;
			else
				Grid.Refresh();
		}
	}
}
