/*
 * Sends messages to the Windows event log under the source "CDAValidator" and appends them, with a
 * timestamp, to CDAValidator.log in the configured log folder.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace CDAValidator
{
    class Logging
    {
        static string src = "CDAValidator";
        /// <summary>
        /// Read once during static initialization, so a changed LogFilePath setting takes effect
        /// only in a new process.
        /// </summary>
        static string sLogFile = CDAValidator.ConfigSettings.Default.LogFilePath + "\\CDAValidator.log";

        public static void eventLog(string message, EventLogEntryType type)
        {
            using (EventLog tLog = new EventLog())
            {
                tLog.Source = src;
                tLog.WriteEntry(message, type);
            }
        }

        public static void eventLog(Exception ex)
        {
            // The stack trace is appended so the event log entry shows where the exception came
            // from.
            string message = ex.Message + "\n" + ex.StackTrace;
            eventLog(message, EventLogEntryType.Error);
        }

        public static void writeLog(string Message)
        {
            if (!File.Exists(sLogFile))
            {
                File.Create(sLogFile).Dispose();
            }
            StreamWriter objWriter = File.AppendText(sLogFile);
            // The timestamp is day/month/year with a 24-hour clock and no leading zero on the
            // hour; "/" is the current culture's date separator.
            objWriter.WriteLine(DateTime.Now.ToString("dd/MM/yyyy H:mm") + " " + Message);
            objWriter.Close();
        }
    }
}
