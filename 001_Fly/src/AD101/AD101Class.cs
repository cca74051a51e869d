using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using System.Reflection;
using System.Threading;

internal class ad101Class
{

	#region Implementation

	#region DLL Imports

	// Loads a DLL dynamically
	[DllImport("kernel32.dll")]
	private static extern IntPtr LoadLibrary(String dllToLoad);

	#region Window Manipulators
	// Replace window functions for connecting and modifying the default windows functions
	[DllImport("user32")]
	private static extern IntPtr SetWindowLong(IntPtr hWnd, Int32 nIndex, Win32WndProc newProc);

	[DllImport("user32", EntryPoint = "SetWindowLongPtr")]
	private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, Int32 nIndex, Win32WndProc newProc);

	[DllImport("user32")]
	private static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam);
	#endregion

	#region AD101Device
	[DllImport("AD101Device.dll")]
	public static extern int AD101_InitDevice(int hWnd);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_GetDevice();

	[DllImport("AD101Device.dll", CharSet = CharSet.Ansi)]
	public static extern int AD101_GetCPUVersion(int nLine, StringBuilder szCPUVersion);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_ReadCPUID(int nLine);

	[DllImport("AD101Device.dll", CharSet = CharSet.Ansi)]
	public static extern int AD101_GetCPUID(int nLine, StringBuilder szCPUID);

	[DllImport("AD101Device.dll", CharSet = CharSet.Ansi)]
	public static extern int AD101_GetCallerID(int nLine, StringBuilder szCallerIDBuffer, StringBuilder szName, StringBuilder szTime);

	[DllImport("AD101Device.dll", CharSet = CharSet.Ansi)]
	public static extern int AD101_GetDialDigit(int nLine, StringBuilder szDialDigitBuffer);

	[DllImport("AD101Device.dll", CharSet = CharSet.Ansi)]
	public static extern int AD101_GetCollateralDialDigit(int nLine, StringBuilder szDialDigitBuffer);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_GetState(int nLine);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_GetRingIndex(int nLine);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_GetTalkTime(int nLine);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_ReadParameter(int nLine);

	[DllImport("AD101Device.dll")]
	public static extern void AD101_FreeDevice();

	[DllImport("AD101Device.dll")]
	public static extern int AD101_GetCurDevCount();

	[DllImport("AD101Device.dll")]
	public static extern int AD101_ChangeWindowHandle(int hWnd);

	[DllImport("AD101Device.dll")]
	public static extern void AD101_ShowCollateralPhoneDialed(bool bShow);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_SetLED(int nLine, int enumLed);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_SetBusy(int nLine, int enumLineBusy);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_SetLineStartTalk(int nLine);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_SetDialOutStartTalkingTime(int nSecond);

	[DllImport("AD101Device.dll")]
	public static extern int AD101_SetRingOffTime(int nSecond);
	#endregion

	#endregion

	#region Methods
	public ad101Class(Window hostForm ,  String areaCode , bool reversePolarity)
	{
            String Adreess = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), IntPtr.Size == 4 ? "x86" : "x64");
            LoadLibrary(Adreess + @"\AD101Device.dll");
			IntPtr WindowInteropHelperHandle = new WindowInteropHelper(hostForm).Handle;
			mHostForm = hostForm;
			mAreaCode = areaCode;
			mReversePolarity = reversePolarity;
			try
			{
				// Create the new window function
				newWndProc = new Win32WndProc(MyWndProc);

				// Replace the window 
				oldWndProc = IntPtr.Size == 8 ? SetWindowLongPtr(WindowInteropHelperHandle, GWL_WNDPROC, newWndProc) : SetWindowLong(WindowInteropHelperHandle, GWL_WNDPROC, newWndProc);

				// Initialize the device handle
				if (AD101_InitDevice(WindowInteropHelperHandle.ToInt32()) == 0)
					return;

				// Get the number of devices connected in
				AD101_GetDevice();
				Thread.Sleep(200);

				// Set the dial-out start talking time
				AD101_SetDialOutStartTalkingTime(3);

				// set the ring off time
				AD101_SetRingOffTime(7);

			}
			catch (Exception e1)
			{

				MessageBox.Show(e1.ToString() + "\nOr the file AD101Device.dll is missing !!");

			}
			resetLine(0);
			resetLine(1);
            resetLine(2);
            resetLine(3);
        }

	// Reset the line structure
	void resetLine(int lineIndex)
	{
		lines[lineIndex].isIncomming = false ;
		lines[lineIndex].lineIsOpen = false ;
		lines[lineIndex].PhoneNumber = "" ;
		lines[lineIndex].CallDuration = 0 ;
		lines[lineIndex].RingsCount = 0 ;
	}

	// The event that defines turning a line off and on
	public event lineOnOffDelegate lineOnOff ;

	// The encoming call delegate event
	// Reports a unique identifier for the line, the incoming phone number and start time:
	
	public event incommingCallDelegate incommingCall  ;

	// The answer call delegate event
	// Reports the ID number, phone number, number of rings in this call:
	public event answerCallDelegate answerCall;

	// The hangup incoming delegate event
	// Reports the ID number, phone number, start time, end time, call duration, and number of rings for the call
	public event hangUpIncommingDelegate hangUpIncomming ;

	// The ringing delegate event
	// Reports the ID number, phone number and number of rings
	public event ringingDelegate ringing ;

	// The missed call delegate event
	// Reports the ID number, phone number, start time and number of rings in this call:
	public event missedCallDelegate missedCall ;

	// The hangup outgoing delegate event
	// Reports the ID number, phone number, start time, end time and call duration for the call
	public event hangUpOutgoingDelegate hangUpOutgoing ;

	// The dialing out progress delegate event
	// Reports the ID number and phone number digits dialed so far
	public event dialingOutProgressDelegate dialingOutProgress ;

	// The hookup event
	// Reports the ID number and if the line is hung up or not
	public event hookOnState hookOn  ;

    // Reports the line index and the name of its new state
    public event LineStatusDel LineStatus;

    // Get the caller ID from the current state of the interface and extract to form number
	private String currentCallerID(int modemLine)
	{
		String TempPhoneNumber;

		StringBuilder CallerId = new StringBuilder(128);
		StringBuilder Name = new StringBuilder(128);
		StringBuilder Time = new StringBuilder(128);

		if (AD101_GetCallerID(modemLine, CallerId, Name, Time) < 3)
		{
			return "";
		}

		if (IsNumeric(CallerId.ToString().Trim()) == false)
		{
			// Not a number to deal with
			return "";
		}

		if (CallerId.ToString().StartsWith(mAreaCode))
		{
			TempPhoneNumber = CallerId.ToString().Substring(mAreaCode.Length);
		}
		else
		{
			TempPhoneNumber = CallerId.ToString();
		}

		return TempPhoneNumber;


	}

	public static bool IsNumeric(string Expression)
	{
		double retNum;
		return Double.TryParse(Expression, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
	}
	#endregion

	// Windows function interface
	delegate IntPtr Win32WndProc(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam);

	// Replaces the window message event handler
	private IntPtr MyWndProc(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam)
	{
		if (Msg == WM_USBLINEMSG)
		{
			OnDeviceMsg((Int32)(long)wParam, (Int32)(long)lParam);
			return IntPtr.Zero;
		}
		else
		{
			return CallWindowProc(oldWndProc , hWnd, Msg, wParam, lParam);
		}
	}

	// Processes the USB messages
	// Note:
	// 1) hByte = wParam / 65536 is the line number
	// 2) wParam % 65536 is state


	private void OnDeviceMsg(Int32 wParam, Int32 Lparam)
	{
		int lowByte = 0, hByte = 0;
		lowByte = wParam % 65536;      
		hByte = wParam / 65536;        

		switch (lowByte)
		{ // state

			case MCU_BACKENABLE: // Line number line is on
				if (lineOnOff != null)
				{
					lineOnOff(hByte, true);
				}
				else
					System.Threading.Thread.Sleep(250);

					break;
		
			case MCU_BACKDISABLE:// Line number line is off

				if (lineOnOff != null)
				{
					lineOnOff(hByte, false);
				}
				else
					System.Threading.Thread.Sleep(250);
				
				break;

			case MCU_BACKCID://caller ID of an incoming call received
			{
				lines[hByte].isIncomming = true;
				lines[hByte].PhoneNumber = currentCallerID(hByte);
				lines[hByte].CallStartTime = DateTime.Now;
				if (incommingCall != null && lines[hByte].PhoneNumber.Length != 0)
				{
					incommingCall(hByte, lines[hByte].PhoneNumber, lines[hByte].CallStartTime);
				}
              }
                break;
            case MCU_BACKSTATE:  //State of the call ( to Hook off, hook on , free line and off )

				switch (Lparam)
				{
					// Hangup Paraller Line
					case HKONSTATEPRA:
						// We should see the line hung up    
						if (LineStatus != null)
                        {
                            LineStatus(hByte, "HKONSTATEPRA");
                        }
						if (mReversePolarity)
						{
							if (lines[hByte].lineIsOpen)
							{

								tempHook = hookOn;
								if (tempHook != null)
								{
									hookOn(hByte, true, 2);
								}

								lines[hByte].CallEndTime = DateTime.Now;
								if (lines[hByte].isIncomming)
								{
									if (hangUpIncomming != null) hangUpIncomming(hByte, lines[hByte].PhoneNumber, lines[hByte].CallStartTime, lines[hByte].CallEndTime, lines[hByte].CallDuration, lines[hByte].RingsCount);
								}
								else
								{
									tempHangUpOut = hangUpOutgoing;
									if (tempHangUpOut != null && lines[hByte].PhoneNumber.Length > 0)
									{
										hangUpOutgoing(hByte, lines[hByte].PhoneNumber, lines[hByte].CallStartTime, lines[hByte].CallEndTime, lines[hByte].CallDuration);
									}
								}
								// Clear the line records
								resetLine(hByte);
							}
						}
						
						break;
					case HKONSTATEPRB:
						// We should see the line hung up 
                        if (LineStatus != null)
                        {
                            LineStatus(hByte, "HKONSTATEPRB");
                        }

						if (!mReversePolarity)
						{
							if (lines[hByte].lineIsOpen)
							{

								tempHook = hookOn;
								if (tempHook != null)
								{
									hookOn(hByte, true, 2);
								}

								lines[hByte].CallEndTime = DateTime.Now;
								if (lines[hByte].isIncomming)
								{
									if (hangUpIncomming != null) hangUpIncomming(hByte, lines[hByte].PhoneNumber, lines[hByte].CallStartTime, lines[hByte].CallEndTime, lines[hByte].CallDuration, lines[hByte].RingsCount);
								}
								else
								{
									tempHangUpOut = hangUpOutgoing;
									if (tempHangUpOut != null && lines[hByte].PhoneNumber.Length > 0)
									{
										hangUpOutgoing(hByte, lines[hByte].PhoneNumber, lines[hByte].CallStartTime, lines[hByte].CallEndTime, lines[hByte].CallDuration);
									}
								}
								// Clear the line records
								resetLine(hByte);
							}
						}

						break;

                    case HKONSTATENOPR:
                        if (LineStatus != null)
                        {
                            LineStatus(hByte, "HKONSTATENOPR");
                        }
						break;

					case HKOFFSTATEPRA:
                        if (LineStatus != null)
                        {
                            LineStatus(hByte, "HKOFFSTATEPRA");
                        }

						if (mReversePolarity)
						{
							if (hookOn != null) hookOn(hByte, false , 5);
							lines[hByte].lineIsOpen = true;
							if (lines[hByte].isIncomming && lines[hByte].PhoneNumber.Length > 0)
							{
								if (answerCall != null) answerCall(hByte, lines[hByte].PhoneNumber, lines[hByte].RingsCount);
							}
							else
							{
								// Clear the incomming flag - this is an outgoing call
								lines[hByte].isIncomming = false;
								lines[hByte].CallStartTime = DateTime.Now;
							}
						}
						break;

					case HKOFFSTATEPRB:
                        if (LineStatus != null)
                        {
                            LineStatus(hByte, "HKOFFSTATEPRB");
                        }

						if (!mReversePolarity)
						{
							if (hookOn != null) hookOn(hByte, false , 5);
							lines[hByte].lineIsOpen = true;
							if (lines[hByte].isIncomming && lines[hByte].PhoneNumber.Length > 0)
							{
								if (answerCall != null) answerCall(hByte, lines[hByte].PhoneNumber, lines[hByte].RingsCount);
							}
							else
							{
								// Clear the incomming flag - this is an outgoing call
								lines[hByte].isIncomming = false;
								lines[hByte].CallStartTime = DateTime.Now;
							}
						}
						break;

					case NO_LINE:
                        //没有线路请检查各连接要素 Please check if the line is connected                         
                        if (LineStatus != null)
                        {
                            LineStatus(hByte, "NO_LINE");
                        }

						break;

					case RINGONSTATE:		  //rings
						int NumberOfRings = AD101_GetRingIndex(hByte);
						lines[hByte].RingsCount = NumberOfRings;
						if (ringing != null) ringing(hByte, lines[hByte].PhoneNumber, NumberOfRings);

						break;

					case NOHKPRA://ready to call

                        if (LineStatus != null)
                        {
                            LineStatus(hByte, "NOHKPRA");
                        }

						break;

					case NOHKPRB:

                        if (LineStatus != null)
                        {
                            LineStatus(hByte, "NOHKPRB");
                        }

						break;

					case NOHKNOPR:

                        if (LineStatus != null)
                        {
                            LineStatus(hByte, "NOHKNOPR");
                        }

						break;
				}
				break;
			case MCU_BACKDIGIT: //Get the Dial Digit  while dialing out

				StringBuilder DialDigitBuffer = new StringBuilder(128);
				AD101_GetDialDigit(hByte, DialDigitBuffer);
				// Only set this on an open line ( do it an non open line and we are out of whack)
				if (lines[hByte].lineIsOpen)
				{
					lines[hByte].PhoneNumber = DialDigitBuffer.ToString();
					if (dialingOutProgress != null) dialingOutProgress(hByte, DialDigitBuffer.ToString());
				}
				break;

			case MCU_BACKMISSED://a missed call
				// Only send the event if the phone number was reported, otherwise we will not be able to add to database. 
				if (lines[hByte].PhoneNumber.Length > 0)
				{
					if (missedCall != null) missedCall(hByte, lines[hByte].PhoneNumber, lines[hByte].CallStartTime, lines[hByte].RingsCount);
				}
				//Clear the line records early
				resetLine(hByte);
				break;

			case MCU_BACKTALK:   //Talk Time

				if(Lparam >0)
				{
					lines[hByte].CallDuration = Lparam;
				}
				break;
			default:

				break;
		}
	}

			#region Hangup enumerations
            public const int MCU_BACKID = 7;
            public const int MCU_BACKSTATE = 8;
            public const int MCU_BACKCID = 9;
            public const int MCU_BACKDIGIT = 10;
            public const int MCU_BACKDEVICE = 11;
            public const int MCU_BACKPARAM = 12;
            public const int MCU_BACKCPUID = 13;
            public const int MCU_BACKCOLLATERAL = 14;

            public const int MCU_BACKDISABLE = 255;
            public const int MCU_BACKENABLE = 238;
            public const int MCU_BACKMISSED = 170;
            public const int MCU_BACKTALK = 187;



			enum LEDTYPE	  
			{  
				LED_CLOSE = 1,
				LED_RED,
				LED_GREEN,
				LED_YELLOW,
				LED_REDSLOW,
				LED_GREENSLOW,
				LED_YELLOWSLOW,
				LED_REDQUICK,
				LED_GREENQUICK,
				LED_YELLOWQUICK                                      

			
			};	

		   enum ENUMLINEBUSY
		   {
					LINEBUSY = 0,
					LINEFREE = 1,
		   }

		public const Int32 HKONSTATEPRA = 1;
		public const Int32 HKONSTATEPRB = 2;
		public const Int32 HKONSTATENOPR = 3;
		public const Int32 HKOFFSTATEPRA = 4;
		public const Int32 HKOFFSTATEPRB = 5;
		public const Int32 NO_LINE = 6;
		public const Int32 RINGONSTATE = 7;
		public const Int32 RINGOFFSTATE = 8;
		public const Int32 NOHKPRA = 9;
		public const Int32 NOHKPRB = 10;
		public const Int32 NOHKNOPR = 11;



		// Windows specific constants
		const Int32 GWL_WNDPROC = (-4);
		const Int32 WM_LBUTTONDOWN = 0x201;

        public const Int32 WM_USBLINEMSG = 0x400 + 180;

		public delegate void hookOnState(Int32 lineIndex, bool isHangup , Int32 Identifier);
		hookOnState tempHook;
		hangUpOutgoingDelegate tempHangUpOut;

		Win32WndProc newWndProc;
		String mAreaCode = "";
		IntPtr oldWndProc = global::System.IntPtr.Zero;
		Window mHostForm = null;
		bool mReversePolarity;

		// Local structures
		struct linesStructure
		{
			public bool lineIsOpen;
			public bool isIncomming;
			public String PhoneNumber;
			public DateTime CallStartTime;
			public DateTime CallEndTime;
			public Int32 CallDuration;
			public Int32 RingsCount;
		}
		linesStructure[] lines = new linesStructure[4];
	#endregion
	#endregion

	// Multicast delgates
    public delegate void LineStatusDel(int LineIndex, string Status);
	public delegate void hangUpOutgoingDelegate(Int32 lineIndex, string phoneNumber, DateTime callStartTime, DateTime callEndTime, Int32 callDurationInSeconds);
	public delegate void incommingCallDelegate(Int32 lineIndex, string phoneNumber, DateTime callStartTime);
	public delegate void answerCallDelegate(Int32 lineIndex, string phoneNumber, Int32 ringsCount);
	public delegate void hangUpIncommingDelegate(Int32 lineIndex, string phoneNumber, DateTime callStartTime, DateTime callEndTime, Int32 callDurationInSeconds, Int32 numberOfRings);
	public delegate void ringingDelegate(Int32 lineIndex, string phoneNumber, Int32 numberOfRings);
	public delegate void missedCallDelegate(Int32 lineIndex, string phoneNumber, DateTime callStartTime, Int32 numberOfRings);
	public delegate void dialingOutProgressDelegate(Int32 lineIndex, string phoneNumberPart);
	public delegate void lineOnOffDelegate(Int32 lineIndex, bool isON);
}
