using System;
using System.IO;
using System.Reflection;
using hi2txt.lang_common.io;
using hi2txt.lang_common.util;

namespace hi2txt.wellano.hi2txt {

    /// <summary>
    /// The program's start: the first argument is the command word, and the command gets all the
    /// arguments.
    /// </summary>
    public class CmdManager {

        public static void Main (string[] args) {
            switch (args.Length > 0 ? args [0] : "") {
                case "-list":
                    CmdList.main (args);
                    break;

                case "-r":
                    CmdTxt.main (args);
                    break;

                default:
                    Log.err ("unknown command '" + (args.Length > 0 ? args [0] : "") + "': use -list or -r.");
                    Environment.Exit (1);
                    break;
            }
        }

        public static string getAbsoluteRootPath () {
            return Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location);
        }

        public static string getWorkingDirPath () {
            return Directory.GetCurrentDirectory ();
        }

        /// <summary>
        /// The descriptions folder: descr, or descr/descrSubdir when a subfolder is given; without
        /// descr, the program's folder.
        /// </summary>
        public static string guessDescriptionDir (string descr, string descrSubdir) {
            if (descr == null) {
                return getAbsoluteRootPath ();
            }
            return descrSubdir == null ? descr : PathX.combine (descr, descrSubdir);
        }
    }
}
