/*
 * Appends lines tagged with level and card type to a daily UTF-8 file in the Log folder beside the
 * assembly, and reads the last status line of UKey2.log. Reads and writes share one lock. Write
 * failures are ignored, while ReadUKey2LastLn lets read errors reach its caller.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 日志：写入程序集目录下Log\FTaxBase_yyyyMMdd.log；抄税状态（UKey2）日志为Log\UKey2.log
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Set by setLogCardType and stamped on every later line; null is stored as "".
        /// </summary>
        private static string _cardType = "";

        /// <summary>
        /// 日志目录
        /// </summary>
        private static string LogPath
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Log"); }
        }

        public static void setLogCardType(string cardType)
        {
            _cardType = cardType ?? "";
        }

        public static void Debug(string msg)
        {
            Write("DEBUG", msg);
        }

        public static void Info(string msg)
        {
            Write("INFO", msg);
        }

        public static void Error(string msg)
        {
            Write("ERROR", msg);
        }

        /// <summary>
        /// 读取抄税状态日志的最后一行（时间#状态#说明），没有时返回"000"
        /// </summary>
        public static string ReadUKey2LastLn()
        {
            string file = Path.Combine(LogPath, "UKey2.log");
            lock (_lock)
            {
                if (!File.Exists(file))
                {
                    return "000";
                }
                string[] lines = File.ReadAllLines(file, Encoding.UTF8);
                // Scans from the end so trailing blank lines are skipped; a file with only blank
                // lines gives "000", as a missing file does.
                for (int i = lines.Length - 1; i >= 0; i--)
                {
                    if (lines[i].Trim() != "")
                    {
                        return lines[i].Trim();
                    }
                }
                return "000";
            }
        }

        private static void Write(string level, string msg)
        {
            try
            {
                lock (_lock)
                {
                    // Creates the Log folder on first use, inside the try, so a folder that cannot
                    // be created is also ignored.
                    Directory.CreateDirectory(LogPath);
                    // The name uses the date at write time, so each calendar day gets its own
                    // file.
                    string file = Path.Combine(LogPath, "FTaxBase_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] [" + _cardType + "] " + msg + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // 写日志失败不影响业务
            }
        }
    }
}
