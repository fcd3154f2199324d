using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Alritec.FTaxBase.ClientCerts
{
    /// <summary>
    /// 证书列表中的一项
    /// </summary>
    public class CertItemInfo
    {
        public string Owner, SID, PFZ, NSRSBH, KPJH, ZDHM;
        public DateTime QSRQ, QSRZ;
    }

    /// <summary>
    /// 当前连接的客户端身份（税号、服务器号、终端号、证书有效期）与注册表设置
    /// </summary>
    public class UKEYClient
    {
        private const string RegKey = @"HKEY_CURRENT_USER\Software\Alritec\FTaxBase";

        public static string Nsrsbh = "";
        public static int Fwqh;
        public static int Zdh;
        public static DateTime ClientQSRQ { get; set; }
        public static DateTime ClientQSRZ { get; set; }
        public static string ErrCode = "";
        public static string ErrMsg = "";
        public static int UKEYSTATUS;
        public static int UKEYHARD;
        protected static string clientCerSerial = "";
        protected static string serverCerSerial = "";
        protected static string ukeyType = "";

        /// <summary>
        /// 截去第一个'\0'及其后的内容并去掉首尾空白；null为""
        /// </summary>
        public static string SubString(string s)
        {
            if (s == null)
            {
                return "";
            }
            int pos = s.IndexOf('\0');
            return (pos < 0 ? s : s.Substring(0, pos)).Trim();
        }

        public static string ReadRegedit(string name)
        {
            return Registry.GetValue(RegKey, name, "") as string ?? "";
        }

        public static void WriteRegedit(string name, string value)
        {
            Registry.SetValue(RegKey, name, value ?? "");
        }

        /// <summary>
        /// 无证书设备时由程序集目录下的ukey.dat取身份，内容为一行：税号#服务器号#终端号#起始日期#截止日期
        /// </summary>
        public static bool ConnectNoKey()
        {
            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ukey.dat");
            if (!File.Exists(file))
            {
                return false;
            }
            string[] dat = File.ReadAllText(file).Trim().Split('#');
            DateTime qsrq, qsrz;
            if (dat.Length != 5 || !int.TryParse(dat[1], out Fwqh) || !int.TryParse(dat[2], out Zdh)
                || !DateTime.TryParse(dat[3], out qsrq) || !DateTime.TryParse(dat[4], out qsrz))
            {
                Log.Error("ukey.dat格式错误");
                return false;
            }
            Nsrsbh = dat[0].Trim();
            ClientQSRQ = qsrq;
            ClientQSRZ = qsrz;
            return true;
        }
    }
}
