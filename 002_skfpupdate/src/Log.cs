/*
 * Appends timestamped lines tagged DEBUG or ERROR to skfp.update.log beside the executable. One
 * lock serializes writers from the UI and background threads, and any I/O failure is swallowed so
 * logging never interrupts the update.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace skfp.update
{
    /**
     * 升级日志，写在升级程序同目录的 skfp.update.log 中；UI线程和后台线程都会调用，写日志失败不抛出异常
     */
    public static class Log
    {
        private static readonly object lockObj = new object();

        public static void LogDebug(string msg)
        {
            write("DEBUG", msg);
        }

        public static void LogError(string msg)
        {
            write("ERROR", msg);
        }

        private static void write(string level, string msg)
        {
            try
            {
                lock (lockObj)
                {
                    // Each call opens, appends and closes the file, so no handle is held between
                    // calls.
                    File.AppendAllText(Path.Combine(Application.StartupPath, "skfp.update.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
