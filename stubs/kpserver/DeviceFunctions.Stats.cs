// Stand-in for the tax device's statistics functions, answered from the invoices issued on the
// device (Invoice= lines of the data file): the month's tax summary (BatchCmd.AcqMonthTax = 7), the
// month's history record (BatchCmd.AcqHistoryInvState = 8), the invoices of a report period (0x1C)
// and the summary of one invoice of the last counted selection (0x1D).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace KpServer
{
    public partial class DeviceFunctions
    {
        /// <summary>The device's codes for a month after the clock's month (end of history) and for one before the card's first month.</summary>
        public const int EndOfHistory = 83, NoHistory = 84;
        /// <summary>The device's code for an invoice index outside the selection.</summary>
        public const int NoSuchInvoice = 85;

        /// <summary>The invoices the last count (0x04, by date; 0x1C) selected; 0x1A and 0x1D read them by index.</summary>
        private List<InvoiceRecord> _selected = new List<InvoiceRecord>();

        /// <summary>
        /// 0x07 (BatchCmd.AcqMonthTax), parameter yyyyMM: per authorised kind (first 8) a 177-byte
        /// record: kind; voided positive invoices: count (uint32), amount, tax; valid positive
        /// invoices: count, amount, tax; voided negative: count, amount, tax; valid negative: count,
        /// amount, tax. Amounts are 20-byte ASCII texts, negative ones as magnitudes. Unused records
        /// have kind 0xFF.
        /// </summary>
        private int Fn07(DeviceCall call, byte[] output)
        {
            List<InvoiceRecord> month;
            int code = MonthInvoices(call.Params[0], out month);
            if (code != 0)
            {
                return code;
            }
            for (int slot = 0; slot < 8; slot++)
            {
                int at = slot * 177;
                if (slot >= _device.Kinds.Count)
                {
                    output[at] = 0xFF;
                    continue;
                }
                int kind = _device.Kinds[slot].Code;
                output[at] = (byte)kind;
                at = PutSums(output, at + 1, month.FindAll(i => i.Kind == kind && i.Amount >= 0 && i.Cancelled));
                at = PutSums(output, at, month.FindAll(i => i.Kind == kind && i.Amount >= 0 && !i.Cancelled));
                at = PutSums(output, at, month.FindAll(i => i.Kind == kind && i.Amount < 0 && i.Cancelled));
                PutSums(output, at, month.FindAll(i => i.Kind == kind && i.Amount < 0 && !i.Cancelled));
            }
            return 0;
        }

        /// <summary>
        /// 0x08 (BatchCmd.AcqHistoryInvState), parameter yyyyMM: per authorised kind (first 8) a
        /// 121-byte record: kind; ten uint32: early stock, bought, end stock, returned, allotted,
        /// reclaimed (0: the data file holds no volumes), positive invoices, voided positive,
        /// negative invoices, voided negative; then the valid positive amount, its tax, the valid
        /// negative amount and its tax (20-byte ASCII texts, magnitudes). Unused records have kind
        /// 0xFF. A month after the clock's answers EndOfHistory, one before the card's first NoHistory.
        /// </summary>
        private int Fn08(DeviceCall call, byte[] output)
        {
            List<InvoiceRecord> month;
            int code = MonthInvoices(call.Params[0], out month);
            if (code != 0)
            {
                return code;
            }
            for (int slot = 0; slot < 8; slot++)
            {
                int at = slot * 121;
                if (slot >= _device.Kinds.Count)
                {
                    output[at] = 0xFF;
                    continue;
                }
                int kind = _device.Kinds[slot].Code;
                output[at] = (byte)kind;
                List<InvoiceRecord> plus = month.FindAll(i => i.Kind == kind && i.Amount >= 0);
                List<InvoiceRecord> minus = month.FindAll(i => i.Kind == kind && i.Amount < 0);
                BitConverter.GetBytes(plus.Count).CopyTo(output, at + 1 + 0x18);
                BitConverter.GetBytes(plus.FindAll(i => i.Cancelled).Count).CopyTo(output, at + 1 + 0x1c);
                BitConverter.GetBytes(minus.Count).CopyTo(output, at + 1 + 0x20);
                BitConverter.GetBytes(minus.FindAll(i => i.Cancelled).Count).CopyTo(output, at + 1 + 0x24);
                plus.RemoveAll(i => i.Cancelled);
                minus.RemoveAll(i => i.Cancelled);
                PutAmount(output, at + 1 + 0x28, Sum(plus, i => i.Amount));
                PutAmount(output, at + 1 + 0x3c, Sum(plus, i => i.Tax));
                PutAmount(output, at + 1 + 0x50, Sum(minus, i => i.Amount));
                PutAmount(output, at + 1 + 0x64, Sum(minus, i => i.Tax));
            }
            return 0;
        }

        /// <summary>0x1C, parameter period: selects the invoices of that report period issued in the clock's month; their count (uint32) at 0.</summary>
        private int Fn1C(DeviceCall call, byte[] output)
        {
            int period = int.Parse(call.Params[0]);
            DateTime clock = _device.Clock;
            _selected = _device.Invoices.FindAll(i => i.Period == period && i.Date.Year == clock.Year && i.Date.Month == clock.Month);
            BitConverter.GetBytes(_selected.Count).CopyTo(output, 0);
            return 0;
        }

        /// <summary>
        /// 0x1D, parameter index (from 0): the invoice at that index of the last selection as
        /// &lt;InvDetailInfo&gt; (InvType, TypeCode, InvNo, Date, Amount, Tax, TaxClass, CancelFlag,
        /// InvRepPeriod, OldTypeCode). TaxClass: 17 % → 0, 13 % → 1, 6 % → 2, 4 % → 3, other → 4.
        /// OldTypeCode is the invoice text: type code, number, then yyyyMMdd + "V" + "rate,amount,tax;".
        /// </summary>
        private int Fn1D(DeviceCall call, byte[] output)
        {
            int index = int.Parse(call.Params[0]);
            if (index < 0 || index >= _selected.Count)
            {
                return NoSuchInvoice;
            }
            InvoiceRecord invoice = _selected[index];
            int[] classRates = { 17, 13, 6, 4 };
            int taxClass = Array.IndexOf(classRates, (int)invoice.Rate) >= 0 && invoice.Rate == (int)invoice.Rate
                ? Array.IndexOf(classRates, (int)invoice.Rate) : 4;
            string text = invoice.TypeCode + "\n" + invoice.Number + "\n" + invoice.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                + "V" + (invoice.Rate / 100).ToString("0.00##", CultureInfo.InvariantCulture) + "," + Text(invoice.Amount) + "," + Text(invoice.Tax) + ";";
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("InvDetailInfo");
            doc.AppendChild(root);
            string[,] fields =
            {
                { "InvType", invoice.Kind.ToString() }, { "TypeCode", invoice.TypeCode }, { "InvNo", invoice.Number },
                { "Date", invoice.Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) },
                { "Amount", Text(invoice.Amount) }, { "Tax", Text(invoice.Tax) }, { "TaxClass", taxClass.ToString() },
                { "CancelFlag", invoice.Cancelled ? "1" : "0" }, { "InvRepPeriod", invoice.Period.ToString() }, { "OldTypeCode", text },
            };
            for (int i = 0; i < fields.GetLength(0); i++)
            {
                root.AppendChild(doc.CreateElement(fields[i, 0])).InnerText = fields[i, 1];
            }
            Encoding.UTF8.GetBytes(doc.OuterXml).CopyTo(output, 0);
            return 0;
        }

        /// <summary>The invoices of month yyyyMM, or EndOfHistory after the clock's month / NoHistory before the card's first month.</summary>
        private int MonthInvoices(string yyyyMM, out List<InvoiceRecord> invoices)
        {
            invoices = null;
            DateTime month = new DateTime(int.Parse(yyyyMM.Substring(0, 4)), int.Parse(yyyyMM.Substring(4)), 1);
            if (month > _device.Clock)
            {
                return EndOfHistory;
            }
            string first = _device.CardBeginDate;
            if (first.Length >= 6 && month < new DateTime(int.Parse(first.Substring(0, 4)), int.Parse(first.Substring(4, 2)), 1))
            {
                return NoHistory;
            }
            invoices = _device.Invoices.FindAll(i => i.Date.Year == month.Year && i.Date.Month == month.Month);
            return 0;
        }

        /// <summary>Count (uint32), amount and tax (20-byte texts, magnitudes) of the invoices at offset; returns the offset after them.</summary>
        private static int PutSums(byte[] output, int at, List<InvoiceRecord> invoices)
        {
            BitConverter.GetBytes(invoices.Count).CopyTo(output, at);
            PutAmount(output, at + 4, Sum(invoices, i => i.Amount));
            PutAmount(output, at + 24, Sum(invoices, i => i.Tax));
            return at + 44;
        }

        private static decimal Sum(List<InvoiceRecord> invoices, Func<InvoiceRecord, decimal> value)
        {
            decimal sum = 0;
            invoices.ForEach(i => sum += Math.Abs(value(i)));
            return sum;
        }

        private static void PutAmount(byte[] output, int at, decimal amount)
        {
            Encoding.ASCII.GetBytes(Text(amount)).CopyTo(output, at);
        }

        private static string Text(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
