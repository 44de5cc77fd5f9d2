using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace n_SerialSetForm
{
	/// <summary>
	/// Modal dialog that asks for a serial port name (one of the computer's ports or typed) and
	/// whether to raise RTS and DTR.
	/// </summary>
	public class SerialSetForm : Form
	{
		ComboBox comboBoxName;
		CheckBox checkBoxRts;
		
		public SerialSetForm()
		{
			Text = "串口设置";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(220, 100);
			
			comboBoxName = new ComboBox();
			comboBoxName.SetBounds(10, 10, 200, 24);
			checkBoxRts = new CheckBox();
			checkBoxRts.Text = "RTS/DTR";
			checkBoxRts.SetBounds(10, 40, 200, 24);
			Button buttonOK = new Button();
			buttonOK.Text = "确定";
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.SetBounds(30, 70, 75, 24);
			Button buttonCancel = new Button();
			buttonCancel.Text = "取消";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.SetBounds(115, 70, 75, 24);
			
			Controls.AddRange(new Control[] { comboBoxName, checkBoxRts, buttonOK, buttonCancel });
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
		}
		
		/// <summary>
		/// Returns the port name, or null on Cancel or an empty name; isRts is the check box.
		/// </summary>
		public string Run(out bool isRts)
		{
			comboBoxName.Items.Clear();
			comboBoxName.Items.AddRange(SerialPort.GetPortNames());
			DialogResult r = ShowDialog();
			isRts = checkBoxRts.Checked;
			if(r != DialogResult.OK || comboBoxName.Text == "")
			{
				return null;
			}
			return comboBoxName.Text;
		}
	}
}
