using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using n_IO;
using n_Linker;
using n_M;
using n_SG_MyVHTest;
using n_SYS;
using n_V;
using n_VM;
using Xunit;

namespace VMForm.Tests
{
	/// <summary>
	/// The serial dialog, the serial controls (types 23 and 73) and the data channel. No serial
	/// board is here: a pseudo-terminal stands in, the test holding the board's end.
	/// </summary>
	public class SerialTests
	{
		[DllImport("libc")] static extern int posix_openpt(int flags);
		[DllImport("libc")] static extern int grantpt(int fd);
		[DllImport("libc")] static extern int unlockpt(int fd);
		[DllImport("libc")] static extern IntPtr ptsname(int fd);
		[DllImport("libc")] static extern int write(int fd, byte[] b, int n);
		[DllImport("libc")] static extern int read(int fd, byte[] b, int n);

		const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		static int Board;

		/// <summary>Opens a pseudo-terminal; Board is its master end (not blocking), the name its port.</summary>
		static string Pty()
		{
			Board = posix_openpt(2 | 0x100 | 0x800);
			grantpt(Board);
			unlockpt(Board);
			return Marshal.PtrToStringAnsi(ptsname(Board));
		}

		/// <summary>
		/// Mono's SerialPort.Open fails on a pseudo-terminal (it sets DTR, which a pty refuses), so
		/// this finishes the open of p as Mono does, leaving out the signals.
		/// </summary>
		static void Plug(SerialPort p)
		{
			Type t = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
			object s = FormatterServices.GetUninitializedObject(t);
			int fd = (int)t.GetMethod("open_serial", Any).Invoke(null, new object[] { p.PortName });
			t.GetMethod("set_attributes", Any).Invoke(null, new object[] { fd, p.BaudRate, p.Parity, p.DataBits, p.StopBits, p.Handshake });
			t.GetField("fd", Any).SetValue(s, fd);
			t.GetField("read_timeout", Any).SetValue(s, p.ReadTimeout);
			typeof(SerialPort).GetField("stream", Any).SetValue(p, s);
			typeof(SerialPort).GetField("is_open", Any).SetValue(p, true);
		}

		/// <summary>The n bytes that the board's end has received.</summary>
		static byte[] FromBoard(int n)
		{
			List<byte> got = new List<byte>();
			byte[] b = new byte[1];
			App.WaitFor(() =>
			{
				while(got.Count < n && read(Board, b, 1) == 1)
					got.Add(b[0]);
				return got.Count == n;
			});
			return got.ToArray();
		}

		static SerialPort Port(int id)
		{
			return (SerialPort)typeof(MyVHTest).GetField("p", Any).GetValue(M.MyControlList[id]);
		}

		/// <summary>Runs ask on the UI thread and answers the serial dialog it opens.</summary>
		static void Answer(Action ask, string name, bool rts, bool ok = true)
		{
			App.Later(ask);
			App.WaitFor(() => V.SerialSetBox.Visible);
			App.Ui(() => Fill(name, rts, ok));
			App.WaitFor(() => !V.SerialSetBox.Visible);
		}

		/// <summary>Gives the serial dialog a name and the box, and closes it with OK or Cancel.</summary>
		static void Fill(string name, bool rts, bool ok)
		{
			foreach(Control c in V.SerialSetBox.Controls)
			{
				if(c is ComboBox)
					c.Text = name;
				if(c is CheckBox)
					((CheckBox)c).Checked = rts;
			}
			((Button)(ok ? V.SerialSetBox.AcceptButton : V.SerialSetBox.CancelButton)).PerformClick();
		}

		/// <summary>Pad 1 of 300 x 200; serial port 2 at (20, 150) and serial test 3 at (150, 150), 80 x 40.</summary>
		static void StartPad()
		{
			App.Open(".vectors main\nmain: HALT");
			App.Feed(0x55, 3, 0, 1, 1, 1, 0x55, 3, 0, 1, 2, 23, 0x55, 3, 0, 1, 3, 73);
			App.Feed(0x55, 5, 1, 3, 44, 1, 0, 0, 0x55, 5, 1, 4, 200, 0, 0, 0);
			for(byte id = 2; id <= 3; id++)
				App.Feed(0x55, 5, id, 1, (byte)(id * 130 - 240), 0, 0, 0, 0x55, 5, id, 2, 150, 0, 0, 0,
					0x55, 5, id, 3, 80, 0, 0, 0, 0x55, 5, id, 4, 40, 0, 0, 0);
			App.Feed(0x55, 1, 0, 2);
			App.Ui(() => SYS.SetMessage(""));
		}

		/// <summary>
		/// Starts a program whose first channel call opens the data channel, and answers its dialog
		/// with name and the box. The VM's thread shows the dialog, so the answer is queued there
		/// once it shows; the program waits at its start until then.
		/// </summary>
		static void StartChannel(string program, string name, bool rts)
		{
			Linker.DataChannelWrite = null;
			App.Open(".vectors main\nmain: LD8 0x108\nIFF main\n" + program);
			V.SerialSetBox.Shown += (s, e) => V.SerialSetBox.BeginInvoke((Action)(() => Fill(name, rts, true)));
			VM.BASE[0x108] = 1;
		}

		static Action Touch(int x)
		{
			return () => typeof(Control).GetMethod("OnMouseDown", Any).Invoke(n_VMForm.VMForm.GPanel,
				new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 70, 0) });
		}

		[Fact]
		public void DialogGivesTheNameAndTheBoxOrNull()
		{
			App.Open(".vectors main\nmain: HALT");
			string r = "";
			bool rts = false;
			Answer(() => r = V.SerialSetBox.Run(out rts), "COM7", true);
			Assert.Equal("COM7", r);
			Assert.True(rts);
			Answer(() => r = V.SerialSetBox.Run(out rts), "COM7", false, false);
			Assert.Null(r);
			Answer(() => r = V.SerialSetBox.Run(out rts), "", false);
			Assert.Null(r);
		}

		[Fact]
		public void TouchingSerialControlsOpensTheNamedPorts()
		{
			StartPad();
			Answer(Touch(50), "/dev/none", true);
			Assert.Equal("/dev/none", Port(2).PortName);
			Assert.True(Port(2).RtsEnable && Port(2).DtrEnable);
			Assert.Contains("SerialPort Open Error", SYS.V.SysMessage);
			Answer(Touch(180), "/dev/none3", false);
			Assert.Equal("/dev/none3", Port(3).PortName);
		}

		[Fact]
		public void RingBufferKeepsTheBytesFromThePort()
		{
			StartPad();
			Answer(Touch(50), Pty(), false);
			Plug(Port(2));
			write(Board, new byte[] { 5, 6, 7 }, 3);
			Thread.Sleep(300);
			App.Sent.Clear();
			// Count, read, mark 1 and peek 1 ahead, read, count; then send one byte.
			App.Feed(0x55, 1, 2, 161, 0x55, 1, 2, 160, 0x55, 5, 2, 19, 0, 0, 0, 0, 0x55, 5, 2, 20, 1, 0, 0, 0);
			App.Feed(0x55, 1, 2, 162, 0x55, 1, 2, 160, 0x55, 1, 2, 161, 0x55, 5, 2, 17, 0x41, 0, 0, 0);
			// The last byte, then a read of the empty ring, which answers 0 and keeps the count at 0.
			App.Feed(0x55, 1, 2, 160, 0x55, 1, 2, 160, 0x55, 1, 2, 161);
			byte[] a = new byte[72];
			for(int i = 0; i < 8; i++)
			{
				new byte[] { 0x55, 6, 0, 2 }.CopyTo(a, i * 9);
				a[i * 9 + 4] = new byte[] { 3, 5, 7, 6, 1, 7, 0, 0 }[i];
			}
			Assert.Equal(a, App.Sent.ToArray());
			Assert.Equal(new byte[] { 0x41 }, FromBoard(1));
			Assert.DoesNotContain("E_v", SYS.V.SysMessage);
			// A burst is taken whole, not a byte a tick.
			write(Board, new byte[300], 300);
			Thread.Sleep(300);
			App.Sent.Clear();
			App.Feed(0x55, 1, 2, 161);
			Assert.Equal(new byte[] { 0x55, 6, 0, 2, 44, 1, 0, 0, 0 }, App.Sent.ToArray());
		}

		[Fact]
		public void BoardHandshakeInOneEventConnectsThePort()
		{
			App.Open(".vectors main\nmain: HALT");
			SerialPort p = new SerialPort(Pty()) { ReadTimeout = 100 };
			Plug(p);
			write(Board, new byte[] { 1, 85, 2, 0, 0, 0 }, 6);
			Thread.Sleep(100);
			// Mono's SerialPort raises no DataReceived, so the test raises it once for all the bytes.
			typeof(IO).GetMethod("AckDataReceived", Any).Invoke(null, new object[] { p, EventArgs.Empty });
			try
			{
				Assert.Same(p, IO.port);
				Assert.Equal(new byte[] { 0x55, 0, 0 }, FromBoard(3));
			}
			finally
			{
				IO.Close();
				IO.port = null;
			}
		}

		[Fact]
		public void DataChannelWritesFramesAndReadsAnswers()
		{
			StartChannel("SETA 0x0102\nLST32 0\nSETA 0x1FF\nLST32 4\nINTF 4\nSETA 0x0304\nLST32 0\nINTF 5\nST32 0x100\nINTF 5\nST32 0x104\nHALT", Pty(), true);
			// The channel functions are set once the port is made and its open tried.
			App.WaitFor(() => Linker.DataChannelWrite != null);
			SerialPort p = (SerialPort)typeof(IO.DataChannel).GetField("p", Any).GetValue(null);
			Assert.True(p.RtsEnable && p.DtrEnable);
			Plug(p);
			write(Board, new byte[] { 0xAA, 0x10, 0x27, 0, 0, 0x55, 1, 2, 3, 4 }, 10);
			App.WaitFor(() => VM.isQuit);
			Assert.Equal(new byte[] { 0xA1, 2, 1, 0xFF, 0, 0, 0, 0xA0, 4, 3, 0xA0, 4, 3 }, FromBoard(13));
			Assert.Equal(10000, BitConverter.ToInt32(VM.BASE, 0x100));
			Assert.Equal(0, BitConverter.ToInt32(VM.BASE, 0x104));
			Assert.Equal("ERROR", App.Ui(() => V.VMBox.Text));
		}

		[Fact]
		public void DataChannelOnAPortThatDoesNotOpenSaysSoAndGoesOn()
		{
			StartChannel("SETA 0x0102\nLST32 0\nINTF 4\nINTF 5\nHALT", "/dev/none", false);
			App.WaitFor(() => VM.isQuit);
			Assert.Contains("SerialPort Open Error", SYS.V.SysMessage);
		}
	}
}
