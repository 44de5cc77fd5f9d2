/*
 * Drives the window's panel with mouse events and checks what follows from them. Three tests use
 * StartPad, which opens a halting program, builds a 300 x 200 pad with one button and starts the
 * run. Mouse calls Control's protected handlers by reflection on VMForm.GPanel, so events arrive
 * as they would from the window system. Results are read from App.Sent, M's camera fields, the
 * panel's drawing and CommonData.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using n_CommonData;
using n_M;
using n_SYS;
using n_V;
using n_VMForm;
using Xunit;

namespace VMForm.Tests
{
	using VMForm = n_VMForm.VMForm;

	public class PanelTests
	{
		/// <summary>A pad of 300 x 200 with button 2 of 80 x 40 at RolX 20, RolY 150, running.</summary>
		static void StartPad()
		{
			// The pointer is put off the window, whose moves would otherwise reach the panel.
			App.Ui(() => Cursor.Position = Point.Empty);
			App.Open(".vectors main\nmain: HALT");
			App.Feed(0x55, 3, 0, 1, 1, 1, 0x55, 3, 0, 1, 2, 2);
			// 44, 1 is 300, low byte first; the button's RolY 150 puts its top at window y 50, so
			// it covers x 20 to 100 and y 50 to 90.
			App.Feed(0x55, 5, 1, 3, 44, 1, 0, 0, 0x55, 5, 1, 4, 200, 0, 0, 0);
			App.Feed(0x55, 5, 2, 1, 20, 0, 0, 0, 0x55, 5, 2, 2, 150, 0, 0, 0);
			App.Feed(0x55, 5, 2, 3, 80, 0, 0, 0, 0x55, 5, 2, 4, 40, 0, 0, 0);
			App.Feed(0x55, 1, 0, 2);
		}

		/// <summary>Raises a mouse event on the window's panel as the window system does.</summary>
		static void Mouse(string name, MouseButtons b, int x, int y, int delta = 0)
		{
			// The handlers are protected, so each is found by name through reflection and called
			// on the panel.
			App.Ui(() => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(VMForm.GPanel, new object[] { new MouseEventArgs(b, 1, x, y, delta) }));
		}

		[Fact]
		public void ProgramBytesCreateControlsAndStartRunSizesTheWindow()
		{
			// The VM itself sends the pad and start frames, so the test waits for M.isStart before
			// checking the size.
			App.Open(".vectors main\nmain: send 0x55, 3, 0, 1, 1, 1, 0x55, 5, 1, 3, 44, 1, 0, 0, 0x55, 5, 1, 4, 200, 0, 0, 0, 0x55, 1, 0, 2\nHALT");
			App.WaitFor(() => M.isStart);
			Assert.Equal(new Size(300, 200), App.Ui(() => V.VMBox.ClientSize));
			Assert.True(App.Ui(() => M.MyControlList[1].isControlPad));
		}

		[Fact]
		public void ClickOnTheButtonReachesItsEvents()
		{
			StartPad();
			Mouse("OnMouseDown", MouseButtons.Left, 50, 70);
			Mouse("OnMouseUp", MouseButtons.Left, 50, 70);
			Assert.Equal(new byte[] { 0x55, 3, 1, 2, 1, 0, 0x55, 3, 1, 2, 2, 0 }, App.Sent.ToArray());
			App.Sent.Clear();
			// (200, 70) lies right of the button, on the pad only; byte 2 must appear nowhere,
			// neither as ID 2 nor as flag 2.
			Mouse("OnMouseDown", MouseButtons.Left, 200, 70);
			Assert.DoesNotContain((byte)2, App.Sent);
		}

		[Fact]
		public void WheelAndRightDragMoveTheCamera()
		{
			StartPad();
			Mouse("OnMouseWheel", MouseButtons.None, 150, 100, 120);
			// One wheel step of 120 takes the scale to 1.5; while the right button is held, the
			// wheel turns the view instead, and -120 gives -5 degrees.
			Assert.Equal(1.5f, M.CamScale);
			Mouse("OnMouseDown", MouseButtons.Right, 150, 100);
			Mouse("OnMouseWheel", MouseButtons.None, 150, 100, -120);
			Assert.Equal(-5f, M.CamAngle);
			Mouse("OnMouseMove", MouseButtons.Right, 180, 100);
			Mouse("OnMouseUp", MouseButtons.Right, 180, 100);
			// A right drag of 30 pixels moves the middle from 150 by 30 / 1.5 along the view
			// turned by 5 degrees.
			Assert.Equal(150 - 30 / 1.5f * Math.Cos(Math.PI * 5 / 180), M.CamMidX, 3);
		}

		[Fact]
		public void MessageTextIsDrawnOnThePanel()
		{
			StartPad();
			App.Ui(() => SYS.SetMessage("WWWWWWWW"));
			// Waits until the panel has redrawn, then counts reddish pixels in x 0 to 99 and y 20
			// to 39; more than 20 must be found.
			App.WaitFor(() => !VMForm.GPanel.ReDraw);
			Bitmap shot = App.Ui(() =>
			{
				Bitmap b = new Bitmap(300, 200);
				VMForm.GPanel.DrawToBitmap(b, new Rectangle(0, 0, 300, 200));
				return b;
			});
			int red = 0;
			for(int x = 0; x < 100; x++)
				for(int y = 20; y < 40; y++)
					if(shot.GetPixel(x, y).R > 200 && shot.GetPixel(x, y).G < 100)
						red++;
			Assert.True(red > 20);
		}

		[Fact]
		public void CommonDataFindsFilesBesideTheProgram()
		{
			File.WriteAllText(Path.Combine(App.Dir, "f.txt"), "x");
			App.Open(".vectors main\nmain: HALT");
			// Open wrote the program into App.Dir, so a relative name is found there, and a name
			// with no file gives null.
			Assert.Equal(Path.Combine(App.Dir, "f.txt"), CommonData.GetFullPath("f.txt"));
			Assert.Null(CommonData.GetFullPath("missing.txt"));
		}
	}
}
