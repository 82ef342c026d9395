/*
 * Writes timestamped log lines to a text file next to the assembly. The file is opened once in the
 * static constructor, is overwritten on each run and uses code page 1251. Every method writes the
 * time and then its text, and flushes at once. There is no level label, so Info, Debug and Error
 * lines look the same.
 */
using System;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.IO;

namespace Garrevik.Handy.Util
{
	public class Logger
	{
		private static readonly StreamWriter writer;

		private static readonly DateTimeFormatInfo dtf;

		static Logger()
		{
			dtf = new DateTimeFormatInfo();
			// The "F" format in WriteCurrentTime uses this pattern, giving day.month.year
			// hours:minutes.
			dtf.FullDateTimePattern = "dd.MM.yyyy HH:mm";
			// The file name comes from the executing assembly, while the folder comes from the
			// calling assembly's location.
			string fileName = Assembly.GetExecutingAssembly().GetName().Name;
			string path = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath);
			try
			{
				writer = new StreamWriter(path + "/" + fileName + ".txt", false, Encoding.GetEncoding(1251));
			}
			catch (IOException)
			{
				// When the usual file cannot be opened with an IOException, a name with the
				// current date appended is used instead.
				writer = new StreamWriter(path + "/" + fileName + DateTime.Now.ToString("dd_MM_yyyy_T") + ".txt", false, Encoding.GetEncoding(1251));
			}
		}

		/// <summary>
		/// Any logging after this call throws, because the shared writer is closed.
		/// </summary>
		public static void Dispose()
		{
			if (writer != null)
				writer.Close();
		}

		public static void Info(string text)
		{
			WriteCurrentTime();
			writer.WriteLine(text);
			writer.Flush();
		}

		public static void Debug(string text)
		{
			WriteCurrentTime();
			writer.WriteLine(text);
			writer.Flush();
		}

		public static void Error(string text)
		{
			WriteCurrentTime();
			writer.WriteLine(text);
			writer.Flush();
		}

		public static void Error(string text, Exception exception)
		{
			WriteCurrentTime();
			writer.WriteLine(text);
			writer.WriteLine(exception);
			writer.Flush();
		}
		public static void Error(Exception exception)
		{
			WriteCurrentTime();
			writer.WriteLine(exception);
			writer.Flush();
		}
		private static void WriteCurrentTime()
		{
			writer.Write(DateTime.Now.ToString("F", dtf));
			writer.Write(' ');
			writer.Flush();
		}
	}
}
