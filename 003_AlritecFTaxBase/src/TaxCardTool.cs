/*
 * Provides the static conversion layer used around tax-card data. It writes and reads whole
 * objects to files or byte arrays with SOAP or binary formatters, and turns XML byte payloads into
 * record types through one integer-keyed dispatcher, Deserialize(byte[], int), which routes each
 * payload to a private parser and turns any parsing exception into a logged null. The parsers rely
 * on the ObjectTo* helpers, which never throw on bad text but fall back to 0, false or the current
 * time, so missing or malformed elements become default field values rather than errors. The
 * text-to-byte helpers share one lazily created encoding, which is GBK unless GetEncoding names
 * another before any of them runs. The remaining members are standalone helpers for date strings,
 * Base64, error-code strings, a registry lookup and IP-address checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management; //用到这个，需引用System.Management
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;


namespace Alritec.FTaxBase
{
    /// <summary>
    /// All members are static, and the only shared mutable state is the pair of encoding fields, so
    /// the first encoding-related call fixes the encoding for every later caller.
    /// </summary>
    public static class TaxCardTool
    {
        /// <summary>
        /// 基本地址
        /// </summary>
        public static string SERVERURL = "http://localhost:56666/KpClientHandler.ashx";

        /// <summary>
        /// Cache for the encoding used by GetByteCount, GetBytes and both GetString overloads; it
        /// stays null until one of them or GetEncoding runs, and after that it is never replaced.
        /// </summary>
        private static Encoding MyEncoding = null;

        /// <summary>
        /// Writes obj to fileName, replacing any existing file, as SOAP XML when useBinary is false
        /// and as binary otherwise; the same flag must be passed to Deserialize(bool, string) to
        /// read the file back.
        /// </summary>
        public static void Serialize(bool useBinary, string fileName, object obj)
        {
            // Create the file that will hold the serialized data.
            Stream fs = System.IO.File.Open(fileName, System.IO.FileMode.Create);
            // Both formatter types implement IFormatter, so the serialize call below does not
            // depend on which branch chose the format.
            IFormatter formatter;

            if (useBinary == false)
            {
                formatter = new SoapFormatter();
            }
            else
            {
                formatter = new BinaryFormatter();
            }

            // Serialize the object into the file; the file is closed even when that fails.
            try
            {
                formatter.Serialize(fs, obj);
            }
            finally
            {
                fs.Close();
            }
        }


        /// <summary>
        /// Reads back an object written by Serialize(bool, string, object) using the same useBinary
        /// flag. Format errors reported as SerializationException, ArgumentException or
        /// XmlException are printed to the console and yield null, while any other exception type
        /// passes to the caller.
        /// </summary>
        public static object Deserialize(bool useBinary, string fileName)
        {
            // A missing file returns null before any stream is opened, so callers cannot tell a
            // missing file from an unreadable one.
            if (!System.IO.File.Exists(fileName))
            {
                return null;
            }
            object obj = null;
            // Open the file containing the data that you want to deserialize.
            Stream fs = System.IO.File.Open(fileName, System.IO.FileMode.Open);
            IFormatter formatter;

            if (useBinary == false)
            {
                formatter = new SoapFormatter();
            }
            else
            {
                formatter = new BinaryFormatter();
            }
            try
            {

                //Deserialize the object from the file and 
                // assign the reference to the local variable.
                obj = formatter.Deserialize(fs);
            }
            catch (SerializationException)
            {
                // The three handlers print the same message and leave obj null, so a caller cannot
                // tell which kind of format error occurred.
                Console.WriteLine("Could not deserialize file.  Check that the input file is valid and the requested serialization format is correct.");
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Could not deserialize file.  Check that the input file is valid and the requested serialization format is correct.");
            }
            catch (XmlException)
            {
                Console.WriteLine("Could not deserialize file.  Check that the input file is valid and the requested serialization format is correct.");
            }

            // This point is reached both on success and after one of the three handled exceptions,
            // and in the failure cases obj is still null.
            fs.Close();
            return obj;
        }

        /// <summary>
        /// 反序列化 byte数组 object对象，Soap或二进制格式
        /// </summary>
        public static object Deserialize(byte[] buf, TransportType type)
        {
            // Any TransportType other than Soap selects the binary formatter. No exception is
            // caught here, so a malformed buffer throws to the caller, unlike in the int-keyed
            // overload.
            IFormatter formatter = type == TransportType.Soap ? (IFormatter)new SoapFormatter() : new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream(buf))
            {
                // Returning from inside the using block still disposes the memory stream, and the
                // deserialized object does not depend on it.
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// 对象序列化为byte数组
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] Serialize(object obj)
        {
            // Stays null if serialization fails, so callers get null rather than a partial array.
            byte[] buf = null;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter formater = new BinaryFormatter();
                    formater.Serialize(stream, obj);
                    // ToArray copies everything written to the stream regardless of its current
                    // position, so no rewind is needed first.
                    buf = stream.ToArray();
                    return buf;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is swallowed and the null buf is
                // returned.
                Log.Error("[Serialize] 出现异常：" + ex.Message);
                return buf;
            }

        }
        /// <summary>
        /// Parses a DateInfo root into the texts of its LastRepDate, LockedDate and NextRepDate
        /// elements, in document order. A root with zero or one child gives an empty list. If any
        /// of the three elements is empty, the whole result is null, so callers must check for null
        /// as well as for the count. Other child names are skipped.
        /// </summary>
        private static List<string> DeserializeCSDateInfo(byte[] buf)
        {
            List<string> list = new List<string>();
            XmlDocument doc = new XmlDocument();
            // Clearing the resolver keeps Load from fetching external DTDs or entities named in
            // the payload; every parser below does the same before loading.
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            // If the root element has another name, param is null and reading ChildNodes throws;
            // the dispatcher catches that and returns null for the whole payload.
            XmlNode param = doc.SelectSingleNode("DateInfo");
            if (param.ChildNodes.Count > 1)
            {

                foreach (XmlNode node in param.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "LastRepDate":
                            if (node.InnerXml.Length == 0)
                            {
                                return null;
                            }
                            list.Add(node.InnerXml);
                            break;
                        case "LockedDate":
                            if (node.InnerXml.Length == 0)
                            {
                                return null;
                            }
                            list.Add(node.InnerXml);
                            break;
                        case "NextRepDate":
                            if (node.InnerXml.Length == 0)
                            {
                                return null;
                            }
                            list.Add(node.InnerXml);
                            break;
                    }
                }
                // Both return paths give the same list; the count check only decides whether the
                // loop runs.
                return list;
            }
            return list;
        }
        /// <summary>
        /// Reads the same DateInfo layout as DeserializeCSDateInfo but converts each of the three
        /// elements to int. Empty or non-numeric text becomes 0 instead of aborting, e.g. a
        /// LockedDate of "abc" adds 0.
        /// </summary>
        private static List<int> DeserializePeriodCount(byte[] buf)
        {
            List<int> list = new List<int>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNode param = doc.SelectSingleNode("DateInfo");
            if (param.ChildNodes.Count > 1)
            {

                foreach (XmlNode node in param.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "LastRepDate":
                            list.Add(ObjectToInt(node.InnerXml));
                            break;
                        case "LockedDate":
                            list.Add(ObjectToInt(node.InnerXml));
                            break;
                        case "NextRepDate":
                            list.Add(ObjectToInt(node.InnerXml));
                            break;
                    }
                }
                return list;
            }
            return list;
        }
        /// <summary>
        /// Maps each child of an InvDetailInfo root onto the InvDetail property with the matching
        /// element name. Names are matched case-sensitively, unknown names are ignored, and absent
        /// elements keep InvDetail's defaults.
        /// </summary>
        private static InvDetail DeserializeInvDetail(byte[] buf)
        {
            InvDetail detail = new InvDetail();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNode param = doc.SelectSingleNode("InvDetailInfo");
            if (param.ChildNodes.Count > 0)
            {

                foreach (XmlNode node in param.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Amount":
                            detail.Amount = ObjectToDouble(node.InnerXml);
                            break;
                        case "BuyTaxCode":
                            detail.BuyTaxCode = node.InnerXml;
                            break;
                        case "CancelFlag":
                            detail.CancelFlag = ObjectToBool(node.InnerXml);
                            break;
                        case "ClientNum":
                            detail.ClientNum = ObjectToInt(node.InnerXml);
                            break;
                        case "Date":
                            // ObjectToDateTime substitutes the current time for empty or
                            // unparseable text, so a missing date is indistinguishable from a
                            // present one.
                            detail.Date = ObjectToDateTime(node.InnerXml);
                            break;
                        case "Index":
                            detail.Index = node.InnerXml;
                            break;
                        case "InvNo":
                            detail.InvNo = (uint)ObjectToInt(node.InnerXml);
                            break;
                        case "InvQryNo":
                            detail.InvQryNo = ObjectToInt(node.InnerXml);
                            break;
                        case "InvRepPeriod":
                            detail.InvRepPeriod = (ushort)ObjectToInt(node.InnerXml);
                            break;
                        case "InvSeqNo":
                            // The element named InvSeqNo feeds the property named InvSqeNo.
                            detail.InvSqeNo = node.InnerXml;
                            break;
                        case "InvType":
                            detail.InvType = (ushort)ObjectToInt(node.InnerXml);
                            break;
                        case "IsUpload":
                            detail.IsUpload = ObjectToBool(node.InnerXml);
                            break;
                        case "JYM":
                            detail.JYM = node.InnerXml;
                            break;
                        case "MW":
                            detail.MW = node.InnerXml;
                            break;
                        case "OldInvNo":
                            detail.OldInvNo = node.InnerXml;
                            break;
                        case "OldTypeCode":
                            // The raw bytes are taken with Encoding.Default, not with the shared
                            // encoding used by GetBytes; SignBuffer below is read the same way.
                            detail.OldTypeCode = Encoding.Default.GetBytes(node.InnerXml);
                            break;
                        case "SaleTaxCode":
                            detail.SaleTaxCode = node.InnerXml;
                            break;
                        case "SignBuffer":
                            detail.SignBuffer = Encoding.Default.GetBytes(node.InnerXml);
                            break;
                        case "Tax":
                            detail.Tax = ObjectToDouble(node.InnerXml);
                            break;
                        case "TaxClass":
                            detail.TaxClass = ObjectToInt(node.InnerXml);
                            break;
                        case "TypeCode":
                            detail.TypeCode = node.InnerXml;
                            break;
                        case "WasteTime":
                            detail.WasteTime = TaxCardTool.ObjectToDateTime(node.InnerXml);
                            break;
                        // The element is spelled keyFlagNo with a lower-case k, so an element
                        // named KeyFlagNo would fall to the default case; the value passes through
                        // ObjectToInt64 and is cast to ulong.
                        case "keyFlagNo":
                            detail.KeyFlagNo = (ulong)ObjectToInt64(node.InnerXml);
                            break;
                        default:
                            break;
                    }
                }
            }
            // Clears the loaded nodes before returning; detail keeps only the strings and
            // converted values already taken from them.
            doc.RemoveAll();
            doc = null;
            return detail;
        }

        /// <summary>
        /// Fills an UnlockInvoice from the children of an UnlockInvoiceInfo root, ignoring unknown
        /// names; fields whose elements are absent keep their defaults.
        /// </summary>
        private static UnlockInvoice DeserializeUnlockInvoice(byte[] buf)
        {
            UnlockInvoice unlockInvoice = new UnlockInvoice();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNode param = doc.SelectSingleNode("UnlockInvoiceInfo");

            if (param.ChildNodes.Count > 0)
            {

                foreach (XmlNode node in param.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Kind":
                            unlockInvoice.Kind = ObjectToInt(node.InnerXml);
                            break;
                        case "Number":
                            unlockInvoice.Number = node.InnerXml;
                            break;
                        case "TypeCode":
                            unlockInvoice.TypeCode = node.InnerXml;
                            break;
                        case "Count":
                            unlockInvoice.Count = ObjectToInt(node.InnerXml);
                            break;
                        case "Buffer":
                            // Buffer holds Base64 text, so an invalid string throws
                            // FormatException here, and the dispatcher then returns null for the
                            // whole payload.
                            unlockInvoice.Buffer = FromBase64String(node.InnerXml);
                            break;
                        case "Machine":
                            unlockInvoice.Machine = ObjectToInt(node.InnerXml);
                            break;
                    }
                }

            }
            doc.RemoveAll();
            doc = null;
            return unlockInvoice;
        }
        private static InvReadReValue DeserializeInvReadReValue(byte[] buf)
        {
            InvReadReValue invReadReValue = new InvReadReValue();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNode param = doc.SelectSingleNode("UnlockInvoiceInfo");

            if (param.ChildNodes.Count > 0)
            {
                foreach (XmlNode node in param.ChildNodes)
                {
                    string name = node.Name;
                }

            }
            return invReadReValue;
        }

        /// <summary>
        /// Builds one InvoiceAmountType for each InvoiceAmountTypes/AmountTypeItem element, keeping
        /// InvType, KPMoney and TPMoney as raw strings with no numeric parsing; a document with no
        /// such items yields an empty list.
        /// </summary>
        private static List<InvoiceAmountType> DeserializeInvoiceAmountType(byte[] buf)
        {
            List<InvoiceAmountType> lst = new List<InvoiceAmountType>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNodeList paramList = doc.SelectNodes("InvoiceAmountTypes/AmountTypeItem");
            if (paramList.Count > 0)
            {
                foreach (XmlNode param in paramList)
                {
                    // Items with no child elements are skipped rather than added as empty entries.
                    if (param.ChildNodes.Count > 0)
                    {
                        InvoiceAmountType type = new InvoiceAmountType();
                        foreach (XmlNode node in param.ChildNodes)
                        {
                            switch (node.Name)
                            {
                                case "InvType":
                                    type.InvType = node.InnerXml;
                                    break;
                                case "KPMoney":
                                    type.KPMoney = node.InnerXml;
                                    break;
                                case "TPMoney":
                                    type.TPMoney = node.InnerXml;
                                    break;
                            }
                        }
                        lst.Add(type);
                    }
                }
                return lst;
            }
            return lst;
        }

        /// <summary>
        /// Unlike DeserializeInvoiceAmountType, every ClearCardInfos/ClearInfo element adds an
        /// entry, even one with no recognised children, so the list length always equals the number
        /// of ClearInfo elements.
        /// </summary>
        private static List<ClearCardInfo> DeserializeListClearCardInfo(byte[] buf)
        {
            List<ClearCardInfo> lst = new List<ClearCardInfo>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNodeList paramList = doc.SelectNodes("ClearCardInfos/ClearInfo");
            if (paramList.Count > 0)
            {
                foreach (XmlNode param in paramList)
                {
                    ClearCardInfo info = new ClearCardInfo();
                    foreach (XmlNode node in param.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "InvKind":
                                // The int is cast to ushort without a range check, so 65537
                                // becomes 1 and -1 becomes 65535; InvPeriod below is cast the same
                                // way.
                                info.InvKind = (ushort)ObjectToInt(node.InnerXml);
                                break;
                            case "InvPeriod":
                                info.InvPeriod = (ushort)ObjectToInt(node.InnerXml);
                                break;
                            case "CSTime":
                                info.CSTime = node.InnerXml;
                                break;
                        }

                    }
                    lst.Add(info);
                }
                return lst;
            }
            return lst;
        }
        /// <summary>
        /// Reads a single ClearInfo root. With fewer than two children the fields stay unset, but
        /// the same new object is still returned, so an empty result is signalled by default values
        /// and not by null.
        /// </summary>
        private static ClearCardInfo DeserializeClearCardInfo(byte[] buf)
        {
            ClearCardInfo info = new ClearCardInfo();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNode param = doc.SelectSingleNode("ClearInfo");
            if (param.ChildNodes.Count > 1)
            {

                foreach (XmlNode node in param.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "InvKind":
                            info.InvKind = (ushort)ObjectToInt(node.InnerXml);
                            break;
                        case "InvPeriod":
                            info.InvPeriod = (ushort)ObjectToInt(node.InnerXml);
                            break;
                        case "CSTime":
                            info.CSTime = node.InnerXml;
                            break;
                    }

                }
                return info;
            }
            return info;
        }


        /// <summary>
        /// Turns each child of a Data root into a dictionary entry, keyed by the trimmed element
        /// name, with the trimmed InnerXml as the value; nested markup stays in the value as text.
        /// </summary>
        private static Dictionary<string, string> DeserializeExtandParams(byte[] buf)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNode param = doc.SelectSingleNode("Data");
            if (param.ChildNodes.Count > 0)
            {

                foreach (XmlNode node in param.ChildNodes)
                {
                    // A repeated element name makes Add throw, and the dispatcher then returns
                    // null for the whole payload rather than a partial dictionary.
                    dic.Add(node.Name.Trim(), node.InnerXml.Trim());
                }

                return dic;
            }
            return dic;
        }

        /// <summary>
        /// Builds one InvVolumeFace for each Data/InvVolumeFace element, with unknown children
        /// ignored. Byte fields go through ObjectToByte, so text outside 0 to 255 such as 300
        /// becomes 0, and ushort fields likewise become 0 outside 0 to 65535.
        /// </summary>
        private static List<InvVolumeFace> DeserializeInvVolumeFace(byte[] buf)
        {
            List<InvVolumeFace> lst = new List<InvVolumeFace>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNodeList infoList = doc.SelectNodes("Data/InvVolumeFace");
            if (infoList.Count > 0)
            {
                foreach (XmlNode info in infoList)
                {
                    InvVolumeFace face = new InvVolumeFace();
                    foreach (XmlNode node in info.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "InvNo":
                                face.InvNo = (uint)ObjectToInt(node.InnerXml);
                                break;
                            case "Remain":
                                face.Remain = ObjectToushort(node.InnerXml);
                                break;
                            case "BuyMonth":
                                face.BuyMonth = ObjectToushort(node.InnerXml);
                                break;
                            case "BuyDay":
                                face.BuyDay = ObjectToushort(node.InnerXml);
                                break;
                            case "BuyHour":
                                face.BuyHour = ObjectToushort(node.InnerXml);
                                break;
                            case "BuyMinute":
                                face.BuyMinute = ObjectToushort(node.InnerXml);
                                break;
                            case "InvCode":
                                face.InvCode = node.InnerXml;
                                break;
                            case "Type":
                                face.Type = ObjectToByte(node.InnerXml);
                                break;
                            case "InvLimit":
                                face.InvLimit = ObjectToByte(node.InnerXml);
                                break;
                            case "RetCentury":
                                face.RetCentury = ObjectToByte(node.InnerXml);
                                break;
                            case "RetYear":
                                face.RetYear = ObjectToByte(node.InnerXml);
                                break;
                            case "RetMonth":
                                face.RetMonth = ObjectToByte(node.InnerXml);
                                break;
                            case "RetDay":
                                face.RetDay = ObjectToByte(node.InnerXml);
                                break;
                            case "Count":
                                face.Count = ObjectToushort(node.InnerXml);
                                break;
                            case "Flag":
                                face.Flag = ObjectToByte(node.InnerXml);
                                break;
                        }
                    }
                    lst.Add(face);
                }
                return lst;
            }
            return lst;
        }

        /// <summary>
        /// Builds one InvSimpleDetail for each Data/SimpleDetail element, filling only InvNo, Index
        /// and TypeCode; an element with no recognised children still adds an entry with default
        /// fields.
        /// </summary>
        private static List<InvSimpleDetail> DeserializeInvSimpleDetail(byte[] buf)
        {
            List<InvSimpleDetail> simpleList = new List<InvSimpleDetail>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(buf));
            XmlNodeList infoList = doc.SelectNodes("Data/SimpleDetail");
            if (infoList.Count > 0)
            {
                foreach (XmlNode info in infoList)
                {
                    InvSimpleDetail simple = new InvSimpleDetail();
                    foreach (XmlNode node in info.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "InvNo":
                                simple.InvNo = (uint)ObjectToInt(node.InnerXml);
                                break;
                            case "Index":
                                simple.Index = node.InnerXml;
                                break;
                            case "TypeCode":
                                simple.TypeCode = node.InnerXml;
                                break;
                        }
                    }
                    simpleList.Add(simple);
                }
                return simpleList;
            }
            return simpleList;
        }

        /// <summary>
        /// 反序列化 byte数组 object对象  类型：0 清卡；2发票明细
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static object Deserialize(byte[] buf, int type)
        {
            object obj = null;
            try
            {
                // Codes: 0 a single ClearInfo, 1 a list of ClearInfo, 2 InvDetail, 3 date strings,
                // 4 UnlockInvoice, 5 InvReadReValue, 6 amount types, 7 period counts, 8 an
                // extension dictionary, 9 volume faces, 10 simple details. Any other code returns
                // null without reading buf, and the caller must cast the result to the type its
                // code implies.
                switch (type)
                {
                    // 读取清次卡的数据
                    case 0:
                        return DeserializeClearCardInfo(buf);
                    case 1:
                        return DeserializeListClearCardInfo(buf);
                    case 2:
                        return DeserializeInvDetail(buf);
                    case 3:
                        return DeserializeCSDateInfo(buf);
                    case 4:
                        return DeserializeUnlockInvoice(buf);
                    case 5:
                        return DeserializeInvReadReValue(buf);
                    case 6:
                        return DeserializeInvoiceAmountType(buf);
                    case 7:
                        return DeserializePeriodCount(buf);
                    case 8:
                        return DeserializeExtandParams(buf);
                    case 9:
                        return DeserializeInvVolumeFace(buf);
                    case 10:
                        return DeserializeInvSimpleDetail(buf);
                    default:
                        return obj;
                }
            }
            catch (Exception ex)
            {
                // Catches everything the parsers throw, including a null buf, malformed XML or a
                // root element with the wrong name, and logs the full exception text; callers see
                // only null.
                Log.Error("[Deserialize] 出现异常：" + ex.ToString());
                return null;
            }
        }

        #region 获取注册信息，常用函数，读注册表
        /// <summary>
        /// 获取部署路径
        /// </summary>
        /// <returns></returns>
        internal static string GetAppPath()
        {
            try
            {
                // str starts empty, so the check below always passes and the value is always read
                // from the registry.
                string str = string.Empty;
                if (string.IsNullOrWhiteSpace(str))
                {
                    // Registry.GetValue returns the "" default when the Path value is missing and
                    // null when the key itself does not exist, so callers can receive null as well
                    // as an empty string.
                    str = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\fwkp.exe", "Path", "");
                }
                return str;
            }
            catch
            {
                // Registry access errors, such as denied permission, end here as an empty string.
                return "";
            }
        }
        #endregion
        /// <summary>
        /// Counts bytes in the shared encoding; with the default GBK an ASCII letter counts 1 and a
        /// Chinese character counts 2, so "A中" gives 3.
        /// </summary>
        public static int GetByteCount(string str)
        {
            // Creates the shared encoding from the encoding field on first use; each helper
            // repeats this null check so that any of them can be called first.
            if (TaxCardTool.MyEncoding == null) { TaxCardTool.MyEncoding = Encoding.GetEncoding(encoding); }
            return MyEncoding.GetByteCount(str);
        }

        /// <summary>
        /// Name of the shared encoding; it changes only when GetEncoding is called while MyEncoding
        /// is still null.
        /// </summary>
        private static string encoding = "GBK";
        /// <summary>
        /// Returns the shared encoding, creating it from userEncoding only if none exists yet. Once
        /// any helper has created it, the argument is ignored, e.g. GetBytes followed by
        /// GetEncoding("UTF-8") still returns GBK.
        /// </summary>
        public static Encoding GetEncoding(string userEncoding = "GBK")
        {
            if (TaxCardTool.MyEncoding == null)
            {
                encoding = userEncoding;
                TaxCardTool.MyEncoding = Encoding.GetEncoding(encoding);
            }
            return MyEncoding;
        }

        public static byte[] GetBytes(string str)
        {
            if (TaxCardTool.MyEncoding == null) { TaxCardTool.MyEncoding = Encoding.GetEncoding(encoding); }
            // Encodes with the shared encoding, so GetString on the result restores characters
            // that GBK can represent.
            return MyEncoding.GetBytes(str);
        }

        public static string GetString(byte[] str)
        {
            if (TaxCardTool.MyEncoding == null) { TaxCardTool.MyEncoding = Encoding.GetEncoding(encoding); }
            return MyEncoding.GetString(str);
        }

        public static string GetString(byte[] str, int start, int count)
        {
            if (TaxCardTool.MyEncoding == null) { TaxCardTool.MyEncoding = Encoding.GetEncoding(encoding); }
            // Decodes count bytes starting at index start; both must lie within str, or the
            // encoding throws ArgumentOutOfRangeException.
            return MyEncoding.GetString(str, start, count);
        }

        /// <summary>
        /// 格式化日期时间 yyyy-MM-dd HH:mm:ss
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string FormatDateTime(this DateTime dt)
        {
            // Builds the text field by field with zero padding instead of a culture-dependent date
            // pattern; year 7 gives "0007" and hour 9 gives "09".
            return dt.Year.ToString("D4") + "-"
            + dt.Month.ToString("D2") + "-"
            + dt.Day.ToString("D2") + " "
            + dt.Hour.ToString("D2") + ":"
            + dt.Minute.ToString("D2") + ":"
            + dt.Second.ToString("D2");
        }
        /// <summary>
        /// 格式化日期时间
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string FormatDateTimeEx(this Object dt)
        {
            // Null, or an object whose text is empty, yields an empty string.
            if (dt == null || dt.ToString() == "")
            {
                return "";
            }
            // Normalises a date-time string by splitting it at the first space into date and time
            // parts, then changing the date's separators to '-' and the time's to ':', e.g. "1.2.3
            // 4.5.6" becomes "1-2-3 4:5:6". The parts are not validated or reordered.
            string sdt = dt.ToString();
            string sdate = "";
            string stime = "";

            int pos = sdt.IndexOf(' ');
            int sdtLength = sdt.Length;
            string sYear = "";
            // Collects the leading run of digits, which is treated as the year.
            for (int i = 0; i < sdtLength; i++)
            {
                if (sdt[i] >= '0' && sdt[i] <= '9')
                {
                    sYear += sdt[i];
                }
                else
                {
                    break;
                }
            }
            // A leading digit run of exactly "99" gets an "18" prefix, and Replace acts on every
            // "99" in the string, so "99.1.99" becomes "1899.1.1899" before the separators are
            // rewritten.
            if (sYear == "99")
            {
                sdt = sdt.Replace(sYear, "18" + sYear);
            }
            // Without a space the whole string is treated as the date part and the time part stays
            // empty.
            if (pos != -1)
            {
                sdate = sdt.Substring(0, pos);
                stime = sdt.Substring(pos);
            }
            else
            {
                sdate = sdt;
                stime = "";
            }
            sdate = sdate.Replace(".", "-");
            sdate = sdate.Replace("\\", "-");
            sdate = sdate.Replace("/", "-");
            sdate = sdate.Replace(",", "-");

            stime = stime.Replace(".", ":");
            stime = stime.Replace("/", ":");
            stime = stime.Replace(",", ":");
            stime = stime.Replace("\\", ":");
            // Dashes are rewritten only in the time part, so '-' remains the date separator.
            stime = stime.Replace("-", ":");
            return sdate + stime;
        }

        public static string ToBase64String(byte[] buf)
        {
            // Null or empty input gives "" instead of throwing.
            if (buf == null || buf.Length == 0)
            {
                return "";
            }
            return Convert.ToBase64String(buf);
        }

        public static byte[] FromBase64String(string str)
        {
            // Invalid Base64 throws FormatException and null throws ArgumentNullException to the
            // caller; "" gives an empty array.
            return Convert.FromBase64String(str);
        }

        /// <summary>
        /// Turns a result-code string into an int. "0000" gives 0. Other text without '_' is parsed
        /// as an int, or gives 1 if it is not numeric, e.g. "12" gives 12 and "ERR" gives 1. Text
        /// containing '_' gives the number after the first underscore, e.g. "E_35" gives 35. Null
        /// or blank input gives -1.
        /// </summary>
        public static int GetReturnErrCode(this string errcode)
        {
            int resultcode = -1;
            if (!string.IsNullOrWhiteSpace(errcode))
            {
                if (errcode.IndexOf("_") == -1)
                {
                    if (errcode == "0000")
                    {
                        return 0;
                    }
                    else
                    {
                        int ret = -1;
                        if (!int.TryParse(errcode, out ret))
                        {
                            ret = 1;
                        }

                        return ret;
                    }
                }
                // Unlike the TryParse branch above, int.Parse throws when the segment after the
                // first underscore is not a number.
                resultcode = int.Parse(errcode.Split('_')[1]);
            }
            return resultcode;
        }

        #region 类型转换

        public static double ObjectToDouble(Object data)
        {
            // Each ObjectTo* helper returns the type's zero for null, for DBNull, or for trimmed
            // text that does not parse; the TryParse result can be ignored because the out value
            // is already zero on failure.
            if (data == null || data is DBNull)
            {
                return 0;
            }
            else
            {
                double num = 0;
                // double.TryParse uses the current culture here, so whether '.' or ',' is read as
                // the decimal mark depends on the machine's settings.
                double.TryParse(data.ToString().Trim(), out num);
                return num;
            }
        }

        public static DateTime ObjectToDateTime(Object data)
        {
            if (data == null || data is DBNull)
            {
                // Unlike the numeric helpers, failure yields DateTime.Now rather than a fixed
                // value, so two calls on the same bad input return different results.
                return DateTime.Now;
            }
            else
            {
                DateTime dt;
                return DateTime.TryParse(data.ToString().Trim(), out dt) ? dt : DateTime.Now;
            }
        }

        public static int ObjectToInt(Object data)
        {
            if (data == null || data is DBNull)
            {
                return 0;
            }
            else
            {
                int i = 0;
                int.TryParse(data.ToString().Trim(), out i);
                return i;
            }
        }

        public static string IntToString(int data)
        {
            return data.ToString();
        }

        public static ushort ObjectToushort(Object data)
        {
            if (data == null || data is DBNull)
            {
                return 0;
            }
            else
            {
                ushort i = 0;
                // Negative text or text above 65535 makes TryParse fail, so the result is 0.
                ushort.TryParse(data.ToString().Trim(), out i);
                return i;
            }
        }

        public static byte ObjectToByte(Object data)
        {
            if (data == null || data is DBNull)
            {
                return 0;
            }
            else
            {
                byte i = 0;
                // Text outside 0 to 255, such as "256" or "-1", gives 0.
                byte.TryParse(data.ToString().Trim(), out i);
                return i;
            }
        }

        public static Int64 ObjectToInt64(Object data)
        {
            if (data == null || data is DBNull)
            {
                return 0;
            }
            else
            {
                Int64 i = 0;
                // Used for keyFlagNo in DeserializeInvDetail; a negative value parses here and
                // becomes a large number after the ulong cast there.
                Int64.TryParse(data.ToString().Trim(), out i);
                return i;
            }
        }

        public static Decimal ObjectToDecimal(Object data)
        {
            if (data == null || data is DBNull)
            {
                return 0;
            }
            else
            {
                Decimal i = 0;
                // Like ObjectToDouble, this parses with the current culture's number format.
                Decimal.TryParse(data.ToString().Trim(), out i);
                return i;
            }
        }

        /// <summary>
        /// 值转换为Bool类型
        /// obj.ToString().Trim();为1 true 是
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool ObjectToBool(Object obj)
        {
            if (obj == null || obj is DBNull)
            {
                return false;
            }
            // After trimming, only "1", "true" in any casing, or "是" count as true; "0", "yes" and
            // any other text give false.
            string str = obj.ToString().Trim();
            if (str == "1" || (str.ToLower()) == "true" || (str.Equals("是")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region 字符串查找


        /// <summary>
        /// 获取指定字符后的字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="posStr"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        public static string IndexOfString(string str, string posStr, int Length)
        {
            try
            {
                if (str == null || str == "")
                {
                    return "";
                }
                // Returns Length characters starting one character after the position where posStr
                // begins, e.g. "ab:cde" with ":" and 2 gives "cd". A missing posStr gives "", and
                // a Length running past the end throws ArgumentOutOfRangeException, which is
                // caught, logged and turned into "".
                int pos = str.IndexOf(posStr);
                if (pos != -1)
                {
                    return str.Substring(pos + 1, Length);
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Log.Error("[底层接口]" + ex.Message);
                return "";
            }
        }

        #endregion


        /// <summary>
        /// 判断是否为IPV4
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public static bool IsIpv4Address(string ipAddress)
        {
            // Accepts four dot-separated decimal octets from 0 to 255 with no leading zeros, so
            // "01" in any position is rejected. Surrounding whitespace is trimmed before matching,
            // and the empty string is rejected before the regex runs.
            Regex regex = new Regex("^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            return ipAddress != "" && regex.IsMatch(ipAddress.Trim());
        }

        /// <summary>
        /// 判断是否为IPV6
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public static bool IsIpv6Address(string ipAddress)
        {
            // Accepts either eight full groups of one to four hex digits, or a single "::" with at
            // least one group before it and up to seven groups on each side. Only lower-case hex
            // digits match, so upper-case letters fail, and dotted IPv4 tails are not accepted.
            Regex regex = new Regex("^([a-f0-9]{1,4}(:[a-f0-9]{1,4}){7}|[a-f0-9]{1,4}(:[a-f0-9]{1,4}){0,7}::[a-f0-9]{0,4}(:[a-f0-9]{1,4}){0,7})$");
            return ipAddress != "" && regex.IsMatch(ipAddress.Trim());
        }

        public static bool StrIsDigit(string num)
        {
            int i;
            // True for any text int.TryParse accepts, which allows a leading sign and surrounding
            // whitespace, so " -5 " is true, while "12.0", values beyond the int range and null
            // are false.
            return int.TryParse(num, out i);
        }
    }
}
