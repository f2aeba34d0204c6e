using System;
using System.Diagnostics;

namespace Brirero.DiagLib
{
	/// <summary>
	/// A named log that writes each line through System.Diagnostics.Trace, with its level and
	/// the name of the log.
	/// </summary>
	public sealed class DiagLogger
	{
		private readonly string _Name;

		public DiagLogger(string name)
		{
			_Name = name;
		}

		public void Info(string message)
		{
			Write("INFO", message);
		}

		public void InfoFormat(string format, params object[] args)
		{
			Write("INFO", string.Format(format, args));
		}

		public void Warn(string message)
		{
			Write("WARN", message);
		}

		public void DebugEx(string message, Exception exception)
		{
			Write("DEBUG", message + " " + exception);
		}

		public void ErrorEx(string message, Exception exception)
		{
			Write("ERROR", message + " " + exception);
		}

		private void Write(string level, string message)
		{
			Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}", DateTime.Now, level, _Name, message));
		}
	}
}
