/*
 * Loads key=value pairs from skfp.update.properties into a case-insensitive map that GetProperty
 * reads, returning "" for any missing key; LoadProperty must run first or every key reads as
 * empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace skfp.update
{
    /**
     * 升级程序配置，读取升级程序同目录的 skfp.update.properties（每行 key=value，# 开头为注释）
     */
    public static class PropertyUtil
    {
        private static Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void LoadProperty()
        {
            Dictionary<string, string> loaded = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string file = Path.Combine(Application.StartupPath, "skfp.update.properties");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int index = line.IndexOf('=');
                    // index > 0 skips lines without '=' or with an empty key; a later duplicate
                    // key overwrites an earlier one, and "a=b=c" gives key "a" and value "b=c".
                    if (index > 0 && !line.TrimStart().StartsWith("#"))
                    {
                        loaded[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                    }
                }
            }
            // The whole map is swapped in at once, so a missing file clears earlier settings.
            properties = loaded;
        }

        public static string GetProperty(string key)
        {
            string value;
            return properties.TryGetValue(key, out value) ? value : "";
        }
    }
}
