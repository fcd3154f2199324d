/*
 * Converts raw device bytes into dates, strings and numbers, and keeps a per-machine record of
 * invoice rolls in Volumns.dat. The roll methods share _volumnLock and always read the whole list,
 * change it and write it back, so concurrent callers in one process do not lose each other's
 * changes. The file path depends on TaxPropertyUtil.ConfigPath, so it moves once that is
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Alritec.FTaxBase.Synchro;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 金税设备数据的字节、日期换算与本地发票卷记录
    /// </summary>
    public static class CommonTool
    {
        private static readonly object _volumnLock = new object();

        /// <summary>
        /// 10的n次方，如限额指数4为10000
        /// </summary>
        public static double ToPow10(int n)
        {
            return Math.Pow(10, n);
        }

        /// <summary>
        /// 由buf中offset起len个字节取日期时间。mode为2时各字节为BCD码，依次为世纪、年、月、日、时、分、秒；
        /// 否则为二进制值，依次为年（2000年起）、月、日、时、分、秒。不是有效日期时为DateTime.MinValue
        /// </summary>
        public static DateTime AcqTaxDateTime(byte[] buf, int offset, int len, int mode)
        {
            int[] v = new int[7];
            // Fewer than seven bytes leave the remaining fields at 0, and bytes past the seventh
            // are ignored.
            for (int i = 0; i < len && i < 7; i++)
            {
                byte b = buf[offset + i];
                // In BCD mode each nibble is one decimal digit: 0x24 becomes 24, while binary mode
                // keeps it as 36.
                v[i] = mode == 2 ? (b >> 4) * 10 + (b & 0x0F) : b;
            }
            if (mode == 2)
            {
                // Example: BCD bytes 20 24 03 15 10 30 00 give year 20*100+24 = 2024, then month
                // 3, day 15 and 10:30:00.
                return ToDateTime(v[0] * 100 + v[1], v[2], v[3], v[4], v[5], v[6]);
            }
            // Binary mode has no century byte, so year byte 24 gives 2024 and the seventh value is
            // never used.
            return ToDateTime(2000 + v[0], v[1], v[2], v[3], v[4], v[5]);
        }

        /// <summary>
        /// 二进制的年（2000年起）、月、日、时、分、秒
        /// </summary>
        public static DateTime AcqTaxDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second, int mode)
        {
            return AcqTaxDateTime(new byte[] { year, month, day, hour, minute, second }, 0, 6, mode);
        }

        /// <summary>
        /// 二进制的年（2000年起）、月、日、时
        /// </summary>
        public static DateTime AcqTaxDateTime(byte year, byte month, byte day, byte hour)
        {
            // Only four bytes are given, so minute and second are 0.
            return AcqTaxDateTime(new byte[] { year, month, day, hour }, 0, 4, 1);
        }

        private static DateTime ToDateTime(int year, int month, int day, int hour, int minute, int second)
        {
            try
            {
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch (ArgumentOutOfRangeException)
            {
                // An impossible field, such as month 0 from an empty buffer, yields
                // DateTime.MinValue instead of an exception, so callers must test for that value.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 由offset起取到'\0'为止的GBK字符串
        /// </summary>
        public static string GetStingByteArray(byte[] buf, int offset)
        {
            int end = offset;
            // Without a zero byte the scan stops at the end of buf and takes the rest of the
            // buffer.
            while (end < buf.Length && buf[end] != 0)
            {
                end++;
            }
            return TaxCardTool.GetString(buf, offset, end - offset);
        }

        public static byte[] GetSubArray(byte[] buf, int offset, int count)
        {
            byte[] sub = new byte[count];
            Array.Copy(buf, offset, sub, 0, count);
            return sub;
        }

        /// <summary>
        /// 取数字文本（去掉'\0'与空白），空时为"0"
        /// </summary>
        public static string GetStringFromBuffer(byte[] buf, int offset, int len)
        {
            string text = Encoding.ASCII.GetString(buf, offset, len).Replace("\0", "").Trim();
            // Only ASCII is read. Zero padding and spaces are removed, and an all-padding field
            // reads as "0" so numeric parsing still works.
            return text == "" ? "0" : text;
        }

        /// <summary>
        /// 开票软件的部署目录（注册表fwkp.exe的Path），未登记时为程序所在目录
        /// </summary>
        public static string GetAppPath(string signDevFlag)
        {
            string path = TaxCardTool.GetAppPath();
            // signDevFlag does not affect the result.
            return string.IsNullOrEmpty(path) ? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) : path;
        }

        /// <summary>
        /// 签名服务器标识
        /// </summary>
        public static string GetInvSignServer()
        {
            return "CARD";
        }

        public static string GetOrgCode()
        {
            return "";
        }

        /// <summary>
        /// 本机购入、分配、收回的发票卷记录，存于配置目录（TaxCardOpen所设，未设时为程序目录下的Config）
        /// </summary>
        public static string VolumnFile
        {
            // Until TaxPropertyUtil.Initialize runs, ConfigPath is null and the file sits in
            // Config under the application path.
            get { return Path.Combine(TaxPropertyUtil.ConfigPath ?? Path.Combine(GetAppPath("CARD"), "Config"), "Volumns.dat"); }
        }

        public static void AddVolumns(List<InvVolumeApp> volumns)
        {
            lock (_volumnLock)
            {
                List<InvVolumeApp> all = GetVolumns();
                all.AddRange(volumns);
                SaveVolumns(all);
            }
        }

        /// <summary>
        /// 从发票卷中分出number份发票：记录中同一卷（代码与起始号相同）的起始号后移、份数减少；没有该卷时先记下
        /// </summary>
        public static void SetVolumnAllot(InvVolumeApp volumn, string invCode, int number)
        {
            lock (_volumnLock)
            {
                List<InvVolumeApp> all = GetVolumns();
                // A roll is matched by type code and HeadCode - BuyNumber + Number, which each
                // allotment leaves unchanged because it adds number to HeadCode and subtracts it
                // from Number. For example, HeadCode 1000 and Number 50 become 1010 and 40 after
                // allotting 10, and the key stays the same.
                InvVolumeApp item = all.Find(v => v.TypeCode == invCode && v.HeadCode - v.BuyNumber + v.Number == volumn.HeadCode - volumn.BuyNumber + volumn.Number);
                if (item == null)
                {
                    // A roll not yet recorded is added as a new entry built from volumn through a
                    // binary serialize and deserialize, and is then allotted like a recorded one.
                    item = (InvVolumeApp)TaxCardTool.Deserialize(TaxCardTool.Serialize(volumn), TransportType.Binary);
                    all.Add(item);
                }
                item.HeadCode += (uint)number;
                item.Number -= (ushort)number;
                SaveVolumns(all);
            }
        }

        /// <summary>
        /// 记录的发票卷（新的列表）
        /// </summary>
        public static List<InvVolumeApp> GetVolumns()
        {
            lock (_volumnLock)
            {
                // The lock is re-entrant, so AddVolumns and SetVolumnAllot can call this while
                // holding it. A null or non-list result gives an empty list.
                return (TaxCardTool.Deserialize(true, VolumnFile) as List<InvVolumeApp>) ?? new List<InvVolumeApp>();
            }
        }

        /// <summary>
        /// Takes no lock itself; it is only called by methods that already hold _volumnLock.
        /// </summary>
        private static void SaveVolumns(List<InvVolumeApp> volumns)
        {
            // The configuration directory may not exist yet on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(VolumnFile));
            TaxCardTool.Serialize(true, VolumnFile, volumns);
        }
    }
}
