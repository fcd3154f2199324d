/*
 * Helpers for device data: they read the compressed tax code and machine number from a device
 * reply, hold the configuration folder path, and shorten an 18-character tax code.
 */
using System;
using System.Text;

namespace Alritec.FTaxBase.Synchro
{
    /// <summary>
    /// 金税盘返回数据的解读
    /// </summary>
    public static class JSPDisk
    {
        /// <summary>
        /// 报税盘身份中压缩税号的长度（GBK，以'\0'补齐），其后2字节为开票机号
        /// </summary>
        public const int TaxCodeLength = 20;

        /// <summary>
        /// 设备返回的压缩税号（自offset起）；无税号时为""
        /// </summary>
        public static string GetTaxCode(byte[] data, int offset)
        {
            int end = offset;
            // Stops at the first zero byte or after 20 bytes, so a code that fills the whole field
            // needs no terminator.
            while (end < offset + TaxCodeLength && data[end] != 0)
            {
                end++;
            }
            return Encoding.GetEncoding("GBK").GetString(data, offset, end - offset).Trim();
        }

        /// <summary>
        /// 设备返回的开票机号（税号之后），-1为无效：无税号
        /// </summary>
        public static int CheckIsZFJ(byte[] data, int offset)
        {
            if (data[offset] == 0)
            {
                return -1;
            }
            // The machine number sits right after the 20-byte field and is read in the platform
            // byte order, as BitConverter does.
            return BitConverter.ToUInt16(data, offset + TaxCodeLength);
        }
    }

    /// <summary>
    /// 配置目录
    /// </summary>
    public static class TaxPropertyUtil
    {
        public static string ConfigPath { get; private set; }

        public static void Initialize(string path, string name)
        {
            // A null path makes ConfigPath just name, relative to the working directory.
            ConfigPath = System.IO.Path.Combine(path ?? "", name);
        }
    }

    /// <summary>
    /// 税号压缩
    /// </summary>
    public class TaxCodeUtil
    {
        /// <summary>
        /// One shared instance; the class holds no state.
        /// </summary>
        private static readonly TaxCodeUtil _instance = new TaxCodeUtil();

        public static TaxCodeUtil CreateInstance()
        {
            return _instance;
        }

        /// <summary>
        /// 压缩税号：18位统一社会信用代码压为15位（6位地区代码+9位组织机构代码），其它税号不变
        /// </summary>
        public string CompressTaxCode(string taxCode, string regionCode)
        {
            if (taxCode == null || taxCode.Length != 18)
            {
                return taxCode;
            }
            // Example: "123456789012345678" with no six-character region code gives "345678" +
            // "901234567" = "345678901234567", so the first two characters and the last one are
            // dropped.
            return (regionCode != null && regionCode.Length == 6 ? regionCode : taxCode.Substring(2, 6)) + taxCode.Substring(8, 9);
        }
    }
}
