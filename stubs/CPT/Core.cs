// Stand-in for the core of the CPT post-processing library (not served by any registry here):
// the status results, the console log and the installation checks that src/ calls.
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Qualcomm.CPT.Core
{
    /// <summary>
    /// Outcome of an operation: an error message of its own and the errors of its children.
    /// </summary>
    public class StatusResult
    {
        private readonly List<StatusResult> childErrors = new List<StatusResult>();

        /// <summary>A new instance on every read, since callers add child errors to the one they got.</summary>
        public static StatusResult Success { get { return new StatusResult(); } }

        public string ErrorMessage { get; private set; }

        public bool HasError { get { return ErrorMessage != null || childErrors.Count > 0; } }

        public static StatusResult Error(string message, Exception exception = null)
        {
            return new StatusResult { ErrorMessage = exception == null ? message : message + " " + exception.Message };
        }

        public static StatusResult ErrorFormat(string format, params object[] args)
        {
            return Error(string.Format(format, args));
        }

        public void AddChildErrors(StatusResult child)
        {
            if (child != null && child.HasError)
                childErrors.Add(child);
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, new[] { ErrorMessage }.Concat(childErrors.Select(c => c.ToString())).Where(m => m != null));
        }
    }

    /// <summary>
    /// Writes one kind of log line to the console, each line behind its prefix.
    /// </summary>
    public class LogWriter
    {
        private readonly string prefix;

        internal LogWriter(string prefix)
        {
            this.prefix = prefix;
        }

        public void WriteLine(string message, Exception exception = null)
        {
            Console.WriteLine(prefix + message + (exception == null ? "" : " " + exception));
        }

        public void WriteLineFormat(string format, params object[] args)
        {
            WriteLine(string.Format(format, args));
        }
    }

    /// <summary>
    /// The console log: plain lines, headers, and the warning and error writers.
    /// </summary>
    public static class Log
    {
        private static readonly LogWriter Plain = new LogWriter("");

        public static LogWriter Warning { get; } = new LogWriter("WARNING: ");

        public static LogWriter Error { get; } = new LogWriter("ERROR: ");

        public static void WriteLine(string message, Exception exception = null)
        {
            Plain.WriteLine(message, exception);
        }

        public static void WriteLineFormat(string format, params object[] args)
        {
            Plain.WriteLineFormat(format, args);
        }

        public static void Header(string title)
        {
            Console.WriteLine("===== " + title + " =====");
        }

        public static void NewLine()
        {
            Console.WriteLine();
        }
    }

    public static class InstallationUtility
    {
        /// <summary>
        /// The build time that the linker wrote into the executable's PE header (seconds since 1970, UTC).
        /// </summary>
        public static DateTime RetrieveLinkerTimestamp()
        {
            byte[] header = new byte[2048];
            using (Stream stream = File.OpenRead((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location))
                stream.Read(header, 0, header.Length);
            int seconds = BitConverter.ToInt32(header, BitConverter.ToInt32(header, 0x3C) + 8);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// Excel registers the class "Excel.Application" when it is installed.
        /// </summary>
        public static bool IsExcelInstalled()
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("Excel.Application"))
                return key != null;
        }
    }
}
