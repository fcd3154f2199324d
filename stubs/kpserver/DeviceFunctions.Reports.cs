// Stand-in for the tax device's report functions (抄税, monthly total, 清卡): the report of an
// invoice kind written onto IC cards (0x0B), its report dates read back (0x0B sub 1), the monthly
// total of the sub-machine cards (BatchCmd.TaxTotal = 6) and the clear of a kind's volume
// (CleanTheVolume = 0x16). A report or a clear moves the kind's dates and periods on in Device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace KpServer
{
    public partial class DeviceFunctions
    {
        /// <summary>The device's code for a kind it is not authorised for.</summary>
        public const int KindNotAuthorised = 2;
        /// <summary>The device's code asking for the next IC card (TaxCard: rrNextCard).</summary>
        public const int NextCard = 0x26;
        /// <summary>Total flags: done (no sub-machines), next sub-machine card, done with sub-machines, report date not reached.</summary>
        public const short TotalDone = 20, TotalNextCard = 32, TotalDoneWithChildren = 33, TotalNotReportTime = 17;

        /// <summary>Per kind: invoices of the running report already written onto cards.</summary>
        private readonly Dictionary<int, int> _reportWritten = new Dictionary<int, int>();
        /// <summary>Sub-machine cards read by the running monthly total.</summary>
        private int _totalCardsRead;

        /// <summary>
        /// 0x0B sub 0: report of the kind at byte 1001 onto IC cards of ICCapacity invoices (0 = no
        /// limit); more invoices than one card holds → NextCard, the last card → the report is done
        /// and the output holds the new dates and state. Sub 1: the report dates of the kind in
        /// parameter 0 as DateInfo XML.
        /// </summary>
        private int Fn0B(DeviceCall call, byte[] output)
        {
            if (call.Sub == 1)
            {
                KindInfo asked = _device.FindKind(int.Parse(call.Params[0]));
                if (asked == null)
                {
                    return KindNotAuthorised;
                }
                string dates = "<DateInfo><LastRepDate>" + asked.LastRepDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    + "</LastRepDate><LockedDate>" + asked.LockedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    + "</LockedDate><NextRepDate>" + asked.NextRepDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "</NextRepDate></DateInfo>";
                Encoding.ASCII.GetBytes(dates).CopyTo(output, 0);
                return 0;
            }
            KindInfo kind = _device.FindKind(call.Raw[1001]);
            if (kind == null)
            {
                return KindNotAuthorised;
            }
            int written;
            _reportWritten.TryGetValue(kind.Code, out written);
            int remaining = Unreported(kind).Count - written;
            if (_device.ICCapacity > 0 && remaining > _device.ICCapacity)
            {
                _reportWritten[kind.Code] = written + _device.ICCapacity;
                return NextCard;
            }
            _reportWritten.Remove(kind.Code);
            Report(kind);

            // Dates and state after the report: next report date (binary year - 2000, month, day,
            // hour at 2/4/6/8), report/lock reached, main machine, WithChild, machine, last report
            // date (binary year - 2000 … second at 16-21), CompanyType, TutorialFlag,
            // BigAmountInvCount, ICCapacity.
            DateTime clock = _device.Clock, next = kind.NextRepDate, last = kind.LastRepDate;
            output[2] = (byte)(next.Year - 2000);
            output[4] = (byte)next.Month;
            output[6] = (byte)next.Day;
            output[8] = (byte)next.Hour;
            output[10] = (byte)(clock >= kind.NextRepDate ? 1 : 0);
            output[11] = (byte)(clock >= kind.LockedDate ? 1 : 0);
            output[12] = (byte)(_device.Machine == 0 ? 1 : 0);
            output[13] = (byte)_device.WithChild;
            output[14] = (byte)(_device.Machine & 0xFF);
            new byte[] { (byte)(last.Year - 2000), (byte)last.Month, (byte)last.Day, (byte)last.Hour, (byte)last.Minute, (byte)last.Second }.CopyTo(output, 16);
            output[22] = (byte)_device.CompanyType;
            output[23] = (byte)_device.TutorialFlag;
            output[24] = (byte)_device.BigAmountInvCount;
            output[25] = (byte)_device.ICCapacity;
            return 0;
        }

        /// <summary>
        /// 0x06 (BatchCmd.TaxTotal): the monthly total on the main kind's report date; the flag
        /// (Int16 at 0) asks for each of the WithChild sub-machine cards in turn.
        /// </summary>
        private int Fn06(DeviceCall call, byte[] output)
        {
            KindInfo main = _device.MainKind;
            short flag;
            if (main == null || _device.Clock < main.NextRepDate)
            {
                flag = TotalNotReportTime;
            }
            else if (_device.WithChild == 0)
            {
                flag = TotalDone;
            }
            else if (++_totalCardsRead < _device.WithChild)
            {
                flag = TotalNextCard;
            }
            else
            {
                _totalCardsRead = 0;
                flag = TotalDoneWithChildren;
            }
            BitConverter.GetBytes(flag).CopyTo(output, 0);
            return 0;
        }

        /// <summary>
        /// 0x16 (CleanTheVolume) sub 0: clears the volume of the kind at byte 1000: the reported
        /// periods are dropped, the next report date and the lock date move to the coming month.
        /// Sub 1 (ClearDevice): drops every report not yet written to its last card.
        /// </summary>
        private int Fn16(DeviceCall call, byte[] output)
        {
            if (call.Sub == 1)
            {
                _reportWritten.Clear();
                return 0;
            }
            KindInfo kind = _device.FindKind(call.Raw[1000]);
            if (kind == null)
            {
                return KindNotAuthorised;
            }
            kind.NextRepDate = NextMonth(kind.NextRepDate);
            kind.LockedDate = kind.NextRepDate.AddDays(14);
            if (kind.Periods != null)
            {
                kind.Periods = new List<int> { kind.Period };
            }
            return 0;
        }

        /// <summary>
        /// The report of a kind (device 0x0B and the remote report C008): the invoices issued since
        /// its last report; the last report date becomes the clock, the next report date the
        /// coming month, and a new period opens. Returns the reported invoices.
        /// </summary>
        public List<InvoiceRecord> Report(KindInfo kind)
        {
            List<InvoiceRecord> reported = Unreported(kind);
            kind.LastRepDate = _device.Clock;
            kind.NextRepDate = NextMonth(kind.NextRepDate);
            kind.Period = kind.Period % 12 + 1;
            if (kind.Periods != null && !kind.Periods.Contains(kind.Period))
            {
                kind.Periods.Add(kind.Period);
            }
            return reported;
        }

        private List<InvoiceRecord> Unreported(KindInfo kind)
        {
            DateTime clock = _device.Clock;
            return _device.Invoices.FindAll(inv => inv.Kind == kind.Code && inv.Date > kind.LastRepDate && inv.Date <= clock);
        }

        /// <summary>The first day of the month after the clock's, or the given date if that is later.</summary>
        private DateTime NextMonth(DateTime current)
        {
            DateTime clock = _device.Clock;
            DateTime next = new DateTime(clock.Year, clock.Month, 1).AddMonths(1);
            return current > next ? current : next;
        }
    }
}
