/*
 * Exposes native winmm MIDI-out calls and CH375DLL calls to the VM. Each wrapper reads its
 * arguments as consecutive 32-bit words starting at VM.DP and calls the native function; most of
 * them store its return value in VM.A. Arguments that are addresses point into VM.BASE and are
 * range-checked before a reference to that array element is passed, so the native side reads or
 * writes VM memory directly.
 */
using System;
using System.Runtime.InteropServices;
using n_VM;
namespace n_Interface
{
	public static class winmm
	{
		[DllImport("winmm.dll", EntryPoint = "midiOutOpen")]
		internal static extern uint midiOutOpen(ref byte lphMidiOut, uint uDeviceID, uint dwCallback, uint dwInstance, uint dwFlags);
		[DllImport("winmm.dll", EntryPoint = "midiOutClose")]
		internal static extern uint midiOutClose(uint hMidiOut);
		[DllImport("winmm.dll", EntryPoint = "midiOutShortMsg")]
		internal static extern uint midiOutShortMsg(uint hMidiOut, uint dwMsg);
		
		/// <summary>
		/// The arguments are the handle address, device ID, callback, instance and flags, at DP
		/// through DP+16. midiOutOpen writes the handle into VM.BASE at HandleAddr, so IntPtr.Size
		/// bytes must fit there; if they do not, nothing is called, and VM.A is left unchanged
		/// either way.
		/// </summary>
		public static void _midiOutOpen()
		{
			uint HandleAddr = VM.Mem.Get_uint32(VM.DP);
			uint DeviceID = VM.Mem.Get_uint32(VM.DP + 4u);
			uint Callback = VM.Mem.Get_uint32(VM.DP + 8u);
			uint Instance = VM.Mem.Get_uint32(VM.DP + 12u);
			uint Flags = VM.Mem.Get_uint32(VM.DP + 16u);
			if(!InBase(HandleAddr, (ulong)IntPtr.Size))
				return;
			midiOutOpen(ref VM.BASE[HandleAddr], DeviceID, Callback, Instance, Flags);
		}
		/// <summary>
		/// The check works in ulong so that addr + size cannot wrap. For example, addr 0xFFFFFFFF
		/// with size 8 exceeds any array length and fails instead of wrapping to 7.
		/// </summary>
		private static bool InBase(uint addr, ulong size)
		{
			return size > 0 && (ulong)addr + size <= (ulong)VM.BASE.Length;
		}
		public static void _midiOutClose()
		{
			uint Handle = VM.Mem.Get_uint32(VM.DP);
			VM.A = midiOutClose(Handle);
		}
		public static void _midiOutShortMsg()
		{
			uint Handle = VM.Mem.Get_uint32(VM.DP);
			uint Msg = VM.Mem.Get_uint32(VM.DP + 4u);
			midiOutShortMsg(Handle, Msg);
		}
	}
	
	public static class ch375
	{
		private const string CH375DLL_NAME = "CH375DLL.dll";
		[DllImport(CH375DLL_NAME, EntryPoint = "CH375OpenDevice")]
		private static extern uint CH375OpenDevice(uint iIndex);
		[DllImport(CH375DLL_NAME, EntryPoint = "CH375ResetDevice")]
		private static extern uint CH375ResetDevice(uint iIndex);
		[DllImport(CH375DLL_NAME, EntryPoint = "CH375CloseDevice")]
		private static extern void CH375CloseDevice(uint iIndex);
		[DllImport(CH375DLL_NAME, EntryPoint = "CH375SetTimeout")]
		private static extern uint CH375SetTimeout(uint iIndex, uint iWriteTimeout, uint iReadTimeout);
		[DllImport(CH375DLL_NAME, EntryPoint = "CH375Abort")]
		private static extern uint CH375Abort(uint iIndex);
		[DllImport(CH375DLL_NAME, EntryPoint = "CH375ReadData")]
		private static extern uint CH375ReadData(uint iIndex, ref byte oBuffer, ref byte ioLength);
		[DllImport(CH375DLL_NAME, EntryPoint = "CH375WriteData")]
		private static extern uint CH375WriteData(uint iIndex, ref byte iBuffer, ref byte ioLength);
		
		public static void _CH375OpenDevice()
		{
			uint Index = VM.Mem.Get_uint32(VM.DP);
			VM.A = CH375OpenDevice(Index);
		}
		public static void _CH375ResetDevice()
		{
			uint Index = VM.Mem.Get_uint32(VM.DP);
			VM.A = CH375ResetDevice(Index);
		}
		public static void _CH375CloseDevice()
		{
			uint Index = VM.Mem.Get_uint32(VM.DP);
			CH375CloseDevice(Index);
		}
		public static void _CH375SetTimeout()
		{
			uint Index = VM.Mem.Get_uint32(VM.DP);
			uint WriteTimeout = VM.Mem.Get_uint32(VM.DP + 4u);
			uint ReadTimeout = VM.Mem.Get_uint32(VM.DP + 8u);
			VM.A = CH375SetTimeout(Index, WriteTimeout, ReadTimeout);
		}
		public static void _CH375Abort()
		{
			uint Index = VM.Mem.Get_uint32(VM.DP);
			VM.A = CH375Abort(Index);
		}
		/// <summary>
		/// On a range failure, VM.A is set to 0 and the DLL is not called; the same holds for the
		/// write wrapper below.
		/// </summary>
		public static void _CH375ReadData()
		{
			uint Index = VM.Mem.Get_uint32(VM.DP);
			uint BufferAddr = VM.Mem.Get_uint32(VM.DP + 4u);
			uint LengthAddr = VM.Mem.Get_uint32(VM.DP + 8u);
			if(!BufferInBase(BufferAddr, LengthAddr))
			{
				VM.A = 0;
				return;
			}
			VM.A = CH375ReadData(Index, ref VM.BASE[BufferAddr], ref VM.BASE[LengthAddr]);
		}
		public static void _CH375WriteData()
		{
			uint Index = VM.Mem.Get_uint32(VM.DP);
			uint BufferAddr = VM.Mem.Get_uint32(VM.DP + 4u);
			uint LengthAddr = VM.Mem.Get_uint32(VM.DP + 8u);
			if(!BufferInBase(BufferAddr, LengthAddr))
			{
				VM.A = 0;
				return;
			}
			VM.A = CH375WriteData(Index, ref VM.BASE[BufferAddr], ref VM.BASE[LengthAddr]);
		}
		/// <summary>
		/// The length word at LengthAddr is read in machine byte order. The buffer must then start
		/// inside VM.BASE and end at or before its last byte. For example, with 4096 bytes in
		/// VM.BASE, length 16 passes at BufferAddr 4080 and fails at 4081.
		/// </summary>
		private static bool BufferInBase(uint BufferAddr, uint LengthAddr)
		{
			// LengthAddr itself needs four bytes inside VM.BASE before the length can be read.
			if((ulong)LengthAddr + 4 > (ulong)VM.BASE.Length)
				return false;
			ulong len = BitConverter.ToUInt32(VM.BASE, (int)LengthAddr);
			return (ulong)BufferAddr < (ulong)VM.BASE.Length && (ulong)BufferAddr + len <= (ulong)VM.BASE.Length;
		}
	}
}
