/*
 * Builds a fixed-size modal dialog with a number box and OK and Cancel buttons. Run loads a
 * starting value, shows the dialog and returns the choice as text, or null. Each button's
 * DialogResult closes the dialog, and AcceptButton and CancelButton tie Enter and Escape to them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace n_NumberInputForm
{
	/// <summary>
	/// Modal dialog asking for a whole number.
	/// </summary>
	public class NumberInputForm : Form
	{
		NumericUpDown Number;

		public NumberInputForm()
		{
			Text = "输入数值";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(200, 75);
			Number = new NumericUpDown();
			// The range covers all of int, so any value passed to Run can be shown and the cast
			// back to int in Run stays in range.
			Number.Minimum = int.MinValue;
			Number.Maximum = int.MaxValue;
			Number.SetBounds(10, 10, 180, 20);
			Button ok = new Button();
			ok.Text = "确定";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(20, 42, 75, 23);
			Button cancel = new Button();
			cancel.Text = "取消";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(105, 42, 75, 23);
			Controls.AddRange(new Control[] { Number, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Returns the number as text on OK, null on Cancel.
		/// </summary>
		public string Run(int value)
		{
			Number.Value = value;
			return ShowDialog() == DialogResult.OK ? ((int)Number.Value).ToString() : null;
		}
	}
}
