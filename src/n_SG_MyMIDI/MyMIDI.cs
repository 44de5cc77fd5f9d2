/*
 * Turns writes to three addresses into MIDI short messages on channel 0: a program change, a note
 * on at velocity 100, and a note off. Send opens device 0 the first time any instance sends. It
 * keeps the handle in static fields that every instance shares.
 */
using System;
using n_SG_MyControl;
using n_Interface;
namespace n_SG_MyMIDI
{
	/// <summary>
	/// Plays notes on channel 0 of MIDI device 0, which is opened on first use.
	/// </summary>
	public class MyMIDI : MyControl
	{
		public MyMIDI()
			: base(0, 0, 0, 0)
		{
		}

		public override void Draw()
		{
		}

		public override bool TouchDown(int x, int y)
		{
			return false;
		}

		public override void TouchUp(int x, int y)
		{
		}

		public override bool TouchMove(int x, int y)
		{
			return false;
		}

		public override void Decode(int Command, byte[] Buffer)
		{
			V_Decode(Command, Buffer);
		}

		protected override void ExWrite(int Addr, int Data)
		{
			switch (Addr)
			{
				case v_Instrument: Send(0xC0 | Data << 8); return;
				// Example: for note 60, 0x90 | 60 << 8 | 100 << 16 gives 0x643C90. The status byte
				// is lowest, the note is next and the velocity is above it.
				case v_NoteOn: Send(0x90 | Data << 8 | 100 << 16); return;
				case v_NoteOff: Send(0x80 | Data << 8); return;
			}
			VCodeWriteError(Addr);
		}

		static void Send(int Msg)
		{
			if (!isOpen)
			{
				byte[] h = new byte[8];
				winmm.midiOutOpen(ref h[0], 0, 0, 0, 0);
				Handle = BitConverter.ToUInt32(h, 0);
				isOpen = true;
			}
			winmm.midiOutShortMsg(Handle, (uint)Msg);
		}

		const int v_Instrument = 0x20;
		const int v_NoteOn = 0x21;
		const int v_NoteOff = 0x22;
		static bool isOpen;
		static uint Handle;
	}
}
