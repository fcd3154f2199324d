/*
 * Sends an XML request body to the invoicing server in one synchronous HTTP POST and reads the
 * whole reply into memory; InputXmlParse then finds the errorinfo and ReturnData nodes of a reply
 * text. Post_KPS logs failures and turns them into a null result with a code instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 向开票服务器POST请求报文，取回应答报文
    /// </summary>
    public class WEBClient
    {
        /// <summary>
        /// 代理（TaxBaseProxy.loadWebProxy()），null为不使用代理
        /// </summary>
        public static WebProxy Proxy { get; set; }

        /// <summary>
        /// POST body到url，返回应答字节；returncode为0表示成功，否则为HTTP状态码或-1
        /// </summary>
        public byte[] Post_KPS(string url, byte[] body, out int returncode)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "text/xml";
                request.Proxy = Proxy;
                // ContentLength must be set before GetRequestStream; a null body throws here, and
                // the general catch turns that into -1.
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream reply = new MemoryStream())
                {
                    stream.CopyTo(reply);
                    returncode = 0;
                    return reply.ToArray();
                }
            }
            catch (WebException ex)
            {
                // HttpWebRequest throws WebException on non-success statuses, so a 500 reply gives
                // returncode 500, while a timeout or a DNS failure has no response and gives -1.
                HttpWebResponse response = ex.Response as HttpWebResponse;
                returncode = response != null ? (int)response.StatusCode : -1;
                Log.Error("[Post_KPS]" + url + " " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                returncode = -1;
                Log.Error("[Post_KPS]" + url + " " + ex.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// 解析应答报文 &lt;kpserver&gt;&lt;errorinfo&gt;…&lt;/errorinfo&gt;&lt;ReturnData&gt;…&lt;/ReturnData&gt;&lt;/kpserver&gt;
    /// </summary>
    public class InputXmlParse
    {
        private XmlDocument _xmlDoc = new XmlDocument();

        public InputXmlParse(string xml)
        {
            // LoadXml throws XmlException on malformed text, and the constructor does not catch
            // it.
            _xmlDoc.LoadXml(xml);
            // The paths are absolute and case-sensitive; a missing element leaves the property
            // null rather than throwing.
            errorinfo = _xmlDoc.SelectSingleNode("/kpserver/errorinfo");
            ReturnData = _xmlDoc.SelectSingleNode("/kpserver/ReturnData");
        }

        public XmlNode errorinfo { get; private set; }

        public XmlNode ReturnData { get; private set; }

        /// <summary>
        /// Releases the document; both properties read null afterwards.
        /// </summary>
        public void Close()
        {
            errorinfo = null;
            ReturnData = null;
            _xmlDoc = null;
        }
    }
}
