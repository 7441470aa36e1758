using System;
using System.IO;

namespace FSCore4
{

        /// <summary>
        /// Every message from the library goes to one shared file in the temp folder. The file name
        /// is fixed by logfilename.
        /// </summary>
        public class Logging
        {
            public const string logfilename = "FSPro42Log.Log";

            /// <summary>
            /// This function externalizes the logging system, making it available in a system file
            /// </summary>
            /// <param name="strline"></param>
            /// <param name="component"></param>
            public void Logline(string strline, string component)
            {
                // This is the instance entry point for callers that create a Logging object. It
                // always logs, with verbose off.
                DoLogLine(strline,component,false);
            }

            /// <summary>
            /// Core Logging routine - For accommodating messages to log to the temp folder
            /// </summary>
            /// <param name="strline"></param>
            /// <param name="component"></param>
            /// <param name="verbose"></param>
            static void DoLogLine(string strline, string component,bool verbose = false)
            {
                // The log folder comes from the TMP environment variable, not Path.GetTempPath, so
                // it follows whatever TMP holds for this process; if TMP is unset, the path starts
                // with a bare backslash.
                string logfolder = Environment.GetEnvironmentVariable("TMP");
                string tmplogfile = logfolder + "\\" + logfilename;
                // Append mode (true) adds each entry to the end of the file. The file is opened
                // and closed for every line, so nothing stays buffered between calls.
                StreamWriter tmplog = new StreamWriter(tmplogfile, true);
                // Each entry reads local time, then component, then message, separated by ":::".
                // For example "3/4/2024 10:15:02
                // AM:::FSCore4.Config.GetTableFilePath:::GetTableFilePath=C:\x".
                tmplog.WriteLine(DateTime.Now.ToString() + ":::" + component + ":::" + strline);
                tmplog.Close();
            }

            /// <summary>
            /// This function is used as a low level function to allow logging
            /// </summary>
            /// <param name="strline"></param>
            /// <param name="component"></param>
            /// <param name="verbose"></param>
            public static void LoglineS(string strline, string component,bool verbose = false)
            {
                // VerboseMode is always false here, so a call with verbose set to true writes
                // nothing. Only calls with verbose false reach the file.
                bool VerboseMode = false;
                if (verbose)
                {
                    if (VerboseMode)
                    {
                        DoLogLine(strline, component,false);
                    }
                }
                else
                    DoLogLine(strline, component, false);
            }
        }

}
