using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using n_VCODE;
using n_VMForm;
using n_V;
using n_SYS;
using n_IO;
using n_Linker;
using n_Interface;

namespace n_VM
{
	/// <summary>
	/// The virtual machine that runs a program file, one instruction per call of 运行.
	/// Operand widths come from COM; data lives in BASE, the return stack grows down from its end.
	/// </summary>
	public static class VM
	{
		public static byte[] ByteCodeList;
		public static byte[] BASE;
		public static uint A, B, DP, PC, SP;
		public static bool EA;
		public static bool isQuit;

		const int MaxEvents = 256;
		const uint HandlerDP = 0xE000;
		
		// Guards the event queue and the parameter list: they are filled from the UI thread and
		// VMForm's timer while 运行 runs on VMForm's thread.
		static object locker = new object();
		static Queue<KeyValuePair<int, uint[]>> Events = new Queue<KeyValuePair<int, uint[]>>();
		static List<uint> Params = new List<uint>();
		static uint[] EventParams = new uint[0];
		static uint SavedA, SavedB, SavedDP;
		static uint InstrPC;

		/// <summary>
		/// Little-endian access to BASE; an address outside it throws IndexOutOfRangeException,
		/// which 运行 turns into a fault.
		/// </summary>
		public static class Mem
		{
			public static uint Get(byte[] m, uint addr, int n)
			{
				uint v = 0;
				for(int i = n - 1; i >= 0; i--)
					v = v << 8 | m[addr + (uint)i];
				return v;
			}
			public static void Set(uint addr, uint v, int n)
			{
				for(int i = 0; i < n; i++, v >>= 8)
					BASE[addr + (uint)i] = (byte)v;
			}
			public static uint Get_uint32(uint addr)
			{
				return Get(BASE, addr, 4);
			}
		}

		public static void Init()
		{
			ByteCodeList = new byte[0x100000];
			BASE = new byte[0x10000];
		}

		public static void 复位()
		{
			PC = A = B = DP = 0;
			SP = (uint)BASE.Length;
			EA = false;
			Array.Clear(BASE, 0, BASE.Length);
			lock(locker)
			{
				Events.Clear();
				Params.Clear();
				EventParams = new uint[0];
			}
			isQuit = false;
		}

		public static void 清空系统参数()
		{
			lock(locker)
				Params.Clear();
		}

		public static void 添加系统参数_uint(uint v)
		{
			lock(locker)
				Params.Add(v);
		}

		/// <summary>
		/// Queues event n with a copy of the parameters built so far; dropped when 256 wait.
		/// </summary>
		public static void 添加中断事件(int n)
		{
			lock(locker)
				if(Events.Count < MaxEvents)
					Events.Enqueue(new KeyValuePair<int, uint[]>(n, Params.ToArray()));
		}

		/// <summary>
		/// Enters a waiting event's handler when EA is on, then runs one instruction.
		/// </summary>
		public static uint 运行()
		{
			InstrPC = PC;
			try
			{
				lock(locker)
				{
					if(EA && Events.Count > 0)
					{
						KeyValuePair<int, uint[]> e = Events.Dequeue();
						Push(PC);
						SavedA = A;
						SavedB = B;
						SavedDP = DP;
						DP = HandlerDP;
						EA = false;
						EventParams = e.Value;
						PC = (uint)e.Key * (1 + COM.GotoByteNumber);
					}
				}
				InstrPC = PC;
				Step();
			}
			catch(IndexOutOfRangeException)
			{
				throw Fault("address outside BASE or code");
			}
			catch(DivideByZeroException)
			{
				throw Fault("division by zero");
			}
			return PC;
		}

		static Exception Fault(string what)
		{
			isQuit = true;
			return new Exception("VM: " + what + " at PC 0x" + InstrPC.ToString("X"));
		}

		// Reads an operand of n bytes at PC and moves PC past it.
		static uint Op(int n)
		{
			uint v = Mem.Get(ByteCodeList, PC, n);
			PC += (uint)n;
			return v;
		}

		static void Push(uint v)
		{
			SP -= COM.GotoByteNumber;
			Mem.Set(SP, v, (int)COM.GotoByteNumber);
		}

		static uint Pop()
		{
			uint v = Mem.Get(BASE, SP, (int)COM.GotoByteNumber);
			SP += COM.GotoByteNumber;
			return v;
		}

		static uint Bool(bool b)
		{
			return b ? 1u : 0u;
		}

		static void Step()
		{
			byte op = ByteCodeList[PC++];
			int a = (int)A, b = (int)B;
			uint t;
			switch(op)
			{
				case 0x00: break;
				case 0x01: isQuit = true; break;
				case 0x02: A = Op(COM.ConstByteNumber); break;
				case 0x03: B = Op(COM.ConstByteNumber); break;
				case 0x04: B = A; break;
				// LD, ST, LLD, LST in the widths 8, 16, 32: (op - 0x10) % 3 gives the width, the
				// local forms from 0x16 on add DP.
				case 0x10: case 0x11: case 0x12: case 0x16: case 0x17: case 0x18:
					t = Op(COM.VarAddrByteNumber) + (op >= 0x16 ? DP : 0);
					A = Mem.Get(BASE, t, 1 << (op - 0x10) % 3);
					break;
				case 0x13: case 0x14: case 0x15: case 0x19: case 0x1A: case 0x1B:
					t = Op(COM.VarAddrByteNumber) + (op >= 0x16 ? DP : 0);
					Mem.Set(t, A, 1 << (op - 0x10) % 3);
					break;
				case 0x1C: A = BASE[B]; break;
				case 0x1D: BASE[B] = (byte)A; break;
				case 0x1E: A = (uint)(sbyte)A; break;
				case 0x1F: A = (uint)(short)A; break;
				case 0x20: A += B; break;
				case 0x21: A -= B; break;
				case 0x22: A *= B; break;
				// Signed, done in long so that int.MinValue / -1 wraps rather than overflows.
				case 0x23: A = (uint)((long)a / b); break;
				case 0x24: A = (uint)((long)a % b); break;
				case 0x25: A &= B; break;
				case 0x26: A |= B; break;
				case 0x27: A ^= B; break;
				case 0x28: A <<= (int)(B & 31); break;
				case 0x29: A >>= (int)(B & 31); break;
				case 0x2A: A = (uint)-a; break;
				case 0x2B: A = ~A; break;
				case 0x30: A = Bool(a == b); break;
				case 0x31: A = Bool(a != b); break;
				case 0x32: A = Bool(a < b); break;
				case 0x33: A = Bool(a <= b); break;
				case 0x34: A = Bool(a > b); break;
				case 0x35: A = Bool(a >= b); break;
				case 0x36: A = Bool(A == 0); break;
				case 0x38: A = (A >> (int)Op(COM.SubValueByteNumber)) & 1; break;
				case 0x39:
					t = 1u << (int)Op(COM.SubValueByteNumber);
					A = B != 0 ? A | t : A & ~t;
					break;
				case 0x40: PC = Op((int)COM.GotoByteNumber); break;
				case 0x41: t = Op((int)COM.GotoByteNumber); if(A != 0) PC = t; break;
				case 0x42: t = Op((int)COM.GotoByteNumber); if(A == 0) PC = t; break;
				case 0x43: t = Op((int)COM.GotoByteNumber); Push(PC); PC = t; break;
				case 0x44: PC = Pop(); break;
				case 0x45:
					A = SavedA;
					B = SavedB;
					DP = SavedDP;
					PC = Pop();
					EA = true;
					break;
				case 0x46: EA = true; break;
				case 0x47: EA = false; break;
				case 0x48: DP += Op(COM.VarAddrByteNumber); break;
				case 0x49: DP -= Op(COM.VarAddrByteNumber); break;
				case 0x50: Interface(Op(COM.InterfaceByteNumber)); break;
				default: throw Fault("unknown opcode 0x" + op.ToString("X2"));
			}
		}

		// The zero-terminated GBK text at addr: in BASE below its length, else in ByteCodeList.
		static string Text(uint addr)
		{
			byte[] m = BASE;
			if(addr >= BASE.Length)
			{
				m = ByteCodeList;
				addr -= (uint)BASE.Length;
			}
			uint end = addr;
			while(m[end] != 0)
				end++;
			return Encoding.GetEncoding(936).GetString(m, (int)addr, (int)(end - addr));
		}

		// The first channel call opens the data channel, which sets Linker's channel functions.
		static void OpenChannel()
		{
			if(Linker.DataChannelWrite == null)
				IO.DataChannel.Init();
		}

		// Argument of an interface call: the 32 bits at DP + offset.
		static uint Arg(uint offset)
		{
			return Mem.Get_uint32(DP + offset);
		}

		static void Interface(uint i)
		{
			switch(i)
			{
				case 0x0001: SetEventFlag((int)Arg(0), BASE[DP + 4] != 0); break;
				case 0x0002: A = Arg(0) < EventParams.Length ? EventParams[Arg(0)] : 0; break;
				case 0x0003: SYS.SendMessageFromThread(BASE[DP]); break;
				case 0x0004: OpenChannel(); Linker.DataChannelWrite((int)Arg(0), (int)Arg(4)); break;
				case 0x0005: OpenChannel(); A = (uint)Linker.DataChannelRead((int)Arg(0)); break;
				case 0x0101: SYS.SetTitle(Text(Arg(0))); break;
				case 0x0102: SYS.SetMessage(Text(Arg(0))); break;
				case 0x0103: SYS.AddMessage(Text(Arg(0))); break;
				case 0x0104: SYS.SetReceiveData(Text(Arg(0))); break;
				case 0x0105: SYS.AddReceiveData(Text(Arg(0))); break;
				case 0x0106: SYS.SetMessageVisible(BASE[DP] != 0); break;
				case 0x0201: V.VMBox.Clear(Color.FromArgb((int)Arg(0))); break;
				case 0x0202: V.VMBox.ShowImage(); break;
				case 0x0301: winmm._midiOutOpen(); break;
				case 0x0302: winmm._midiOutClose(); break;
				case 0x0303: winmm._midiOutShortMsg(); break;
				case 0x0401: ch375._CH375OpenDevice(); break;
				case 0x0402: ch375._CH375ResetDevice(); break;
				case 0x0403: ch375._CH375CloseDevice(); break;
				case 0x0404: ch375._CH375SetTimeout(); break;
				case 0x0405: ch375._CH375Abort(); break;
				case 0x0406: ch375._CH375ReadData(); break;
				case 0x0407: ch375._CH375WriteData(); break;
				default: throw Fault("unknown interface 0x" + i.ToString("X4"));
			}
		}

		static void SetEventFlag(int n, bool on)
		{
			switch(n)
			{
				case VMForm.myKeyDownIndex: VMForm.myKeyDown = on; break;
				case VMForm.myKeyPressIndex: VMForm.myKeyPress = on; break;
				case VMForm.myKeyUpIndex: VMForm.myKeyUp = on; break;
				case VMForm.myMouseDownIndex: VMForm.myMouseDown = on; break;
				case VMForm.myMouseEnterIndex: VMForm.myMouseEnter = on; break;
				case VMForm.myMouseHoverIndex: VMForm.myMouseHover = on; break;
				case VMForm.myMouseLeaveIndex: VMForm.myMouseLeave = on; break;
				case VMForm.myMouseMoveIndex: VMForm.myMouseMove = on; break;
				case VMForm.myMouseUpIndex: VMForm.myMouseUp = on; break;
				case VMForm.mySerialPortReceivedIndex: VMForm.mySerialPortReceived = on; break;
				case VMForm.myTimerEnableIndex: VMForm.myTimerEnable = on; break;
				default: throw Fault("unknown event " + n);
			}
		}
	}
}
