/*
 * Drives the panel's controls from end to end. Each test opens a looping program and builds
 * controls with the same 0x55 and 0xAA byte frames a VM program would send. It then starts the
 * run, gives touches through M's touch methods, and checks three things: the event frames sent
 * back, the properties read back through the protocol, and the pixels M.Draw paints. Make, W and
 * Text write to the panel, while R and Ev read values and build what is expected. Every test
 * starts with Make, which replaces the window that App holds.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using c_MyObjectSet;
using n_M;
using n_SG_MyLabel;
using n_SG_MyWaveBox;
using n_SG_MySprite;
using n_V;
using Xunit;

namespace VMForm.Tests
{
	public class ControlTests
	{
		/// <summary>
		/// Red as an ARGB int, used both as a value given through W and as what GetPixel must
		/// return.
		/// </summary>
		static readonly int Red = Color.Red.ToArgb();

		/// <summary>
		/// Opens a program that just loops and creates pad 1 of 300 x 200 and, for each six
		/// numbers (ID, type, x, y, w, h), a control whose corner is at (x, y) in the window.
		/// The pointer is put off the window, whose moves would otherwise reach the panel.
		/// </summary>
		static void Make(params int[] c)
		{
			App.Ui(() => Cursor.Position = Point.Empty);
			App.Open(".vectors main\nmain: GOTO main");
			App.Feed(0x55, 3, 0, 1, 1, 1);
			W(1, 3, 300);
			W(1, 4, 200);
			for(int i = 0; i < c.Length; i += 6)
			{
				// Frame 0x55, 3, 0, 1 creates a control, and its last two bytes are the ID and the
				// type.
				App.Feed(0x55, 3, 0, 1, (byte)c[i], (byte)c[i + 1]);
				W(c[i], 1, c[i + 2]);
				// Property 2 counts up from the bottom of the 200-high pad, so a corner at window
				// y 10 is sent as 190.
				W(c[i], 2, 200 - c[i + 3]);
				W(c[i], 3, c[i + 4]);
				W(c[i], 4, c[i + 5]);
			}
		}

		static void Run()
		{
			// 0x55, 1, 0, 2 starts the run; Sent is cleared after it so that replies made while
			// building do not reach the test's comparisons.
			App.Feed(0x55, 1, 0, 2);
			App.Sent.Clear();
		}

		static void W(int id, int p, int v)
		{
			// The value goes out in four bytes, low byte first: 300 = 0x12C becomes 44, 1, 0, 0.
			App.Feed(0x55, 5, (byte)id, (byte)p, (byte)v, (byte)(v >> 8), (byte)(v >> 16), (byte)(v >> 24));
		}

		static void Text(int id, int cmd, string s)
		{
			// A text frame is 0xAA, 0, the ID, the command, the ASCII text and a closing 0.
			App.Feed(new byte[] { 0xAA, 0, (byte)id, (byte)cmd }.Concat(Encoding.ASCII.GetBytes(s)).Concat(new byte[] { 0 }).ToArray());
		}

		/// <summary>Reads property p of control id through the protocol.</summary>
		static int R(int id, int p)
		{
			App.Sent.Clear();
			// A read asks for property p with 0x80 added in the last byte, so R(1, 0x20) sends
			// 0xA0.
			App.Feed(0x55, 1, (byte)id, (byte)(0x80 + p));
			byte[] a = App.Sent.ToArray();
			// The reply must be exactly nine bytes: 0x55, 6, 0, the ID, four value bytes and 0.
			// The value bytes are copied from the reply itself, so only the framing is checked,
			// and BitConverter reads them low byte first.
			Assert.Equal(new byte[] { 0x55, 6, 0, (byte)id, a[4], a[5], a[6], a[7], 0 }, a);
			return BitConverter.ToInt32(a, 4);
		}

		static byte[] Ev(params int[] idFlag)
		{
			// Each ID and flag pair becomes one frame 0x55, 3, 1, ID, flag, 0, so Ev(1, 1, 1, 2)
			// gives two frames in that order.
			return Enumerable.Range(0, idFlag.Length / 2).SelectMany(i => new byte[] { 0x55, 3, 1, (byte)idFlag[i * 2], (byte)idFlag[i * 2 + 1], 0 }).ToArray();
		}

		/// <summary>Gives a touch to M in window coordinates and returns what the panel sent.</summary>
		static byte[] Touch(Action<int, int> f, int x, int y)
		{
			App.Sent.Clear();
			App.Ui(() => f(x, y));
			return App.Sent.ToArray();
		}

		static Bitmap Shot()
		{
			return App.Ui(() =>
			{
				Bitmap b = new Bitmap(300, 200);
				using(Graphics g = Graphics.FromImage(b))
					M.Draw(g);
				return b;
			});
		}

		/// <summary>A 20 x 20 image, its left half opaque red, its right half transparent.</summary>
		static void Image()
		{
			using(Bitmap b = new Bitmap(20, 20))
			{
				using(Graphics g = Graphics.FromImage(b))
					g.FillRectangle(Brushes.Red, 0, 0, 10, 20);
				b.Save(Path.Combine(App.Dir, "half.png"));
			}
			// Command 3 to ID 0 sets the folder that later names are looked up in, so half.png is
			// found in App.Dir.
			Text(0, 3, App.Dir + "/");
		}

		[Fact]
		public void EveryTypeIsDrawnWhereTheProgramPutsIt()
		{
			int[] c = { 2, 2, 10, 10, 40, 30, 3, 3, 60, 10, 40, 30, 4, 4, 110, 10, 40, 30, 5, 5, 160, 10, 40, 30,
				24, 24, 210, 10, 60, 30, 6, 6, 10, 60, 80, 30, 16, 16, 190, 60, 60, 40, 17, 17, 270, 100, 20, 70,
				7, 7, 100, 60, 80, 30, 8, 8, 60, 110, 40, 40, 40, 40, 110, 110, 20, 20 };
			Make(c);
			// Only the first eight controls in c get red through property 5: IDs 2, 3, 4, 5, 24,
			// 6, 16 and 17.
			for(int i = 0; i < 8 * 6; i += 6)
				W(c[i], 5, Red);
			W(7, 0x20, 1);
			Image();
			Text(8, 16, "half.png");
			Text(40, 32, "half.png");
			Run();
			Bitmap s = Shot();
			// Each point lies a few pixels inside one control; (65, 130) and (113, 120) fall on
			// the red left half of half.png in controls 8 and 40.
			foreach(int[] p in new[] { new[] { 12, 12 }, new[] { 62, 12 }, new[] { 112, 12 }, new[] { 162, 12 }, new[] { 212, 12 },
				new[] { 70, 75 }, new[] { 192, 63 }, new[] { 274, 105 }, new[] { 65, 130 }, new[] { 113, 120 } })
				Assert.Equal(Red, s.GetPixel(p[0], p[1]).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), s.GetPixel(106, 75).ToArgb());
			// (95, 130) is inside control 8 but away from the image's red half, and the colour
			// expected there is SlateBlue.
			Assert.Equal(Color.SlateBlue.ToArgb(), s.GetPixel(95, 130).ToArgb());
			Text(40, 16, "Hi");
			s = Shot();
			// After control 40 gets the text Hi, more than 50 WhiteSmoke pixels must show in the
			// 50 x 30 area that starts at (130, 130), the bottom right corner of control 40.
			Assert.True(Enumerable.Range(130, 50).Sum(x => Enumerable.Range(130, 30).Count(y => s.GetPixel(x, y).ToArgb() == Color.WhiteSmoke.ToArgb())) > 50);
		}

		[Fact]
		public void PadAndButtonSendTouchesAndThePadKeepsThePoint()
		{
			Make(2, 2, 200, 20, 60, 40);
			Run();
			Assert.Equal(Ev(1, 1), Touch(M.TouchDown, 10, 150));
			// The pad keeps the point in properties 0x20 and 0x21, with y counted from the bottom:
			// window (10, 150) is stored as (10, 200 - 150 = 50).
			Assert.Equal(new[] { 10, 50 }, new[] { R(1, 0x20), R(1, 0x21) });
			Assert.Equal(Ev(1, 4), Touch(M.TouchMove, 30, 120));
			Assert.Equal(new[] { 30, 80 }, new[] { R(1, 0x20), R(1, 0x21) });
			Assert.Equal(Ev(1, 2), Touch(M.TouchUp, 40, 110));
			Assert.Equal(new[] { 40, 90 }, new[] { R(1, 0x20), R(1, 0x21) });
			// With nothing pressed, a move sends no frame.
			Assert.Empty(Touch(M.TouchMove, 50, 100));
			// The button takes the press from the pad, and hears the release outside it.
			Assert.Equal(Ev(2, 1), Touch(M.TouchDown, 210, 30));
			Assert.Equal(Ev(2, 2), Touch(M.TouchUp, 10, 150));
		}

		[Fact]
		public void NumberBoxTakesTheNumberTypedInTheDialog()
		{
			Make(4, 4, 20, 20, 80, 40);
			Run();
			W(4, 8, 7);
			foreach(bool ok in new[] { true, false })
			{
				// The touch opens the dialog modally, so it is queued with Later; App.Ui would
				// block until the dialog closed.
				App.Later(() => M.TouchDown(30, 30));
				App.WaitFor(() => V.NumberInputBox.Visible);
				decimal shown = App.Ui(() =>
				{
					NumericUpDown n = V.NumberInputBox.Controls.OfType<NumericUpDown>().Single();
					decimal v = n.Value;
					n.Text = ok ? "42" : "5";
					((Button)(ok ? V.NumberInputBox.AcceptButton : V.NumberInputBox.CancelButton)).PerformClick();
					return v;
				});
				App.WaitFor(() => !V.NumberInputBox.Visible);
				// The dialog opens on the box's value: 7 the first time, then the 42 that OK
				// stored. Cancel keeps 42 although 5 was typed.
				Assert.Equal(ok ? 7 : 42, shown);
				Assert.Equal(42, R(4, 8));
			}
		}

		[Fact]
		public void TrackBarAndCheckBoxReportTheirChanges()
		{
			Make(6, 6, 20, 20, 200, 30, 7, 7, 20, 100, 100, 30);
			Run();
			// Control 6 spans x 20 to 220, so x 170 gives (170 - 20) / 200 of 100, which is 75; x
			// 270 lies past the end and gives 100.
			Assert.Equal(Ev(6, 1), Touch(M.TouchDown, 170, 35));
			Assert.Equal(75, R(6, 8));
			Assert.Equal(Ev(6, 1), Touch(M.TouchMove, 270, 35));
			Assert.Equal(100, R(6, 8));
			Touch(M.TouchUp, 270, 35);
			Assert.Empty(Touch(M.TouchMove, 30, 35));
			foreach(int v in new[] { 1, 0 })
			{
				// Each click on checkbox 7 sends flag 1 and flips property 0x20, first to 1 and
				// then to 0.
				Assert.Equal(Ev(7, 1), Touch(M.TouchDown, 30, 110));
				Touch(M.TouchUp, 30, 110);
				Assert.Equal(v, R(7, 0x20));
			}
		}

		[Fact]
		public void BitmapBoxAndWaveBoxShowTheirData()
		{
			Make(17, 17, 20, 20, 40, 70, 16, 16, 100, 20, 100, 60);
			W(16, 6, Color.Black.ToArgb());
			Run();
			// These frames are fed raw; the type 4 frame carries three bytes after the property,
			// where W sends four.
			App.Feed(0x55, 5, 17, 18, 1, 0, 0, 1);
			App.Feed(0x55, 4, 17, 19, 1, 0, 0);
			Assert.Equal(1, R(17, 16));
			W(16, 32, 20);
			W(16, 32, 20);
			Bitmap s = Shot();
			Assert.Equal(Color.WhiteSmoke.ToArgb(), s.GetPixel(35, 26).ToArgb());
			Assert.Equal(Color.OrangeRed.ToArgb(), s.GetPixel(27, 26).ToArgb());
			Assert.Equal(Color.OrangeRed.ToArgb(), s.GetPixel(102, 22).ToArgb());
			Assert.True(s.GetPixel(102, 30).R < 160);
		}

		[Fact]
		public void FontSizesTakeAPointInEveryCulture()
		{
			Make(5, 5, 20, 20, 100, 30, 16, 16, 20, 100, 100, 60);
			// The UI thread runs each call under the caller's culture.
			CultureInfo was = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Text(5, 17, "Arial, 12.5");
				Text(16, 17, "Arial, 12.5");
				// Under de-DE the decimal separator is a comma, yet "12.5" must still give a size
				// of 12 on both controls. A font made at 12.5 must also come back at 12.5 through
				// its string form.
				Assert.Equal(12, App.Ui(() => ((MyLabel)M.MyControlList[5]).FontSize));
				Assert.Equal(12, App.Ui(() => ((MyWaveBox)M.MyControlList[16]).FontSize));
				Assert.Equal(12.5f, Common.GetFontFromString(Common.GetStringFromFont(new Font("Arial", 12.5f))).Size);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = was;
			}
		}

		[Fact]
		public void SpritesMoveAndHitSpritesTheImageAndTheEdges()
		{
			Make(8, 8, 100, 20, 40, 40, 10, 40, 20, 140, 20, 20, 11, 40, 100, 145, 20, 20, 12, 40, 105, 80, 10, 10);
			Image();
			Text(8, 16, "half.png");
			Run();
			// Property 2 = 150 puts sprite 12 at window y 50 to 60, overlapping control 8 and its
			// image at x 105 to 115. The sprite sends flags 8 and 1 while property 80 stays 0.
			App.Feed(0x55, 5, 12, 2, 150, 0, 0, 0);
			Assert.Equal(Ev(12, 8, 12, 1), App.Sent.ToArray());
			Assert.Equal(0, R(12, 80));
			// Each array gives a new x followed by the flags expected for it: x 125 sends nothing,
			// x -5 sends flag 2 and x -50 sends flags 2 and 4.
			foreach(int[] t in new[] { new[] { 125 }, new[] { -5, 2 }, new[] { -50, 2, 4 } })
			{
				App.Sent.Clear();
				W(12, 1, t[0]);
				Assert.Equal(Ev(t.Skip(1).SelectMany(f => new[] { 12, f }).ToArray()), App.Sent.ToArray());
			}
			App.Sent.Clear();
			// Property 48 moves sprite 10 by the value: 20 + 30 = 50, which is still clear of
			// sprite 11 at x 100.
			App.Feed(0x55, 5, 10, 48, 30, 0, 0, 0);
			Assert.Empty(App.Sent);
			Assert.Equal(50, R(10, 1));
			App.Sent.Clear();
			// Moving 40 more ends at x 90, where the 20-wide sprite 10 reaches into sprite 11 from
			// 100 on. Sprite 10 stays at 90, and property 80 of each sprite holds the other's ID.
			App.Feed(0x55, 5, 10, 48, 40, 0, 0, 0);
			Assert.Equal(Ev(10, 64, 10, 1, 11, 1), App.Sent.ToArray());
			Assert.Equal(new[] { 90, 11, 10 }, new[] { R(10, 1), R(10, 80), R(11, 80) });
		}

		[Fact]
		public void SpritesMoveByTheirSpeedUntilTheyHitASprite()
		{
			Make(10, 40, 20, 140, 20, 20, 11, 40, 100, 145, 20, 20, 12, 40, 200, 140, 20, 20, 13, 40, 205, 60, 20, 20);
			Run();
			W(10, 84, 100);
			W(12, 85, 100);
			// The wait ends once sprite 10's XSpeed and sprite 12's YSpeed are back at 0.
			App.WaitFor(() => ((MySprite)M.MyControlList[10]).XSpeed == 0 && ((MySprite)M.MyControlList[12]).YSpeed == 0);
			// 10 goes right into 11, and 12 up into 13; each stops where it touched.
			string sent = BitConverter.ToString(App.Sent.ToArray());
			Assert.Contains(BitConverter.ToString(Ev(10, 64, 10, 1, 11, 1)), sent);
			Assert.Contains(BitConverter.ToString(Ev(12, 8, 12, 1, 13, 1)), sent);
			// Sprite 10 stops near x 80, with its right edge at 11's left edge, 100. Sprite 12
			// stops near y 120, with its top at 13's bottom, window y 80, counted from the bottom
			// at 200.
			Assert.InRange(R(10, 1), 79, 81);
			Assert.InRange(R(12, 2), 119, 121);
		}

		[Fact]
		public void ClockReadsTheComputersTime()
		{
			Make(24, 24, 10, 10, 100, 30);
			Run();
			// Properties 0x20, 0x21 and 0x22 are taken as the hours, minutes and seconds of the
			// day, and may trail the computer's clock by up to 2 seconds.
			int t = R(24, 0x20) * 3600 + R(24, 0x21) * 60 + R(24, 0x22);
			Assert.InRange((int)DateTime.Now.TimeOfDay.TotalSeconds - t, 0, 2);
		}

		[Fact]
		public void CameraSetsTheViewAndScale()
		{
			Make(2, 2, 60, 60, 40, 20, 75, 75, 50, 50, 200, 100);
			Run();
			// Outside edit mode the camera takes no press: the button and the pad under it do.
			Assert.Equal(Ev(2, 1), Touch(M.TouchDown, 20, 20));
			Assert.Equal(Ev(1, 1), Touch(M.TouchDown, 150, 80));
			Assert.Equal(new Size(200, 100), App.Ui(() => V.VMBox.ClientSize));
			// CamMidX is the middle x of the view, 50 + 200 / 2; CamMidY is minus the middle's
			// height from the bottom, 200 - 50 - 100 / 2.
			Assert.Equal(new[] { 150f, -100f }, new[] { M.CamMidX, M.CamMidY });
			W(75, 0x20, 200);
			Assert.Equal(0.8f, M.CamScale);
			Assert.Equal(200, R(75, 0x20));
		}
	}
}
