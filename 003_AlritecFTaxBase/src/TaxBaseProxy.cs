/*
 * Reads proxy settings from Bin\proxy.xml, found one folder above the executing assembly, into
 * shared static fields and builds a WebProxy from them. loadWebProxy fills the fields and then
 * calls getWebProxy, which also stores its result in webProxy. getSecuring and getCredentialCache
 * read the same fields, so they reflect whatever the last load set. Failures return null rather
 * than throwing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Net;

namespace Alritec.FTaxBase
{
    public class TaxBaseProxy
    {
        public static bool usingProxyFlag = false;
        public static string proxyTYPE = "http";
        public static string proxyURL = "";
        public static string proxyAuthType = "";
        public static string proxyUSER = "";
        public static string proxyPWD = "";
        public static CredentialCache proxyCredentialCache = null;
        public static WebProxy webProxy = null;

        private static WebProxy getWebProxy()
        {
            try
            {

                string myURL="http://" + proxyURL;
                if (proxyTYPE.Equals("https"))
                {
                    myURL="https://" + proxyURL;
                }
                webProxy = new WebProxy(new Uri(myURL));
                // Credentials are attached only for a non-empty user, keyed by the same URI and by
                // proxyAuthType as the scheme name.
                if (proxyUSER != null && proxyUSER.Length > 0)
                {
                    CredentialCache cred = new CredentialCache();
                    cred.Add(new Uri(myURL), proxyAuthType, new NetworkCredential(proxyUSER, proxyPWD));  
                    webProxy.Credentials = cred;      
                }
                return webProxy;
            }
            catch (Exception ex)
            {
                // A malformed URI leaves webProxy at its earlier value. A failure while adding
                // credentials leaves webProxy holding the new proxy without them.
                return null;
            }
        }

        public static string getSecuring()
        {
            // Type "Basic", user "a" and password "b" give "Basic YTpi". Characters outside ASCII
            // are encoded as '?'.
            return proxyAuthType + " " + Convert.ToBase64String(Encoding.ASCII.GetBytes(proxyUSER + ":" + proxyPWD));
        }

        public static CredentialCache getCredentialCache()
        {
            if(proxyUSER!=null && proxyUSER.Length>0)
            {
                return proxyCredentialCache;
            }
            else
            {
                return null;
            }
        }

        public static WebProxy loadWebProxy()
        {
            try
            {
                // The path is built with backslashes, so it assumes Windows separators.
                String path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\..";

                String fullFileName = path + "\\Bin\\proxy.xml";
                if(!File.Exists(fullFileName))
                {
                    // A missing file means no proxy, and the fields keep their current values.
                    Log.Info("未启用代理功能");
                    return null;
                }
                Log.Info("启用代理功能，加载配置文件");
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources such as DTDs referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(fullFileName);

                // A missing element throws and returns null, but fields already assigned keep
                // their new values. InnerText unescapes entities, e.g. "&amp;" is "&".
                proxyTYPE = doc.SelectSingleNode("/proxy/httpProxy/proxyTYPE").InnerText;
                proxyURL = doc.SelectSingleNode("/proxy/httpProxy/proxyURL").InnerText;
                proxyAuthType = doc.SelectSingleNode("/proxy/httpProxy/proxyAuthType").InnerText;
                proxyUSER = doc.SelectSingleNode("/proxy/httpProxy/proxyUSER").InnerText;
                proxyPWD = doc.SelectSingleNode("/proxy/httpProxy/proxyPWD").InnerText;
                return getWebProxy();
            }
            catch (Exception ex)
            {
                // Unreadable or malformed XML also ends here with null.
                return null;
            }

        }
    }
}
