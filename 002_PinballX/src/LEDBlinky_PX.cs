/*
 * Runs as a PinballX plugin that forwards front-end events to a separate LEDBlinky.exe process as
 * WM_COPYDATA text messages. Initialize reads Settings.ini from a LEDBLinky folder beside the
 * plugin assembly, sets up logging and verbosity, then makes sure LEDBlinky is running and sends
 * FE_START plus an initial EMULATOR_SELECTED. Each event handler calls LaunchLEDBlinky, which
 * finds LEDBlinky's window by class name or starts the executable, and then SendMsgToLEDBlinky,
 * which builds "eventID~params" text and interprets the reply. Shared state carries across calls:
 * sLastEmulator ensures a system change is announced once, and bScreensaverRunning suppresses
 * game-start messages. WriteToFile appends timestamped lines to the configured log or the default
 * one.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

using Microsoft.VisualBasic;

// Message-based IPC code:
//
// https://stackoverflow.com/questions/16894365/send-text-using-copydatastruct-structure-c-sharp
// https://stackoverflow.com/questions/5377150/interprocess-communication-ipc-using-sendmessage
//
namespace PinballX
{
    /// <summary>
    /// Holds the same strings that the Plugin properties return; Dummy is its only instance field.
    /// </summary>
    public struct PluginInfo
    {
        public const string Name = "LEDBlinky";
        public const string Version = "7.0.0";
        public const string Author = "Alvetia";
        public const string Description = "LEDBlinky Arcade LED Control Plugin for PinballX x64 (use with 64-bit versions of PinballX)";
        public const string PluginVersion = "1";
        public string Dummy;
    }
    
    /// <summary>
    /// Managed view of the structure whose address PinballX passes to Initialize; marshaling fills
    /// its single string field.
    /// </summary>
    public struct PinballXInfo
    {
        public string Version;
    }

    public class Plugin
    {
        #region Plugin Globals
        /// <summary>
        /// Set by Dispose(bool).
        /// </summary>
        private bool disposed;

        /// <summary>
        /// WM_COPYDATA message number: the Windows message that hands a COPYDATASTRUCT to another
        /// process's window.
        /// </summary>
        private const int WM_COPYDATA = 0x4A;
        /// <summary>
        /// Log path from Settings.ini, made absolute in Initialize when it is a bare name. When it
        /// is empty, writes aimed at sLogFile are dropped, while errors still go to
        /// DefaultLogFileName.
        /// </summary>
        private string sLogFile;

        /// <summary>
        /// Ends with a backslash, so file names are appended directly.
        /// </summary>
        private string sLEDBlinkyFilePath;

        /// <summary>
        /// Window handle of LEDBlinky's main form. It is zero until found and is looked up again on
        /// every LaunchLEDBlinky call.
        /// </summary>
        private IntPtr wLEDBlinkyHandle;
        private bool bVerbose;
        /// <summary>
        /// Set and cleared by Event_ScreenSaver. While it is true, Event_GameRun sends nothing.
        /// </summary>
        private bool bScreensaverRunning;

        /// <summary>
        /// Upper-cased SystemName last announced to LEDBlinky. Null compares as "", so the first
        /// non-empty system is always sent.
        /// </summary>
        private string sLastEmulator;
        private string sLastMsgSentToLEDBlinky;

        /// <summary>
        /// Values placed in dwData to tell LEDBlinky how to process an event. Every call here uses
        /// the ASYNC default.
        /// </summary>
        private const int PROCESS_EVENT_WAIT = 0;
        private const int PROCESS_EVENT_ASYNC = 1;
        
        /// <summary>
        /// An event ID becomes the leading number of the message text; for example, GAME_START is
        /// sent as "3".
        /// </summary>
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

        /// <summary>
        /// dwData carries the processing type, lpData the message text, and cbData the text length
        /// plus one for the terminator.
        /// </summary>
        private struct COPYDATASTRUCT
        {
            public long dwData;
            public long cbData;
            public string lpData;
        }

        /// <summary>
        /// SendMessage does not return until the receiving window procedure has handled the
        /// message; SendMsgToLEDBlinky interprets its result.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(HandleRef hWnd, UInt32 Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
        /// <summary>
        /// ANSI entry point that finds a top-level window by class name; a null title matches any
        /// window title.
        /// </summary>
        [DllImport("user32", EntryPoint = "FindWindowA", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion Plugin Globals

        public Plugin()
        {
            disposed = false;
            wLEDBlinkyHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Used for error messages so that failures are logged even without a LogFile setting. For
        /// example, an empty setting gives the plugin folder plus "LEDBlinky.log".
        /// </summary>
        private string DefaultLogFileName()
        {
            if (string.IsNullOrEmpty(sLogFile))
            {
                return sLEDBlinkyFilePath + "LEDBlinky.log";
            }
            else
            {
                return sLogFile;
            }
        }

        /// <summary>
        /// Appends one line per call, and an empty sFile turns logging off. Empty text writes a
        /// bare timestamp, which Initialize uses as a session separator. I/O errors show a message
        /// box instead of propagating.
        /// </summary>
        private void WriteToFile(String sText, String sFile, bool bIncludeMS = false)
        {
            if (sFile.Length == 0)
            {
                return;
            }

            try
            {
                String sTimeStamp;
                StreamWriter oWriter;

                // Appends to an existing log; otherwise it creates the file.
                if (File.Exists(sFile))
                {
                    oWriter = new StreamWriter(sFile, true);
                }
                else
                {
                    oWriter = File.CreateText(sFile);
                }

                if (bIncludeMS)
                {
                    // The fff specifier adds milliseconds after the seconds.
                    sTimeStamp = DateAndTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff");
                }
                else
                {
                    sTimeStamp = DateAndTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                }

                if (sText.Length == 0)
                {
                    oWriter.WriteLine("[" + sTimeStamp + "]");
                }
                else
                {
                    oWriter.WriteLine("[" + sTimeStamp + "] LEDBlinky_PX64.dll> " + sText);
                }
                oWriter.Close();
            }
            catch (Exception ex)
            {
                // Err().Number comes from the Visual Basic runtime. The box also shows the text
                // that could not be written.
                Interaction.MsgBox("LEDBlinky WriteToFile [" + sFile + "] ERROR " + Information.Err().Number + ": " + ex.Message + "\r\n\r\n" + sText);

                return;
            }
        }

        /// <summary>
        /// Returns true once a LEDBlinky window handle is known. Comparing the old handle with the
        /// new one detects a LEDBlinky instance that has exited or restarted since the last event.
        /// </summary>
        private bool LaunchLEDBlinky()
        {
          IntPtr oldHandle;

            try
            {
                oldHandle = wLEDBlinkyHandle;
                // The lookup is repeated on every call so that a closed or restarted LEDBlinky is
                // picked up; the window class name is the only key.
                wLEDBlinkyHandle = FindWindow("TfrmLEDBlinky", null);
                if ((oldHandle != wLEDBlinkyHandle) && (oldHandle != IntPtr.Zero))
                {
                    WriteToFile("LEDBlinky handle indicates that prior instance has terminated.", DefaultLogFileName());
                }
                if (wLEDBlinkyHandle == IntPtr.Zero)
                {
                    Process LEDBlinkyProc = new Process();
                    try
                    {
                        LEDBlinkyProc.StartInfo.FileName = sLEDBlinkyFilePath + "LEDBlinky.exe";
                        LEDBlinkyProc.Start();
                        // Give the application a few seconds in an attempt to reduce the chances of the
                        // plugin sending a message before LEDBlinky has opened its window, or it ends
                        // up just doing an orderly shutdown if the user supplied invalid arguments
                        //
                        if (LEDBlinkyProc.WaitForInputIdle(10*1000) == false)
                        {
                            // The handle is still zero here, so the next event tries to launch or
                            // find LEDBlinky again.
                            WriteToFile("Timeout expired waiting for LEDBlinky.exe to become idle.", DefaultLogFileName());
                            return(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteToFile("Unable to create process [" + sLEDBlinkyFilePath + "LEDBlinky.exe]. Error: " + ex.Message, DefaultLogFileName());
                        return (false);
                    }


                    // A second lookup is needed because the process can be idle yet have no
                    // window, for example after exiting on bad settings.
                    wLEDBlinkyHandle = FindWindow("TfrmLEDBlinky", null);
                    if (wLEDBlinkyHandle == IntPtr.Zero)
                    {
                        WriteToFile("Unable to find LEDBlinky.exe window handle.", DefaultLogFileName());
                        return (false);
                    }
                    if (bVerbose)
                    {
                        // Written only in verbose mode, and only to the configured log.
                        WriteToFile("LEDBlinky.exe window handle: " + wLEDBlinkyHandle.ToString(), sLogFile);
                    }
                }

                return (true);
            }
            catch (Exception ex)
            {
                WriteToFile("LaunchLEDBlinky ERROR: " + ex.Message, DefaultLogFileName());
                return (false);
            }
        }

        /// <summary>
        /// Message text is the event number, optionally followed by "~" and the parameters. For
        /// example, GAME_SELECTED with "ABC" is sent as "9~ABC". Returns false on any failure and
        /// never throws.
        /// </summary>
        private bool SendMsgToLEDBlinky(Int32 nEventID, string sMsgParams = "", Int32 nProcessType = PROCESS_EVENT_ASYNC)
        {
            try
            {
                COPYDATASTRUCT cds;
                IntPtr nRetVal;
                string sMsgText;

                sMsgText = nEventID.ToString();
                if (sMsgParams != "")
                {
                    sMsgText = sMsgText + "~" + sMsgParams;
                }

                cds.dwData = nProcessType;
                cds.lpData = sMsgText;
                // Counts characters plus one for the terminating null.
                cds.cbData = cds.lpData.Length + 1;

                if (sMsgParams == "")
                {
                    WriteToFile("Sending event message [" + EventIDToName(nEventID) + "].", sLogFile);
                }
                else
                {
                    WriteToFile("Sending event message [" + EventIDToName(nEventID) + " " + sMsgParams + "].", sLogFile);
                }

                // KeepAlive keeps this object reachable until the synchronous call has returned.
                nRetVal = SendMessage(new HandleRef(null, wLEDBlinkyHandle), WM_COPYDATA, IntPtr.Zero, ref cds);
                GC.KeepAlive(this);

                // A return of 0 means success, -1 means LEDBlinky rejected the event, and anything
                // else, including no handler, counts as a send failure.
                if (nRetVal.ToInt32() == 0)
                {
                    if ((bVerbose) && (nProcessType == PROCESS_EVENT_WAIT))
                    {
                        WriteToFile("LEDBlinky.exe has completed processing event message [" + EventIDToName(nEventID) + " " + sMsgParams + "].", sLogFile);
                    }
                    return (true);
                }
                else if (nRetVal.ToInt32() == -1)
                {
                    WriteToFile("LEDBlinky.exe reports failure for event [" + EventIDToName(nEventID) + "].", DefaultLogFileName());
                    return (false);
                }
                else
                {
                    WriteToFile("Failed sending event message to LEDBlinky.exe [" + sMsgText + "].", DefaultLogFileName());
                    return (false);
                }
            }
            catch (Exception ex)
            {
                WriteToFile("SendMsgToLEDBlinky ERROR: " + ex.Message, DefaultLogFileName());
                return (false);
            }
        }

        /// <summary>
        /// Gives the names used in log lines. FE_EVENT_NONE and unknown IDs map to "".
        /// </summary>
        private string EventIDToName(Int32 nEventID)
        {
            switch (nEventID)
            {
                case FE_EVENT_FE_START:
                    return("FE_START");
                case FE_EVENT_FE_QUIT:
                    return ("FE_QUIT");              
                case FE_EVENT_GAME_START:
                    return ("GAME_START");                
                case FE_EVENT_GAME_QUIT:
                    return ("GAME_QUIT");                 
                case FE_EVENT_SCREENSAVER_START:
                    return ("SCREENSAVER_START");                   
                case FE_EVENT_SCREENSAVER_QUIT:
                    return ("SCREENSAVER_QUIT");
                case FE_EVENT_EMULATOR_SELECTED:
                    return ("EMULATOR_SELECTED");                    
                case FE_EVENT_LIST_SELECTED:
                    return ("LIST_SELECTED");                    
                case FE_EVENT_GAME_SELECTED:
                    return ("GAME_SELECTED");                 
                default:
                    return ("");
            }
        }

        #region IPlugin Implementation
        /// <summary>
        /// These property values match the PluginInfo constants.
        /// </summary>
        public string Name { get { return "LEDBlinky"; } }
        public string Version { get { return "7.0.0"; } }
        public string Author { get { return "Alvetia"; } }
        public string Description { get { return "LEDBlinky Arcade LED Control Plugin for PinballX x64 (use with 64-bit versions of PinballX)"; } }
        public string PluginVersion { get { return "1"; } }

        /// <summary>
        /// Game data passed by pointer to the game events. Field order and types define the
        /// marshaled layout, so they must match the structure the host supplies.
        /// </summary>
        public struct PlugInInfo_1
        {
            public string System;
            public string SystemName;					
            public string INI;
            public string GameName;
            public string GameDescription;				
            public string GameShortDescription;			
            public string TableFile;					
            public string TablePath;				
            public string Parameters;					
            public Int32 DisplayWidth;				
            public Int32 DisplayHeight;				
            public Int32 DisplayRotation;				
            public bool DisplayWindowed;				

            public Int32 PlayFieldDisplayNbr;			
            public Int32 BackGlassDisplayNbr;			
            public Int32 DMDDisplayNbr;				

            public string Filter;					

            public string VideoImage_Playfield;			
            public string VideoImage_BackGlass;			
            public string VideoImage_DMD;				
            public string VideoImage_Wheel;			
            public string LastPlayed;				
            public Int64 TimesPlayed;				
            public Int64 SecondsPlayed;				
            public string HighScore_1;				
            public string HighScore_2;				
            public string HighScore_3;				
            public Int32 Rating;						
        }

        /// <summary>
        /// The order of steps matters: the folder path comes before the settings, logging before
        /// the launch, and the launch before any message. Returns false when Settings.ini is
        /// missing, LEDBlinky cannot be reached, or FE_START fails; the EMULATOR_SELECTED result is
        /// ignored.
        /// </summary>
        public bool Initialize(IntPtr InfoPtr)
        {
            PinballXInfo PinballXInfo;
            IniReader iniFile;
            string sIniFile;

            // PtrToStructure returns a boxed struct. A null result falls back to a default
            // PinballXInfo.
            PinballXInfo = (Marshal.PtrToStructure(InfoPtr, typeof(PinballXInfo)) as PinballXInfo?) ?? new PinballXInfo();

            // Resolves the LEDBLinky folder beside the plugin assembly, not the current directory.
            sLEDBlinkyFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\LEDBLinky\\";

            sIniFile = sLEDBlinkyFilePath + "Settings.ini";
            if (!File.Exists(sIniFile))
            {
                WriteToFile("Missing [" + sIniFile + "].", DefaultLogFileName());
                return (false);
            }
            iniFile = new IniReader(sIniFile);
            sLogFile = iniFile.ReadString("OtherSettings", "LogFile", "");
            if (sLogFile.Length > 0)
            {
                // A bare name has an empty directory part, so "x.log" becomes the plugin folder
                // plus "x.log".
                if (Path.GetDirectoryName(sLogFile).Length == 0)
                {
                    sLogFile = sLEDBlinkyFilePath + sLogFile;
                }
            }
            // Only the exact value 1 enables verbose logging.
            if (iniFile.ReadInteger("OtherSettings", "Verbose", 0) == 1)
            {
                bVerbose = true;
            }
            else
            {
                bVerbose = false;
            }

            WriteToFile("", sLogFile);
            WriteToFile("LEDBlinky PinballX Plugin v7.0.0", sLogFile);

            if (LaunchLEDBlinky() == false)
            {
                return (false);
            }

            if (SendMsgToLEDBlinky(FE_EVENT_FE_START) == false)
            {
                return (false);
            }

            // sLastEmulator is left unset, so the first game selection still announces its own
            // system.
            SendMsgToLEDBlinky(FE_EVENT_EMULATOR_SELECTED, "PinballX");

            return (true);
        }

        /// <summary>
        /// Starts the configuration tool with argument "6" and does not wait for it. The path is
        /// built from the current directory, and a launch failure is shown in a message box.
        /// </summary>
        public void Configure()
        {
            Process configProc;
            string sExecName;

            sExecName = Directory.GetCurrentDirectory() + "\\plugins\\LEDBLinky\\LEDBlinkyConfig.exe";            

            configProc = new Process();
            try
            {
                configProc.StartInfo.FileName = sExecName;
                configProc.StartInfo.Arguments = "6";
                configProc.Start();
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("Unable to launch [" + sExecName + "].\r\n\r\nError: " + ex.Message, MsgBoxStyle.Exclamation, "LEDBlinky");
            }
        }
        /// <summary>
        /// LaunchLEDBlinky may start LEDBlinky only so that it receives FE_QUIT.
        /// </summary>
        public void Event_App_Exit()
        {
            if (LaunchLEDBlinky())
            {
                SendMsgToLEDBlinky(FE_EVENT_FE_QUIT);
            }
            return;
        }

        /// <summary>
        /// Announces the system only when it differs from the last one, then sends the game name.
        /// For example, selecting a game on system xyz after another system sends "7~XYZ", then
        /// "9~ABC".
        /// </summary>
        public void Event_GameSelect(IntPtr InfoPtr)
        {
            PlugInInfo_1 MyGameInfo;
            string sEmulator;

            MyGameInfo = (Marshal.PtrToStructure(InfoPtr, typeof(PlugInInfo_1)) as PlugInInfo_1?) ?? new PlugInInfo_1();

            sEmulator = Strings.UCase(MyGameInfo.SystemName);

            if (LaunchLEDBlinky())
            {
                if (sEmulator != (sLastEmulator ?? ""))
                {
                    sLastEmulator = sEmulator;
                    SendMsgToLEDBlinky(FE_EVENT_EMULATOR_SELECTED, sEmulator);
                }

                SendMsgToLEDBlinky(FE_EVENT_GAME_SELECTED, Strings.UCase(MyGameInfo.GameName));
            }
        }

        /// <summary>
        /// Returns true on every path, so a LEDBlinky failure never blocks the game. A changed
        /// system is appended to the game name instead of sent separately, as in "3~ABC~XYZ".
        /// </summary>
        public bool Event_GameRun(IntPtr InfoPtr)
        {
            PlugInInfo_1 MyGameInfo;
            string sEmulator;

            MyGameInfo = (Marshal.PtrToStructure(InfoPtr, typeof(PlugInInfo_1)) as PlugInInfo_1?) ?? new PlugInInfo_1();

            sEmulator = Strings.UCase(MyGameInfo.SystemName);

            if (bScreensaverRunning)
            {
                // LEDBlinky does not need to know about these events. 
                //
                return (true);
            }

            if (LaunchLEDBlinky() == false)
            {
                return (true);
            }

            // Updating sLastEmulator here also stops the next GameSelect from sending
            // EMULATOR_SELECTED for the same system.
            if (sEmulator != (sLastEmulator ?? ""))
            {
                sLastEmulator = sEmulator;
                SendMsgToLEDBlinky(FE_EVENT_GAME_START, Strings.UCase(MyGameInfo.GameName) + "~" + sEmulator);
            }
            else
            {
                SendMsgToLEDBlinky(FE_EVENT_GAME_START, Strings.UCase(MyGameInfo.GameName));
            }

            return (true);
        }

        /// <summary>
        /// InfoPtr is not read; GAME_QUIT carries no parameters.
        /// </summary>
        public void Event_GameExit(IntPtr InfoPtr)
        {
            if (LaunchLEDBlinky())
            {
                SendMsgToLEDBlinky(FE_EVENT_GAME_QUIT);
            }
            return;
        }

        /// <summary>
        /// Type 1 starts the screensaver and type 2 ends it; other values send nothing. The flag is
        /// updated whether or not the message succeeded.
        /// </summary>
        public bool Event_ScreenSaver(int Type)
        {
            if (LaunchLEDBlinky() == false)
            {
                return (true);
            }

            switch (Type)
            {
                case 1:
                    SendMsgToLEDBlinky(FE_EVENT_SCREENSAVER_START);
                    bScreensaverRunning = true;
                    break;
                case 2:
                    SendMsgToLEDBlinky(FE_EVENT_SCREENSAVER_QUIT);
                    bScreensaverRunning = false;
                    break;
            }

            return (true);
        }

        /// <summary>
        /// Returns the Parameters field from the host's structure unchanged.
        /// </summary>
        public string Event_Parameters(IntPtr InfoPtr)
        {
            PlugInInfo_1 sys_info;

            sys_info = (Marshal.PtrToStructure(InfoPtr, typeof(PlugInInfo_1)) as PlugInInfo_1?) ?? new PlugInInfo_1();

            return (sys_info.Parameters);
        }

        // not implemented at this time
        public bool Event_DisableDMD()
        {
            return (false);
        }

        // not implemented at this time
        public bool Event_Input(bool[] Input_Keys, bool[] Input_Buttons, Int32 PinballXStatus)
        {
            bool nKeyDown_Exit;
            bool nKeyDown_LB;

            nKeyDown_Exit = Input_Keys[160];
            nKeyDown_LB = Input_Buttons[0];

            return (false);
        }

        #endregion IPlugin Implementation
        #region Disposal

        /// <summary>
        /// SuppressFinalize tells the runtime not to run a finalizer for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records disposal; repeated calls leave the flag true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
            }
            disposed = true;
        }
        #endregion
    }
}
