using System;
using System.IO;
using System.Text;
using n_VM;
using Xunit;

namespace VMForm.Tests
{
	/// <summary>
	/// The sound and MIDI controls and the device interfaces, seen in the log that the stand-ins
	/// for winmm.dll and CH375DLL.dll write to DEVICE_LOG.
	/// </summary>
	public class DeviceTests
	{
		static readonly string LogFile = Path.Combine(App.Dir, "device.log");

		static DeviceTests()
		{
			Environment.SetEnvironmentVariable("DEVICE_LOG", LogFile);
		}

		public DeviceTests()
		{
			File.Delete(LogFile);
		}

		static string[] Log()
		{
			return File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0];
		}

		static void Run(string program)
		{
			App.Open(".vectors main\nmain: " + program + "\nHALT");
			App.WaitFor(() => VM.isQuit);
		}

		static byte[] Text(int id, int command, string text)
		{
			return Encoding.GetEncoding(28591).GetBytes("\xAA\0" + (char)id + (char)command + text + "\0");
		}

		[Fact]
		public void SoundCommandsPlayTheAddedFileAndAMissingFileNothing()
		{
			File.WriteAllBytes(Path.Combine(App.Dir, "a.wav"), new byte[4]);
			App.Open(".vectors main\nmain: HALT");
			App.Feed(0x55, 3, 0, 1, 5, 22);
			App.Feed(Text(0, 3, App.Dir + "/"));
			App.Feed(Text(5, 16, "a.wav"));
			App.Feed(Text(5, 16, "none.wav"));
			App.Feed(0x55, 3, 5, 1, 1, 0, 0x55, 1, 5, 3, 0x55, 1, 5, 4);
			App.Feed(0x55, 3, 5, 1, 2, 0);
			App.Feed(0x55, 3, 5, 1, 1, 0, 0x55, 1, 5, 2);
			string open = "mciSendStringA(open \"" + App.Dir + "/a.wav\" alias s5)";
			Assert.Equal(new[] { open, "mciSendStringA(play s5)", "mciSendStringA(pause s5)", "mciSendStringA(resume s5)",
				"mciSendStringA(close s5)", open, "mciSendStringA(play s5)", "mciSendStringA(stop s5)", "mciSendStringA(close s5)" }, Log());
		}

		[Fact]
		public void MidiInstrumentNoteOnAndNoteOffSendTheirMessages()
		{
			App.Open(".vectors main\nmain: HALT");
			App.Feed(0x55, 3, 0, 1, 6, 20);
			App.Feed(0x55, 5, 6, 0x20, 5, 0, 0, 0, 0x55, 5, 6, 0x21, 60, 0, 0, 0, 0x55, 5, 6, 0x22, 60, 0, 0, 0);
			string[] log = Log();
			string h = log[0].Substring(log[0].LastIndexOf(' ') + 1);
			Assert.Equal(new[] { "midiOutOpen(0, 0, 0, 0) -> " + h, "midiOutShortMsg(" + h + ", 0x0005C0)",
				"midiOutShortMsg(" + h + ", 0x643C90)", "midiOutShortMsg(" + h + ", 0x003C80)" }, log);
		}

		[Fact]
		public void ProgramOpensSendsToAndClosesTheMidiDevice()
		{
			// The first open names a handle slot that ends outside BASE and is skipped.
			Run("SETA 0xFFFE\nLST32 0\nINTF 0x0301\nSETA 0x100\nLST32 0\nSETA 1\nLST32 4\nINTF 0x0301\n" +
				"LD32 0x100\nLST32 0\nSETA 0x643C90\nLST32 4\nINTF 0x0303\nINTF 0x0302");
			uint h = VM.Mem.Get_uint32(0x100);
			Assert.Equal(new[] { "midiOutOpen(1, 0, 0, 0) -> " + h, "midiOutShortMsg(" + h + ", 0x643C90)", "midiOutClose(" + h + ")" }, Log());
			Assert.Equal(0u, VM.A);
		}

		[Fact]
		public void ProgramWritesToTheUsbDeviceAndReadsTheBytesBack()
		{
			// Open, write 3 bytes from 0x100, read up to 16 into 0x120, then a read into 0xFFFE,
			// which the length 3 at 0x130 would carry past BASE; the results go to 0x200 on.
			Run("INTF 0x0401\nST32 0x200\nSETA 0x030201\nST32 0x100\nSETA 3\nST32 0x110\nSETA 16\nST32 0x130\n" +
				"SETA 0x100\nLST32 4\nSETA 0x110\nLST32 8\nINTF 0x0407\nST32 0x204\n" +
				"SETA 0x120\nLST32 4\nSETA 0x130\nLST32 8\nINTF 0x0406\nST32 0x208\n" +
				"SETA 0xFFFE\nLST32 4\nINTF 0x0406\nST32 0x20C\nINTF 0x0403");
			Assert.Equal(new[] { "CH375OpenDevice(0)", "CH375WriteData(0, 01 02 03)", "CH375ReadData(0, 01 02 03)", "CH375CloseDevice(0)" }, Log());
			Assert.Equal(0x030201u, VM.Mem.Get_uint32(0x120));
			Assert.Equal(3u, VM.Mem.Get_uint32(0x130));
			Assert.Equal(new uint[] { 1, 1, 1, 0 }, new[] { VM.Mem.Get_uint32(0x200), VM.Mem.Get_uint32(0x204), VM.Mem.Get_uint32(0x208), VM.Mem.Get_uint32(0x20C) });
		}
	}
}
