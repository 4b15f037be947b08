using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace General
{
    public static class Helpers
    {
        private static readonly object logLock = new object();
        private static Mutex mutex;

        /// <summary>
        /// Appends a dated line to the log file in the settings folder. Never throws.
        /// </summary>
        public static void Log(string message)
        {
            try
            {
                lock (logLock)
                {
                    Directory.CreateDirectory(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__);
                    File.AppendAllText(Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_LOG__),
                                       DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss ") + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void ShowDebug(string message)
        {
            ShowDebug(message, false);
        }

        /// <summary>
        /// Writes to the debug output; with showInRelease also to the trace output, which a
        /// release build keeps.
        /// </summary>
        public static void ShowDebug(string message, bool showInRelease)
        {
            if (showInRelease)
                Trace.WriteLine(message);
            else
                Debug.WriteLine(message);
        }

        /// <summary>
        /// Check if another instance of process which executable name is the same with this process is already running.
        /// </summary>
        public static bool IsAlreadyRunning
        {
            get
            {
                bool createdNew;
                string path = new FileInfo(Assembly.GetEntryAssembly().Location).Name;
                mutex = new Mutex(true, @"Global\" + path, out createdNew);
                if (createdNew)
                    mutex.ReleaseMutex();

                return !createdNew;
            }
        }
    }
}
