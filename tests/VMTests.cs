/*
 * Runs small assembled programs on the VM and checks what they leave in BASE, in the window and
 * panel, and in the bytes sent out. Most tests open a program through App.Open, wait for VM.isQuit
 * or a flag, then read memory or UI state; App.Ui runs reads on the UI thread. Fault instead steps
 * the VM on the test's own thread, with no window running it. VMForm's event flags are static, so
 * tests that set them clear them in finally blocks, keeping them from leaking into later tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using n_IO;
using n_M;
using n_V;
using n_VM;
using Xunit;

namespace VMForm.Tests
{
	using VMForm = n_VMForm.VMForm;

	public class VMTests
	{
		/// <summary>
		/// Counting main as 0, serial sits at vector 16 and timer at 17; these are the numbers the
		/// event test passes through local 0 to INTF 1.
		/// </summary>
		const string Vectors = ".vectors main, -, -, -, -, -, -, -, -, -, -, -, -, -, -, -, serial, timer\n";

		static uint At(int addr)
		{
			// Reads the four BASE bytes starting at addr as one unsigned value, in BitConverter's
			// byte order.
			return BitConverter.ToUInt32(VM.BASE, addr);
		}

		[Fact]
		public void ProgramComputesStoresCallsAndBranches()
		{
			App.Open(@".vectors main
			main:
				SETA 7
				SETB 6
				MUL
				SETB 5
				CALL sub        ; 42 - 5
				ST32 0x10
				SETA -7
				SETB 2
				DIV
				ST16 0x14       ; -3, signed
				SETA -7
				MOD
				ST8 0x16        ; -1
				SETA 0x1F0
				SX8
				ST32 0x18       ; 0xFFFFFFF0
				SETB 28
				SHR             ; 0xF, unsigned
				SETB 0
				SETBIT 1
				ST8 0x17        ; 0xD
				GETBIT 3
				ST8 0x1C        ; 1
				DPINC 0x20
				SETA 0x20
				MOVB
				SETA 9
				STX8            ; BASE[0x20] = 9
			loop:
				LLD8 0
				SETB 1
				ADD
				LST8 0
				SETB 12
				LT
				IFT loop        ; BASE[0x20] counts to 12
				LLD8 0
				SETB 12
				NE
				IFF done
				SETA 0xEE
				ST8 0x21
			done:
				HALT
			sub:
				SUB
				RET");
			App.WaitFor(() => VM.isQuit);
			// 7 * 6 = 42 is in A when sub runs, and sub takes away the 5 in B, giving 37.
			Assert.Equal(37u, At(0x10));
			// -7 / 2 stored as 16 bits gives 0xFD, 0xFF; -7 mod 2 gives -1, so 0xFF; 0xFFFFFFF0
			// shifted right 28 gives 0xF, and SETBIT 1 with B at 0 clears bit 1, giving 0xD.
			Assert.Equal(new byte[] { 0xFD, 0xFF, 0xFF, 0xD }, new[] { VM.BASE[0x14], VM.BASE[0x15], VM.BASE[0x16], VM.BASE[0x17] });
			Assert.Equal(0xFFFFFFF0u, At(0x18));
			Assert.Equal(1, VM.BASE[0x1C]);
			// The loop raises 9 to 12, so NE is false and IFF jumps to done, leaving 0x21 at 0.
			Assert.Equal(new byte[] { 12, 0 }, new[] { VM.BASE[0x20], VM.BASE[0x21] });
		}

		[Fact]
		public void EventsReachTheirHandlersWithTheirParameter()
		{
			try
			{
				App.Open(Vectors + @"main:
					SETA 16
					LST32 0
					SETA 1
					LST8 4
					INTF 1
					SETA 17
					LST32 0
					INTF 1
					DPINC 0x40
					SEI
				wait:
					LD8 0x22
					SETB 2
					LT
					IFT wait
					LD8 0x28
					SETB 3
					LT
					IFT wait
					CLI
					SETA 17
					LST32 0
					SETA 0
					LST8 4
					INTF 1
					SETA 99
					LST8 8          ; BASE[0x48]: RETI gave DP back
					HALT
				serial:
					SETA 1
					LST32 0
					INTF 2
					MOVB            ; parameter 1: 0, there is only one
					SETA 0
					LST32 0
					INTF 2
					ADD
					ST8 0x24
					LD8 0x22
					SETB 0x20
					ADD
					MOVB
					LD8 0x24
					STX8            ; BASE[0x20 + n] = the byte
					LD8 0x22
					SETB 1
					ADD
					ST8 0x22
					RETI
				timer:
					LD8 0x28
					SETB 1
					ADD
					ST8 0x28
					RETI");
				// Sends only after the program's INTF 1 call has raised the serial flag, so the
				// two bytes come while the handler is enabled.
				App.WaitFor(() => VMForm.mySerialPortReceived);
				App.Ui(() => IO.SendData(2, new byte[] { 0x12, 0x34 }));
				App.WaitFor(() => VM.isQuit);
				// The serial handler stores each byte at 0x20 plus the count kept at 0x22; main
				// waits for two bytes and three timer ticks at 0x28.
				Assert.Equal(new byte[] { 0x12, 0x34, 2 }, new[] { VM.BASE[0x20], VM.BASE[0x21], VM.BASE[0x22] });
				Assert.True(VM.BASE[0x28] >= 3);
				// LST8 8 after DPINC 0x40 writes 0x48 only if each RETI put DP back to 0x40.
				Assert.Equal(99, VM.BASE[0x48]);
				Assert.False(VMForm.myTimerEnable);
			}
			finally
			{
				// Resets the static flags even when an assert fails.
				VMForm.mySerialPortReceived = VMForm.myTimerEnable = false;
			}
		}

		[Fact]
		public void InterfacesReachTheWindowThePanelAndTheScreen()
		{
			try
			{
				App.Open(@".vectors main
				main:
					LD8 0x90
					IFF main        ; the test says go
					SETA 'H'
					ST8 0x80
					SETA 'i'
					ST8 0x81
					SETA title + 0x10000
					LST32 0
					INTF 0x0101
					SETA 0x80
					LST32 0
					INTF 0x0102     ; text in BASE
					SETA more + 0x10000
					LST32 0
					INTF 0x0103
					INTF 0x0104
					INTF 0x0105
					SETA 0
					LST8 0
					INTF 0x0106
					SETA 1
					LST32 0
					LST8 4
					INTF 1
					SETA 9
					LST32 0
					INTF 1
					send 0x55, 0, 0
					SETA 0xFF00FF00
					LST32 0
					INTF 0x0201
					INTF 0x0202
					HALT
				title: .text ""标题""
				more: .text ""!""");
				// Releases the program's wait loop at main.
				VM.BASE[0x90] = 1;
				// Also waits for the panel's redraw, so the pixel read below sees the fill.
				App.WaitFor(() => VM.isQuit && !VMForm.GPanel.ReDraw);
				Assert.Equal("标题", App.Ui(() => V.VMBox.Text));
				Assert.Equal("Hi!", VMForm.GPanel.SysMessage);
				Assert.Equal("!!", VMForm.GPanel.ReceiveData);
				Assert.False(VMForm.GPanel.ShowMessage);
				Assert.True(VMForm.myKeyDown && VMForm.myMouseUp && !VMForm.myKeyUp);
				App.WaitFor(() => App.Sent.Count == 3);
				Assert.Equal(new byte[] { 0x55, 0, 0 }, App.Sent.ToArray());
				Color c = App.Ui(() =>
				{
					Bitmap b = new Bitmap(20, 20);
					VMForm.GPanel.DrawToBitmap(b, new Rectangle(0, 0, 20, 20));
					return b.GetPixel(10, 10);
				});
				// 0xFF00FF00 is opaque pure green, the ARGB value of Color.Lime.
				Assert.Equal(Color.Lime.ToArgb(), c.ToArgb());
			}
			finally
			{
				VMForm.myKeyDown = VMForm.myMouseUp = false;
			}
		}

		/// <summary>
		/// Steps the program on the test's thread with no window running it (VMForm would show the
		/// fault in a message box) and gives back the one exception it stops with.
		/// </summary>
		static string Fault(string source)
		{
			// Closes the window first so no other thread steps the VM during the run.
			App.Ui(() => V.VMBox?.Close());
			VM.Init();
			VM.复位();
			byte[] code = App.Asm(source);
			Array.Copy(code, VM.ByteCodeList, code.Length);
			Exception e = Assert.ThrowsAny<Exception>(() =>
			{
				// 100 steps bounds the run; ThrowsAny fails the test if no step throws.
				for(int i = 0; i < 100; i++)
					VM.运行();
			});
			Assert.True(VM.isQuit);
			return e.Message;
		}

		[Fact]
		public void FaultsStopTheProgramNamingThemAndThePC()
		{
			// The PC named is the faulting instruction's address; DIV after SETA and SETB sits at
			// 0xA.
			Assert.Equal("VM: unknown opcode 0xFF at PC 0x0", Fault(".byte 0xFF"));
			Assert.Equal("VM: division by zero at PC 0xA", Fault("SETA 1\nSETB 0\nDIV"));
			Assert.Equal("VM: unknown interface 0x0999 at PC 0x0", Fault("INTF 0x999"));
			Assert.Equal("VM: unknown event 10 at PC 0x8", Fault("SETA 10\nLST32 0\nINTF 1"));
			Assert.Equal("VM: address outside BASE or code at PC 0x0", Fault("LD32 0xFFFE"));
			Assert.Equal("VM: address outside BASE or code at PC 0x0", Fault("RET"));
		}

		[Fact]
		public void DemoCountsThreePressesOfItsButton()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the build directory until the examples folder is found.
			while(!File.Exists(Path.Combine(dir, "examples/demo.asm")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			App.Open(File.ReadAllText(Path.Combine(dir, "examples/demo.asm")));
			App.WaitFor(() => M.isStart);
			// Three press and release pairs at (90, 100) must bring control 3's DL_Value to 3.
			for(int i = 0; i < 3; i++)
				foreach(string name in new[] { "OnMouseDown", "OnMouseUp" })
					App.Ui(() => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(VMForm.GPanel, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 90, 100, 0) }));
			App.WaitFor(() => M.MyControlList[3].DL_Value == 3);
		}
	}
}
