/*
 * Holds child controls in a list kept sorted by layer and passes drawing and pointer input to
 * them. Draw fills the background unless isBackGroud is set, then draws the children from the
 * lowest layer up. TouchDown offers a press from the top down, and the panel takes it only if no
 * child does. Coordinates are shifted by V_StaX and V_StaY on the way to the children.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using n_SG_MyControl;
using n_SG;

namespace n_SG_MyPanel
{
	/// <summary>
	/// Container: its children's positions are relative to its corner, and they are drawn by
	/// layer, a higher layer above, equal layers in the order they were added.
	/// </summary>
	public class MyPanel : MyControl
	{
		const int v_MouseX = 0x20;
		const int v_MouseY = 0x21;
		public delegate void d_TouchDown(object sender, int x, int y);
		public d_TouchDown TouchDownEvent;
		public delegate void d_TouchUp(object sender, int x, int y);
		public d_TouchUp TouchUpEvent;
		public delegate void d_TouchMove(object sender, int x, int y);
		public d_TouchMove TouchMoveEvent;
		public Graphics g;
		public bool isBackGroud;

		List<MyControl> ChildList;
		List<int> LayerList;
		int MouseX, MouseY;

		public MyPanel(int x, int y, int w, int h)
			: base(x, y, w, h)
		{
			g = SG.g;
			isBackGroud = false;
			ChildList = new List<MyControl>();
			LayerList = new List<int>();
		}

		public void Add(int layer, MyControl c)
		{
			int i = 0;
			// The loop moves past every entry whose layer is at most the new one, so the new
			// control goes after its equals. For example, layers [0, 2, 2, 5] with layer 2 give
			// index 3.
			while (i < LayerList.Count && LayerList[i] <= layer)
				i++;
			ChildList.Insert(i, c);
			LayerList.Insert(i, layer);
			c.owner = this;
		}

		public void SetMouseLocation(int x, int y)
		{
			MouseX = x;
			MouseY = y;
		}

		public override void Draw()
		{
			if (!isBackGroud)
				SG.MRectangle.Fill(BackColor, GetAbsoluteStaX(), GetAbsoluteStaY(), DL_Width, DL_Height);
			foreach (MyControl c in ChildList)
				c.Draw();
		}

		/// <summary>
		/// x and y are in the owner's frame; the children get them in this panel's frame.
		/// </summary>
		public override bool TouchDown(int x, int y)
		{
			isTouchDown = false;
			// The last child in the list is drawn on top, so it gets the press first.
			for (int i = ChildList.Count - 1; i >= 0; i--)
			{
				if (ChildList[i].TouchDown(x - V_StaX, y - V_StaY))
					return true;
			}
			if (Contain(x, y))
			{
				isTouchDown = true;
				if (TouchDownEvent != null)
					TouchDownEvent(this, x, y);
			}
			return isTouchDown;
		}

		public override void TouchUp(int x, int y)
		{
			// Every child gets the release, not only the one that was pressed, so each can clear
			// its own held state.
			foreach (MyControl c in ChildList)
				c.TouchUp(x - V_StaX, y - V_StaY);
			if (isTouchDown)
			{
				isTouchDown = false;
				if (TouchUpEvent != null)
					TouchUpEvent(this, x, y);
			}
		}

		public override bool TouchMove(int x, int y)
		{
			bool r = false;
			foreach (MyControl c in ChildList)
				r |= c.TouchMove(x - V_StaX, y - V_StaY);
			if (isTouchDown && TouchMoveEvent != null)
				TouchMoveEvent(this, x, y);
			return r || isTouchDown;
		}

		public override void Decode(int Command, byte[] Buffer)
		{
			V_Decode(Command, Buffer);
		}

		protected override int ExRead(int Addr)
		{
			switch (Addr)
			{
				case v_MouseX:
					return MouseX;
				case v_MouseY:
					// MouseY is returned negated when Y_Default is false, which flips the
					// direction of the y axis.
					return Y_Default ? MouseY : -MouseY;
				default:
					VCodeReadError(Addr);
					return 0;
			}
		}
	}
}
