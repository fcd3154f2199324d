/*
 * Reads and writes text files, checks a file against an expected CRC-32, and runs the package's
 * SQL scripts against the SQLite database named by the DBPath setting, so
 * PropertyUtil.LoadProperty must have run before updateDB.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Hashing;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;

namespace skfp.update
{
    /**
     * 升级文件和数据库的工具类
     */
    public class UpdateUtil
    {
        /**
         * 读取文件全部内容（按BOM识别编码，默认UTF-8，返回内容不含BOM）
         */
        public string getFileContent(string path)
        {
            return File.ReadAllText(path);
        }

        /**
         * 比较文件的CRC-32与CRCValue（十六进制，不区分大小写）
         */
        public bool compareFileCRC(string filePath, string crc)
        {
            uint crcValue;
            // Text that does not parse as hex, such as an empty string, makes the comparison false
            // without opening the file.
            if (!uint.TryParse(crc.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out crcValue))
            {
                return false;
            }
            Crc32 fileCrc = new Crc32();
            using (FileStream stream = File.OpenRead(filePath))
            {
                fileCrc.Append(stream);
            }
            return fileCrc.GetCurrentHashAsUInt32() == crcValue;
        }

        /**
         * 保存文件（UTF-8）
         */
        public void saveFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        /**
         * 更新数据库：按文件名顺序，在配置DBPath所指的本地数据库上执行升级包 UpdateFiles\KP\db 下的 *.sql 脚本
         */
        public void updateDB()
        {
            string dbPath = PropertyUtil.GetProperty("DBPath");
            string scriptPath = Application.StartupPath + "\\UpdateFiles\\KP\\db";
            if (string.IsNullOrWhiteSpace(dbPath) || !Directory.Exists(scriptPath))
            {
                return;
            }
            string[] scripts = Directory.GetFiles(scriptPath, "*.sql");
            if (scripts.Length == 0)
            {
                return;
            }
            // The ordinal case-insensitive sort fixes the run order, so "002.sql" runs before
            // "010.sql" but "10.sql" runs before "9.sql".
            Array.Sort(scripts, StringComparer.OrdinalIgnoreCase);
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            // A relative DBPath is resolved against the startup directory after backslashes become
            // the platform separator; Path.Combine keeps an absolute DBPath as given.
            builder.DataSource = Path.GetFullPath(Path.Combine(Application.StartupPath, dbPath.Replace('\\', Path.DirectorySeparatorChar)));
            using (SqliteConnection conn = new SqliteConnection(builder.ToString()))
            {
                conn.Open();
                // All scripts share one transaction: an exception in any script skips Commit, and
                // disposing the uncommitted transaction rolls back every script.
                using (SqliteTransaction tran = conn.BeginTransaction())
                {
                    foreach (string script in scripts)
                    {
                        Log.LogDebug("执行数据库脚本：" + script);
                        using (SqliteCommand cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = tran;
                            cmd.CommandText = getFileContent(script);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                }
            }
        }
    }
}
