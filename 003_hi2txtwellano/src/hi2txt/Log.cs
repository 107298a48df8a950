/*
 * Writes errors to standard error with an immediate flush, and writes traces to standard output
 * only while the static switch set by enableTrace is on.
 */
using System;

using hi2txt.lang_common.io;


namespace hi2txt.wellano.hi2txt
{
	/// <summary>
	/// Log
	/// </summary>
	public class Log
	{
		protected static bool mEnableTrace = false;

		public static void  enableTrace(bool enable)
		{
			Log.mEnableTrace = enable;
		}

		public static void  err(System.String msg)
		{
			ConsoleX.ErrorWriteLine("ERROR: " + msg);
			ConsoleX.ErrorFlush();
		}

		public static void  trace(System.String msg)
		{
			if (mEnableTrace)
			{
				ConsoleX.WriteLine("TRACE: " + msg);
			}
		}

		public static void  printStackTrace(System.Exception ex)
		{
			// Logs only the stack trace text, not the exception message.
			Log.err(ex.StackTrace);
		}
	}
}
