/*
 * Writes log entries to three places in turn: a Log.txt file under the shared application data
 * folder, the console, and the Windows event log under one fixed source name. Any failure along
 * the way is swallowed, and the message then reaches only the console.
 */
using System;

using System.IO;
using System.Diagnostics;
using System.Data.Common;

namespace BrilaNia.PromocionesPlugin.PromocionesUtils
{
  public  static class LogHelper
    {
        public const string APPLICATION_LOG_SOURCE="Promociones App";
        public static void Log(Exception e, string appInfo = "")
        {
            LogMessage((string.IsNullOrEmpty(appInfo) ? "" : appInfo + Environment.NewLine) + e.Message + Environment.NewLine + e.StackTrace, isError: true);
        }
        public static void Log(string message)
        {
            LogMessage(message, isError: false);
        }

        private static void LogMessage(string message, bool isError)
        {
            try
            {
                string logPath = Util.GetApplicationPath() + "Log.txt";

                // The timestamp uses day/month/year with a 24-hour clock. The "ERROR:" prefix goes
                // only to the file and the console; the event log marks errors through the entry
                // type instead.
                message = string.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now) + ": " + message;
                string msg = (isError ? "ERROR:" : "") + message;

                File.AppendAllText(logPath, msg + Environment.NewLine);
                Console.WriteLine(msg);
                if (isError)
                    EventLog.WriteEntry(APPLICATION_LOG_SOURCE, message, EventLogEntryType.Error);
                else
                    EventLog.WriteEntry(APPLICATION_LOG_SOURCE, message, EventLogEntryType.Information);
            }
            catch
            {
                Console.WriteLine(message);
            }
        }
    }
}
