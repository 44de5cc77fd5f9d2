using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VMForm.Tests
{
	/// <summary>
	/// Keys as the window gets them, through VMForm's handlers and KeyBoard, to the keyboard (type
	/// 21) and key trigger (type 25) modules.
	/// </summary>
	public class KeyTests
	{
		/// <summary>Delivers a key message to the panel, which has the focus, as the message loop does.</summary>
		static void Key(Keys k, bool down)
		{
			App.Ui(() =>
			{
				Message m = Message.Create(n_VMForm.VMForm.GPanel.Handle, down ? 0x100 : 0x101, (IntPtr)k, IntPtr.Zero);
				n_VMForm.VMForm.GPanel.WindowTarget.OnMessage(ref m);
			});
		}

		/// <summary>How many times module id sent flag.</summary>
		static int Count(int id, int flag)
		{
			lock(App.Sent)
			{
				int n = 0;
				for(int i = 0; i + 5 < App.Sent.Count; i++)
					if(App.Sent[i] == 0x55 && App.Sent[i + 1] == 3 && App.Sent[i + 2] == 1 && App.Sent[i + 3] == id && App.Sent[i + 4] == flag)
						n++;
				return n;
			}
		}

		/// <summary>Makes key trigger id for key k in mode, with a repeat time of 20 ms.</summary>
		static void Trig(int id, Keys k, int mode)
		{
			App.Feed(0x55, 3, 0, 1, (byte)id, 25, 0x55, 5, (byte)id, 0x21, (byte)mode, 0, 0, 0);
			App.Feed(0x55, 5, (byte)id, 0x20, (byte)k, 0, 0, 0, 0x55, 5, (byte)id, 0x22, 20, 0, 0, 0);
		}

		static void Clear()
		{
			lock(App.Sent)
				App.Sent.Clear();
		}

		[Fact]
		public void KeyOnTheWindowReachesTheKeyBoardModule()
		{
			App.Open(".vectors main\nmain: HALT");
			App.Feed(0x55, 3, 0, 1, 5, 21);
			// The modifier bits stay out of the key.
			Key(Keys.Shift | Keys.A, true);
			Key(Keys.Shift | Keys.A, true);
			Key(Keys.Shift | Keys.A, false);
			App.Feed(0x55, 1, 5, 0xA0, 0x55, 1, 5, 0xA1);
			Assert.Equal(new byte[] { 0x55, 3, 1, 5, 1, 0, 0x55, 3, 1, 5, 4, 0, 0x55, 3, 1, 5, 2, 0,
				0x55, 6, 0, 5, (byte)Keys.A, 0, 0, 0, 0, 0x55, 6, 0, 5, 0, 0, 0, 0, 0 }, App.Sent.ToArray());
		}

		[Fact]
		public void KeyTrigTakesItsRepeatTimeAndClose()
		{
			App.Open(".vectors main\nmain: HALT");
			Trig(6, Keys.B, 0);
			Key(Keys.B, true);
			Thread.Sleep(300);
			Key(Keys.B, false);
			Assert.True(Count(6, 4) >= 5);
			Assert.Equal(1, Count(6, 2));
			App.Feed(0x55, 5, 6, 0x23, 0, 0, 0, 0);
			Clear();
			Key(Keys.B, true);
			Key(Keys.B, false);
			App.Feed(0x55, 1, 6, 0xA0);
			Assert.Equal(new byte[] { 0x55, 6, 0, 6, (byte)Keys.B, 0, 0, 0, 0 }, App.Sent.ToArray());
		}

		[Fact]
		public void KeyTrigMovedToAnotherKeyAnswersThatKeyOnly()
		{
			App.Open(".vectors main\nmain: HALT");
			Trig(6, Keys.K, 0);
			App.Feed(0x55, 5, 6, 0x20, (byte)Keys.L, 0, 0, 0);
			Clear();
			Key(Keys.K, true);
			Key(Keys.K, false);
			Assert.Empty(App.Sent);
			Key(Keys.L, true);
			Key(Keys.L, false);
			Assert.Equal(new[] { 1, 1 }, new[] { Count(6, 1), Count(6, 2) });
		}

		[Fact]
		public void ModesIgnoreReleaseOrStackHeldKeys()
		{
			App.Open(".vectors main\nmain: HALT");
			Trig(6, Keys.A, 0);
			Trig(7, Keys.F, 1);
			Trig(8, Keys.C, 2);
			Trig(9, Keys.D, 3);
			Trig(10, Keys.E, 3);
			// Mode 1: F is ignored while A is held.
			Key(Keys.A, true);
			Key(Keys.F, true);
			Key(Keys.F, false);
			Assert.Equal(0, Count(7, 1) + Count(7, 2));
			// Mode 2: C releases A, which stops repeating.
			Key(Keys.C, true);
			Thread.Sleep(30);
			Clear();
			Thread.Sleep(150);
			Assert.Equal(0, Count(6, 4));
			Key(Keys.C, false);
			Key(Keys.A, false);
			// Mode 3: only the latest of D and E repeats.
			Key(Keys.D, true);
			Key(Keys.E, true);
			Clear();
			Thread.Sleep(200);
			Assert.Equal(0, Count(9, 4));
			Assert.True(Count(10, 4) >= 3);
		}
	}
}
