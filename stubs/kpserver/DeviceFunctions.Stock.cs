// Stand-in for the tax device's invoice stock (发票库存): the volumes of the data file (Volume=
// lines) as the device holds them, listed by C014, read from the net by C023, and changed by the
// device functions 0x0A (take back volumes returned by sub-machines), 0x0C (read the volumes put on
// the IC card for this sub-machine), 0x0D (return a volume), 0x13 (allot part of a volume to a
// sub-machine) and 0x1A (an issued invoice of the month last counted by 0x04).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace KpServer
{
    /// <summary>
    /// A volume (Volume=kind|type code|first number|count|buy date|limit as power of ten|state[|allotted]).
    /// State: a digit = in stock with that state byte; N = bought on the net, read by C023; C = on the
    /// IC card for this sub-machine, read by 0x0C; R = returned by a sub-machine, taken back by 0x0A.
    /// Allotted: the numbers from First up to First + Allotted have gone to sub-machines.
    /// </summary>
    public class StockVolume
    {
        public int Kind;
        public string TypeCode;
        public uint First;
        public int Count;
        public DateTime BuyDate;
        public int LimitPower;
        public string State;
        public int Allotted;

        public bool InStock
        {
            get { return State.Length > 0 && char.IsDigit(State[0]); }
        }

        public static StockVolume Parse(string value)
        {
            string[] f = value.Split('|');
            return new StockVolume
            {
                Kind = int.Parse(f[0]),
                TypeCode = f[1],
                First = uint.Parse(f[2]),
                Count = int.Parse(f[3]),
                BuyDate = Device.ParseDate(f[4]),
                LimitPower = int.Parse(f[5]),
                State = f[6],
                Allotted = f.Length > 7 ? int.Parse(f[7]) : 0,
            };
        }
    }

    public partial class DeviceFunctions
    {
        /// <summary>The device's code for a volume index outside the stock or an allotment the volume cannot give.</summary>
        public const int NoSuchVolume = 3;
        /// <summary>The error number of a volume not read because the stock already holds it.</summary>
        public const ushort VolumeRepeated = 1;

        /// <summary>The volumes in stock, in data file order (the order of C014 and of the volume indexes).</summary>
        public List<StockVolume> Stock()
        {
            return _device.Volumes.FindAll(v => v.InStock);
        }

        /// <summary>The invoices issued from the volume, in number order.</summary>
        private List<InvoiceRecord> Issued(StockVolume volume)
        {
            List<InvoiceRecord> issued = _device.Invoices.FindAll(i => i.Kind == volume.Kind && i.TypeCode == volume.TypeCode
                && uint.Parse(i.Number) >= volume.First && uint.Parse(i.Number) < volume.First + volume.Count);
            issued.Sort((a, b) => uint.Parse(a.Number).CompareTo(uint.Parse(b.Number)));
            return issued;
        }

        /// <summary>The next number to issue: after the last issued and after the allotted part.</summary>
        private uint Head(StockVolume volume)
        {
            List<InvoiceRecord> issued = Issued(volume);
            uint head = volume.First + (uint)volume.Allotted;
            return issued.Count > 0 ? Math.Max(head, uint.Parse(issued[issued.Count - 1].Number) + 1) : head;
        }

        /// <summary>
        /// The volume's record as TaxCard reads a device volume (InvVolumeApp.DeSerialize): 0-3 head
        /// number, 4-5 remaining, 6 month, 8 day, 10 hour, 12-13 year of purchase, 14-18 type code,
        /// 19 kind, 20 limit power, 21-24 date of the last issued invoice (year - 2000, month, day,
        /// hour; zero when none), 25-26 bought count, 27 state.
        /// </summary>
        public byte[] VolumeRecord(StockVolume volume)
        {
            byte[] record = new byte[28];
            uint head = Head(volume);
            BitConverter.GetBytes(head).CopyTo(record, 0);
            BitConverter.GetBytes((ushort)(volume.First + volume.Count - head)).CopyTo(record, 4);
            record[6] = (byte)volume.BuyDate.Month;
            record[8] = (byte)volume.BuyDate.Day;
            record[10] = (byte)volume.BuyDate.Hour;
            BitConverter.GetBytes((ushort)volume.BuyDate.Year).CopyTo(record, 12);
            TypeCodeBytes(volume.TypeCode).CopyTo(record, 14);
            record[19] = (byte)volume.Kind;
            record[20] = (byte)volume.LimitPower;
            List<InvoiceRecord> issued = Issued(volume);
            if (issued.Count > 0)
            {
                DateTime last = issued[issued.Count - 1].Date;
                new byte[] { (byte)(last.Year - 2000), (byte)last.Month, (byte)last.Day, (byte)last.Hour }.CopyTo(record, 21);
            }
            BitConverter.GetBytes((ushort)volume.Count).CopyTo(record, 25);
            record[27] = volume.InStock ? byte.Parse(volume.State) : (byte)0;
            return record;
        }

        /// <summary>Five bytes: BCD of a code of up to 10 digits; longer codes packed (top bits 11, then the number big-endian).</summary>
        private static byte[] TypeCodeBytes(string typeCode)
        {
            byte[] bytes = new byte[5];
            if (typeCode.Length <= 10)
            {
                string digits = typeCode.PadLeft(10, '0');
                for (int i = 0; i < 5; i++)
                {
                    bytes[i] = (byte)(((digits[2 * i] - '0') << 4) | (digits[2 * i + 1] - '0'));
                }
                return bytes;
            }
            long value = long.Parse(typeCode);
            for (int i = 4; i >= 0; i--, value >>= 8)
            {
                bytes[i] = (byte)value;
            }
            bytes[0] |= 0xC0;
            return bytes;
        }

        /// <summary>
        /// The read-repeat record (InvStockRepeat.DeSerialize): 0 kind, 1-2 volumes not read, 3-4
        /// volumes read, then per volume not read 13 bytes: 0-1 error number, 2-6 type code, 7-10
        /// first number, 11-12 count.
        /// </summary>
        public byte[] RepeatRecord(int kind, List<StockVolume> read, List<StockVolume> failed)
        {
            byte[] record = new byte[5 + 13 * failed.Count];
            record[0] = (byte)kind;
            BitConverter.GetBytes((ushort)failed.Count).CopyTo(record, 1);
            BitConverter.GetBytes((ushort)read.Count).CopyTo(record, 3);
            for (int i = 0; i < failed.Count; i++)
            {
                BitConverter.GetBytes(VolumeRepeated).CopyTo(record, 5 + 13 * i);
                TypeCodeBytes(failed[i].TypeCode).CopyTo(record, 7 + 13 * i);
                BitConverter.GetBytes(failed[i].First).CopyTo(record, 12 + 13 * i);
                BitConverter.GetBytes((ushort)failed[i].Count).CopyTo(record, 16 + 13 * i);
            }
            return record;
        }

        /// <summary>Records as the client reads them: Base64 of the GBK text of the ';'-joined Base64 records ("" when none).</summary>
        public static string Records(List<byte[]> records)
        {
            if (records.Count == 0)
            {
                return "";
            }
            string text = string.Join(";", records.ConvertAll(Convert.ToBase64String).ToArray());
            return Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(text));
        }

        /// <summary>
        /// Moves the waiting volumes into the stock (state 0); a volume the stock already holds (same
        /// type code and first number) is not read and is dropped. Returns the volumes read.
        /// </summary>
        public List<StockVolume> TakeIn(Predicate<StockVolume> waiting, out List<StockVolume> failed)
        {
            List<StockVolume> stock = Stock();
            List<StockVolume> read = new List<StockVolume>();
            failed = new List<StockVolume>();
            foreach (StockVolume volume in _device.Volumes.FindAll(waiting))
            {
                if (stock.Exists(v => v.TypeCode == volume.TypeCode && v.First == volume.First))
                {
                    failed.Add(volume);
                    _device.Volumes.Remove(volume);
                }
                else
                {
                    volume.State = "0";
                    read.Add(volume);
                }
            }
            return read;
        }

        /// <summary>0x0A: takes back the volumes returned by sub-machines.</summary>
        private int Fn0A(DeviceCall call, byte[] output)
        {
            List<StockVolume> failed;
            TakeIn(v => v.State == "R", out failed);
            return 0;
        }

        /// <summary>0x0C (language, kind; 1 = special): reads the volumes of the kind put on the IC card for this sub-machine.</summary>
        private int Fn0C(DeviceCall call, byte[] output)
        {
            int kind = int.Parse(call.Params[1]);
            kind = kind == 1 ? 0 : kind;
            List<StockVolume> failed;
            TakeIn(v => v.State == "C" && v.Kind == kind, out failed);
            return 0;
        }

        /// <summary>0x0D (language, volume index): the volume leaves the stock.</summary>
        private int Fn0D(DeviceCall call, byte[] output)
        {
            int index = int.Parse(call.Params[1]);
            List<StockVolume> stock = Stock();
            if (index < 0 || index >= stock.Count)
            {
                return NoSuchVolume;
            }
            _device.Volumes.Remove(stock[index]);
            return 0;
        }

        /// <summary>
        /// 0x13 sub 1: the device gets ready to allot. Sub 0 (language, volume index, type code,
        /// number): the next number invoices of the volume go to a sub-machine.
        /// </summary>
        private int Fn13(DeviceCall call, byte[] output)
        {
            if (call.Sub == 1)
            {
                return 0;
            }
            List<StockVolume> stock = Stock();
            int index, number;
            if (call.Params.Count < 4 || !int.TryParse(call.Params[1], out index) || index < 0 || index >= stock.Count
                || !int.TryParse(call.Params[3], out number))
            {
                return NoSuchVolume;
            }
            StockVolume volume = stock[index];
            uint head = Head(volume);
            if (volume.TypeCode != call.Params[2] || number <= 0 || head + number > volume.First + volume.Count)
            {
                return NoSuchVolume;
            }
            volume.Allotted = (int)(head + number - volume.First);
            return 0;
        }

        /// <summary>0x1A (index): the index-th invoice (from 0, by date) of the last count's selection, as InvDetailInfo XML.</summary>
        private int Fn1A(DeviceCall call, byte[] output)
        {
            int index = int.Parse(call.Params[0]);
            if (index < 0 || index >= _selected.Count)
            {
                return NoSuchInvoice;
            }
            InvoiceRecord invoice = _selected[index];
            string detail = "<InvDetailInfo><InvType>" + invoice.Kind + "</InvType><TypeCode>" + invoice.TypeCode + "</TypeCode><InvNo>"
                + uint.Parse(invoice.Number) + "</InvNo><CancelFlag>" + (invoice.Cancelled ? 1 : 0) + "</CancelFlag><Amount>"
                + invoice.Amount.ToString(CultureInfo.InvariantCulture) + "</Amount><Tax>" + invoice.Tax.ToString(CultureInfo.InvariantCulture)
                + "</Tax><InvRepPeriod>" + invoice.Period + "</InvRepPeriod></InvDetailInfo>";
            Encoding.ASCII.GetBytes(detail).CopyTo(output, 0);
            return 0;
        }
    }
}
