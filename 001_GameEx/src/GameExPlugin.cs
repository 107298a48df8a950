using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.InteropServices;

namespace GameEx
{
	#region "Plugin Definitions"
	public class Plugin
	{
		//--- Constructor - Called at Startup 
		public Plugin() : base()
		{
			disposed = false;

			GameExEventQueue = new ArrayList();
			wLEDBlinkyHandle = IntPtr.Zero;
		}

		#region "Plugin Code Section"

		//===========================================================
		//===========================================================
		//Api Definitions

		#pragma warning disable 0414
		private bool disposed;
		#pragma warning restore 0414

		public System.Collections.ArrayList GameExEventQueue;

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto, SetLastError = true)]
		static extern IntPtr SendMessage(HandleRef hWnd, uint Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		[DllImport("user32", EntryPoint = "FindWindowA", SetLastError = true)]
		static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		private string sLogFile;
		private string sLEDBlinkyFilePath;

		private const int WM_COPYDATA = 0x4A;

		IntPtr wLEDBlinkyHandle;

		private bool bVerbose;
		private bool bGameExRunGameFromSS;
		private bool bScreensaverRunning;
		private string sLastEmulator;
		private string sLastMsgSentToLEDBlinky;

		// message types (for PROCESS_EVENT message)
		private const int PROCESS_EVENT_WAIT = 0; // synchronous message - response required
		private const int PROCESS_EVENT_ASYNC = 1; // asynchronous - no response required

		// supported event numbers
		private const int FE_EVENT_NONE = 0;
		private const int FE_EVENT_FE_START = 1;
		private const int FE_EVENT_FE_QUIT = 2;
		private const int FE_EVENT_GAME_START = 3;
		private const int FE_EVENT_GAME_QUIT = 4;
		private const int FE_EVENT_SCREENSAVER_START = 5;
		private const int FE_EVENT_SCREENSAVER_QUIT = 6;
		private const int FE_EVENT_EMULATOR_SELECTED = 7;
		private const int FE_EVENT_LIST_SELECTED = 8;
		private const int FE_EVENT_GAME_SELECTED = 9;

		private struct COPYDATASTRUCT
		{
			public long dwData;
			public long cbData;
			public string lpData;
		}

		private string DefaultLogFileName()
		{
			string DefaultLogFileNameRet = default;

			if (Operators.CompareString(sLogFile, "", false) == 0)
			{
				DefaultLogFileNameRet = sLEDBlinkyFilePath + "LEDBlinky.log";
			}
			else
			{
				DefaultLogFileNameRet = sLogFile;
			}

			return DefaultLogFileNameRet;
		}

		private void WriteToFile(string sText, string sFile, bool bIncludeMS = false)
		{
			if (sFile.Length != 0)
			{
				try
				{
					string sTimeNow;
					StreamWriter TW;

					if (File.Exists(sFile))
					{
						TW = new StreamWriter(sFile,true);
					}
					else
					{
						TW = File.CreateText(sFile);
					}

					if (bIncludeMS)
					{
						sTimeNow = Strings.Format(DateAndTime.Now, "MM/dd/yyyy HH:mm:ss:fff");
					}
					else
					{
						sTimeNow = Strings.Format(DateAndTime.Now, "MM/dd/yyyy HH:mm:ss");
					}

					if (sText.Length == 0)
					{
						TW.WriteLine("[" + sTimeNow + "]");
					}
					else
					{
						TW.WriteLine("[" + sTimeNow + "] LEDBlinky_GX64.dll> " + sText);
					}

					TW.Close();

				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					Interaction.MsgBox("LEDBlinky WriteToFile [" + sFile + "] ERROR " + Convert.ToString(Information.Err().Number) + ": " + ex.Message + "\r\n\r\n" + sText, MsgBoxStyle.OkOnly, null);
					ProjectData.ClearProjectError();
				}
			}
		}

		private bool LaunchLEDBlinky()
		{
			bool LaunchLEDBlinkyRet = default;
			IntPtr LastHandle;

			try
			{

				LaunchLEDBlinkyRet = false;

				LastHandle = wLEDBlinkyHandle;

				wLEDBlinkyHandle = FindWindow("TfrmLEDBlinky", null);

				if (LastHandle != wLEDBlinkyHandle & LastHandle != IntPtr.Zero)
				{
					WriteToFile("LEDBlinky handle indicates that prior instance has terminated.", DefaultLogFileName());
				}

				if (wLEDBlinkyHandle == IntPtr.Zero)
				{
					Process ProcessObj = new Process();
					try
					{
						ProcessObj.StartInfo.FileName = sLEDBlinkyFilePath + "LEDBlinky.exe";
						ProcessObj.Start();
						if (! ProcessObj.WaitForInputIdle(10000))
						{
							WriteToFile("Timeout expired waiting for LEDBlinky.exe to become idle.", DefaultLogFileName());
							return LaunchLEDBlinkyRet;
						}
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						WriteToFile("Unable to create process [" + sLEDBlinkyFilePath + "LEDBlinky.exe]. Error: " + ex.Message, DefaultLogFileName());
						ProjectData.ClearProjectError();
						return LaunchLEDBlinkyRet;
					}

					wLEDBlinkyHandle = FindWindow("TfrmLEDBlinky", null);

					if (wLEDBlinkyHandle == IntPtr.Zero)
					{
						WriteToFile("Unable to find LEDBlinky.exe window handle.", DefaultLogFileName());
						return LaunchLEDBlinkyRet;
					}

					if (bVerbose)
					{
						WriteToFile("LEDBlinky.exe window handle: " + wLEDBlinkyHandle.ToString(), sLogFile);
					}
				}

				LaunchLEDBlinkyRet = true;

			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				WriteToFile("LaunchLEDBlinky ERROR: " + ex.Message, DefaultLogFileName());
				ProjectData.ClearProjectError();
			}

			return LaunchLEDBlinkyRet;
		}

		//=============================================

		private bool SendMsgToLEDBlinky(int nEventID, string sMsgParams = "", int nProcessType = PROCESS_EVENT_ASYNC)
		{
			bool SendMsgToLEDBlinkyRet = default;
			COPYDATASTRUCT Copy_Data = default;

			try
			{

				IntPtr M;
				string sMsg = nEventID.ToString(); 

				if (Operators.CompareString(sMsgParams, "", false) != 0)
				{
					sMsg = sMsg + "~" + sMsgParams;
				}

				//--- Skip sending a message (if the message is duplicated)
				//    List selection messages always pass thru
				if (Operators.CompareString(sMsg, sLastMsgSentToLEDBlinky, false) == 0 & 
                    Operators.CompareString(sMsg, FE_EVENT_LIST_SELECTED.ToString(), false) != 0)
				{
					if (bVerbose)
					{
						WriteToFile("Skipping duplicate message: [" + sMsg + "].", sLogFile);
					}
	
					SendMsgToLEDBlinkyRet = true;
					return SendMsgToLEDBlinkyRet;
				}

				//--- Save last message sent
				sLastMsgSentToLEDBlinky = sMsg;

				Copy_Data.dwData = nProcessType;
				Copy_Data.lpData = sMsg;

				// Communicate the length of the bytes that will be passed to the other process
				Copy_Data.cbData = Copy_Data.lpData.Length + 1;

				if (Operators.CompareString(sMsgParams, "", false) == 0)
				{
					WriteToFile("Sending event message [" + EventIDToName(nEventID) + "].", sLogFile);
				}
				else
				{
					WriteToFile("Sending event message [" + EventIDToName(nEventID) + " " + sMsgParams + "].", sLogFile);
				}

				M = SendMessage(new HandleRef(null, wLEDBlinkyHandle), WM_COPYDATA, IntPtr.Zero, ref Copy_Data);
				GC.KeepAlive(this);

				//--- Process LEDBlinky Return Values
				if (M.ToInt32() == 0) //--- 0 is TRUE(Good) in the LEDBlinky world
				{
					if (bVerbose & nProcessType == PROCESS_EVENT_WAIT)
					{
						WriteToFile("LEDBlinky.exe has completed processing event message [" + EventIDToName(nEventID) + " " + sMsgParams + "].", sLogFile);
					}
					SendMsgToLEDBlinkyRet = true;
				}
				else if (M.ToInt32() == -1) //--- -1 is FALSE (Bad) in the LEDBlinky world
				{
					WriteToFile("LEDBlinky.exe reports failure for event [" + EventIDToName(nEventID) + "].", DefaultLogFileName());
					SendMsgToLEDBlinkyRet = false;
				}
				else
				{
					WriteToFile("Failed sending event message to LEDBlinky.exe [" + sMsg + "].", DefaultLogFileName());
					SendMsgToLEDBlinkyRet = false;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				WriteToFile("SendMsgToLEDBlinky ERROR: " + ex.Message, DefaultLogFileName());
				SendMsgToLEDBlinkyRet = false;
				ProjectData.ClearProjectError();
			}

			return SendMsgToLEDBlinkyRet;
		}

		private string EventIDToName(int nEventID)
		{
			string EventIDToNameRet = default;

			if (nEventID == FE_EVENT_FE_START)
			{
				EventIDToNameRet = "FE_START";
			}
			else if (nEventID == FE_EVENT_FE_QUIT)
			{
				EventIDToNameRet = "FE_QUIT";
			}
			else if (nEventID == FE_EVENT_GAME_START)
			{
				EventIDToNameRet = "GAME_START";
			}
			else if (nEventID == FE_EVENT_GAME_QUIT)
			{
				EventIDToNameRet = "GAME_QUIT";
			}
			else if (nEventID == FE_EVENT_SCREENSAVER_START)
			{
				EventIDToNameRet = "SCREENSAVER_START";
			}
			else if (nEventID == FE_EVENT_SCREENSAVER_QUIT)
			{
				EventIDToNameRet = "SCREENSAVER_QUIT";
			}
			else if (nEventID == FE_EVENT_EMULATOR_SELECTED)
			{
				EventIDToNameRet = "EMULATOR_SELECTED";
			}
			else if (nEventID == FE_EVENT_LIST_SELECTED)
			{
				EventIDToNameRet = "LIST_SELECTED";
			}
			else if (nEventID == FE_EVENT_GAME_SELECTED)
			{
				EventIDToNameRet = "GAME_SELECTED";
			}
			else
			{
				EventIDToNameRet = "";
			}
			return EventIDToNameRet;

		}
		//=============================================

		//  This is just for testing
		public void a()
		{
			WriteToFile("Plugin????", sLogFile);
		}

		public bool Initialize(IntPtr InfoPtr)
		{
			//--- This code fires when GameEx.exe starts. Use it to initialize your plugin

			sLEDBlinkyFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
				 + "\\LEDBLinky\\";

			if (! File.Exists(sLEDBlinkyFilePath + "Settings.ini"))
			{
				WriteToFile("Missing [" + sLEDBlinkyFilePath + "Settings.ini" + "].", DefaultLogFileName());
				return false;
			}

			IniReader Reader;
			string sIni = sLEDBlinkyFilePath + "Settings.ini";
			Reader = new IniReader(sIni);

			sLogFile = Reader.ReadString("OtherSettings", "LogFile", "");
			if (sLogFile.Length > 0)
			{
				if (Path.GetDirectoryName(sLogFile).Length == 0)
				{
					//sLogFile is in plugin directory
					sLogFile = sLEDBlinkyFilePath + sLogFile;
				}
				bVerbose = true;
			}

			bGameExRunGameFromSS = (Reader.ReadInteger("FEOptions", "FERunGameFromSS", 0) == 1);

			WriteToFile("", sLogFile);
			WriteToFile("LEDBlinky GameEx Plugin v7.0.0", sLogFile);

			//--- Verify LEDBlinky is running
			if (!LaunchLEDBlinky()) { return false; }

			//--- Report GameEx FE Start
			if (!SendMsgToLEDBlinky(FE_EVENT_FE_START, "", PROCESS_EVENT_ASYNC)) { return false; }

			//--- If using MAME in GameEx, send the MAME Emu Name to LEDBlinky.
			if (Reader.ReadString("MAMEConfig", "Mame_cfg_folder", "").Length > 0)
			{
				sLastEmulator = "MAME";
				SendMsgToLEDBlinky(FE_EVENT_EMULATOR_SELECTED, "MAME");
			}

			return true;
		}

		public void Configure()
		{
			// Call the LEDBlinkyConfig.exe program in the LEDBLinky folder within the plugins directory.
			Process ProcessObj;
			string sPath = Directory.GetCurrentDirectory() 
                + "\\plugins\\LEDBLinky\\LEDBlinkyConfig.exe";

			ProcessObj = new Process();
			try
			{
				ProcessObj.StartInfo.FileName = sPath;
				// Set LEDBlinkyConfig to run as GameEx Plugin
				ProcessObj.StartInfo.Arguments = "3";
				ProcessObj.Start();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Interaction.MsgBox("Unable to launch [" + sPath + "].\r\n\r\nError: " + ex.Message, MsgBoxStyle.Exclamation, "LEDBlinky");
				ProjectData.ClearProjectError();
			}
		}

		public bool Event_MenuChange(int MenuNumber)
		{
			//--- This fires when you change the list

			if (!LaunchLEDBlinky())
			{
				return true;
			}

			if (!SendMsgToLEDBlinky(FE_EVENT_LIST_SELECTED)) { return true; }

			return true;
		}

		public bool Event_EmulatorLoad(string EmuName)
		{
			if (!LaunchLEDBlinky())
			{
				return true;
			}

			sLastEmulator = Strings.UCase(EmuName);

			if (!SendMsgToLEDBlinky(FE_EVENT_EMULATOR_SELECTED, EmuName))
				{ return true; }

			return true;
		}

		public void Event_App_Exit()
		{
			//--- Application Quit
			//--- Called when GameEx is Closed
			if (!LaunchLEDBlinky()) return;
			SendMsgToLEDBlinky(FE_EVENT_FE_QUIT);
		}

		public void Event_Timer(IntPtr InfoPtr)
		{
		}

		public void Event_GameShowInfo(IntPtr InfoPtr)
		{
		}

		public void Event_GameSelect(IntPtr InfoPtr)
		{
			//--- This fires every time you stop on a game.
			Game_Info GameInfo;

			object infoObj = Marshal.PtrToStructure(InfoPtr, typeof(Game_Info));

			if (infoObj == null) { GameInfo = default(Game_Info); } else GameInfo = (Game_Info) infoObj; 
			if (!LaunchLEDBlinky())
			{
				return;
			}
			if (!SendMsgToLEDBlinky(FE_EVENT_GAME_SELECTED, Strings.UCase(GameInfo.ROMName))) { return; }
		}

		public bool Event_GameRun(IntPtr InfoPtr)
		{
			//--- Game is launching
			Game_Info GameInfo;
			string Emulator;

			object infoObj = Marshal.PtrToStructure(InfoPtr, typeof(Game_Info));

			if (infoObj == null) { GameInfo = default(Game_Info); } else GameInfo = (Game_Info) infoObj; 

			Emulator = Strings.UCase(GameInfo.EmulatorName);

			if (bScreensaverRunning & !bGameExRunGameFromSS)
			{
				return true;
			}

			if (!LaunchLEDBlinky())
			{
				return true;
			}

			if (Operators.CompareString(Emulator, sLastEmulator, false) != 0)
			{
				//Emulator is Changed
				sLastEmulator = Emulator;
				SendMsgToLEDBlinky(FE_EVENT_GAME_START, Strings.UCase(GameInfo.ROMName) + "~" + Emulator);
			}
			else
			{
				if (!SendMsgToLEDBlinky(FE_EVENT_GAME_START,
					Strings.UCase(GameInfo.ROMName))) { return true; }
			}

			return true;
		}

		public void Event_GameExit(IntPtr InfoPtr)
		{
			//--- This fires when the game closes.

			if (!LaunchLEDBlinky()) return;
			SendMsgToLEDBlinky(FE_EVENT_GAME_QUIT);
		}

		public bool Event_ScreenSaver(int Type)
		{
			//--- This fires when the screen saver starts or quits

			if (!LaunchLEDBlinky())
			{
				return true;
			}
			switch (Type)
			{
				case 1: //      'start
					SendMsgToLEDBlinky(FE_EVENT_SCREENSAVER_START);
					bScreensaverRunning = true;
					break;
				case 2: //        'quit
					SendMsgToLEDBlinky(FE_EVENT_SCREENSAVER_QUIT);
					bScreensaverRunning = false;
					break;
			}

			return true;

		}

		public bool Input_Joystick(bool[] Buttons)
		{
			return true;
		}

		public bool Event_GameExControl(int Type)
		{
			switch ((GameExControl_Type) Type)
			{
				case GameExControl_Type.Up:
					return true;
				case GameExControl_Type.Down:
					return true;
				case GameExControl_Type.Left:
					return true;
				case GameExControl_Type.Right:
					return true;
				case GameExControl_Type.SelectEnter:
					return true;
				case GameExControl_Type.Back:
					return true;
				case GameExControl_Type.Home:
					return true;
				case GameExControl_Type.PageUp:
					return true;
				case GameExControl_Type.PageDown:
					return true;
				case GameExControl_Type.AlphaPageUp:
					return true;
				case GameExControl_Type.AlphaPageDown:
					return true;
				case GameExControl_Type.VolumeUp:
					return true;
				case GameExControl_Type.VolumeDown:
					return true;
			}

			return true;
		}

		public bool Input_Keyboard(int code, bool usingdirectinput)
		{
			return true;
		}

		public void Event_MAMEListUpdate(int Type, string MAMEROMPath, string MAMEPath, string MAMEExe)
		{
			switch (Type)
			{
				case 0:
					//--- Start
					break;
			}
		}

		private void App_RunCommand(App_CMD_Type Type, int CMD_int, string CMD_String, string CMD_String2)
		{
		}

		public string App_GetEvent
		{
			get
			{
				return _App_GetEvent();
			}
		}

		private string _App_GetEvent() //--- Spit out the event messages
		{
			string App_GetEventRet = "";

			if (GameExEventQueue.Count > 0)
			{
				App_GetEventRet = Convert.ToString(GameExEventQueue[0]);
				GameExEventQueue.RemoveAt(0);
			}

			return App_GetEventRet;
		}

		#region IDisposable Support
		public void Dispose()
		{
			//Do not change this code.  Put cleanup code in Dispose(bool disposing) below.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!(disposed))
			{
				//Perform program clean-up here.
			}

			disposed = true;
		}
		#endregion

		#region "Settings"
		//You have to have all of these below. 
		public string Name
		{
			get { return PluginInfo.Name; }
		}

		public string Version
		{
			get { return PluginInfo.Version; }
		}

		public string Author
		{
			get { return PluginInfo.Author; }
		}

		public string Description
		{
			get { return PluginInfo.Description; }
		}

		public Plugin_Type PluginType
		{
			get { return PluginInfo.PluginType; }
		}


		public string PluginVersion
		{
			get
			{
				return PluginInfo.PluginVersion;
			}
		}

		//--- App Command Types
		public enum App_CMD_Type
		{
			ExitGameEx,
			ShutdownPC,
			RestartPC,
			Minimize,
			Restore,
			ShowPicture,
			ShowWebPage,
			PlayAudioFile,
			LoadSnapImage,
			LoadBackgroundImage,
			MsgBox
		}

		//--- Database Information Structure
		public struct Database
		{
			public string Category;
			public string Year;
			public string Developer;
			public string Description;
		}

		public enum GameExControl_Type
		{
			Up,
			Down,
			Left,
			Right,
			SelectEnter,
			Back,
			Home,
			PageUp,
			PageDown,
			AlphaPageUp,
			AlphaPageDown,
			VolumeUp,
			VolumeDown
		}

		//--- Global Game Information Structure
		public struct Game_Info
		{
			public string EmulatorName;
			public string GameName;
			public string ROMPath;
			public string ROMName;
			public Database GameData;
			public Mame_Info MameInfo;
		}

		//--- MAME Global Game Information Structure
		public struct Mame_Info
		{
			public string Players;
			public string Control;
			public string ParentRom;
		}

		#endregion
		//===========================================================
		//===========================================================
		#endregion
	}
	#endregion

	#region "Do Not Edit (Do Not Touch) Unless you really know what your doing"
	//###############################################################################################################
	//DO NOT EDIT (Do Not Touch) Unless you really know what your doing
	//###############################################################################################################
	public struct GameExInfo
	{
		public string GameExVersion;
	}

	public struct PluginInfo
	{
		public const string Name = "LEDBlinky";
		public const string Version = "7.0.0";
		public const string Author = "Alvetia";
		public const string Description = "LEDBlinky Arcade LED Control Plugin for GameEx x64 (use with 64-bit versions of GameEx)";
		public const Plugin_Type PluginType = Plugin_Type.Emulator;

		public const string PluginVersion = "1.3";
		public string Dummy;
	}

	public enum Plugin_Type
	{
		Emulator,
		Stand_Alone
	}

	//###############################################################################################################
	//DO NOT EDIT (Do Not Touch) Unless you really know what your doing
	//###############################################################################################################
	#endregion
}
