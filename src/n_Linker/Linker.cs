/*
 * Parses the byte stream from the control board into packets, builds controls in M.MyControlList
 * from creation packets, hands other packets to each control's Decode, and sends touch and value
 * events back through IO. Init must run first: it allocates the receive and send buffers and
 * registers DealData as the SYS.DealMessage handler, so bytes passed to that handler are assembled
 * one at a time. A packet with control ID 0 drives the session (probe, create, start run, base
 * path), and any other ID addresses a control. Handlers attached to created controls call
 * SendEventFlag, which shares one send buffer with SendStartCommand.
 */
using System;
using n_SG;
using n_SG_MyButton;
using n_SG_MyLabel;
using n_SG_MyNumberBox;
using n_SG_MyPanel;
using n_SG_MyTrackBar;
using n_SG_MyCheckBox;
using n_SG_MyImagePanel;
using n_SG_MyControl;
using n_SG_MyWaveBox;
using n_SG_MyBitmapBox;
using n_SG_MyMIDI;
using n_SG_MyKeyBoard;
using n_SG_MySound;
using n_SG_MySerialPort;
using n_SG_MyClock;
using n_SG_MyKeyTrig;
using n_SG_MySprite;
using n_SG_MyCamera;
using n_SG_MyVHTest;
using n_M;
using n_IO;
using n_SYS;
using n_Common;
using n_CommonData;
using System.Drawing;
using System.Windows.Forms;

namespace n_Linker
{
	public static class Linker
	{
		public delegate void D_StartRun();
		/// <summary>
		/// Optional hook called on the start-run packet; the sprite timer is started only when this
		/// is set.
		/// </summary>
		public static D_StartRun StartRun;

		public delegate int D_DataChannelRead(int addr);
		public static D_DataChannelRead DataChannelRead;
		public delegate void D_DataChannelWrite(int addr,int data);
		public static D_DataChannelWrite DataChannelWrite;

		public delegate MyControl D_ExternMyControl(int CType);
		/// <summary>
		/// Factory for type codes DealData does not handle itself; a null result leaves the slot
		/// unchanged.
		/// </summary>
		public static D_ExternMyControl ExternMyControl;

		/// <summary>
		/// Set by the first probe packet and cleared only by Init, so the start command is answered
		/// only while it is still false.
		/// </summary>
		public static bool isConnected;

		private const int MaxLength=400;			//接收最大长度
        public static MyImagePanel tMyImagePanel;		//ImagePanel
		/// <summary>
		/// Holds the packet being assembled; Length counts its bytes and goes back to 0 when a
		/// packet completes or is rejected.
		/// </summary>
		private static byte[] Buffer;
		private static int Length;
		/// <summary>
		/// Chosen by each packet's first byte: 0xAA marks a zero-terminated string packet, 0x55 a
		/// length-prefixed one.
		/// </summary>
		private static bool isStringData;
		/// <summary>
		/// Shared by SendEventFlag and SendStartCommand for every outgoing packet.
		/// </summary>
		private static byte[] SendBuffer;

		public static void Init(Object a)
		{
			Common.Init();
			IO.Init(a);

			isConnected=false;

			Buffer = new byte[MaxLength];
			Length=0;
			isStringData=false;
			SendBuffer =new byte[100];

			// From here on, each byte given to SYS.DealMessage goes through DealData, which needs
			// the buffers allocated above.
			SYS.DealMessage =new SYS.D_DealMessage(DealData);

		}

		public static void Close()
		{
			IO.Close();
		}

		public static void Resume()
		{
			IO.Resume();
		}
        

		private static void BleConnected()						//蓝牙连接
		{
			// After the 1100 ms pause the start command is sent only if no probe packet has set
			// isConnected in the meantime.
			System.Threading.Thread.Sleep(1100);
			if(!isConnected)
			{
				SendStartCommand();
			}
            
		}

		/// <summary>
		/// Called once per received byte: appends it to Buffer and returns until a whole packet is
		/// present, then dispatches the packet and starts the next one.
		/// </summary>
		public static void DealData(int b)			//是否为一条指令
		{
			// A packet longer than 400 bytes is dropped, and assembly restarts at index 0 with the
			// current byte.
			if(Length>=MaxLength)
			{
				Error("协议长度超出: "+Length+"\n");
				Length=0;
			}
			
			Buffer[Length]=(byte)b;
			Length+=1;

			//判断协议正确性
			if(Length==1)
			{
				// Only the first byte picks the packet kind; any other start byte is discarded, so
				// parsing resumes at a later 0x55 or 0xAA.
				if(Buffer[0]==0x55)
				{
					isStringData=false;
				}
				else if(Buffer[0]==0xAA)
				{
					isStringData=true;
				}
				else
				{
					 Error("协议解析错误: "+Buffer[0]+"\n");
					Length=0;				//error
				}
			}

			int i;
			// The body runs once: it breaks when the packet is complete and otherwise returns to
			// wait for more bytes. A length-prefixed packet is complete at Buffer[1]+3 bytes
			// (length byte 3 gives 6 bytes); a string packet needs at least 5 bytes and a trailing
			// zero.
			for(i=2;;i++)			//判断实际长度是否
			{
				if(isStringData)
				{
					if(Length>=5)
					{
						if(Buffer[Length-1]==0)
						{
							break;
						}
					}
				}
				else
				{
					if(Length>=Buffer[1]+3)
					{
						break;
					}
				}
				return;
			}

			//数据接收结束，清零
			Length=0;

            //判断协议类型
			int CType;
			int CID;
			int CFlag;

			// Length was cleared above, before any early return below, so the next byte always
			// starts a new packet while Buffer still holds this one for decoding.
			CType=Buffer[1];		//控件类型
			CID=Buffer[2];			//控件ID
			CFlag=Buffer[3];		//标志位

			if(CID==0)				//协议头
			{
				if(CFlag==0)		//开始指令
				{
					// Only the first probe gets the start command; later probes just keep
					// isConnected set.
					if(!isConnected)
					{
						SendStartCommand();
					}
					isConnected = true;
					Log("控制板探测数据\n");
				}
				else if(CFlag==1)	//控件创建
				{
					// Byte 4 is the slot in M.MyControlList and byte 5 the type code; a slot
					// already in use is overwritten.
					int MyControlID=Buffer[4];		//存储位置
					int MyControlType=Buffer[5];	//控件类型
					// M allocates 100 slots, so IDs of 100 or more are rejected and nothing is
					// created.
					if(MyControlID>=M.MyControlList.Length)
					{
						Error("控件ID超出范围: "+MyControlID+"\n");
						return;
					}
					MyPanel bp;
					MyButton bb;
					MyNumberBox tmModule;
					MyLabel tmLabel;
                    MyTrackBar tmMyTrackBar;
                    MyCheckBox tmMyCheckBox;
                    

					switch(MyControlType)
					{
						// Type 1 is the control pad; M.StartRunControl looks for isControlPad to
						// size the view and place the pad above the origin.
						case 1:
							bp=new MyPanel(10,10,10,10);
							bp.TouchDownEvent=new MyPanel.d_TouchDown(UserPanelDown);
							bp.TouchUpEvent=new MyPanel.d_TouchUp(UserPanelUp);
							bp.TouchMoveEvent=new MyPanel.d_TouchMove(UserPanelMove);
							bp.BackColor=Color.SlateBlue;
							bp.ID=MyControlID;
                            bp.isControlPad = true;
							M.MyControlList[MyControlID]=bp;
							Log("创建 ControlPad\n");
							break;

						case 2:
							bb=new MyButton(Color.OrangeRed,Convert.ToString(MyControlID),30,Color.WhiteSmoke,10,10,10,10);
							bb.TouchDownEvent=new MyButton.d_TouchDown(UserButtonDown);
							bb.TouchUpEvent=new MyButton.d_TouchUp(UserButtonUp);
							bb.ID=MyControlID;
							M.MyControlList[MyControlID]=bb;
							Log("创建 Button\n");
							break;
						case 3:
							// Plain panels are stacked by slot; for example, slot 2 starts at y =
							// 50 + 2*100 = 250.
							bp=new MyPanel(50,50+MyControlID*100,150,50);
							bp.ID=MyControlID;
							M.MyControlList[MyControlID]=bp;
							Log("创建 Panel\n");
							break;
						case 4:
							tmModule=new MyNumberBox(Color.OrangeRed,0,30,Color.WhiteSmoke,10,10,10,10);
							tmModule.TouchDownEvent= new MyNumberBox.D_TouchDownEvent(NumberBoxDown);
							tmModule.ID=MyControlID;
							M.MyControlList[MyControlID]=tmModule;
							Log("创建 NumberBox\n");
							break;
						case 5:

							tmLabel=new MyLabel(Color.OrangeRed,"",30,Color.WhiteSmoke,10,10,10,10);
							tmLabel.ID=MyControlID;
							M.MyControlList[MyControlID]=tmLabel;
							Log("创建 Label\n");
							break;
						case 6:
							//创建View
							tmMyTrackBar=new MyTrackBar(Color.LightBlue,Color.Blue,10,10,10,10);
							tmMyTrackBar.ValueChanged= new MyTrackBar.d_ValueChanged(TrackBarChanged);
							tmMyTrackBar.ID=MyControlID;
							M.MyControlList[MyControlID]=tmMyTrackBar;
							Log("创建 TrackBar\n");
							break;
					    case 7:
							//创建View
							tmMyCheckBox=new MyCheckBox(Color.LightBlue,"选择框",20,Color.Blue,10,10,10,10);
							tmMyCheckBox.CheckChanged= new MyCheckBox.d_CheckChanged(CheckBoxChanged);
							tmMyCheckBox.ID=MyControlID;
							M.MyControlList[MyControlID]=tmMyCheckBox;
							Log("创建 CheckBox\n");
							break;
                        case 8:
                            //创建View
                            MyImagePanel tMyImagePanel;
                            tMyImagePanel = new MyImagePanel(10, 10, 10, 10);
                            
                            tMyImagePanel.ID = MyControlID;
                            M.MyControlList[MyControlID] = tMyImagePanel;
                            Linker.tMyImagePanel = tMyImagePanel;
                            Log("创建 ImagePanel\n");
                            break;
						case 16:
							//创建View
							MyWaveBox tMyWaveBox;
							tMyWaveBox=new MyWaveBox(Color.OrangeRed,30,Color.WhiteSmoke,10,10,10,10);
							tMyWaveBox.ID=MyControlID;
							M.MyControlList[MyControlID]=tMyWaveBox;
							Log("创建 WaveBox\n");
							break;
						case 17:
							//创建View
                            MyBitmapBox tMyBitmapBox;
                            tMyBitmapBox=new MyBitmapBox(Color.OrangeRed,Color.WhiteSmoke,10,10,10,10);
							tMyBitmapBox.ID=MyControlID;
							M.MyControlList[MyControlID]=tMyBitmapBox;
							Log("创建 BitmapBox\n");
							break;
						// Types 20, 21, 22 and 25 are marked isHidenModule, so StartRunControl
						// counts them but does not add them to the back panel.
						case 20:
							MyMIDI tMyMIDI;
							tMyMIDI=new MyMIDI();
							tMyMIDI.ID=MyControlID;
                            tMyMIDI.isHidenModule = true;
							M.MyControlList[MyControlID]=tMyMIDI;
							Log("创建 MyMIDI\n");
							break;
						case 21:
							MyKeyBoard tMyKeyBoard;
							tMyKeyBoard=new MyKeyBoard();
							tMyKeyBoard.ID=MyControlID;
                            tMyKeyBoard.isHidenModule = true;
							M.MyControlList[MyControlID]=tMyKeyBoard;
							Log("创建 MyKeyBoard\n");
							break;
						case 22:
							MySound tMySound;
							tMySound=new MySound();
							tMySound.ID=MyControlID;
                            tMySound.isHidenModule = true;
							M.MyControlList[MyControlID]=tMySound;
							Log("创建 MySound\n");
							break;
						case 23:
							MySerialPort tMySerialPort;
							tMySerialPort=new MySerialPort(Color.OrangeRed,10,Color.WhiteSmoke,10,10,10,10);
							tMySerialPort.TouchDownEvent=new MySerialPort.d_TouchDown(SerialDown);
							tMySerialPort.ID=MyControlID;
							M.MyControlList[MyControlID]=tMySerialPort;
							Log("创建 MySerialPort\n");
							break;
						case 24:
							MyClock tMyClock;
							tMyClock=new MyClock(Color.OrangeRed,10,Color.WhiteSmoke,10,10,10,10);
							tMyClock.ID=MyControlID;
							M.MyControlList[MyControlID]=tMyClock;
							Log("创建 MyClock\n");
							break;
						case 25:
							MyKeyTrig tMyKeyTrig;
							tMyKeyTrig=new MyKeyTrig();
							tMyKeyTrig.ID=MyControlID;
                            tMyKeyTrig.isHidenModule = true;
							M.MyControlList[MyControlID]=tMyKeyTrig;
							Log("创建 MyKeyTrig\n");
							break;
						case 40:
							MySprite tMySprite;
							tMySprite=new MySprite(10,10,10,10);
							tMySprite.TouchDownEvent=new MySprite.d_TouchDown(UserSpriteDown);
							tMySprite.TouchUpEvent=new MySprite.d_TouchUp(UserSpriteUp);
							tMySprite.ID=MyControlID;
							// A sprite starts out targeting itself; DealData sends most of its
							// packets to whatever slot TargetID names.
							tMySprite.TargetID=MyControlID;
							M.MyControlList[MyControlID]=tMySprite;
							Log("创建 MySprite\n");
							break;
						// Accepted type codes that create nothing; the slot stays as it was.
						case 70:
						case 71:
						case 72:
							break;

						case 73:
							MyVHTest tMyVHTest;
							tMyVHTest=new MyVHTest(Color.OrangeRed,10,Color.WhiteSmoke,10,10,10,10);
							// Shares SerialDown with MySerialPort; the handler checks the sender
							// type to choose the matching Open call.
							tMyVHTest.TouchDownEvent=new MyVHTest.d_TouchDown(SerialDown);
							tMyVHTest.ID=MyControlID;
							M.MyControlList[MyControlID]=tMyVHTest;
							Log("创建 MyVHTest\n");
							break;

						case 75:
							MyCamera tMyCamera;
							tMyCamera = new MyCamera(Color.OrangeRed,"",30,Color.WhiteSmoke,10,10,10,10);
							tMyCamera.ID=MyControlID;
							M.MyControlList[MyControlID]=tMyCamera;
							Log("创建 Camera\n");
							break;

						default:
							// Unknown type codes go to the ExternMyControl factory when one is
							// set; otherwise nothing is created.
							if(ExternMyControl!=null)
							{
								MyControl mc=ExternMyControl(MyControlType);
								if(mc!=null)
								{
									mc.ID=MyControlID;
									M.MyControlList[MyControlID]=mc;
									Log("创建 Extern\n");
								}
							}
							break;
					}

				}else if(CFlag==2)		//开始运行指令
				{
					// Builds the back panel and camera from the controls created so far, so
					// creation packets must arrive before this one.
					M.StartRunControl();

					if(StartRun!=null)
					{
						StartRun();
						M.SpriteTimer.Start();
					}
					Log("控制板进入运行态\n");
				}else if(CFlag==3)		//设置当前目录
				{
					//路径
					string Path="";

					//设置路径，使用GBK编码
					Path=MyControl.DecodeGBK(Buffer);
					// The whole packet buffer is decoded by MyControl.DecodeGBK, and the result
					// becomes the base path in CommonData.
					CommonData.SetBasePath(Path);

					Log("设置当前目录\n");
				}
			}
			else					//控件指令
			{
				try
				{
					// Packets for a sprite go to the control in its TargetID slot, except flag
					// 0x34, which the sprite decodes itself.
					int tmpCID=CID;
					if(M.MyControlList[CID] is MySprite)
					{
						MySprite tMySprite=(MySprite)M.MyControlList[CID];
						if(CFlag!=0x34)
						{
							tmpCID=tMySprite.TargetID;
						}
					}
					// A target of 0 is slot 0, the protocol header, so the packet is dropped.
					if(tmpCID!=0)
					{
                        M.MyControlList[tmpCID].Decode(CFlag, Buffer);
					}
				}
				catch(Exception e)
				{
					// An empty slot, or a CID of 100 to 255 from the single ID byte, throws here
					// and is reported as a message.
					SYS.AddMessage("DealData ERROR, ID: "+CID+"<"+CFlag+">\n"+e.ToString());
				}
				Log("发给控件数据\n");
			}

			// Refreshes after every complete packet, so creations and decoded data are shown.
			SYS.Refresh();
		}

		private static void Log(string mes)
		{
		}

		private static void Error(string mes)
		{
		}
		
		

		//*******************控件时间函数
		private static void CheckBoxChanged(Object sender)
		{
			// Handlers send the control ID with an event code: 0x01 press or value change, 0x02
			// release, 0x04 panel move, 0x80 sprite press.
			SendEventFlag(((MyCheckBox)sender).ID,0x01);
		}

		private static void TrackBarChanged(Object sender)
		{
			SendEventFlag(((MyTrackBar)sender).ID,0x01);
		}

		private static void UserButtonDown(Object sender)
		{
			SendEventFlag(((MyButton)sender).ID,0x01);
		}
		private static void UserButtonUp(Object sender)
		{
			SendEventFlag(((MyButton)sender).ID,0x02);
		}

		private static void NumberBoxDown(Object sender)
		{
			MyNumberBox tmModule=(MyNumberBox)sender;
			//增加一个对话框用于输入
            string value=n_V.V.NumberInputBox.Run(tmModule.DL_Value);
			if(value!=null)
			{
				tmModule.DL_Value=Int32.Parse(value);
			}
		}

        private static void UserPanelDown(Object sender, int x, int y)
		{
			MyPanel panel=(MyPanel)sender;
			// The touch point is stored on the panel before the event is sent.
			panel.SetMouseLocation(x,y);
			SendEventFlag(panel.ID,0x01);
		}
        private static void UserPanelUp(Object sender, int x, int y)
		{
			MyPanel panel=(MyPanel)sender;
			panel.SetMouseLocation(x,y);
			SendEventFlag(panel.ID,0x02);
		}
        private static void UserPanelMove(Object sender, int x, int y)
		{
			MyPanel panel=(MyPanel)sender;
			panel.SetMouseLocation(x,y);//设置鼠标
            // While IO is reading, a move only updates the stored point and no event is sent,
            // rather than waiting as SendEventFlag does.
            if (IO.ReadData) return;
			SendEventFlag(panel.ID,0x04);
		}

		private static void SerialDown(Object sender)
		{
            bool isRts = false;
			// A null port name leaves the port closed; isRts is passed only to MySerialPort, since
			// MyVHTest.Open takes no such flag.
			string portName=n_V.V.SerialSetBox.Run(out isRts);
			if(portName!=null)
			{
				if(sender is MySerialPort)
					((MySerialPort)sender).Open(portName,isRts);
				else
					((MyVHTest)sender).Open(portName);
			}
		}
		private static void UserSpriteDown(Object sender)
		{
			SendEventFlag(((MySprite)sender).ID,0x80);
		}
		private static void UserSpriteUp(Object sender)
		{
			SendEventFlag(((MySprite)sender).ID,0x02);
		}

		public static void SendData(int n,byte[] Buffer)
		{
			IO.SendData(n,Buffer);
		}

		/// <summary>
		/// Event packet: 0x55, length 3, 0x01, the control ID, the event code and 0, six bytes in
		/// all, matching the Buffer[1]+3 rule DealData uses.
		/// </summary>
		public static void SendEventFlag(int ID,byte e)
		{
			int i=0;
			// Spins while IO.ReadData is set; after 10000 checks the event is dropped and an
			// EventError message is added.
			while(IO.ReadData)
			{
				i+=1;
				if(i==10000)
				{
					SYS.AddMessage("EventError!");
					return;
				}
			}

			SendBuffer[0]=0x55;
			SendBuffer[1]=0x03;
			SendBuffer[2]=0x01;
			// The ID is cut to one byte; slot IDs stay below 100, so it fits.
			SendBuffer[3]=(byte)ID;
			SendBuffer[4]=e;
			SendBuffer[5]=0;

			IO.SendData(6,SendBuffer);
		}

		public static void SendStartCommand()
		{
			// Zero-length packet: 0x55, length 0, control ID 0, so the total is 0+3 = 3 bytes.
			SendBuffer[0]=0x55;
			SendBuffer[1]=0x00;
			SendBuffer[2]=0x00;

			IO.SendData(3,SendBuffer);
		}
	}
}
