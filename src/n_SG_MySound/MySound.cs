/*
 * Plays sound files on command. Add-file commands fill a list of up to 20 file names, and play,
 * stop, pause and resume go to PlaySound keyed by this control's ID. Nothing is drawn and touches
 * are never claimed.
 */
using System;
using n_CommonData;
using n_SG_MyControl;
using c_PlaySound;
namespace n_SG_MySound
{
	public class MySound : MyControl
	{
		public MySound()
			: base(0, 0, 0, 0)
		{
			FileList = new string[20];
			// AddFile appends at Length, so stored names start at index 1. Once all 20 slots are
			// used, further names are dropped.
			Length = 1;
		}

		public override void Draw()
		{
			if (isHidenModule)
				return;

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

		/// <summary>
		/// 译码
		/// </summary>
		public override void Decode(int Command, byte[] Buffer)
		{
			int Slot;
			int Time;

			if (Command == 0)
			{
			}
			else if (Command == CMD_Play)
			{
				// Byte 4 picks the list slot. A slot past the array, or a name GetFullPath cannot
				// resolve, plays nothing.
				Slot = Buffer[4];
				Time = Buffer[5];
				if (Slot < FileList.Length)
				{
					string FullPath = CommonData.GetFullPath(FileList[Slot]);
					if (FullPath != null)
					{
						PlaySound.Play(ID, FullPath);
					}
				}
			}
			else if (Command == CMD_Stop)
			{
				PlaySound.Stop(ID);
			}
			else if (Command == CMD_Pause)
			{
				PlaySound.pause(ID);
			}
			else if (Command == CMD_Resume)
			{
				PlaySound.resume(ID);
			}
			else if (Command==CMD_AddFile)
			{
				string Str=MyControl.DecodeGBK(Buffer);
				if (Length < FileList.Length)
				{
					FileList[Length]=Str;
					Length+=1;
				}
			}
		}
		const int CMD_Play = 1;
		const int CMD_Stop = 2;
		const int CMD_Pause = 3;
		const int CMD_Resume = 4;
		const int CMD_AddFile = 16;
		string[] FileList;
		int Length;

	}
}
