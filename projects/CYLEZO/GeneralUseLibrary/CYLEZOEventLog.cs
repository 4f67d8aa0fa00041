/*
 * Writes server and client messages to the Windows Application event log under two separate
 * sources. When a server write to the Application log throws, it falls back to an entry in the
 * System log describing that exception, and if that also fails, to a text file in the temp folder.
 * Client writes stop after the System attempt and drop any further failure. Both EventLog objects
 * are created once in the static constructor and shared by every call.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace CYLEZO.GeneralUseLibrary
{
    public static class CYLEZOEventLog
    {
        private static readonly EventLog Log;
        private static readonly EventLog ClientLog;

        static CYLEZOEventLog()
        {
            Log = new EventLog("Application")
                      {
                          Source = "СПЕД"
                      };

            ClientLog = new EventLog("Application")
            {
                Source = "Клієнт СПЕД"
            };
        }

        public static void WriteErrorMessage(string message)
        {
            WriteMessage(message, EventLogEntryType.Error);
        }

        public static void WriteInfoMessage(string message)
        {
            WriteMessage(message, EventLogEntryType.Information);
        }

        public static void WriteMessage(string message, EventLogEntryType eventLogEntryType)
        {
            try
            {
                Log.WriteEntry(message, eventLogEntryType);
            }
            catch (Exception ex)
            {
                try
                {
                    // The System entry carries the exception from the Application write, not the
                    // original message, which is lost on this path.
                    var myLog = new EventLog("System") { Source = "СПЕД (важливо)" };
                    myLog.WriteEntry("Помилка при спробі занести інформацію в системний журнал в гілку Applicaton:\n" + ex.ToString(),
                                     EventLogEntryType.Error);
                }
                catch (Exception subEx)
                {
                    //В случае осечки, пробуем сделать запись в фаил

                    var encoding  =  Encoding.Default;

                    string str = String.Format("Виникла помилка під час занесення інформації в гілку System системного журналу: {0}", subEx);

                    // Only the text of the System failure reaches the file, appended without a
                    // line break; if this append throws, the exception leaves WriteMessage.
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "SpedInstallLog.txt"), str, encoding);
                }
            }
        }

        public static void WriteClientErrorMessage(string message)
        {
            WriteClientMessage(message, EventLogEntryType.Error);
        }

        public static void WriteClientInfoMessage(string message)
        {
            WriteClientMessage(message, EventLogEntryType.Information);
        }

        /// <summary>
        /// Private, so client messages come only through the two wrappers above, as Error or
        /// Information entries.
        /// </summary>
        private static void WriteClientMessage(string message, EventLogEntryType eventLogEntryType)
        {
            try
            {
                ClientLog.WriteEntry(message, eventLogEntryType);
            }
            catch (Exception ex)
            {
                try
                {
                    // Unlike the server path, this EventLog is disposed, and a failure here is
                    // swallowed, so the method returns normally even when both writes fail.
                    using (var myLog = new EventLog("System") { Source = "СПЕД (важливо)" })
                        myLog.WriteEntry("Помилка при спробі занести інформацію в системний журнал в гілку Applicaton:\n" + ex.ToString(),
                                         EventLogEntryType.Error);
                }
                catch
                {
                    
                }
            }
        }
    }
}
