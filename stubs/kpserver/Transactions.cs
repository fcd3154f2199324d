// Stand-in for the invoicing server's transactions (ClientBus C001 … C049): one method per
// transaction id, each computing its reply from the tax device's state and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace KpServer
{
    /// <summary>
    /// A reply: &lt;kpserver id=".."&gt;&lt;errorinfo&gt;&lt;Code/&gt;&lt;Msg/&gt;&lt;/errorinfo&gt;&lt;ReturnData&gt;…&lt;/ReturnData&gt;&lt;/kpserver&gt;,
    /// elements only, no whitespace.
    /// </summary>
    public class Reply
    {
        public const string Success = "0000";
        public readonly XmlDocument Document = new XmlDocument();
        public readonly XmlElement ReturnData;
        private readonly XmlElement _errorinfo;

        public Reply(string id, string code = Success, string message = "")
        {
            XmlElement root = Document.CreateElement("kpserver");
            root.SetAttribute("id", id);
            Document.AppendChild(root);
            _errorinfo = Document.CreateElement("errorinfo");
            root.AppendChild(_errorinfo);
            Add("Code", code, _errorinfo);
            if (message.Length > 0)
            {
                Add("Msg", message, _errorinfo);
            }
            ReturnData = Document.CreateElement("ReturnData");
            root.AppendChild(ReturnData);
        }

        /// <summary>Appends &lt;name&gt;value&lt;/name&gt; to ReturnData, or to the given parent.</summary>
        public XmlElement Add(string name, string value, XmlElement parent = null)
        {
            XmlElement element = Document.CreateElement(name);
            element.InnerText = value ?? "";
            (parent ?? ReturnData).AppendChild(element);
            return element;
        }

        public byte[] ToBytes(Encoding encoding)
        {
            return encoding.GetBytes(Document.OuterXml);
        }
    }

    public class Transactions
    {
        // Error codes in the "KPS_<number>" form that TaxCardTool.GetReturnErrCode reads.
        public const string UnknownTaxpayer = "KPS_10001";
        public const string WrongMachine = "KPS_10002";
        public const string UnknownTransaction = "KPS_10003";

        // The reply key stem of each invoice kind's report periods (TaxCard.GetPeriodCount).
        private static readonly Dictionary<int, string> PeriodNames = new Dictionary<int, string>
        {
            { 0, "Zp" }, { 2, "Pt" }, { 11, "Hy" }, { 12, "Jdc" }, { 51, "Dz" }, { 41, "JS" }, { 52, "Dzzy" }, { 42, "Esc" },
        };

        private readonly Device _device;
        private readonly DeviceFunctions _functions;

        public Transactions(Device device)
        {
            _device = device;
            _functions = new DeviceFunctions(device);
        }

        /// <summary>C001, C036, C037 and C038 are read by the client as UTF-8, the rest as GBK.</summary>
        public static Encoding ReplyEncoding(string id)
        {
            switch (id)
            {
                case "C001":
                case "C036":
                case "C037":
                case "C038":
                    return Encoding.UTF8;
                default:
                    return Encoding.GetEncoding("GBK");
            }
        }

        public Reply Handle(string id, Dictionary<string, string> input)
        {
            string taxCode;
            input.TryGetValue("Nsrsbh", out taxCode);
            if (taxCode != _device.TaxCode)
            {
                return new Reply(id, UnknownTaxpayer, "Nsrsbh " + taxCode + " is not the taxpayer of this device");
            }
            switch (id)
            {
                case "C001": return C001(id, input);
                case "C002": return C002(id, input);
                case "C006": return C006(id, input);
                case "C008": return C008(id, input);
                case "C010": return C010(id, input);
                case "C012": return C012(id, input);
                case "C014": return C014(id, input);
                case "C023": return C023(id, input);
                case "C019": return C019(id, input);
                case "C015": return C015(id, input);
                case "C024": return C024(id, input);
                case "C003":
                case "C004":
                case "C005":
                case "C007":
                case "C009":
                case "C011":
                case "C013":
                case "C016":
                case "C017":
                case "C018":
                case "C020":
                case "C021":
                case "C022":
                case "C025":
                case "C026":
                case "C027":
                case "C028":
                case "C029":
                case "C030":
                case "C031":
                case "C032":
                case "C033":
                case "C035":
                case "C036":
                case "C037":
                case "C038":
                case "C039":
                case "C040":
                case "C041":
                case "C042":
                case "C043":
                case "C044":
                case "C047":
                case "C048":
                case "C049":
                    return new Reply(id);
                default:
                    return new Reply(id, UnknownTransaction, "Unknown transaction " + id);
            }
        }

        /// <summary>
        /// The tax device channel: DataBuf is the client's parameter buffer; the reply carries the
        /// device's code ("0000" when done), its output buffer and its state after the function.
        /// </summary>
        private Reply C012(string id, Dictionary<string, string> input)
        {
            byte[] output;
            int code = _functions.Run(DeviceCall.Parse(Convert.FromBase64String(input["DataBuf"])), out output);
            Reply reply = new Reply(id, code == 0 ? Reply.Success : code.ToString());
            reply.Add("DataBuf", Convert.ToBase64String(output));
            reply.Add("StateBuf", Convert.ToBase64String(DeviceBuffers.BuildStateBuf(_device)));
            return reply;
        }

        /// <summary>Login: the device's open block (DataBuf), its state (StateBuf) and company data.</summary>
        private Reply C001(string id, Dictionary<string, string> input)
        {
            if (input["Kpjh"] != _device.Machine.ToString() || input["Zdh"] != _device.Terminal.ToString())
            {
                return new Reply(id, WrongMachine, "Machine " + input["Kpjh"] + " terminal " + input["Zdh"] + " is not registered on this device");
            }
            _device.LoginCount++;
            Reply reply = new Reply(id);
            reply.Add("DataBuf", Convert.ToBase64String(DeviceBuffers.BuildDataBuf(_device)));
            reply.Add("StateBuf", Convert.ToBase64String(DeviceBuffers.BuildStateBuf(_device)));
            reply.Add("Status", _device.Machine + "_" + _device.Terminal + "_" + _device.LoginCount);
            reply.Add("CertPwd", _device.CertPassword);
            reply.Add("Yssh", _device.CompressCode);
            reply.Add("Hxsh", Convert.ToBase64String(_device.HashTaxCode()));
            reply.Add("DevVerison", _device.DriverVersion);
            reply.Add("IsLargeInvDetail", _device.IsLargeInvDetail ? "1" : "0");
            reply.Add("Qydz", Convert.ToBase64String(Encoding.UTF8.GetBytes(_device.Address)));
            reply.Add("Qyyhzh", Convert.ToBase64String(Encoding.UTF8.GetBytes(_device.BankAccount)));
            reply.Add("Qydh", Convert.ToBase64String(Encoding.UTF8.GetBytes(_device.Telephone)));
            if (_device.OldTaxCode.Length > 0)
            {
                reply.Add("OldTaxCode", _device.OldTaxCode);
            }
            if (_device.ExtendParams.Count > 0)
            {
                XmlDocument data = new XmlDocument();
                XmlElement root = data.CreateElement("Data");
                data.AppendChild(root);
                foreach (KeyValuePair<string, string> param in _device.ExtendParams)
                {
                    root.AppendChild(data.CreateElement(param.Key)).InnerText = param.Value;
                }
                reply.Add("ExtendParams", Convert.ToBase64String(Encoding.UTF8.GetBytes(data.OuterXml)));
            }
            foreach (KindInfo kind in _device.Kinds)
            {
                string name;
                if (kind.Periods != null && PeriodNames.TryGetValue(kind.Code, out name))
                {
                    reply.Add(name + "PeriodCount", Convert.ToBase64String(SoapBytes(kind.Periods)));
                }
            }
            // Per kind: the month of its last report and its report period.
            XmlElement upload = reply.Add("UploadFlag", null);
            foreach (KindInfo kind in _device.Kinds)
            {
                XmlElement group = reply.Add("Item", null, upload);
                reply.Add("Fpzl", kind.Code.ToString(), group);
                reply.Add("Year", kind.LastRepDate.Year.ToString(), group);
                reply.Add("Month", kind.LastRepDate.Month.ToString(), group);
                reply.Add("Period", kind.Period.ToString(), group);
            }
            return reply;
        }

        /// <summary>The SOAP form (SoapFormatter) that TaxCardTool.Deserialize(bytes, TransportType.Soap) reads.</summary>
        private static byte[] SoapBytes(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new SoapFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>The device's registration: taxpayer, company, machine, terminal, clock.</summary>
        private Reply C002(string id, Dictionary<string, string> input)
        {
            Reply reply = new Reply(id);
            reply.Add("Nsrsbh", _device.TaxCode);
            reply.Add("Qymc", _device.CompanyName);
            reply.Add("Kpjh", _device.Machine.ToString());
            reply.Add("Zdh", _device.Terminal.ToString());
            reply.Add("Jspsj", _device.Clock.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            return reply;
        }

        /// <summary>
        /// Invoices issued in Year/Month, numbered from 1 in date order, from StartIndex to
        /// EndIndex (0 or empty = no bound); one Fpxx element per invoice.
        /// </summary>
        private Reply C006(string id, Dictionary<string, string> input)
        {
            int year = int.Parse(input["Year"]);
            int month = int.Parse(input["Month"]);
            int start, end;
            int.TryParse(input["StartIndex"], out start);
            int.TryParse(input["EndIndex"], out end);
            List<InvoiceRecord> invoices = _device.Invoices.FindAll(inv => inv.Date.Year == year && inv.Date.Month == month);
            invoices.Sort((a, b) => a.Date.CompareTo(b.Date));
            Reply reply = new Reply(id);
            for (int index = 1; index <= invoices.Count; index++)
            {
                if ((start <= 0 || index >= start) && (end <= 0 || index <= end))
                {
                    reply.Add("Fpxx", invoices[index - 1].ToString());
                }
            }
            return reply;
        }

        /// <summary>
        /// Remote report of the kind Fpzl: the reported invoices (DataBuf: their records, GBK, one a
        /// line), the time from the last report (StartTime) to this one (EndTime), the fresh state
        /// and the kind's report periods.
        /// </summary>
        private Reply C008(string id, Dictionary<string, string> input)
        {
            KindInfo kind = _device.FindKind(int.Parse(input["Fpzl"]));
            if (kind == null)
            {
                return new Reply(id, DeviceFunctions.KindNotAuthorised.ToString(), "Kind " + input["Fpzl"] + " is not authorised");
            }
            DateTime start = kind.LastRepDate;
            List<string> records = _functions.Report(kind).ConvertAll(invoice => invoice.ToString());
            Reply reply = new Reply(id);
            reply.Add("DataBuf", Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(string.Join("\n", records))));
            reply.Add("StartTime", start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            reply.Add("EndTime", kind.LastRepDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            reply.Add("StateBuf", Convert.ToBase64String(DeviceBuffers.BuildStateBuf(_device)));
            string name;
            if (kind.Periods != null && PeriodNames.TryGetValue(kind.Code, out name))
            {
                reply.Add(name + "PeriodCount", Convert.ToBase64String(SoapBytes(kind.Periods)));
            }
            return reply;
        }

        /// <summary>The device clock.</summary>
        private Reply C010(string id, Dictionary<string, string> input)
        {
            Reply reply = new Reply(id);
            reply.Add("Jspsj", _device.Clock.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            return reply;
        }

        // The reply code of C015 when the device holds no IDEA key.
        public const string NoIdeaKey = "KPS_10015";

        /// <summary>
        /// IDEA encryption (ECB) of DataBuf with the card's key; the input is padded with '\0' to
        /// whole 8-byte blocks.
        /// </summary>
        private Reply C015(string id, Dictionary<string, string> input)
        {
            if (_device.IdeaKey == null)
            {
                return new Reply(id, NoIdeaKey, "The device holds no IDEA key");
            }
            byte[] data = Convert.FromBase64String(input["DataBuf"]);
            byte[] blocks = new byte[(data.Length + 7) / 8 * 8];
            Array.Copy(data, blocks, data.Length);
            IdeaEngine engine = new IdeaEngine();
            engine.Init(true, new KeyParameter(_device.IdeaKey));
            for (int i = 0; i < blocks.Length; i += 8)
            {
                engine.ProcessBlock(blocks, i, blocks, i);
            }
            Reply reply = new Reply(id);
            reply.Add("DataBuf", Convert.ToBase64String(blocks));
            return reply;
        }

        /// <summary>The invoice stock: DataBuf holds the records of the volumes in stock.</summary>
        private Reply C014(string id, Dictionary<string, string> input)
        {
            Reply reply = new Reply(id);
            reply.Add("DataBuf", DeviceFunctions.Records(_functions.Stock().ConvertAll(_functions.VolumeRecord)));
            return reply;
        }

        /// <summary>
        /// Reads the volumes of the kind Fpzl bought on the net into the stock: InvReadReValueDataBuf
        /// holds the records of the volumes read, InvStockRepeatDataBuf the kind's read-repeat record.
        /// </summary>
        private Reply C023(string id, Dictionary<string, string> input)
        {
            int kind = int.Parse(input["Fpzl"]);
            List<StockVolume> failed;
            List<StockVolume> read = _functions.TakeIn(v => v.State == "N" && v.Kind == kind, out failed);
            Reply reply = new Reply(id);
            reply.Add("InvStockRepeatDataBuf", DeviceFunctions.Records(read.Count + failed.Count == 0
                ? new List<byte[]>() : new List<byte[]> { _functions.RepeatRecord(kind, read, failed) }));
            reply.Add("InvReadReValueDataBuf", DeviceFunctions.Records(read.ConvertAll(_functions.VolumeRecord)));
            return reply;
        }

        /// <summary>
        /// Amounts of the clock's month per authorised kind: DataBuf = Base64 of
        /// &lt;InvoiceAmountTypes&gt;&lt;AmountTypeItem&gt;&lt;InvType/&gt;&lt;KPMoney/&gt;&lt;TPMoney/&gt;…, KPMoney the valid
        /// positive invoices, TPMoney the valid negative (returned) ones as a magnitude.
        /// </summary>
        private Reply C024(string id, Dictionary<string, string> input)
        {
            DateTime clock = _device.Clock;
            XmlDocument data = new XmlDocument();
            XmlElement root = data.CreateElement("InvoiceAmountTypes");
            data.AppendChild(root);
            foreach (KindInfo kind in _device.Kinds)
            {
                decimal issued = 0, returned = 0;
                foreach (InvoiceRecord invoice in _device.Invoices.FindAll(i => i.Kind == kind.Code && !i.Cancelled && i.Date.Year == clock.Year && i.Date.Month == clock.Month))
                {
                    if (invoice.Amount >= 0)
                    {
                        issued += invoice.Amount;
                    }
                    else
                    {
                        returned -= invoice.Amount;
                    }
                }
                XmlElement item = (XmlElement)root.AppendChild(data.CreateElement("AmountTypeItem"));
                item.AppendChild(data.CreateElement("InvType")).InnerText = kind.Code.ToString();
                item.AppendChild(data.CreateElement("KPMoney")).InnerText = issued.ToString("0.00", CultureInfo.InvariantCulture);
                item.AppendChild(data.CreateElement("TPMoney")).InnerText = returned.ToString("0.00", CultureInfo.InvariantCulture);
            }
            Reply reply = new Reply(id);
            reply.Add("DataBuf", Convert.ToBase64String(Encoding.UTF8.GetBytes(data.OuterXml)));
            return reply;
        }

        /// <summary>The 9-byte hashed tax code, Base64.</summary>
        private Reply C019(string id, Dictionary<string, string> input)
        {
            Reply reply = new Reply(id);
            reply.Add("DataBuf", Convert.ToBase64String(_device.HashTaxCode()));
            return reply;
        }
    }
}
