/*
 * Appends one timestamped line per call to a fixed log file at the root of drive C:, creating the
 * file if it is absent, and swallows any I/O failure so that logging never throws to the caller.
 */
using System;
using System.Text;
using System.IO;

namespace activation
{
    class CommonTextLog
    {
        static readonly string programDataPath = @"C:\";

        public void AddTextLog(string errMsg)
        {
            string logFilename = "test4registerunit";

            StringBuilder loggingFile = new StringBuilder(programDataPath);
            loggingFile.AppendFormat(@"\{0}.log", logFilename);
            try
            {
                using (FileStream fsLoggingFile = new FileStream(loggingFile.ToString(), FileMode.OpenOrCreate))
                {
                    if (null != fsLoggingFile)
                    {
                        // OpenOrCreate starts at offset 0 of an existing file, so moving to Length
                        // makes each write append after earlier entries instead of overwriting
                        // them.
                        fsLoggingFile.Position = fsLoggingFile.Length;

                        StreamWriter swLogFile = new StreamWriter(fsLoggingFile);
                        swLogFile.Write(DateTime.Now.ToString() + ": " + errMsg + System.Environment.NewLine);
                        swLogFile.Flush();
                        swLogFile.Close();

                        fsLoggingFile.Close();
                    }
                }
            }
            catch
            {

            }
        }
    }
}
