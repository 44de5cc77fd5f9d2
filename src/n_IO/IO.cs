/*
 * Finds which serial port answers a handshake, then keeps that port as the live link: a background
 * thread reads its bytes and hands them to Linker.DealData, while SendData writes outgoing frames.
 * Init must run first, because it allocates the shared buffers and creates the thread that the
 * handshake starts. A separate DataChannel opens a user-chosen port for address-based reads and
 * writes.
 */
using System;
using System.IO.Ports;
using System.Threading;
using n_VMForm;
using n_Linker;
using n_V;
using n_SYS;
using System.Management;
using Microsoft.VisualBasic.Devices;
namespace n_IO
{
	public static class IO  
	{
		public delegate void D_SendDataEvent(int n, byte[] Buffer);
		public static D_SendDataEvent SendDataEvent;
		
		/// <summary>
		/// Set by SendData while a write runs; ReceiveThread spins while it is true, so no read
		/// overlaps a send.
		/// </summary>
		public static bool Busy = false;
		public static bool ReadData = false;
		
		private static SerialPort[] PortList;
		private static int PortNumber = 0;
		public static SerialPort port;
		
		private static Thread t;
		
		/// <summary>
		/// Holds handshake bytes as they arrive, with Length counting how many are kept; every
		/// scanned port's handler shares both.
		/// </summary>
		static byte[] WriteBuffer;
		static int Length = 0;
		/// <summary>
		/// Ports are scanned only when VMForm.FilePath is null; otherwise no port is opened here
		/// and the thread is created but not started.
		/// </summary>
		public static void Init(object a)
		{
			Busy = false;
			ReadData = false;
			PortList = new SerialPort[20];
			PortNumber = 0;
			WriteBuffer = new byte[50];
			Length = 0;
			t = new Thread(ReceiveThread);
			t.Priority = ThreadPriority.Normal;
			if(VMForm.FilePath == null)
				SearchRightPort();
		}
		public static void Close()
		{
			for(int i = 0; i < PortNumber; i++)
			{
				if(PortList[i] != null && PortList[i].IsOpen)
					PortList[i].Close();
			}
			// The receive thread is started only when a port answers; Linker.isConnected alone is
			// no sign of it, as a hello from the program sets it too.
			if(t.IsAlive)
			{
				t.Abort();
				t.Join();
			}
			DataChannel.Close();
		}

		public static void SendData(int n, byte[] Buffer)
		{
			Busy = true;
			if(port != null)
				port.Write(Buffer, 0, n);
			if(SendDataEvent != null)
				SendDataEvent(n, Buffer);
			Busy = false;
		}
		public static void Resume(){}
		//-------------------------------------------------------------------
		//Internal Functions
		private static void SearchRightPort()
		{
			Computer c = new Computer();
			foreach(string PortName in c.Ports.SerialPortNames)
			{
				InitPort(PortName);
			}
		}
		/// <summary>
		/// Opens the port at 9600 baud, 8 data bits, no parity, one stop bit, and subscribes it to
		/// the handshake. A port that fails to open is skipped silently and is not added to
		/// PortList.
		/// </summary>
		private static void InitPort(string Name)
		{
			try
			{
				SerialPort p = new SerialPort(Name);
				p.BaudRate = 9600;
				p.DataBits = 8;
				p.Parity = Parity.None;
				p.StopBits = StopBits.One;
				p.ReadTimeout = 100;
				p.Open();
				p.DataReceived += AckDataReceived;
				PortList[PortNumber] = p;
				PortNumber++;
			}
			catch {}
		}
		private static void AckDataReceived(object sender, EventArgs e)
		{
			SerialPort p = (SerialPort)sender;
			// One event may bring several bytes, so every byte waiting is taken.
			while(p.BytesToRead > 0)
			{
				byte Data = (byte)p.ReadByte();
				WriteBuffer[Length] = Data;
				Length++;
				// A frame must start with 85; any other first byte is dropped and matching starts
				// over.
				if(Length == 1 && Data != 85)
				{
					Length = 0;
					continue;
				}
				if(Length < 5)
					continue;
				// The next four bytes must be 2, 0, 0, 0, or the partial frame is discarded.
				// Example: 85 2 0 0 0 selects this port.
				if(WriteBuffer[1] != 2 || WriteBuffer[2] != 0 || WriteBuffer[3] != 0 || WriteBuffer[4] != 0)
				{
					Length = 0;
					continue;
				}
			
				// Unsubscribing every scanned port first stops them from feeding the handshake buffer
				// once this one becomes the live connection.
				for(int i = 0; i < PortNumber; i++)
					PortList[i].DataReceived -= AckDataReceived;
				port = p;
				Linker.isConnected = true;
				// Bytes left over from the handshake are cleared before the start command, so
				// ReceiveThread sees only what arrives after it.
				port.DiscardInBuffer();
				port.DiscardOutBuffer();
				Linker.SendStartCommand();
				Length = 0;
				t.Start();
				return;
			}
		}

		/// <summary>
		/// Reads one byte at a time from the chosen port. When nothing arrives within the 100 ms
		/// read timeout, the exception is swallowed and the loop tries again. It runs until Close
		/// aborts it.
		/// </summary>
		private static void ReceiveThread()
		{
			
			while(true)
			{
				while(Busy)
				{}
				try
				{
					byte Data = (byte)port.ReadByte();
					Linker.DealData(Data);
				}
				catch{}
			}
		}
		
		//-------------------------------------------------------------------
		
		public static class DataChannel
		{
			private static SerialPort p;
			private static byte[] SendBuffer;
			public static void Init()
			{
				bool isRts = false;
				// The dialog supplies the port name and whether RTS and DTR are raised; a null
				// name leaves p unopened.
				string Name = V.SerialSetBox.Run(out isRts);
				if(Name != null)
				{
					try
					{
						p = new SerialPort(Name);
						p.BaudRate = 115200;
						p.DataBits = 8;
						p.Parity = Parity.None;
						p.StopBits = StopBits.One;
						p.ReadTimeout = 200;
						if(isRts)
						{
							p.RtsEnable = true;
							p.DtrEnable = true;
						}
						p.Open();
					}
					catch
					{
						SYS.AddMessage("SerialPort Open Error\n");
					}
				}
				SendBuffer = new byte[10];
				// The delegates are given to Linker even when no port opened; in that case writes
				// do nothing and reads return 0.
				Linker.DataChannelWrite = DataChannelWrite;
				Linker.DataChannelRead = DataChannelRead;
                if (isRts)
                {
                    // With RTS and DTR raised, Init waits two seconds after opening before it
                    // returns.
                    System.Threading.Thread.Sleep(2000);
                }
			}
			public static void Close()
			{
				try
				{
					if(p != null && p.IsOpen)
					{
						p.DtrEnable = false;
						p.RtsEnable = false;
						p.Close();
					}
				}
				catch{}
			}
			public static void DataChannelWrite(int addr, int data)
            {
				// A write frame is 7 bytes: 0xA1, address low and high byte, one data byte, then
				// three zero bytes; only the low 8 bits of data are sent. Without an open port
				// nothing is sent.
				if(p == null || !p.IsOpen)
					return;
				SendBuffer[0] = 0xA1;
				SendBuffer[1] = (byte)(addr % 0x100);
				SendBuffer[2] = (byte)(addr / 0x100);
				SendBuffer[3] = (byte)data;
				SendBuffer[4] = 0;
				SendBuffer[5] = 0;
				SendBuffer[6] = 0;
				p.Write(SendBuffer, 0, 7);
			}
			
			
			//Read
			public static int DataChannelRead(int addr)
			{
				// Without an open port the answer is 0.
				if(p == null || !p.IsOpen)
					return 0;
				// A read request is 3 bytes: 0xA0, then the address as low and high byte. For
				// example, addr 0x1234 is sent as A0 34 12.
				SendBuffer[0] = 0xA0;
				SendBuffer[1] = (byte)(addr % 0x100);
				SendBuffer[2] = (byte)(addr / 0x100);
				p.Write(SendBuffer, 0, 3);
				// The reply is five bytes. ReadByte throws TimeoutException if a byte has not come
				// within 200 ms, and that exception is not caught here.
				long a0 = p.ReadByte();
				long a1 = p.ReadByte();
				long a2 = p.ReadByte();
				long a3 = p.ReadByte();
				long a4 = p.ReadByte();
				if(a0 != 170)
				{
					V.VMBox.Text = "ERROR";
					return 0;
				}
				// The four data bytes form a little-endian 32-bit value that becomes a signed int.
				// For example, 170 FE FF FF FF gives 4294967294; that is at least 2^31, so 2^32 is
				// subtracted, leaving -2.
				long r = a1 + a2 * 0x100 + a3 * 0x100 * 0x100 + a4 * 0x100 * 0x100 * 0x100;
				const long B32 = 4294967296;
				if(r >= B32/2)
					r -= B32;
				return (int)r;
			}
		}
	}
}
