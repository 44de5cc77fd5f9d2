/*
 * Holds the control registry that Linker fills, turns it into a drawable tree when the board
 * starts a run, and renders that tree through a camera that can pan, zoom and rotate. Camera
 * centre, scale and angle are shared by Draw, which applies them, and by GetWorldPoint, which
 * inverts them so mouse input reaches the right control. Init must run before packets arrive, and
 * StartRunControl must run before drawing and touch handling; isStart keeps those paths off until
 * it has.
 */
using System;
using System.Security.Cryptography;
using n_SG;
using n_SG_MyPanel;
using n_SG_MyControl;
using n_SG_MyCamera;
using System.Drawing;
using System.Windows.Forms;
using n_V;
using n_VM;
using Dongzr.MidiLite;
using n_Linker;
using n_SYS;

namespace n_M
{
	public static class M
	{
		public delegate void D_SysTick();
		public delegate void D_SetSizeEvent(int w,int h);
		public delegate void D_AfterDraw();

		public static D_SetSizeEvent SetSizeEvent;
		public static D_AfterDraw AfterDraw;
		public static D_SysTick SysTick;

		public static MyPanel BackPanel;
		private static MyControl v_SelectedObj;
		public static MyControl[] MyControlList;
		public static int ListLength;
		public static bool isStart;
		public static MmTimer SpriteTimer;		//精灵计时，10ms执行一次精灵运动程序
        public static object locker = new object();

		private static MyCamera mCam;
		/// <summary>
		/// Camera state in world units and degrees: world point CamMid is drawn at the view centre,
		/// scaled by CamScale and rotated by CamAngle.
		/// </summary>
		public static float CamMidX,CamMidY,CamScale,CamAngle;
		/// <summary>
		/// Last pointer position in world coordinates, drawn as a circle by Draw.
		/// </summary>
		private static PointF MousePoint;

		private static bool RightMouseDown;
		/// <summary>
		/// Screen position of the last right-button drag step, used for the pan delta.
		/// </summary>
		private static float lastX,lastY;

		public static MyControl SelectedObj
		{
			get
			{
				return v_SelectedObj;
			}
			set
			{
				// Equal values return early, so the list box is not updated again.
				if(v_SelectedObj==value)
				{
					return;
				}
				v_SelectedObj=value;
				if(V.VMBox!=null&&V.VMBox.listBoxCurList!=null)
				{
					if(v_SelectedObj!=null)
					{
						// The list box index is taken to match the control's slot ID; clearing the
						// selection selects index 0.
						V.VMBox.listBoxCurList.SelectedIndex=v_SelectedObj.ID;
					}
					else
					{
						V.VMBox.listBoxCurList.SelectedIndex=0;
					}
				}
			}
		}

		public static int V_CamWidth
		{
			get
			{
				// mCam is set by StartRunControl and is non-null whenever isStart is true.
				return mCam.DL_Width;
			}
		}
		public static int V_CamHeight
		{
			get
			{
				return mCam.DL_Height;
			}
		}

		public static void Init(Object a)
		{
			mCam=null;
			CamMidX=CamMidY=0;
			CamScale=1;
			CamAngle=0;

			RightMouseDown=false;
			lastX=lastY=0;

			MyControl.Init();

			SG.Init();

			// Linker.Init opens IO and hooks up packet parsing; the control list is allocated
			// afterwards by MyControlListInit.
			Linker.Init(a);

			SYS.SetStartY(20);

			VM.Init();
			VM.复位();
            MyControlListInit();

            if (SG.Running)
            {
                SpriteTimer = new MmTimer();
                SpriteTimer.Interval = 10;
            }
           
		}

		private static void MyControlListInit()
		{
			SelectedObj=null;
			// 100 slots; slot 0 stays empty because ID 0 is the protocol header in Linker, and
			// both loops in StartRunControl start at 1.
			MyControlList=new MyControl[100];
			ListLength=0;
			isStart=false;
		}

		public static void StartRunControl()
		{
			//Panel
			BackPanel=new MyPanel(0,0,0,0);
			// A new back panel is built on every call, so a repeated start-run packet rebuilds the
			// tree from the list.
			BackPanel.isBackGroud=true;
			BackPanel.V_StaX=0;
			BackPanel.V_StaY=0;
			SG.SetObject(BackPanel.g);
			MyControl topPanel=null;
			mCam=null;
			// If several control pads or cameras exist, the one in the highest slot is used.
			for (int i = 1; i < MyControlList.Length; i++ )
			{
				/*查找控制面板和摄像机*/
				if(MyControlList[i]==null)
				{
					continue;
				}
				if (MyControlList[i].isControlPad)
                {
                    topPanel=MyControlList[i];
                    topPanel.V_StaX = 0;
                    // The pad sits just above the origin; a pad of height 240 starts at y = -240.
                    topPanel.V_StaY = 0-topPanel.DL_Height;
                }
				if(MyControlList[i] is MyCamera)
				{
					mCam=(MyCamera)MyControlList[i];
				}
			}


			// Without a control pad nothing is laid out and isStart stays false, so Draw and touch
			// input stay off.
			if(topPanel==null)
			{
				return;
			}
			BackPanel.BackColor=topPanel.BackColor;

			// With no camera control, a camera is made to cover the pad and rotate about its
			// centre; a 320x240 pad gives offsets 160 and 120 and StaY -240.
			if(mCam==null)
			{
				//panel为TopPanel
				int mWidth=topPanel.DL_Width;
				int mHeight=topPanel.DL_Height;

				mCam=new MyCamera(Color.OrangeRed,"",30,Color.WhiteSmoke,10,10,10,10);
				
				mCam.DL_RolOffsetX=mWidth/2;
				mCam.DL_RolOffsetY=mHeight/2;
				
				mCam.V_StaX=0;
				mCam.V_StaY=0-mHeight;
				mCam.DL_Width=mWidth;
				mCam.DL_Height=mHeight;

				mCam.RefreshToSys();
			}

			if(SetSizeEvent!=null)
			{
				SetSizeEvent(mCam.DL_Width,mCam.DL_Height);
			}

			// ListLength becomes the highest occupied slot plus one (slots 1, 3 and 7 give 8);
			// hidden modules count here but are not added to the panel.
			ListLength=0;
			for (int i = 1; i < MyControlList.Length; i++ )
			{
				if(MyControlList[i]!=null)
				{
					ListLength=i;
					if(MyControlList[i].isHidenModule)
					{
						continue;//不加入
					}
					if(MyControlList[i]==BackPanel)
					{
						continue;
					}
					BackPanel.Add(1,MyControlList[i]);
				}
			}
			ListLength+=1;
			isStart = true;
        }

        //*************绘制函数，主要执行函数
        public static void Draw(Object g)
        {
                // Rotates and scales about the view centre, then translates so CamMid lands there;
                // with a 320x240 camera and CamMid (0,0) the shift is (160,120).
                if (!isStart)
                {
                    return;
                }

                SG.SetObject(g);
                SG.g.Clear(BackPanel.BackColor);
                SG.g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                SG.g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

                // The integer division happens before conversion to float, so an odd width of 321
                // gives 160.
                float Half_Width = V_CamWidth / 2;
                float Half_Height = V_CamHeight / 2;
                SG.Rotate(Half_Width, Half_Height, CamAngle);
                SG.Scale(Half_Width, Half_Height, CamScale);
                SG.Transfer(-(CamMidX - Half_Width), -(CamMidY - Half_Height));
                BackPanel.Draw();

                if (AfterDraw != null)
                {
                    AfterDraw();
                }
                // Axes through the origin, 1000 units long: dotted toward negative x and positive
                // y, solid toward positive x and negative y.
                SG.MLine.DrawDot(Color.DimGray, 1, 0, 0, -1000, 0);
                SG.MLine.DrawDot(Color.DimGray, 1, 0, 0, 0, 1000);
                SG.MLine.Draw(Color.DimGray, 1, 0, 0, 1000, 0);
                SG.MLine.Draw(Color.DimGray, 1, 0, 0, 0, -1000);
                SG.MCircle.Draw(Color.DimGray, 1, MousePoint.X, MousePoint.Y, 10);
                SG.SetPreObject();
        }

		private static void DrawCoor(MyPanel m)
		{
		}


		public static void TimeTick()
		{
			if(SysTick!=null)
			{
				SysTick();
			}

		}

		public static void SetCamSize(int w,int h)
		{
			// Resizes the camera but keeps its centre; an old centre of 160 and a new width of 400
			// give StaX 160 - 200 = -40.
			int oldMidX=mCam.V_MidX;
			int oldMidY=mCam.V_MidY;
			//panel为TopPanel
			int mWidth=w;
			int mHeight=h;

			mCam.DL_RolOffsetX=mWidth/2;
			mCam.DL_RolOffsetY=mHeight/2;

			
			mCam.DL_Width=mWidth;
			mCam.DL_Height=mHeight;

			mCam.V_StaX=oldMidX-mCam.DL_Width/2;
			mCam.V_StaY=oldMidY-mCam.DL_Height/2;


			mCam.RefreshToSys();
			SYS.Refresh();
		}

        public static void MyOnResume()//加入主要的恢复函数
        {
            Linker.Resume();
        }

		/// <summary>
		/// Inverse of the Draw transform: centre, unscale, rotate by -CamAngle, then add CamMid.
		/// With a 320x240 camera, scale 2, angle 0 and CamMid (0,0), screen point (260,120) maps to
		/// (50,0).
		/// </summary>
		private static PointF GetWorldPoint(float mouseX,float mouseY)
		{
			mouseX-=V_CamWidth/2;
			mouseY-=V_CamHeight/2;

			mouseX/=CamScale;
			mouseY/=CamScale;

			double RoAngle=Math.Cos((-CamAngle)/180.0*Math.PI);
			double RsAngle=Math.Sin((-CamAngle)/180.0*Math.PI);
			//旋轉計算
			double tX;
			double tY;
			tX=mouseX*RoAngle-mouseY*RsAngle;
			tY=mouseX*RsAngle+mouseY*RoAngle;

			return new PointF((float)(CamMidX+tX),(float)(CamMidY+tY));
		}

		public static void TouchDown(int x,int y)
		{
			if(!isStart)
			{
				return;
			}

			MousePoint=GetWorldPoint(x,y);

			BackPanel.TouchDown((int)MousePoint.X,(int)MousePoint.Y);

		}
		public static void TouchUp(int x,int y)
		{
			if(!isStart)
			{
				return;
			}
			MousePoint=GetWorldPoint(x,y);

			BackPanel.TouchUp((int)MousePoint.X,(int)MousePoint.Y);
		}

		public static void TouchMove(int x,int y)
		{
			if(!isStart)
			{
				return;
			}

			// A right-button drag pans: the screen delta is divided by the scale, rotated into
			// world axes and negated so the content follows the pointer; 20 px right at scale 2
			// moves CamMidX by -10.
			if(RightMouseDown)
			{
				float dmx,dmy;
				dmx=-(x-lastX)/CamScale;
				dmy=-(y-lastY)/CamScale;

				double RoAngle=Math.Cos((-CamAngle)/180.0*Math.PI);
				double RsAngle=Math.Sin((-CamAngle)/180.0*Math.PI);
				//旋轉計算
				double tX;
				double tY;
				tX=dmx*RoAngle-dmy*RsAngle;
				tY=dmx*RsAngle+dmy*RoAngle;

				CamMidX+=(float)tX;
				CamMidY+=(float)tY;

				lastX=x;
				lastY=y;
				MousePoint=GetWorldPoint(x,y);
			}
			else
			{
			MousePoint=GetWorldPoint(x,y);
			BackPanel.TouchMove((int)MousePoint.X,(int)MousePoint.Y);
			}
		}

		public static void RightTouchDown(int x,int y)
		{
			RightMouseDown=true;
			lastX=x;
			lastY=y;
		}
		public static void RightTouchUp(int x,int y)
		{
			RightMouseDown=false;
		}

		public static void MouseWheel(int eX,int eY,int d)
		{
			if(!isStart)
			{
				return;
			}

			// With the right button held, each wheel event rotates by 5 degrees; otherwise it
			// zooms by a factor of 1.5.
			if(RightMouseDown)
			{
				if(d>0)
				{
					CamAngle+=5;
				}
				else
				{
					CamAngle-=5;
				}
			}
			else
			{
				PointF p1=GetWorldPoint(eX,eY);
				if(d>0)
				{
					CamScale*=1.5f;
				}
				else
				{
					CamScale/=1.5f;
				}
				// Shifting the centre by the difference keeps the world point under the cursor
				// fixed during the zoom.
				PointF p2=GetWorldPoint(eX,eY);
				CamMidX+=p1.X-p2.X;
				CamMidY+=p1.Y-p2.Y;

			}
		}

		public static void Close()
		{
			Linker.Close();
		}
	}
}
