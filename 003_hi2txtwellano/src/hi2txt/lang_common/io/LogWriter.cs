/*
 * Appends text to log.txt in the directory of the running assembly. Each call opens the file,
 * writes and closes it again, and File.AppendText creates the file if it is absent. Any exception
 * is swallowed, so a failed log write never reaches the caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace hi2txt.lang_common.io {
    public static class LogWriter {
        public static void WriteLine (string logMessage) {
            // The folder is resolved on every call, and the file path is built by adding a
            // backslash and log.txt.
            String strPath = Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location);
            try {
                using (StreamWriter txtWriter = File.AppendText (strPath + "\\log.txt")) {
                    LogWriteLine (logMessage, txtWriter);
                }
            } catch (Exception) {
            }
        }

        public static void WriteLine () {
            String strPath = Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location);
            try {
                using (StreamWriter txtWriter = File.AppendText (strPath + "\\log.txt")) {
                    LogWriteLine ("", txtWriter);
                }
            } catch (Exception) {
            }
        }

        public static void Write (string logMessage) {
            String strPath = Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location);
            try {
                using (StreamWriter txtWriter = File.AppendText (strPath + "\\log.txt")) {
                    LogWrite (logMessage, txtWriter);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Writes rather than reads: it logs the given text as an echoed input line with a '&lt;'
        /// prefix.
        /// </summary>
        public static void ReadLine (string logMessage) {
            String strPath = Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location);
            try {
                using (StreamWriter txtWriter = File.AppendText (strPath + "\\log.txt")) {
                    LogReadLine (logMessage, txtWriter);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// These helpers write to a writer that the caller owns and do not close it; the public
        /// methods above dispose theirs through using.
        /// </summary>
        public static void LogWriteLine (string logMessage, TextWriter txtWriter) {
            try {
                txtWriter.WriteLine (logMessage);
            } catch (Exception) { }
        }

        public static void LogWrite (string logMessage, TextWriter txtWriter) {
            try {
                txtWriter.Write (logMessage);
            } catch (Exception) { }
        }

        public static void LogReadLine (string logMessage, TextWriter txtWriter) {
            try {
                txtWriter.WriteLine ("<" + logMessage);
            } catch (Exception) { }
        }
    }
}
