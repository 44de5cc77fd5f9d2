/*
 * Implements a sprite that draws one of up to 50 loaded bitmaps, scaled, rotated and faded, shows
 * an optional speech bubble, moves by command or timer speed, and detects collisions. Each move
 * follows one pattern: RefreshSafeLocation snapshots the placement, the position changes, then
 * Refresh rebuilds the rotated hit quadrilateral and runs HitDetect. HitDetect raises event flags
 * through Linker and keeps or undoes the move depending on Bounce. Sprites read each other's
 * corner fields and hit path directly, so these must be current before detection. Draw, the timer
 * step and detection share the SYS.V.InnerChanging lock.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using n_Common;
using n_CommonData;
using n_SG;
using n_SG_MyControl;
using n_SYS;
using n_Linker;
using n_M;
using n_ValueSet;
namespace n_SG_MySprite
{
	public class MySprite : MyControl
	{
		public delegate void d_TouchDown(object sender);
		public d_TouchDown TouchDownEvent;
		public delegate void d_TouchUp(object sender);
		public d_TouchUp TouchUpEvent;
		public int TargetID;
		public string Text;
		public int FontSize;
		public Bitmap[] BackBitmapList;
		public int ImageNumber;

		private string	v_ExtendValue;
		/// <summary>
		/// Set when the most recently handled file could not be resolved. Draw then marks the
		/// sprite's box with a red crossed rectangle.
		/// </summary>
		private bool FileError;

		public int Scale;	//缩放 %100
		public int Angle;	//相对X轴方向角度 逆时针为正
		public int XScale;	//X方向长度 %100
		public int YScale;	//Y方向长度 %100
		public int Opacity;

		//公共虚变量
		public int ImageIndex;	//当前要显示图片 1-32
		public bool Alive;	//0灭 1活
		public int HitID;	//撞到的对象的ID
		public int DL_EageHitType;	//墙碰对象类型
		public bool Hited;	//是否碰及对象
		int Bounce;	//是否允许碰撞反弹 0允许 -1不允许
		public int XSpeed;	//X向速度	%
		public int YSpeed;	//Y向速度	%
		int FowardAngle;	//运动方向与Angle的夹角

		/// <summary>
		/// Safe-location snapshot: the placement as of the last RefreshSafeLocation. Refresh
		/// compares against it to see whether anything changed, and UndoSafeLocation restores it.
		/// </summary>
		int u_MidX;
		int u_MidY;
		int u_Width;
		int u_Height;
		int u_Scale;
		int u_Angle;
		int u_XScale;
		int u_YScale;

		bool isHited;
		/// <summary>
		/// Polygon over the four corners below. This sprite and other sprites use it for point
		/// containment.
		/// </summary>
		public GraphicsPath myGraphicsPath;
		/// <summary>
		/// Corners of the rotated hit box in absolute coordinates, numbered in order around the
		/// image and rebuilt by RefreshHitPoint. Other sprites read them in their own HitDetect.
		/// </summary>
		int x0;
		int y0;
		int x1;
		int y1;
		int x2;
		int y2;
		int x3;
		int y3;

		/// <summary>
		/// Direction of the last move relative to the safe location. Refresh sets these flags and
		/// HitDetect uses them to pick which side flags to raise.
		/// </summary>
		bool RunDown;
		bool RunUp;
		bool RunLeft;
		bool RunRight;
				
		const int CMD_AddBitmap = 32;
		const int CMD_Run = 48;
		const int CMD_Undo = 49;
		const int CMD_StopSay = 50;
		const int CMD_thread = 51;
		public const int CMD_SetID = 52;

		//公共虚变量
		const int v_Scale = 64;
		const int v_Angle = 65;
		const int v_XScale = 66;
		const int v_YScale = 67;
		const int v_Opacity = 68;
		const int v_ImageIndex = 69;
		const int v_Alive = 70;
		const int v_OS_RolX = 71;
		const int v_OS_RolY = 72;
		const int v_HitID = 80;
		const int v_EageHitType = 81;
		const int v_Hited = 82;
		const int v_Bounce = 83;
		const int v_XSpeed = 84;
		const int v_YSpeed = 85;
		const int v_FowardAngle = 86;

		public string ExtendValue
		{
			get { return v_ExtendValue; }
			set
			{
				// Only a changed string loads files. Each file named in ValueSet.FileList is
				// appended at ImageNumber, and loading stops once all 50 slots are filled.
				if (v_ExtendValue != value)
				{
					v_ExtendValue = value;
					ValueSet.SetValue(v_ExtendValue);
					for (int i = 0; i < ValueSet.FileList.Length; i++)
					{
						if (ImageNumber >= BackBitmapList.Length)
							break;
						// FileError is reset for each file, so after the loop it reflects only the
						// last file handled.
						FileError = false;
						string FullPath = CommonData.GetFullPath(ValueSet.FileList[i]);
						if (FullPath != null)
						{
							// The image is copied into a new Bitmap so the loaded Image can be
							// disposed right away.
							Image simg = Image.FromFile(FullPath);
							BackBitmapList[ImageNumber] = new Bitmap(simg);
							simg.Dispose();
						}
						else
						{
							// A missing file still uses up a slot, so slot numbers keep following
							// the order of the file names.
							BackBitmapList[ImageNumber] = null;
							FileError = true;
						}
						ImageNumber += 1;
					}
				}
			}
		}


		/// <summary>
		/// 构造
		/// </summary>
		public MySprite(int x, int y, int w, int h)
			: base(x, y, w, h)
		{
			// 50 image slots. ImageNumber starts at 1, so slot 0 stays empty unless set elsewhere.
			BackBitmapList = new Bitmap[50];
			ImageNumber = 1;
			FontSize = 12;
			Text = null;
			BackColor = Color.Black;
			ForeColor = Color.White;
			XScale = 100;
			YScale = 100;
			Scale = 100;
			Angle = 0;
			FileError = false;
			isHited = false;
			ImageIndex = 1;
			Opacity = 100;
			Alive = true;
			DL_EageHitType = 0;
			Bounce = -1;
			XSpeed = 0;
			YSpeed = 0;
			FowardAngle = 0;
			RunUp = false;
			RunDown = false;
			RunLeft = false;
			RunRight = false;
			myGraphicsPath = new GraphicsPath();

			// RefreshBaseData runs on Linker.StartRun to build the hit box and snapshot. DrawMes
			// runs after M's drawing pass. The timer tick is only hooked here when SG.Running is
			// true at construction.
			Linker.StartRun += new Linker.D_StartRun(RefreshBaseData);
			M.AfterDraw += new M.D_AfterDraw(DrawMes);

			//向SysTimer引用事件
			if (SG.Running)
				M.SpriteTimer.Tick += new EventHandler(SysTimerTick);
		}

		private void RefreshBaseData()
		{
			RefreshHitPoint();
			RefreshSafeLocation();
		}

		/// <summary>
		/// 画图
		/// </summary>
		public override void Draw()
		{
			//模块是否灭了
			if (!Alive)
				return;

			bool hadLocked = false;
			try
			{
				// The lock is released in finally only if it was actually acquired, as recorded in
				// hadLocked.
				Monitor.Enter(SYS.V.InnerChanging, ref hadLocked);

				int SStaX = GetAbsoluteRolX();
				int SStaY = GetAbsoluteRolY();
				if (ImageIndex >= 0 && ImageIndex < BackBitmapList.Length && BackBitmapList[ImageIndex] != null)
				{
					// Scale, XScale and YScale are percentages applied in integer steps. For
					// DL_Width 40, Scale 150 and XScale 50: 40*150/100 = 60, then 60*50/100 = 30.
					int Width = DL_Width * Scale / 100 * XScale / 100;
					int Height = DL_Height * Scale / 100 * YScale / 100;

					// Subtracting the scaled rol offset keeps the rol point fixed under scaling.
					// SG.Rotate turns around that same point by the negated difference of Angle
					// and FowardAngle.
					int aDraw_StaX = SStaX - DL_RolOffsetX * Scale / 100 * XScale / 100;
					int aDraw_StaY = SStaY - DL_RolOffsetY * Scale / 100 * YScale / 100;

					GraphicsState bookState = SG.g.Save();	//保存图形状态
					SG.Rotate(SStaX, SStaY, 0 - (Angle - FowardAngle));	//对图形作旋转变换  
					SG.MBitmap.Draw(BackBitmapList[ImageIndex],
						aDraw_StaX,
						aDraw_StaY,
						Width,
						Height,
						Opacity);
					SG.g.Restore(bookState);	//画图完毕还原图形状态

					// DebugMode outlines the stored hit corners rather than a box computed here.
					if (DebugMode)
					{
						SG.MLine.Draw(Color.Red, 1f, x0, y0, x1, y1);
						SG.MLine.Draw(Color.Red, 1f, x1, y1, x2, y2);
						SG.MLine.Draw(Color.Red, 1f, x2, y2, x3, y3);
						SG.MLine.Draw(Color.Red, 1f, x3, y3, x0, y0);
					}
				}

				//文件不存在画出矩形框
				if (FileError)
				{
					SG.MRectangle.Draw(Color.Red, 1, GetAbsoluteStaX(), GetAbsoluteStaY(), DL_Width, DL_Height);
					SG.MLine.Draw(Color.Red, 1, GetAbsoluteStaX(), GetAbsoluteStaY(), GetAbsoluteStaX() + DL_Width, GetAbsoluteStaY() + DL_Height);
					SG.MLine.Draw(Color.Red, 1, GetAbsoluteStaX(), GetAbsoluteStaY() + DL_Height, GetAbsoluteStaX() + DL_Width, GetAbsoluteStaY());
				}

			}
			finally
			{
				if (hadLocked)
					Monitor.Exit(SYS.V.InnerChanging);
			}
		}


		/// <summary>
		/// 画墙碰矩形
		/// </summary>
		public void DrawEage()
		{
			// Draws only in edit mode (SG.Running false) and only when the current ImageIndex has
			// no bitmap, as a red box of the unscaled size.
			int sStaX = GetAbsoluteStaX();
			int sStaY = GetAbsoluteStaY();
			int SWidth;
			int SHeight;

			int SDL_RolOffsetX;
			int SDL_RolOffsetY;
			//判断上是不是背景图
			if (ImageIndex >= 0 && ImageIndex < BackBitmapList.Length && BackBitmapList[ImageIndex] != null)
			{
				SWidth = DL_Width * Scale / 100 * XScale / 100;
				SHeight = DL_Height * Scale / 100 * YScale / 100;

				SDL_RolOffsetX = DL_RolOffsetX * Scale / 100 * XScale / 100;
				SDL_RolOffsetY = DL_RolOffsetY * Scale / 100 * YScale / 100;

				if (SG.Running)
					return;
			}
			else
			{
				if (!SG.Running)
					SG.MRectangle.Draw(Color.Red, 1, sStaX, sStaY, DL_Width, DL_Height);
			}

		}

		/// <summary>
		/// 画附加信息
		/// </summary>
		public void DrawMes()
		{
			// An empty or null Text hides the bubble; CMD_StopSay sets Text to empty.
			if (Text == "" || Text == null)
				return;

			int StaX = GetAbsoluteMidX();
			int StaY = GetAbsoluteMidY();

			int wC;
			int hC;
			SG.MString.MeasureSize(Text, FontSize, 200, out wC, out hC);
			// The ellipse is sized to hold the text box plus a margin. For wC 110 and hC 40, wP =
			// 110*1414/1100 + 10 = 151 and hP = 40*1414/800 + 10 = 80.
			int wP = wC * 1414 / 1100 + 10;
			int hP = hC * 1414 / 800 + 10;

			int Width = DL_Width * Scale / 100 * XScale / 100;
			int Height = DL_Height * Scale / 100 * YScale / 100;

			// The bubble sits beside the sprite, toward the middle of the view. A center left of
			// half the camera width puts it on the right. Otherwise it shifts left by half the
			// scaled width plus the bubble width. The same rule applies vertically.
			if (StaX < M.V_CamWidth / 2)
			{
				StaX += Width / 2;
			}
			else
			{
				StaX -= Width / 2 + wP;
			}
			if (StaY < M.V_CamHeight / 2)
			{
				StaY += Height / 2;
			}
			else
			{
				StaY -= Height / 2 + hP;
			}

			SG.MEllipse.Fill(Color.WhiteSmoke, StaX, StaY, wP, hP);
			SG.MEllipse.Draw(Color.Gray, 1, StaX, StaY, wP, hP);
			// The text box is centered inside the ellipse.
			SG.MString.DrawAtRectangle(Text, Color.Black, FontSize,
								StaX + (wP - wC) / 2,
								StaY + (hP - hC) / 2,
								wC,
								hC);
		}

		/// <summary>
		/// 触笔按下
		/// </summary>
		/// <param name="x">触笔X轴水平位置 0为左端 往右增大</param>
		/// <param name="y">触笔Y轴垂直位置 0为上端 往下增大</param>
		/// <returns>是否触及本模块</returns>
		public override bool TouchDown(int x, int y)
		{
			//模块是否灭了
			if (!this.Alive)
				return false;

			// isTouchDown remembers whether the press landed here, so TouchUp raises TouchUpEvent
			// only for a press that started on this sprite.
			if (Contain(x, y))
			{
				isTouchDown = true;
				if (TouchDownEvent != null)
					TouchDownEvent(this);
			}
			else
			{
				isTouchDown = false;
			}

			return isTouchDown;
		}

		/// <summary>
		/// 触笔抬起
		/// </summary>
		/// <param name="x">触笔X轴水平位置 0为左端 往右增大</param>
		/// <param name="y">触笔Y轴垂直位置 0为上端 往下增大</param>
		public override void TouchUp(int x, int y)
		{
			//模块是否灭了
			if (!this.Alive)
				return;

			if (isTouchDown)
			{
				if (TouchUpEvent != null)
					TouchUpEvent(this);
				isTouchDown = false;
			}
		}

		/// <summary>
		/// 触笔移动
		/// </summary>
		/// <param name="x">触笔X轴水平位置 0为左端 往右增大</param>
		/// <param name="y">触笔Y轴垂直位置 0为上端 往下增大</param>
		/// <returns>是否触及本模块</returns>
		public override bool TouchMove(int x, int y)
		{
			//模块是否灭了
			if (!this.Alive)
				return false;

			return false;
		}

		/// <summary>
		/// 指令译码
		/// </summary>
		public override void Decode(int Command, byte[] Buffer)
		{
			// SetText, SetFont and CMD_AddBitmap carry a GBK string. They set the bubble text, the
			// font size, or append image files.
			if (Command == SetText || Command == SetFont || Command == CMD_AddBitmap)
			{
				string aStr = MyControl.DecodeGBK(Buffer);
				n_Common.Common.Font aFont;
				if (Command == SetText)
				{
					Text = aStr;
				}
				else if (Command == SetFont)
				{
					aFont = Common.GetFontFromString(aStr);
					FontSize = (int)aFont.Size;
				}
				else if (Command == CMD_AddBitmap)
				{
					ExtendValue = aStr;
				}
			}
			else if (Command == CMD_StopSay)
			{
				Text = "";
			}
			else if (Command == CMD_thread)
			{
				return;
			}
			else if (Command == CMD_Run)
			{
				// Moves the sprite dL pixels along Angle, with dL read by SwitchData at offset 4.
				// Y is negated, so positive angles move up on screen: for dL 10 and Angle 90 the
				// step is about (0, -10).
				int dL = SwitchData(Buffer, 4);
				float aXRun = (float)(dL * Math.Cos(Math.PI * Angle / 180d));
				float aYRun = (float)(0 - dL * Math.Sin(Math.PI * Angle / 180d));
				// The snapshot is taken before the move, so Refresh can compare against it and
				// HitDetect can undo back to it.
				RefreshSafeLocation();
				t_DL_StaX += aXRun;
				t_DL_StaY += aYRun;
				Refresh();
			}
			else if (Command == CMD_Undo)
			{
				// Restores the placement saved by the last RefreshSafeLocation.
				UndoSafeLocation();
			}
			else if (Command == CMD_SetID)
			{
				TargetID = SwitchData(Buffer, 4);
			}
			else if ((Command & 0x80) == 0)
			{
				RefreshSafeLocation();
				V_Decode(Command, Buffer);
				Refresh();
			}
			else
				V_Decode(Command, Buffer);
		}

		/// <summary>
		/// 读公共虚变量
		/// </summary>
		protected override int ExRead(int Addr)
		{
			// Maps addresses 64 to 72 and 80 to 86 to the sprite's fields, returning bools through
			// GetInt. Any other address is reported with VCodeReadError and reads as 0.
			switch (Addr)
			{
				case v_Scale:
					return Scale;
				case v_Angle:
					return Angle;
				case v_XScale:
					return XScale;
				case v_YScale:
					return YScale;
				case v_Opacity:
					return Opacity;
				case v_ImageIndex:
					return ImageIndex;
				case v_Alive:
					return GetInt(Alive);
				case v_OS_RolX:
					return DL_RolOffsetX;
				case v_OS_RolY:
					return DL_RolOffsetY;
				case v_HitID:
					return HitID;
				case v_EageHitType:
					return DL_EageHitType;
				case v_Hited:
					return GetInt(Hited);
				case v_Bounce:
					return Bounce;
				case v_XSpeed:
					return XSpeed;
				case v_YSpeed:
					return YSpeed;
				case v_FowardAngle:
					return FowardAngle;
				default:
					VCodeReadError(Addr);
					return 0;
			}
		}

		/// <summary>
		/// 写公共虚变量
		/// </summary>
		protected override void ExWrite(int Addr, int Data)
		{
			// Values are stored as given, with no range check and no Refresh here. Unknown
			// addresses go to VCodeWriteError.
			switch (Addr)
			{
				case v_Scale:
					Scale = Data;
					break;
				case v_Angle:
					Angle = Data;
					break;
				case v_XScale:
					XScale = Data;
					break;
				case v_YScale:
					YScale = Data;
					break;
				case v_Opacity:
					Opacity = Data;
					break;
				case v_ImageIndex:
					ImageIndex = Data;
					break;
				case v_Alive:
					Alive = GetBool(Data);
					break;
				case v_OS_RolX:
					DL_RolOffsetX = Data;
					break;
				case v_OS_RolY:
					DL_RolOffsetY = Data;
					break;
				case v_HitID:
					HitID = Data;
					break;
				case v_EageHitType:
					DL_EageHitType = Data;
					break;
				case v_Hited:
					Hited = GetBool(Data);
					break;
				case v_Bounce:
					Bounce = Data;
					break;
				case v_XSpeed:
					XSpeed = Data;
					break;
				case v_YSpeed:
					YSpeed = Data;
					break;
				case v_FowardAngle:
					FowardAngle = Data;
					break;
				default:
					VCodeWriteError(Addr);
					break;
			}
		}

		/// <summary>
		/// 刷新
		/// </summary>
		void SysTimerTick(object sender, EventArgs e)
		{
			//模块是否灭了
			if (!Alive)
				return;
			if (XSpeed == 0 && YSpeed == 0)
				return;
			// The tick comes on the timer's thread, so the step holds the lock that Draw holds.
			// A speed of 100 moves one pixel a tick, and Y moves the way RolY is written.
			lock (SYS.V.InnerChanging)
			{
				RefreshSafeLocation();
				// For example, XSpeed 250 adds 2.5 to the float position each tick.
				t_DL_StaX += XSpeed / 100f;
				t_DL_StaY += (Y_Default ? YSpeed : -YSpeed) / 100f;
				Refresh();
			}
			// Requests a repaint after every tick that moves the sprite.
			SYS.V.ReDraw = true;
		}

		/// <summary>
		/// 刷新
		/// </summary>
		void Refresh()
		{
			//如果处在起始状态则不与碰撞对象比较
			if (!M.isStart)
				return;

			//如果属性被修改刷新碰撞矩形
			if (V_MidX != u_MidX || V_MidY != u_MidY ||
				Scale != u_Scale || Angle != u_Angle || XScale != u_XScale || YScale != u_YScale)
			{
				//更新运动方向
				RunUp = false;
				// Each flag needs a strict change of the midpoint. A pure rotation or scale change
				// leaves all four false, so HitDetect raises no side flags for it.
				if (V_MidY < u_MidY)
					RunUp = true;

				RunDown = false;
				if (V_MidY > u_MidY)
					RunDown = true;

				RunLeft = false;
				if (V_MidX < u_MidX)
					RunLeft = true;

				RunRight = false;
				if (V_MidX > u_MidX)
					RunRight = true;
				bool hadLocked = false;
				try
				{
					// Monitor is reentrant, so this also works when SysTimerTick already holds the
					// lock.
					Monitor.Enter(SYS.V.InnerChanging, ref hadLocked);
					RefreshHitPoint();
					HitDetect();
				}
				finally
				{
					if (hadLocked)
						Monitor.Exit(SYS.V.InnerChanging);
				}
			}
		}

		/// <summary>
		/// 刷新碰撞矩形
		/// </summary>
		void RefreshHitPoint()
		{
			//注意Y的实际上增大方向与指标指向不同
			double cos = Math.Cos(Math.PI * Angle / 180d);
			// Sine is negated because screen Y grows downward while Angle is counterclockwise. For
			// Angle 90, cos is about 0 and sin is -1, so a corner 10 right of the rol point maps
			// to 10 above it.
			double sin = 0 - Math.Sin(Math.PI * Angle / 180d);
			int SStaX = GetAbsoluteRolX();
			int SStaY = GetAbsoluteRolY();

			int Width = DL_Width * Scale / 100 * XScale / 100;
			int Height = DL_Height * Scale / 100 * YScale / 100;

			int SRolX = SStaX - DL_RolOffsetX * Scale / 100 * XScale / 100;
			int SRolY = SStaY - DL_RolOffsetY * Scale / 100 * YScale / 100;
				
			// Corner offsets are relative to the rol point, going clockwise from the top-left of
			// the scaled image; the rotated results are truncated to int.
			int xx0 = SRolX - SStaX;
			int yy0 = SRolY - SStaY;
			int xx1 = SRolX + Width - SStaX;
			int yy1 = SRolY - SStaY;
			int xx2 = SRolX + Width - SStaX;
			int yy2 = SRolY + Height - SStaY;
			int xx3 = SRolX - SStaX;
			int yy3 = SRolY + Height - SStaY;
			x0 = SStaX + (int)(xx0 * cos - yy0 * sin);
			y0 = SStaY + (int)(yy0 * cos + xx0 * sin);
			x1 = SStaX + (int)(xx1 * cos - yy1 * sin);
			y1 = SStaY + (int)(yy1 * cos + xx1 * sin);
			x2 = SStaX + (int)(xx2 * cos - yy2 * sin);
			y2 = SStaY + (int)(yy2 * cos + xx2 * sin);
			x3 = SStaX + (int)(xx3 * cos - yy3 * sin);
			y3 = SStaY + (int)(yy3 * cos + xx3 * sin);
			// The shared path is reset and refilled, so other sprites' IsVisible calls see the new
			// quadrilateral.
			myGraphicsPath.Reset();

			Point[] PointList = new Point[]
                    {
                        new Point(x0, y0),
                        new Point(x1, y1),
                        new Point(x2, y2),
                        new Point(x3, y3)
                    };

			myGraphicsPath.AddPolygon(PointList);
		}

		/// <summary>
		/// 碰撞检测
		/// </summary>
		void HitDetect()
		{
			//标志是否碰到
			isHited = false;
			// Hited is cleared first, so a dead sprite reports no hit.
			Hited = isHited;

			//模块是否灭了
			if (!Alive)
				return;

			//从MControlList获得碰撞模块列表
			MyControl[] MControlList = M.MyControlList;
			int MsLength = M.ListLength;

			MySprite Other;

			//B碰A的结果
			HitID = 0;
			// Index 0 is skipped. The list index doubles as the ID used for events, and only the
			// first overlapping live sprite is recorded.
			for (int i = 1; i < MsLength; i++)
			{
				if (MControlList[i] == null)
					continue;

				if (!(MControlList[i] is MySprite) || MControlList[i] == this)
					continue;

				Other = (MySprite)MControlList[i];

				//模块是否灭了
				if (!Other.Alive)
					continue;

				// Overlap here means a corner of either quadrilateral lies inside the other's
				// path.
				if (
					//A的碰撞矩阵一个顶点在B内
					Other.myGraphicsPath.IsVisible(x0, y0) ||
					Other.myGraphicsPath.IsVisible(x1, y1) ||
					Other.myGraphicsPath.IsVisible(x2, y2) ||
					Other.myGraphicsPath.IsVisible(x3, y3) ||

					//B的碰撞矩阵一个顶点在A内
					myGraphicsPath.IsVisible(Other.x0, Other.y0) ||
					myGraphicsPath.IsVisible(Other.x1, Other.y1) ||
					myGraphicsPath.IsVisible(Other.x2, Other.y2) ||
					myGraphicsPath.IsVisible(Other.x3, Other.y3)
				)
				{
					isHited = true;
					HitID = i;
					break;
				}
			}

			// A background-image hit counts as a hit but does not set HitID.
			isHited |= BackImageHitDetect();

			//主动碰撞对象的碰撞信号码为被动碰撞对象的ID
			if (isHited)
			{
				// Side flags 8, 16, 32 and 64 go out for each direction moved, each zeroing the
				// speed on that axis. Flag 1 follows for any hit.
				if (RunUp)
				{
					Linker.SendEventFlag(ID, 8);
					YSpeed = 0;
				}
				if (RunDown)
				{
					Linker.SendEventFlag(ID, 16);
					YSpeed = 0;
				}
				if (RunLeft)
				{
					Linker.SendEventFlag(ID, 32);
					XSpeed = 0;
				}
				if (RunRight)
				{
					Linker.SendEventFlag(ID, 64);
					XSpeed = 0;
				}
				Linker.SendEventFlag(ID, 1);

				// The sprite that was hit is given this sprite's ID and also receives flag 1.
				if (HitID > 0)
				{
					Other = (MySprite)M.MyControlList[HitID];
					Other.HitID = ID;
					Linker.SendEventFlag(HitID, 1);
				}
			}

			//墙碰
			int fEageLeft = (int)(M.CamMidX - M.V_CamWidth / 2);
			int fEageRight = (int)(M.CamMidX + M.V_CamWidth / 2);
			int fEageTop = (int)(M.CamMidY - M.V_CamHeight / 2);
			int fEageBottom = (int)(M.CamMidY + M.V_CamHeight / 2);

			bool p0IsHit = !(x0 >= fEageLeft && x0 <= fEageRight &&
				y0 >= fEageTop && y0 <= fEageBottom);
			bool p1IsHit = !(x1 >= fEageLeft && x1 <= fEageRight &&
				y1 >= fEageTop && y1 <= fEageBottom);
			bool p2IsHit = !(x2 >= fEageLeft && x2 <= fEageRight &&
				y2 >= fEageTop && y2 <= fEageBottom);
			bool p3IsHit = !(x3 >= fEageLeft && x3 <= fEageRight &&
				y3 >= fEageTop && y3 <= fEageBottom);
			if (p0IsHit || p1IsHit || p2IsHit || p3IsHit)
			{
				HitID = 0;
				Linker.SendEventFlag(ID, 2);
				isHited = true;
			}

			if (p0IsHit && p1IsHit && p2IsHit && p3IsHit)
			{
				HitID = 0;
				Linker.SendEventFlag(ID, 4);
				isHited = true;
			}

			//没碰到更新位置
			if (!isHited)
			{
				RefreshSafeLocation();
			}
			//碰到了
			else
			{
				//没设属性反弹为-1，恢复刷新数据
				if (Bounce < 0)
				{
					RefreshSafeLocation();
				}
				else if (Bounce == 0)
				{
					UndoSafeLocation();
				}
			}

			Hited = isHited;
		}

		/// <summary>
		///	背景图象碰撞检测
		/// </summary>
		bool BackImageHitDetect()
		{
			//是否碰到
			bool hit;

			//模块是否灭了
			if (!Alive)
				return false;

			if (Linker.tMyImagePanel == null)
				return false;

			//额外计算8点碰撞
			hit = Linker.tMyImagePanel.isHited(x0, y0);
			hit |= Linker.tMyImagePanel.isHited(x1, y1);
			hit |= Linker.tMyImagePanel.isHited(x2, y2);
			hit |= Linker.tMyImagePanel.isHited(x3, y3);
			hit |= Linker.tMyImagePanel.isHited((x0 + x1) / 2, (y0 + y1) / 2);
			hit |= Linker.tMyImagePanel.isHited((x1 + x2) / 2, (y1 + y2) / 2);
			hit |= Linker.tMyImagePanel.isHited((x2 + x3) / 2, (y2 + y3) / 2);
			hit |= Linker.tMyImagePanel.isHited((x3 + x0) / 2, (y3 + y0) / 2);

			return hit;
		}

		/// <summary>
		/// 刷新安全位置
		/// </summary>
		void RefreshSafeLocation()
		{
			// Width and height are saved too, so an undo also restores size.
			u_MidX = V_MidX;
			u_MidY = V_MidY;
			u_Width = DL_Width;
			u_Height = DL_Height;
			u_Scale = Scale;
			u_Angle = Angle;
			u_XScale = XScale;
			u_YScale = YScale;
		}

		/// <summary>
		/// 撤消
		/// </summary>
		void UndoSafeLocation()
		{
			V_MidX = u_MidX;
			V_MidY = u_MidY;
			DL_Width = u_Width;
			DL_Height = u_Height;
			Scale = u_Scale;
			Angle = u_Angle;
			XScale = u_XScale;
			YScale = u_YScale;

			// The hit path is rebuilt so other sprites test against the restored placement.
			RefreshHitPoint();
		}
	}
}
