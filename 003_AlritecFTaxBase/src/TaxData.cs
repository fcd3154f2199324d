/*
 * Holds the data passed between the tax-device layer and its callers: device state with per-kind
 * sub-states, company authorisation with per-kind limits and rates, invoice volumes, details and
 * statistics, and the results of reading newly bought invoices. Most classes are plain field
 * holders. The logic is in two kind-keyed indexers and two DeSerialize methods that rebuild
 * objects from fixed-offset device records, and both methods decode type codes through
 * TaxCard.DecodeTypeCode. Multi-byte fields are read with BitConverter, so they follow the
 * machine's byte order. TaxStatisData fixes its five statistic rows in its constructor.
 */
using System;
using System.Collections.Generic;
using Alritec.FTaxBase.Util.Common;
using CSInvoice.FTaxBase.Util.Common;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 金税设备状态
    /// </summary>
    public class TaxStateInfo
    {
        public string TaxCode = "";
        public string DriverVersion = "";
        public string CompanyAuth = "";
        public double InvLimit;
        public ushort IsInvEmpty, IsRepReached, IsLockReached, IsMainMachine, IsWithChild, MachineNumber;
        public ushort CompanyType, TutorialFlag, BigAmountInvCount, ICCapacity, MajorVersion, MinorVersion, LockedDays;
        public ushort ICCardNo, ICBuyInv, ICRepInfo, ICRetInv, ICAuthInfo, ICRepDone, ICInvSegm;
        public ushort TBRegFlag, TBCardNo, TBBuyInv, TBRepInfo, TBRetInv, TBAuthInfo, TBRepDone, TBCapacity, IsTBEnable;
        public List<InvTypeInfo> InvTypeInfo = new List<InvTypeInfo>();

        /// <summary>
        /// 按发票种类取状态，没有该种类时返回空的状态
        /// </summary>
        public InvTypeInfo this[InvoiceType invType]
        {
            get
            {
                // Scans in list order and returns the first item whose byte InvType equals the
                // enum value cast to byte, so a duplicated kind yields its first entry; e.g.
                // InvoiceType.Electronic (51) matches an item with InvType 51.
                foreach (InvTypeInfo item in InvTypeInfo)
                {
                    if (item.InvType == (byte)invType)
                    {
                        return item;
                    }
                }
                // A missing kind yields a new InvTypeInfo with InvType 0 and empty date strings
                // that is not added to the list, so writes to it are lost, and by InvType alone it
                // looks like a special-invoice entry.
                return new InvTypeInfo();
            }
        }
    }

    public class InvTypeInfo
    {
        public byte InvType;
        public byte IsRepTime, IsLockTime, ICRepInfo, ICRepDone, ICBuyInv, ICRetInv, Reserve;
        public byte JSPRepInfo, JSPRepDone, JSPBuyInv, JSPRetInv;
        /// <summary>
        /// Date strings start as "" rather than null, so an empty state from TaxStateInfo's indexer
        /// can be read without null checks.
        /// </summary>
        public string LastRepDate = "";
        public string NextRepDate = "";
        public string LockedDate = "";
    }

    /// <summary>
    /// 企业授权信息
    /// </summary>
    public class InvSQInfo
    {
        public List<PZSQType> PZSQType = new List<PZSQType>();
        public string CPYQYSJ, CPYJZSJ, CPYBMDQYSJ, CPYBMDJZSJ, JYQYQYSJ, JYQYJZSJ;
        public string HYSQ, ZGJGDMMC, DJKHZC, PZHYSQ, ZPFPSQ, FXBZ, DHYBZ, NSRXZ, HYLX, NCPBZ;
        public string DZFPQY, DXQY, XGMKZP, ESCHYLX, CPYBZ, CPYBMDBZ, JYQYBZ, TLQYBS;
        public bool IsTDQY, IsTLQY;
        public byte LXSSQ;
        public uint LXKPTIME;

        /// <summary>
        /// 按种类代码（"0"、"2"…）取票种授权，没有时返回null
        /// </summary>
        public PZSQType this[string code]
        {
            get
            {
                foreach (PZSQType item in PZSQType)
                {
                    // Compares the enum's numeric value, as decimal text, with the code, so only
                    // the exact form matches: Normal matches "2", while "02" or " 2" match nothing
                    // and give null.
                    if (((int)item.invType).ToString() == code)
                    {
                        return item;
                    }
                }
                // Unlike TaxStateInfo's indexer, a missing kind gives null, so callers must check
                // before reading limits or rates.
                return null;
            }
        }
    }

    public class PZSQType
    {
        public InvoiceType invType;
        public double InvAmountLimit, MonthAmountLimit, ReturnAmountLimit, OffLineAmoutLimit;
        public List<TaxRateType> TaxRate = new List<TaxRateType>();
        public List<TaxRateType> TaxRate2 = new List<TaxRateType>();
    }

    public class TaxRateType
    {
        public string Sm;
        public double Rate;
    }

    public class TaxRateAuth
    {
        public TaxRateAuth(bool haveAuth, DateTime endTime)
        {
            HaveAuth = haveAuth;
            EndTime = endTime;
        }
        public bool HaveAuth;
        public DateTime EndTime;
    }

    public class TaxRateAuthorize
    {
        public List<double> TaxRateNoTax = new List<double>();
        public List<double> TaxRateTax = new List<double>();
    }

    /// <summary>
    /// 发票卷
    /// </summary>
    [Serializable]
    public class InvVolumeApp
    {
        public uint HeadCode;
        public ushort Number;
        public ushort BuyNumber;
        public DateTime BuyDate;
        public DateTime SaledDate;
        public string TypeCode = "";
        public byte InvType;
        public double InvLimit;
        public char Status;

        /// <summary>
        /// 由一卷的记录还原发票卷，记录同设备库存中的一卷（PutInvStock）：0-3起始号，4-5剩余份数，
        /// 6月、8日、10时、12-13年，14-18类别代码（BCD或压缩），19种类，20限额指数，21-24售出日期，
        /// 25-26购票份数，27状态
        /// </summary>
        public void DeSerialize(byte[] buf)
        {
            // buf must hold at least 28 bytes, since the last read is buf[27]; a shorter record
            // throws partway through, after earlier fields have already been overwritten.
            HeadCode = BitConverter.ToUInt32(buf, 0);
            Number = BitConverter.ToUInt16(buf, 4);
            try
            {
                // Month, day and hour are single bytes at 6, 8 and 10 and the year is the UInt16
                // at 12-13; minutes and seconds are always 0.
                BuyDate = new DateTime(BitConverter.ToUInt16(buf, 12), buf[6], buf[8], buf[10], 0, 0);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            TypeCode = TaxCard.DecodeTypeCode(buf, 14);
            InvType = buf[19];
            InvLimit = CommonTool.ToPow10(buf[20]);
            SaledDate = CommonTool.AcqTaxDateTime(buf[21], buf[22], buf[23], buf[24]);
            BuyNumber = BitConverter.ToUInt16(buf, 25);
            // The raw status byte is shifted by 0x36 into a char, so 0 becomes '6' and 1 becomes
            // '7'.
            Status = (char)(buf[27] + 0x36);
        }
    }

    /// <summary>
    /// 发票领用存统计的一个发票卷
    /// </summary>
    public class InvVolume
    {
        public InvoiceType InvType;
        public string TypeCode = "";
        public uint HeadCode, EndCode;
        public int PrdThisBuyNum, PrdEndStockNum, PrdEarlyStockNum, PrdThisIssueNum, WasteNum, MistakeNum;
        public string PrdThisBuyNO = "", PrdEndStockNO = "", PrdEarlyStockNO = "", WasteNO = "", PrdThisIssueNO = "";
    }

    /// <summary>
    /// 发票明细
    /// </summary>
    public class InvDetail
    {
        public double Amount, Tax;
        public bool CancelFlag, IsUpload;
        public uint InvNo;
        public ushort InvType, InvRepPeriod;
        public byte[] OldTypeCode, SignBuffer;
        public int TaxClass, ClientNum, InvQryNo;
        public string TypeCode, BuyTaxCode, Index, InvSqeNo, JYM, MW, OldInvNo, SaleTaxCode;
        public DateTime Date, WasteTime;
        public ulong KeyFlagNo;
    }

    public class TaxRepCommInfo
    {
        public ushort InvType;
        public uint InvWasteCount, InvCount, NavInvWasteCount, NavInvCount;
        public double InvWasteAmount, InvWasteTaxAmount, InvAmount, InvTaxAmount;
        public double NavInvWasteAmount, NavInvWasteTaxAmount, NavInvAmount, NavInvTaxAmount;
    }

    /// <summary>
    /// 各种发票的统计数据，次序：专票、普票、卷票、普通卷票、电子票
    /// </summary>
    public class TaxStatisData
    {
        /// <summary>
        /// Always holds the five rows added by the constructor, because no member here adds or
        /// removes rows, so Count is 5 and valid indexes are 0-4.
        /// </summary>
        private readonly List<InvAmountTaxStati> _items = new List<InvAmountTaxStati>();

        public TaxStatisData()
        {
            // Each row's InvType is the enum code (0, 2, 11, 12, 51) and its InvTypeStr is the
            // member name, e.g. "InvType_Special"; the array order sets the index order.
            foreach (InvType type in new InvType[] { FTaxBase.InvType.InvType_Special, FTaxBase.InvType.InvType_Common,
                FTaxBase.InvType.InvType_RollInvoice, FTaxBase.InvType.InvType_CommonRoll, FTaxBase.InvType.InvType_CommonElector })
            {
                InvAmountTaxStati item = new InvAmountTaxStati();
                item.InvType = (ushort)type;
                item.InvTypeStr = type.ToString();
                _items.Add(item);
            }
        }

        public int Count { get { return _items.Count; } }

        public InvAmountTaxStati this[int index] { get { return _items[index]; } }

        public InvAmountTaxStati InvTypeStatData(ushort invType)
        {
            // A code outside 0, 2, 11, 12 and 51, such as 41 or 52, gives null.
            return _items.Find(item => item.InvType == invType);
        }
    }

    public class InvAmountTaxStati
    {
        /// <summary>
        /// internal, so only code in this assembly, such as the TaxStatisData constructor, sets the
        /// kind; outside callers tell rows apart by InvTypeStr or by position.
        /// </summary>
        internal ushort InvType;
        public string InvTypeStr;
        public uint PeriodEarlyStockNum, BuyNum, PeriodEndStockNum, ReturnInvNum, AllotInvNum, ReclaimStockNum;
        public uint PlusInvoiceNum, PlusInvWasteNum, NegativeInvoiceNum, NegativeInvWasteNum;
        /// <summary>
        /// Every AmountTax is created up front, so callers can read or update totals without null
        /// checks.
        /// </summary>
        public AmountTax Total = new AmountTax();
        public AmountTax TaxClass17 = new AmountTax();
        public AmountTax TaxClass13 = new AmountTax();
        public AmountTax TaxClass6 = new AmountTax();
        public AmountTax TaxClass4 = new AmountTax();
        public AmountTax TaxClassOther = new AmountTax();
    }

    /// <summary>
    /// 读入新购发票的结果
    /// </summary>
    public class InvReadReValue
    {
        public ReadNewInfoTotal NoReadInvStock = new ReadNewInfoTotal();
        public List<InvVolumeApp> ReadNewInvStock = new List<InvVolumeApp>();
    }

    public class InvoiceAmountType
    {
        public string InvType, KPMoney, TPMoney;
    }

    public class InvCodeNum
    {
    }

    public class UnlockInvoice
    {
        public int Kind, Count, Machine;
        public string Number, TypeCode;
        public byte[] Buffer;
    }

    public class ClearCardInfo
    {
        public ushort InvKind, InvPeriod;
        public string CSTime;
    }

    public class InvVolumeFace
    {
        public uint InvNo;
        public ushort Remain, BuyMonth, BuyDay, BuyHour, BuyMinute, Count;
        public string InvCode;
        public byte Type, InvLimit, RetCentury, RetYear, RetMonth, RetDay, Flag;
    }

    public class InvSimpleDetail
    {
        public uint InvNo;
        public string Index, TypeCode;
    }
}

namespace Alritec.FTaxBase.Util.Common
{
    public enum RegResult
    {
        fail,
        hasReged,
        success
    }

    /// <summary>
    /// 抄税结果
    /// </summary>
    public struct TaxReportResult
    {
    }
}

namespace CSInvoice.FTaxBase.Util.Common
{
    using Alritec.FTaxBase;

    /// <summary>
    /// 读入新购发票的汇总
    /// </summary>
    public class ReadNewInfoTotal
    {
        public int InvFailed, InvSucess, InvNum;
        public List<ErrInvFace> ErrInfo = new List<ErrInvFace>();
    }

    /// <summary>
    /// 一次读入新购发票中读入与未读入的情况
    /// </summary>
    [Serializable]
    public class InvStockRepeat
    {
        public int Kind;
        public int InvNoReadNum, InvSucessReadNum;
        public List<NoReadInvStock> ErrInfo = new List<NoReadInvStock>();

        /// <summary>
        /// 由记录还原：0种类，1-2未读入卷数，3-4读入卷数，其后每个未读入的卷13字节：
        /// 0-1错误号，2-6发票代码（同发票卷的类别代码），7-10起始号，11-12份数
        /// </summary>
        public void DeSerialize(byte[] buf)
        {
            // Reads a 5-byte header: byte 0 is the kind, and the two UInt16 counts follow at 1 and
            // 3.
            Kind = buf[0];
            InvNoReadNum = BitConverter.ToUInt16(buf, 1);
            InvSucessReadNum = BitConverter.ToUInt16(buf, 3);
            // The number of error records comes from the buffer length, not from InvNoReadNum.
            // Each 13-byte block from offset 5 is read only if it fits completely, so a 31-byte
            // buffer gives records at 5 and 18, and a trailing partial block is ignored.
            for (int offset = 5; offset + 13 <= buf.Length; offset += 13)
            {
                NoReadInvStock item = new NoReadInvStock();
                item.ErrNo = BitConverter.ToUInt16(buf, offset);
                item.InvCode = TaxCard.DecodeTypeCode(buf, offset + 2);
                item.InvNo = BitConverter.ToUInt32(buf, offset + 7);
                item.Count = BitConverter.ToUInt16(buf, offset + 11);
                // Items are appended, so a second DeSerialize call on the same object adds to
                // ErrInfo; the header counts are never checked against the records read.
                ErrInfo.Add(item);
            }
        }
    }
}
