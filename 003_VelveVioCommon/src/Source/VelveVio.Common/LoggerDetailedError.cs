using System;
using System.Diagnostics;
using System.Text;

namespace VelveVio.Common
{
    /// <summary>
    /// This class provides the methods to prepare the error log information.
    /// </summary>
    public static class LoggerDetailedError
    {
        /// <summary>
        /// Gets the detailed error message of the passed <see cref="Exception"/>
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetDetailedErrorMessage(Exception ex)
        {
            StringBuilder error = new StringBuilder();
            try
            {
                string callingMethodName = new StackFrame(1, true).GetMethod().Name;
                string callingMethodNamespace = new StackFrame(1, true).GetMethod().ReflectedType.FullName;

                error.Append(LoggerDetailedError.RefineMessage(ex.Message) + Environment.NewLine);
                if (ex.InnerException != null)
                {
                    error.Append("  " + LoggerDetailedError.RefineMessage(Convert.ToString(ex.InnerException)) + Environment.NewLine);
                }
                error.Append("  " + ex.StackTrace + " ");

                error.Append(LoggerDetailedError.GetMemoryDumpInformation());
            }
            catch (Exception)
            {
            }
            return error.ToString();
        }

        /// <summary>
        /// This method provides current memory usage by process
        /// </summary>
        /// <returns></returns>
        public static string GetMemoryDumpInformation()
        {
            string message = "";
            try
            {
                Process proc = Process.GetCurrentProcess();
                message = "Total Memory in Use (in MB): " + (proc.WorkingSet64 / 1024 / 1024).ToString();
                message = message + ", Private Memory in Use (in MB): " + (proc.PrivateMemorySize64 / 1024 / 1024).ToString();
                message = message + ", Peak Memory Usage (in MB): " + (proc.PeakWorkingSet64 / 1024 / 1024).ToString();
                message = message + ", Reserved Virtual Memory (in MB): " + (proc.VirtualMemorySize64 / 1024 / 1024).ToString();
                message = message + ", Pageable Kernel Memory (in MB): " + (proc.PagedMemorySize64 / 1024 / 1024).ToString();
                message = message + ", Non-Pageable Kernel Memory (in MB): " + (proc.NonpagedSystemMemorySize64 / 1024 / 1024).ToString();
                message = message + ", Open Handles: " + proc.HandleCount.ToString();
                message = message + ", Open Threads: " + proc.Threads.Count.ToString();
            }
            catch (Exception)
            {
            }
            return message;
        }

        /// <summary>
        /// This method replaces any message mentioning "Hobocopy" or "Robocopy" with a general locked file copy failure message.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string RefineMessage(string message)
        {
            if (String.IsNullOrEmpty(message)) return string.Empty;
            if (message.ToUpper().Contains("HOBOCOPY") || message.ToUpper().Contains("ROBOCOPY")) message = "There was a COM failure in locked file copy.";
             
            return message;
        }
    }
}
