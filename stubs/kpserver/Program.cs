// Stand-in for the invoicing server (kpserver) that Alritec.FTaxBase's ClientBus posts to, with
// the taxpayer's tax device behind it. A small HTTP server bound to 127.0.0.1:
//   mono KpServer.exe <port> [data file]     (data file default: device.txt beside the program)
// It accepts POST on any path, reads the GBK request <kpserver id="Cnnn"><InputData>…</InputData>
// </kpserver> and answers <kpserver><errorinfo><Code>…</Code></errorinfo><ReturnData>…</ReturnData>
// </kpserver>. Requests are served one at a time, so the device state needs no locking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace KpServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono KpServer.exe <port> [data file]");
                return 2;
            }
            int port = int.Parse(args[0]);
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt");
            Transactions transactions = new Transactions(Device.Load(dataFile));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("KpServer listening on http://127.0.0.1:" + port + "/ with " + dataFile);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Serve(context, transactions);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    try
                    {
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static void Serve(HttpListenerContext context, Transactions transactions)
        {
            HttpListenerResponse response = context.Response;
            if (context.Request.HttpMethod != "POST")
            {
                response.StatusCode = 405;
                response.Close();
                return;
            }
            byte[] body;
            using (MemoryStream memory = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            XmlDocument request = new XmlDocument();
            try
            {
                request.LoadXml(Encoding.GetEncoding("GBK").GetString(body));
            }
            catch (XmlException ex)
            {
                Console.Error.WriteLine("Bad request: " + ex.Message);
                response.StatusCode = 400;
                response.Close();
                return;
            }
            XmlElement root = request.DocumentElement;
            string id = root.GetAttribute("id");
            Dictionary<string, string> input = new Dictionary<string, string>();
            XmlNode inputData = root.SelectSingleNode("InputData");
            if (inputData != null)
            {
                foreach (XmlNode node in inputData.ChildNodes)
                {
                    if (node is XmlElement)
                    {
                        input[node.Name] = node.InnerText;
                    }
                }
            }

            Reply reply = transactions.Handle(id, input);
            Encoding encoding = Transactions.ReplyEncoding(id);
            byte[] bytes = reply.ToBytes(encoding);
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.Url.AbsolutePath + " " + id + " -> " + reply.Document.SelectSingleNode("//Code").InnerText);
            response.StatusCode = 200;
            response.ContentType = "text/xml; charset=" + encoding.WebName;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
