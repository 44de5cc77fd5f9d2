using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
namespace c_PlaySound
{
	/// <summary>
	/// Plays sound files through winmm's MCI, one channel per ID under the alias "s" + ID.
	/// </summary>
	public static class PlaySound
	{
		[DllImport("winmm.dll")]
		static extern int mciSendString(string command, StringBuilder returnString, int returnLength, IntPtr callback);

		static List<int> OpenList = new List<int>();

		/// <summary>
		/// Opens path on channel id and plays it; a file still open on that channel is closed first.
		/// </summary>
		public static void Play(int id, string path)
		{
			if (OpenList.Contains(id))
			{
				Send("close", id);
			}
			else
			{
				OpenList.Add(id);
			}
			mciSendString("open \"" + path + "\" alias s" + id, null, 0, IntPtr.Zero);
			Send("play", id);
		}

		public static void Stop(int id)
		{
			OpenList.Remove(id);
			Send("stop", id);
			Send("close", id);
		}

		public static void pause(int id)
		{
			Send("pause", id);
		}

		public static void resume(int id)
		{
			Send("resume", id);
		}

		static void Send(string command, int id)
		{
			mciSendString(command + " s" + id, null, 0, IntPtr.Zero);
		}
	}
}
