// Stand-in for the tax device's function 0x04 (invoice counts and clearing the invoice stock),
// answered from the invoices issued on the device (Invoice= lines of the data file).
using System;

namespace KpServer
{
    public partial class DeviceFunctions
    {
        /// <summary>The count the device answers for a month outside its range (all ones).</summary>
        public const uint NoCount = 0xFFFFFFFF;

        /// <summary>
        /// Function 0x04. With parameters: "OVER" clears the invoice stock; year, month, 0, 0
        /// answers the month's invoices issued off line. Without: sub n (n ≥ 1) answers the invoices
        /// of the month n - 1 months before the device clock's month. The count is four bytes at
        /// output 0; a month before the card's first month or after the clock's is NoCount.
        /// </summary>
        private int Fn04(DeviceCall call, byte[] output)
        {
            if (call.Params.Count > 0 && call.Params[0] == "OVER")
            {
                _device.InvEmpty = 1;
                _device.Volumes.RemoveAll(v => v.InStock);
                return 0;
            }
            DateTime month;
            if (call.Params.Count >= 2)
            {
                month = new DateTime(int.Parse(call.Params[0]), int.Parse(call.Params[1]), 1);
            }
            else if (call.Sub >= 1)
            {
                month = new DateTime(_device.Clock.Year, _device.Clock.Month, 1).AddMonths(1 - call.Sub);
            }
            else
            {
                return UnknownFunction;
            }
            BitConverter.GetBytes(CountInvoices(month, call.Params.Count >= 2)).CopyTo(output, 0);
            return 0;
        }

        /// <summary>The invoices issued in the month (only those issued off line if offLine), or NoCount outside the device's range.</summary>
        private uint CountInvoices(DateTime month, bool offLine)
        {
            DateTime first = _device.CardBeginDate.Length >= 6
                ? new DateTime(int.Parse(_device.CardBeginDate.Substring(0, 4)), int.Parse(_device.CardBeginDate.Substring(4, 2)), 1)
                : DateTime.MinValue;
            if (month < first || month > _device.Clock)
            {
                return NoCount;
            }
            _selected = _device.Invoices.FindAll(i => i.Date.Year == month.Year && i.Date.Month == month.Month && (!offLine || i.OffLine));
            _selected.Sort((a, b) => a.Date.CompareTo(b.Date));
            return (uint)_selected.Count;
        }
    }
}
