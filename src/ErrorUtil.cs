using System;
using System.Diagnostics;

namespace SyteLio.ErrorReporting
{
	/// <summary>
	/// Writes the library's trace lines and errors, one line each, to System.Diagnostics.Trace.
	/// </summary>
	public class ErrorUtil
	{
		public static void ReportSilentMsg(String msg)
		{
			Trace.WriteLine(msg);
		}

		public static void ReportSilentException(Exception ex)
		{
			Trace.WriteLine(ex.GetType().Name + ": " + ex.Message);
		}

		/// <summary>
		/// Also writes the line to standard error, so that it is seen.
		/// </summary>
		public static void ReportException(Exception ex)
		{
			ReportSilentException(ex);
			Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message);
		}
	}
}
