using System;
using System.IO;
using MeldaRix.CLI;

namespace MeldaRix.Libraries.RemoteStorage
{
	public enum LogLevel
	{
		Normal,
		High
	}

	public enum LogMessageType
	{
		Information,
		Error,
		FatalError
	}

	/// <summary>
	/// Writes each message to the console when WriteToConsole is set, and as a dated line to
	/// MIVOZA.logfile when that is not empty.
	/// </summary>
	public static class LogManager
	{
		public static bool WriteToConsole;
		private static readonly object fileLock = new object();

		public static void WriteLog(LogLevel level, LogMessageType type, string message)
		{
			if (WriteToConsole)
				Console.WriteLine(message);
			if (string.IsNullOrEmpty(MIVOZA.logfile))
				return;
			lock (fileLock)
				File.AppendAllText(MIVOZA.logfile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + type + ": " + message + Environment.NewLine);
		}
	}
}
