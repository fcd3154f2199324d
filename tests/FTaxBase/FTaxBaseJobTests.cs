/*
 * Covers library helpers that work without an open card: the GBK XML request builder, AES with an
 * optional time token, the web proxy read from proxy.xml, the dated log and the UKey2 log reader,
 * the ClientBus HTTP round trip, and the client certificate form. Each test works on its own, and
 * whatever it writes to disk it deletes or keeps under a unique marker. The HTTP test serves a
 * single request from a local HttpListener and points TaxCardTool.SERVERURL at it, so no outside
 * server is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Alritec.FTaxBase;
using Xunit;

namespace Tests.FTaxBase
{
    // Sets TaxCardTool.SERVERURL, writes ..\Bin\proxy.xml and makes forms: shares TaxCard's collection.
    [Collection("TaxCard")]
    public class FTaxBaseJobTests
    {
        private static string LibraryDir
        {
            // This is the folder of the assembly holding TaxCardTool. The Log folder and the Bin
            // folder are found relative to it.
            get { return Path.GetDirectoryName(typeof(TaxCardTool).Assembly.Location); }
        }

        [Fact]
        public void OutputXmLParseBuildsGbkRequest()
        {
            OutputXmLParse outxml = new OutputXmLParse("C001");
            // Values are escaped as XML text, so '&' and '<' come out as &amp; and &lt;.
            outxml.AppendChild(outxml.CreateXmlNode("Nsrsbh", "91&<X"));
            outxml.AppendChild(outxml.CreateXmlNode("ClientFlag", "中文"));
            // An empty value still gives an open and a close tag, not a self-closing element.
            outxml.AppendChild(outxml.CreateXmlNode("Dqbh", ""));
            string expected = "<?xml version=\"1.0\" encoding=\"GBK\"?><kpserver id=\"C001\"><InputData><Nsrsbh>91&amp;&lt;X</Nsrsbh><ClientFlag>中文</ClientFlag><Dqbh></Dqbh></InputData></kpserver>";
            Assert.Equal(expected, outxml.OutXml);
            // GetBytes must match code page 936, so the Chinese text goes out as GBK bytes.
            Assert.Equal(Encoding.GetEncoding(936).GetBytes(expected), TaxCardTool.GetBytes(outxml.OutXml));
            outxml.Close();
            // After Close, OutXml is empty.
            Assert.Equal("", outxml.OutXml);
        }

        [Fact]
        public void AesRoundTripAndTimeCheckedKey()
        {
            byte[] key = new byte[16], iv = new byte[16];
            key[0] = 0x11;
            // With this key, Decrypt is a plain AES round trip, and a wrong key gives null instead
            // of throwing.
            byte[] cipher = AES_CRYPT.Encrypt(Encoding.ASCII.GetBytes("hello"), key, iv);
            Assert.Equal("hello", Encoding.ASCII.GetString(AES_CRYPT.Decrypt(cipher, key, iv)));
            Assert.Null(AES_CRYPT.Decrypt(cipher, new byte[16], iv));

            // For this key and IV, Decrypt without a token hands back the very same array
            // instance, which Assert.Same checks, instead of plaintext.
            key[0] = 0xAF; key[1] = 0x52; iv[0] = 0x02; iv[1] = 0xAF;
            cipher = AES_CRYPT.Encrypt(Encoding.ASCII.GetBytes("hello"), key, iv);
            Assert.Same(cipher, AES_CRYPT.Decrypt(cipher, key, iv));
            // A token holding 100 seconds still leaves the cipher array returned unchanged.
            byte[] stale = AES_CRYPT.Encrypt(Encoding.ASCII.GetBytes("100"), new byte[32], new byte[16]);
            Assert.Same(cipher, AES_CRYPT.Decrypt(cipher, key, iv, stale));
            // The token holds the seconds elapsed from a fixed reference time up to now. With it,
            // Decrypt yields the plaintext, so the token is checked against the current time.
            string seconds = (DateTime.Now - new DateTime(2013, 9, 10, 8, 34, 30)).TotalSeconds.ToString();
            byte[] fresh = AES_CRYPT.Encrypt(Encoding.ASCII.GetBytes(seconds), new byte[32], new byte[16]);
            Assert.Equal("hello", Encoding.ASCII.GetString(AES_CRYPT.Decrypt(cipher, key, iv, fresh)));
        }

        [Fact]
        public void LoadsWebProxyFromBinProxyXml()
        {
            // Bin sits in the parent of the library's folder, beside it. The whole folder is
            // removed in finally.
            string binDir = Path.Combine(Path.GetDirectoryName(LibraryDir), "Bin");
            string file = Path.Combine(binDir, "proxy.xml");
            Directory.CreateDirectory(binDir);
            try
            {
                // With no proxy.xml present, no proxy is returned.
                Assert.Null(TaxBaseProxy.loadWebProxy());
                // The escaped &amp; in proxyPWD is read back as '&'.
                File.WriteAllText(file, "<proxy><httpProxy><proxyTYPE>http</proxyTYPE><proxyURL>127.0.0.1:3128</proxyURL><proxyAuthType>Basic</proxyAuthType><proxyUSER>a</proxyUSER><proxyPWD>b&amp;c</proxyPWD></httpProxy></proxy>");
                WebProxy proxy = TaxBaseProxy.loadWebProxy();
                Assert.Equal(new Uri("http://127.0.0.1:3128"), proxy.Address);
                NetworkCredential credential = proxy.Credentials.GetCredential(proxy.Address, "Basic");
                Assert.Equal("a", credential.UserName);
                Assert.Equal("b&c", credential.Password);
                // getSecuring builds the Basic header value from the same user name and password,
                // joined by a colon and Base64-encoded.
                Assert.Equal("Basic YTpiJmM=", TaxBaseProxy.getSecuring());

                // proxyTYPE sets the URI scheme, and empty auth fields give a proxy with no
                // credentials.
                File.WriteAllText(file, "<proxy><httpProxy><proxyTYPE>https</proxyTYPE><proxyURL>127.0.0.1:8443</proxyURL><proxyAuthType></proxyAuthType><proxyUSER></proxyUSER><proxyPWD></proxyPWD></httpProxy></proxy>");
                proxy = TaxBaseProxy.loadWebProxy();
                Assert.Equal(new Uri("https://127.0.0.1:8443"), proxy.Address);
                Assert.Null(proxy.Credentials);

                // Without a proxyURL no proxy is built.
                File.WriteAllText(file, "<proxy><httpProxy><proxyTYPE>http</proxyTYPE></httpProxy></proxy>");
                Assert.Null(TaxBaseProxy.loadWebProxy());
            }
            finally
            {
                Directory.Delete(binDir, true);
            }
        }

        [Fact]
        public void LogWritesFileAndReadsLastUKey2Line()
        {
            string logDir = Path.Combine(LibraryDir, "Log");
            // A fresh GUID marks this run's lines, so log lines from earlier runs cannot satisfy
            // the asserts.
            string marker = Guid.NewGuid().ToString();
            // This card type string appears in brackets in every line logged after this call.
            Log.setLogCardType("PRINTER#91#1#2");
            Log.Error("error " + marker);
            Log.Debug("debug " + marker);
            // The log file is named by the current date in yyyyMMdd form and sits under Log.
            string text = File.ReadAllText(Path.Combine(logDir, "FTaxBase_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("[ERROR] [PRINTER#91#1#2] error " + marker, text);
            Assert.Contains("[DEBUG] [PRINTER#91#1#2] debug " + marker, text);

            string ukey2 = Path.Combine(logDir, "UKey2.log");
            File.Delete(ukey2);
            // A missing UKey2.log gives "000".
            Assert.Equal("000", Log.ReadUKey2LastLn());
            File.WriteAllText(ukey2, "2024-03-01 10:00:00#0#失败\n2024-03-02 10:00:00#1#成功\n\n");
            // The last non-empty line is returned, so the trailing blank lines are skipped.
            Assert.Equal("2024-03-02 10:00:00#1#成功", Log.ReadUKey2LastLn());
            File.Delete(ukey2);
        }

        [Fact]
        public async Task ClientBusPostsRequestAndParsesReply()
        {
            // Binding to port 0 has the system choose a free port, which is read off and released
            // for HttpListener.
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string request = null;
            // Serves exactly one request on a background task and records its body, read as code
            // page 936, before replying.
            Task server = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.GetEncoding(936)))
                {
                    request = reader.ReadToEnd();
                }
                byte[] reply = Encoding.GetEncoding(936).GetBytes("<?xml version=\"1.0\" encoding=\"GBK\"?><kpserver id=\"C010\"><errorinfo><Code>0000</Code><Msg>成功</Msg></errorinfo><ReturnData><Jspsj>2024-03-05 12:30:45</Jspsj></ReturnData></kpserver>");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            });
            try
            {
                // ClientBus posts to the URL in this static field, so it is set before the call
                // and changed again below.
                TaxCardTool.SERVERURL = url + "KpClient.do";
                Dictionary<string, string> result = new ClientBus().C010(new Dictionary<string, string>
                {
                    { "id", "C010" }, { "Nsrsbh", "91" }, { "Zdh", "1" }, { "Status", "" }, { "ClientFlag", "中文" }
                });
                // Awaiting the server task makes sure request has been written before it is
                // checked.
                await server;
                Assert.Contains("<kpserver id=\"C010\"><InputData><Nsrsbh>91</Nsrsbh>", request);
                Assert.Contains("<ClientFlag>中文</ClientFlag>", request);
                // The reply's errorinfo and ReturnData children come back flattened into one
                // dictionary keyed by element name.
                Assert.Equal("0000", result["Code"]);
                Assert.Equal("成功", result["Msg"]);
                Assert.Equal("2024-03-05 12:30:45", result["Jspsj"]);

                // Posting to a stopped listener fails, and C010 then returns null instead of
                // throwing.
                TaxCardTool.SERVERURL = url;
                listener.Stop();
                Assert.Null(new ClientBus().C010(new Dictionary<string, string>
                {
                    { "id", "C010" }, { "Nsrsbh", "91" }, { "Zdh", "1" }, { "Status", "" }, { "ClientFlag", "" }
                }));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void ClientCertFormLoadsItsIcon()
        {
            // Mono keeps the CurrentUser\My store as a folder that a read-only open does not create.
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                // The store is opened read-write and closed at once; only its existence is needed.
                store.Open(OpenFlags.ReadWrite);
            }
            using (ClientCert form = new ClientCert())
            {
                Assert.NotNull(form.Icon);
            }
        }
    }
}
