// Stand-in for the tax device (the taxpayer's tax-control disk) that sits behind the invoicing
// server: one taxpayer's device state, read from a plain key=value data file (device.txt) and
// kept in memory while the server runs. Every reply of the server is computed from this state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KpServer
{
    /// <summary>One tax rate of an invoice kind: the rate in percent and its tax item code.</summary>
    public class TaxRate
    {
        public decimal Percent;
        public int Item;
    }

    /// <summary>An invoice kind the device is authorised for (Kind.&lt;code&gt;.* lines).</summary>
    public class KindInfo
    {
        public int Code;
        public decimal InvLimit;
        public decimal MonthLimit;
        public decimal ReturnLimit;
        public decimal OffLineLimit;
        public List<TaxRate> Rates = new List<TaxRate>();
        public List<decimal> TaxIncludedRates = new List<decimal>();
        public DateTime LastRepDate;
        public DateTime NextRepDate;
        public DateTime LockedDate;
        public string IssueDate = "";
        public int Period;
        public List<int> Periods;
    }

    /// <summary>An invoice issued on the device (Invoice= lines).</summary>
    public class InvoiceRecord
    {
        public int Kind;
        public string TypeCode;
        public string Number;
        public DateTime Date;
        public decimal Amount;
        public decimal Tax;
        public decimal Rate;
        public bool Cancelled;
        public int Period;
        /// <summary>Issued off line, not yet uploaded (optional tenth field, 1/0).</summary>
        public bool OffLine;

        public override string ToString()
        {
            return string.Join("|", Kind.ToString(), TypeCode, Number, Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Amount.ToString("0.00", CultureInfo.InvariantCulture), Tax.ToString("0.00", CultureInfo.InvariantCulture),
                Rate.ToString(CultureInfo.InvariantCulture), Cancelled ? "1" : "0", Period.ToString());
        }
    }

    public class Device
    {
        public string TaxCode;
        public int Machine;
        public int Terminal;
        public string CompanyName;
        public string Address;
        public string BankAccount;
        public string Telephone;
        public string Region;
        public string CompressCode;
        public string OldTaxCode;
        public string CertPassword;
        public string DriverVersion;
        public bool IsLargeInvDetail;
        public int InvLimitPower;
        public int WithChild;
        public int CompanyType;
        public int TutorialFlag;
        public int BigAmountInvCount;
        public int ICCapacity;
        public int MajorVersion;
        public int MinorVersion;
        public string Agent;
        public int InvEmpty;
        public string FXBZ;
        public string DHYBZ;
        public int NSRXZ;
        public string HYLX;
        public string TLQYBS;
        public int LXSSQ;
        public uint LXKPTIME;
        public int CipherVersion;
        public string CardEffectDate;
        public string CardBeginDate;
        public bool TBRegistered;
        public int TBCapacity;
        public List<KindInfo> Kinds = new List<KindInfo>();
        public List<InvoiceRecord> Invoices = new List<InvoiceRecord>();
        public List<StockVolume> Volumes = new List<StockVolume>();
        public Dictionary<string, string> ExtendParams = new Dictionary<string, string>();

        /// <summary>The card's 16-byte IDEA key (IdeaKey=hex), used by C015; null when the line is missing.</summary>
        public byte[] IdeaKey;

        /// <summary>Every key=value line of the data file, in order (repeated keys kept).</summary>
        public List<KeyValuePair<string, string>> Lines = new List<KeyValuePair<string, string>>();

        /// <summary>Number of logins (C001) answered so far; the login's Status is built from it.</summary>
        public int LoginCount;

        private TimeSpan _clockOffset;

        /// <summary>The device clock: it runs on with the PC clock from the value it was given.</summary>
        public DateTime Clock
        {
            get { return DateTime.Now.Add(_clockOffset); }
        }

        public void SetClock(DateTime time)
        {
            _clockOffset = time.Subtract(DateTime.Now);
        }

        /// <summary>The special/common kind whose dates fill the device header (0, else 2, else the first).</summary>
        public KindInfo MainKind
        {
            get
            {
                return FindKind(0) ?? FindKind(2) ?? (Kinds.Count > 0 ? Kinds[0] : null);
            }
        }

        public KindInfo FindKind(int code)
        {
            return Kinds.Find(k => k.Code == code);
        }

        /// <summary>9 bytes derived from the taxpayer number (first 9 bytes of its SHA-1).</summary>
        public byte[] HashTaxCode()
        {
            byte[] hash;
            using (SHA1 sha = SHA1.Create())
            {
                hash = sha.ComputeHash(Encoding.GetEncoding("GBK").GetBytes(TaxCode));
            }
            byte[] result = new byte[9];
            Array.Copy(hash, result, 9);
            return result;
        }

        public static Device Load(string path)
        {
            Device device = new Device();
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals <= 0)
                {
                    throw new FormatException("Line without key=value in " + path + ": " + line);
                }
                string key = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1).Trim();
                device.Lines.Add(new KeyValuePair<string, string>(key, value));
                values[key] = value;
            }

            Func<string, string, string> text = (key, fallback) => values.ContainsKey(key) ? values[key] : fallback;
            Func<string, int, int> number = (key, fallback) => values.ContainsKey(key) ? int.Parse(values[key]) : fallback;

            device.TaxCode = text("TaxCode", null);
            if (string.IsNullOrEmpty(device.TaxCode))
            {
                throw new FormatException("TaxCode missing in " + path);
            }
            device.Machine = number("Machine", 0);
            device.Terminal = number("Terminal", 1);
            device.CompanyName = text("CompanyName", "");
            device.Address = text("Address", "");
            device.BankAccount = text("BankAccount", "");
            device.Telephone = text("Telephone", "");
            device.Region = text("Region", "000000");
            device.CompressCode = text("CompressCode", device.TaxCode);
            device.OldTaxCode = text("OldTaxCode", "");
            device.CertPassword = text("CertPassword", "");
            device.DriverVersion = text("DriverVersion", "");
            device.IsLargeInvDetail = text("IsLargeInvDetail", "0") == "1";
            device.InvLimitPower = number("InvLimitPower", 5);
            device.WithChild = number("WithChild", 0);
            device.CompanyType = number("CompanyType", 0);
            device.TutorialFlag = number("TutorialFlag", 0);
            device.BigAmountInvCount = number("BigAmountInvCount", 0);
            device.ICCapacity = number("ICCapacity", 0);
            device.MajorVersion = number("MajorVersion", 0);
            device.MinorVersion = number("MinorVersion", 0);
            device.Agent = text("Agent", "");
            device.InvEmpty = number("InvEmpty", 0);
            device.FXBZ = text("FXBZ", "Y");
            device.DHYBZ = text("DHYBZ", "H");
            device.NSRXZ = number("NSRXZ", 0);
            device.HYLX = text("HYLX", "0000000000");
            device.TLQYBS = text("TLQYBS", "0");
            device.LXSSQ = number("LXSSQ", 0);
            device.LXKPTIME = uint.Parse(text("LXKPTIME", "0"));
            device.CipherVersion = number("CipherVersion", 0);
            device.CardEffectDate = text("CardEffectDate", "");
            device.CardBeginDate = text("CardBeginDate", "");
            device.TBRegistered = text("TBRegistered", "0") == "1";
            device.TBCapacity = number("TBCapacity", 0);
            device.IdeaKey = values.ContainsKey("IdeaKey") ? Org.BouncyCastle.Utilities.Encoders.Hex.Decode(values["IdeaKey"]) : null;
            if (values.ContainsKey("Clock"))
            {
                device.SetClock(ParseDate(values["Clock"]));
            }

            foreach (KeyValuePair<string, string> line in device.Lines)
            {
                if (line.Key.StartsWith("Kind."))
                {
                    string[] parts = line.Key.Split('.');
                    int code = int.Parse(parts[1]);
                    KindInfo kind = device.FindKind(code);
                    if (kind == null)
                    {
                        kind = new KindInfo { Code = code };
                        device.Kinds.Add(kind);
                    }
                    SetKindValue(kind, parts.Length > 2 ? parts[2] : "", line.Value);
                }
                else if (line.Key.StartsWith("Extend."))
                {
                    device.ExtendParams[line.Key.Substring("Extend.".Length)] = line.Value;
                }
                else if (line.Key == "Invoice")
                {
                    device.Invoices.Add(ParseInvoice(line.Value));
                }
                else if (line.Key == "Volume")
                {
                    device.Volumes.Add(StockVolume.Parse(line.Value));
                }
            }
            return device;
        }

        private static void SetKindValue(KindInfo kind, string name, string value)
        {
            switch (name)
            {
                case "InvLimit": kind.InvLimit = ParseAmount(value); break;
                case "MonthLimit": kind.MonthLimit = ParseAmount(value); break;
                case "ReturnLimit": kind.ReturnLimit = ParseAmount(value); break;
                case "OffLineLimit": kind.OffLineLimit = ParseAmount(value); break;
                case "Rates":
                    // "13,9,6" or with tax item codes "13@101,9@102"
                    foreach (string item in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] rateItem = item.Split('@');
                        kind.Rates.Add(new TaxRate { Percent = ParseAmount(rateItem[0]), Item = rateItem.Length > 1 ? int.Parse(rateItem[1]) : 0 });
                    }
                    break;
                case "TaxIncludedRates":
                    foreach (string item in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        kind.TaxIncludedRates.Add(ParseAmount(item));
                    }
                    break;
                case "LastRepDate": kind.LastRepDate = ParseDate(value); break;
                case "NextRepDate": kind.NextRepDate = ParseDate(value); break;
                case "LockedDate": kind.LockedDate = ParseDate(value); break;
                case "IssueDate": kind.IssueDate = value; break;
                case "Period": kind.Period = int.Parse(value); break;
                case "Periods": kind.Periods = new List<string>(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).ConvertAll(int.Parse); break;
                case "": break;
                default: throw new FormatException("Unknown kind field: " + name);
            }
        }

        /// <summary>Invoice=kind|type code|number|yyyy-MM-dd HH:mm:ss|amount|tax|rate %|cancelled 0/1|report period[|off line 0/1]</summary>
        private static InvoiceRecord ParseInvoice(string value)
        {
            string[] f = value.Split('|');
            return new InvoiceRecord
            {
                Kind = int.Parse(f[0]),
                TypeCode = f[1],
                Number = f[2],
                Date = ParseDate(f[3]),
                Amount = ParseAmount(f[4]),
                Tax = ParseAmount(f[5]),
                Rate = ParseAmount(f[6]),
                Cancelled = f[7] == "1",
                Period = int.Parse(f[8]),
                OffLine = f.Length > 9 && f[9] == "1",
            };
        }

        public static decimal ParseAmount(string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseDate(string value)
        {
            return DateTime.ParseExact(value, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
