using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using n_IO;
using n_NumberInputForm;
using n_SerialSetForm;
using n_SYS;
using n_V;
using n_VMForm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VMForm.Tests
{
	using VMForm = n_VMForm.VMForm;

	/// <summary>
	/// Runs the program's window on one UI thread for all tests, as V.Main would, and lets a
	/// test start a program on it, feed the panel protocol bytes and see what goes back.
	/// </summary>
	public static class App
	{
		static Control Target;
		/// <summary>Every byte that the panel sent back through IO.SendData since Open.</summary>
		public static List<byte> Sent = new List<byte>();
		public static string Dir = Path.Combine(Path.GetTempPath(), "vmform-tests-" + Process.GetCurrentProcess().Id);

		static App()
		{
			Directory.CreateDirectory(Dir);
			ManualResetEvent ready = new ManualResetEvent(false);
			Control target = null;
			Thread t = new Thread(() =>
			{
				// A static field set here would wait for this static constructor to end.
				target = new Control();
				target.CreateControl();
				IntPtr h = target.Handle;
				ready.Set();
				Application.Run();
			});
			t.SetApartmentState(ApartmentState.STA);
			t.IsBackground = true;
			t.Start();
			ready.WaitOne();
			Target = target;
		}

		public static T Ui<T>(Func<T> f)
		{
			return (T)Target.Invoke(f);
		}

		public static void Ui(Action a)
		{
			Target.Invoke(a);
		}

		/// <summary>Queues a on the UI thread without waiting, for a call that opens a modal dialog.</summary>
		public static void Later(Action a)
		{
			Target.BeginInvoke(a);
		}

		/// <summary>Assembles source with shared/tools/vmasm.py.</summary>
		public static byte[] Asm(string source)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while(!File.Exists(Path.Combine(dir, "../shared/tools/vmasm.py")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			string asm = Path.Combine(Dir, "t.asm"), bin = Path.Combine(Dir, "t.bin");
			File.WriteAllText(asm, source);
			Process p = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "../shared/tools/vmasm.py") + "\" \"" + asm + "\" \"" + bin + "\"") { UseShellExecute = false, RedirectStandardError = true });
			string err = p.StandardError.ReadToEnd();
			p.WaitForExit();
			Assert.True(p.ExitCode == 0, err);
			return File.ReadAllBytes(bin);
		}

		/// <summary>
		/// Closes the window that is open, then opens a new one on the program assembled from
		/// source, as the start command does; its VM starts at the window's first timer tick.
		/// </summary>
		public static VMForm Open(string source)
		{
			string path = Path.Combine(Dir, "p" + Environment.TickCount + ".bin");
			File.WriteAllBytes(path, Asm(source));
			VMForm f = Ui(() =>
			{
				if(V.VMBox != null)
					V.VMBox.Close();
				V.SerialSetBox = new SerialSetForm();
				V.NumberInputBox = new NumberInputForm();
				// The window that closed keeps its panel in the static GPanel, which the new
				// window's first size change would otherwise reach.
				VMForm.GPanel = null;
				V.VMBox = new VMForm(path);
				V.VMBox.Show();
				return V.VMBox;
			});
			Ui(() =>
			{
				Sent.Clear();
				IO.D_SendDataEvent program = IO.SendDataEvent;
				IO.SendDataEvent = (n, b) =>
				{
					lock(Sent)
						for(int i = 0; i < n; i++)
							Sent.Add(b[i]);
					program(n, b);
				};
			});
			return f;
		}

		/// <summary>Hands bytes to the panel as the VM's interface 0x0003 does, on the UI thread.</summary>
		public static void Feed(params byte[] bytes)
		{
			Ui(() =>
			{
				foreach(byte b in bytes)
					SYS.TrigDeal(b);
			});
		}

		/// <summary>Waits up to ms for cond, asked on the UI thread, and fails the test if it stays false.</summary>
		public static void WaitFor(Func<bool> cond, int ms = 5000)
		{
			Stopwatch w = Stopwatch.StartNew();
			while(!Ui(cond))
			{
				Assert.True(w.ElapsedMilliseconds < ms, "timed out");
				Thread.Sleep(10);
			}
		}
	}
}
