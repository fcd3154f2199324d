/*
 * Keeps a process-wide static client identity (taxpayer number, server number, terminal number,
 * certificate validity) plus error fields, and reads or writes string settings under one per-user
 * registry key. ConnectNoKey fills the identity from a certificate file next to the assembly, and
 * the values stay until something overwrites them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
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
            // Cuts at the first NUL, as in a fixed-size buffer, so "AB \0xyz" gives "AB"; without
            // a NUL only Trim applies.
            int pos = s.IndexOf('\0');
            return (pos < 0 ? s : s.Substring(0, pos)).Trim();
        }

        public static string ReadRegedit(string name)
        {
            // GetValue returns null when the key is absent and the "" default when the value is
            // absent; a non-string value such as a DWORD fails the as-cast, so every one of these
            // cases yields "".
            return Registry.GetValue(RegKey, name, "") as string ?? "";
        }

        public static void WriteRegedit(string name, string value)
        {
            // SetValue creates the key when needed and rejects a null value, hence the ""
            // substitute.
            Registry.SetValue(RegKey, name, value ?? "");
        }

        /// <summary>
        /// 无证书设备时由程序集目录下的证书文件ukey.dat取身份：扩展中的"SERVER:税号.服务器号)"、"CLIENT:终端号)"与证书有效期
        /// </summary>
        public static bool ConnectNoKey()
        {
            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ukey.dat");
            try
            {
                X509Certificate2 cert = new X509Certificate2(file);
                foreach (X509Extension extension in cert.Extensions)
                {
                    string msg = Encoding.GetEncoding("GBK").GetString(extension.RawData);
                    // Both patterns must match within the same extension: text with
                    // "SERVER:AB.12)" and "CLIENT:5)" gives Nsrsbh "AB", Fwqh 12 and Zdh 5. The
                    // first extension that matches wins.
                    Match server = Regex.Match(msg, @"SERVER:([^.]*)\.([^)]*)\)");
                    Match client = Regex.Match(msg, @"CLIENT:([^)]*)\)");
                    if (server.Success && client.Success)
                    {
                        Nsrsbh = server.Groups[1].Value;
                        Fwqh = TaxCardTool.ObjectToInt(server.Groups[2].Value);
                        Zdh = TaxCardTool.ObjectToInt(client.Groups[1].Value);
                        ClientQSRQ = cert.NotBefore;
                        ClientQSRZ = cert.NotAfter;
                        return true;
                    }
                }
                // The identity fields are written only on success, so on failure the earlier
                // values remain and false is returned.
                Log.Error("ukey.dat证书中没有税号与终端号");
            }
            catch (Exception ex)
            {
                // A missing or unreadable file throws from the X509Certificate2 constructor; the
                // exception is logged here, not rethrown.
                Log.Error("ukey.dat证书读取失败：" + ex.Message);
            }
            return false;
        }
    }
}
