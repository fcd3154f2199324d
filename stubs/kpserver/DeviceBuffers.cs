// Stand-in for the tax device's binary answers at login: builds the C001 DataBuf (the block that
// TaxCard.jxkkcsh decodes) and StateBuf (the block that TaxCard.GetStateInfoBase decodes) from the
// device state. Dates are BCD (0x20 0x26 0x12 0x14 = 2026-12-14) except the last report date at
// offset 155 (binary: year - 2000, month, day, hour, minute, second); amounts are cents in 6 bytes
// little-endian, multi-byte numbers little-endian.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace KpServer
{
    public static class DeviceBuffers
    {
        private const int TlvStart = 237;
        private const int SlotCount = 8;
        private const int SlotSize = 26;

        public static byte[] BuildDataBuf(Device device)
        {
            Encoding gbk = Encoding.GetEncoding("GBK");
            byte[] buf = new byte[8192];
            DateTime clock = device.Clock;
            KindInfo main = device.MainKind;
            KindInfo special = device.FindKind(0);
            KindInfo common = device.FindKind(2);

            buf[0] = (byte)(46 + device.InvLimitPower);
            buf[1] = (byte)(device.Machine >> 8);
            byte[] taxCode = gbk.GetBytes(device.TaxCode.PadRight(16));
            Array.Copy(taxCode, 0, buf, 2, 16);
            WriteBcd(buf, 18, clock.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            if (main != null)
            {
                WriteBcd(buf, 32, main.NextRepDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                DateTime last = main.LastRepDate;
                byte[] lastBytes = last == DateTime.MinValue ? new byte[6] : new byte[] { (byte)(last.Year - 2000), (byte)last.Month, (byte)last.Day, (byte)last.Hour, (byte)last.Minute, (byte)last.Second };
                lastBytes.CopyTo(buf, 155);
            }
            buf[40] = (byte)device.InvEmpty;
            buf[41] = IsReached(main == null ? DateTime.MaxValue : main.NextRepDate, clock);
            buf[42] = IsReached(main == null ? DateTime.MaxValue : main.LockedDate, clock);
            buf[43] = (byte)(device.Machine == 0 ? 1 : 0);
            buf[44] = (byte)device.WithChild;
            buf[45] = (byte)(device.Machine & 0xFF);
            byte[] name = gbk.GetBytes(device.CompanyName);
            int nameLength = Math.Min(name.Length, 155 - 47);
            buf[46] = (byte)nameLength;
            Array.Copy(name, 0, buf, 47, nameLength);
            buf[161] = (byte)device.CompanyType;
            buf[162] = (byte)device.TutorialFlag;
            buf[163] = (byte)device.BigAmountInvCount;
            buf[164] = (byte)device.ICCapacity;
            buf[165] = (byte)device.MajorVersion;
            buf[166] = (byte)device.MinorVersion;
            byte[] agent = Encoding.ASCII.GetBytes(device.Agent);
            Array.Copy(agent, 0, buf, 167, Math.Min(agent.Length, 10));
            WriteRateBlock(buf, 177, special == null ? null : RatePercents(special.Rates));
            WriteRateBlock(buf, 207, special == null ? null : special.TaxIncludedRates);

            int end = WriteTlvSection(buf, device);
            if (end >= 4096)
            {
                throw new InvalidOperationException("The authorisation section does not fit below offset 4096");
            }

            buf[4096] = (byte)device.FXBZ[0];
            buf[4097] = (byte)device.DHYBZ[0];
            string region = device.Region.PadLeft(6, '0');
            WriteBcd(buf, 4098, region.Substring(region.Length - 6));
            WriteSlots(buf, 4101, device, clock);

            buf[4338] = (byte)device.NSRXZ;
            Encoding.ASCII.GetBytes(device.HYLX.PadRight(10, '0').Substring(0, 10), 0, 10, buf, 4339);
            buf[4349] = (byte)device.TLQYBS[0];
            buf[4350] = (byte)device.LXSSQ;
            BitConverter.GetBytes(device.LXKPTIME).CopyTo(buf, 4351);

            // Per-kind limits: type, single-invoice limit, month limit, off-line limit, tail length 0.
            int records = 4357;
            foreach (KindInfo kind in device.Kinds)
            {
                buf[records] = (byte)kind.Code;
                WriteAmount(buf, records + 1, kind.InvLimit);
                WriteAmount(buf, records + 7, kind.MonthLimit);
                WriteAmount(buf, records + 13, kind.OffLineLimit);
                buf[records + 19] = 0;
                records += 20;
            }
            int recordsLength = records - 4357;
            BitConverter.GetBytes((ushort)recordsLength).CopyTo(buf, 4355);

            WriteRateBlock(buf, records, common == null ? null : RatePercents(common.Rates));
            int trailer = records + 30;
            buf[trailer] = (byte)device.CipherVersion;
            string effect = device.CardEffectDate.PadRight(6, '0');
            BitConverter.GetBytes(ushort.Parse(effect.Substring(0, 4))).CopyTo(buf, trailer + 1);
            buf[trailer + 3] = byte.Parse(effect.Substring(4, 2));
            Encoding.ASCII.GetBytes(device.CardBeginDate.PadRight(8, '0').Substring(0, 8), 0, 8, buf, trailer + 4);

            byte[] result = new byte[Math.Max(4608, trailer + 64)];
            Array.Copy(buf, result, result.Length);
            return result;
        }

        public static byte[] BuildStateBuf(Device device)
        {
            byte[] buf = new byte[1024];
            DateTime clock = device.Clock;
            KindInfo main = device.MainKind;
            byte repReached = IsReached(main == null ? DateTime.MaxValue : main.NextRepDate, clock);
            byte lockReached = IsReached(main == null ? DateTime.MaxValue : main.LockedDate, clock);
            byte isMain = (byte)(device.Machine == 0 ? 1 : 0);
            byte lockedDays = 0;
            if (main != null)
            {
                lockedDays = (byte)Math.Max(0, Math.Min(255, (main.LockedDate.Date - clock.Date).Days));
            }

            buf[0] = (byte)device.InvEmpty;
            buf[1] = repReached;
            buf[2] = lockReached;
            buf[3] = isMain;
            buf[4] = (byte)(device.Machine & 0xFF);
            buf[5] = (byte)device.WithChild;
            buf[6] = (byte)device.MajorVersion;
            buf[7] = (byte)device.MinorVersion;
            buf[8] = lockedDays;
            buf[9] = (byte)(device.Machine & 0xFF);
            if (device.TBRegistered)
            {
                buf[18] = repReached;
                buf[19] = lockReached;
                buf[20] = isMain;
                buf[21] = (byte)(device.Machine & 0xFF);
                buf[22] = (byte)device.WithChild;
                buf[23] = (byte)device.MajorVersion;
                buf[24] = (byte)device.MinorVersion;
                buf[25] = lockedDays;
                buf[26] = (byte)(device.Machine & 0xFF);
                buf[32] = (byte)(device.TBCapacity / 128);
                buf[33] = 0xFE;
            }
            WriteSlots(buf, 39, device, clock);
            buf[247] = (byte)device.ICCapacity;
            buf[1000] = (byte)(device.Machine >> 8);
            return buf;
        }

        /// <summary>
        /// The TLV section from offset 237: 0xAA, then entries of type (1 byte), length (2 bytes)
        /// and value, ended by a type 0 with length 0. Returns the offset after the end mark.
        /// </summary>
        private static int WriteTlvSection(byte[] buf, Device device)
        {
            buf[TlvStart] = 0xAA;
            int pos = TlvStart + 1;

            // Type 6: per kind the code, three amounts, the rate count and per rate a 3-byte tax
            // item code and a 3-byte rate in thousandths (13 % = 130); the last byte is a checksum.
            List<byte> value = new List<byte>();
            foreach (KindInfo kind in device.Kinds)
            {
                byte[] record = new byte[20 + 6 * kind.Rates.Count];
                record[0] = (byte)kind.Code;
                WriteAmount(record, 1, kind.InvLimit);
                WriteAmount(record, 7, kind.MonthLimit);
                WriteAmount(record, 13, kind.ReturnLimit);
                record[19] = (byte)kind.Rates.Count;
                for (int i = 0; i < kind.Rates.Count; i++)
                {
                    WriteLittleEndian(record, 20 + i * 6, (ulong)kind.Rates[i].Item, 3);
                    WriteLittleEndian(record, 23 + i * 6, (ulong)(kind.Rates[i].Percent * 10), 3);
                }
                value.AddRange(record);
            }
            if (value.Count > 0)
            {
                value.Add(Checksum(value));
                pos = WriteTlv(buf, pos, 6, value.ToArray());
            }

            // Type 33: issue dates, per kind the code and 8 characters yyyyMMdd.
            value = new List<byte>();
            foreach (KindInfo kind in device.Kinds)
            {
                if (kind.IssueDate.Length == 8)
                {
                    value.Add((byte)kind.Code);
                    value.AddRange(Encoding.ASCII.GetBytes(kind.IssueDate));
                }
            }
            if (value.Count > 0)
            {
                pos = WriteTlv(buf, pos, 33, value.ToArray());
            }

            // Type 34: the former tax code.
            if (device.OldTaxCode.Length > 0)
            {
                pos = WriteTlv(buf, pos, 34, Encoding.ASCII.GetBytes(device.OldTaxCode));
            }

            buf[pos] = 0;
            buf[pos + 1] = 0;
            buf[pos + 2] = 0;
            return pos + 3;
        }

        private static int WriteTlv(byte[] buf, int pos, byte type, byte[] value)
        {
            buf[pos] = type;
            BitConverter.GetBytes((ushort)value.Length).CopyTo(buf, pos + 1);
            value.CopyTo(buf, pos + 3);
            return pos + 3 + value.Length;
        }

        /// <summary>
        /// Eight 26-byte slots, one per kind in data file order: code, report reached, lock
        /// reached, 5 zero flags, last report (BCD yyyyMMddHHmm), next report (BCD yyyyMMdd),
        /// lock date (BCD yyyyMMdd), 4 zero flags.
        /// </summary>
        private static void WriteSlots(byte[] buf, int offset, Device device, DateTime clock)
        {
            for (int i = 0; i < device.Kinds.Count && i < SlotCount; i++)
            {
                KindInfo kind = device.Kinds[i];
                int n = offset + i * SlotSize;
                buf[n] = (byte)kind.Code;
                buf[n + 1] = IsReached(kind.NextRepDate, clock);
                buf[n + 2] = IsReached(kind.LockedDate, clock);
                WriteBcd(buf, n + 8, kind.LastRepDate.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture));
                WriteBcd(buf, n + 14, kind.NextRepDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                WriteBcd(buf, n + 18, kind.LockedDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>A rate block of 30 bytes: one byte per rate in whole percent, the rest 0xFF (first byte 0xFF = none).</summary>
        private static void WriteRateBlock(byte[] buf, int offset, List<decimal> percents)
        {
            for (int i = 0; i < 30; i++)
            {
                buf[offset + i] = percents != null && i < percents.Count ? (byte)percents[i] : (byte)0xFF;
            }
        }

        private static List<decimal> RatePercents(List<TaxRate> rates)
        {
            return rates.ConvertAll(r => r.Percent);
        }

        private static byte IsReached(DateTime date, DateTime clock)
        {
            return (byte)(date != DateTime.MinValue && clock >= date ? 1 : 0);
        }

        private static void WriteAmount(byte[] buf, int offset, decimal amount)
        {
            WriteLittleEndian(buf, offset, (ulong)decimal.Round(amount * 100), 6);
        }

        private static void WriteLittleEndian(byte[] buf, int offset, ulong value, int length)
        {
            for (int i = 0; i < length; i++)
            {
                buf[offset + i] = (byte)(value >> (8 * i));
            }
        }

        /// <summary>Writes a string of decimal digits as BCD, two digits per byte.</summary>
        public static void WriteBcd(byte[] buf, int offset, string digits)
        {
            for (int i = 0; i < digits.Length / 2; i++)
            {
                buf[offset + i] = (byte)(((digits[2 * i] - '0') << 4) | (digits[2 * i + 1] - '0'));
            }
        }

        private static byte Checksum(List<byte> bytes)
        {
            byte sum = 0;
            foreach (byte b in bytes)
            {
                sum += b;
            }
            return sum;
        }
    }
}
