/*
 * Builds monthly and yearly invoice statistics for the tax card and wraps server requests for
 * encryption, the hash tax code and remote reporting. AcqTaxHistStaticsInfo parses per-type stock
 * counts and amounts from _OutPara after AcqTaxHistStatInfo fills it. GetMonthStatistics tallies
 * invoices one by one into rate slots through CallTaxClassData or CalcMultiTaxClassData, then
 * takes stock numbers from AcqTaxHistStaticsInfo. GetYearStatistics merges the monthly results of
 * AcqTaxStaticInfo and AcqTaxHistStaticsInfo. Each server request builds a parameter dictionary,
 * sends it through ParseCommand and sets _retCode and _ErrorCode from the reply's Code field.
 * DBDecrypt and XXFPDecrypt get an IDEA key by sending the invoice code and number through
 * IDEAEncrypt, then decrypt locally.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        #region 方法

        /// <summary>
        /// 获取指定月份的统计信息
        /// </summary>
        /// <param name="Month">月份</param>
        /// <param name="Year">年份</param>
        /// <returns>TaxStatisData实例,如果掉用失败,可以检查ErrCode属性返回错误信息</returns>
        public TaxStatisData AcqTaxHistStaticsInfo(int Month, int Year)
        {
            // The result is created before the card call and returned as is when the read fails or
            // is not parsed, so the caller always gets an object and must check RetCode to tell
            // the two cases apart.
            TaxStatisData taxstaticsData = new TaxStatisData();
            // This card call leaves its output in _OutPara, and the loop below reads that buffer
            // directly.
            RetCode = AcqTaxHistStatInfo(Month, Year);
            // Parsing happens only when RetCode is zero and the card type compares at or above
            // 808G. Otherwise the fresh, unfilled result is returned.
            if (RetCode == 0 && _taxCardType >= CTaxCardType.TaxCardType_808G)
            {
                // The buffer holds eight records of 121 bytes each. Byte 0 is the invoice type,
                // then ten 4-byte counts start at offset 1, then four 20-byte text amounts start
                // at offset 0x29. For example, record 2 starts at 242, so its BuyNum is read at
                // 242 + 1 + 4 = 247.
                for (int iloop = 0; iloop < 8; iloop++)
                {
                    // Convert.ToUInt16 on a byte always succeeds, so any byte value reaches the
                    // switch.
                    UInt16 uFpType = Convert.ToUInt16(_OutPara[iloop * 121 + 0]);
                    // A record whose type byte is not one of the five listed invoice types is
                    // skipped by the continue. The break only leaves the switch and goes on to
                    // parsing.
                    switch (uFpType)
                    {
                        case (UInt16)InvType.InvType_Special:
                        case (UInt16)InvType.InvType_Common:
                        case (UInt16)InvType.InvType_RollInvoice:
                        case (UInt16)InvType.InvType_CommonRoll:
                        case (UInt16)InvType.InvType_CommonElector:
                            break;
                        default:
                            continue;
                    }
                    // InvTypeStatData gives the slot for this type. If it returns null, the record
                    // is skipped without error.
                    InvAmountTaxStati invTaxStati = taxstaticsData.InvTypeStatData(uFpType);
                    if (invTaxStati != null)
                    {
                        // Counts are read with BitConverter, so they use the byte order of the
                        // machine running the code.
                        invTaxStati.PeriodEarlyStockNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x00);
                        invTaxStati.BuyNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x04);
                        invTaxStati.PeriodEndStockNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x08);
                        invTaxStati.ReturnInvNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x0c);
                        invTaxStati.AllotInvNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x10);
                        invTaxStati.ReclaimStockNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x14);
                        invTaxStati.PlusInvoiceNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x18);
                        invTaxStati.PlusInvWasteNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x1c);
                        invTaxStati.NegativeInvoiceNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x20);
                        invTaxStati.NegativeInvWasteNum = BitConverter.ToUInt32(_OutPara, iloop * 121 + 1 + 0x24);
                        Log.Debug(string.Format("发票种类{0},期初库存{1},购进发票份数{2}，期末库存份数{3}，退回发票份数{4}，分配发票份数{5},收回发票份数{6}",
                            uFpType, invTaxStati.PeriodEarlyStockNum, invTaxStati.BuyNum, invTaxStati.PeriodEndStockNum,
                            invTaxStati.ReturnInvNum, invTaxStati.AllotInvNum, invTaxStati.ReclaimStockNum));
                        invTaxStati.Total.XXZSJE = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, iloop * 121 + 1 + 0x28, 20));
                        invTaxStati.Total.XXZSSE = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, iloop * 121 + 1 + 0x3c, 20));
                        invTaxStati.Total.XXFSJE = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, iloop * 121 + 1 + 0x50, 20));
                        invTaxStati.Total.XXFSSE = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, iloop * 121 + 1 + 0x64, 20));
                        // The net is the positive amount minus the negative amount. For example,
                        // 1000 positive and 200 negative give 800. No void amounts are read from
                        // the buffer, so they play no part in this net.
                        invTaxStati.Total.SJXSJE = invTaxStati.Total.XXZSJE - invTaxStati.Total.XXFSJE;
                        invTaxStati.Total.SJXXSE = invTaxStati.Total.XXZSSE - invTaxStati.Total.XXFSSE;
                    }
                }
            }

            return taxstaticsData;
        }

        /// <summary>
        /// 获得月度统计资料
        /// </summary>
        /// <param name="Year">年份</param>
        /// <param name="Month">月份</param>
        /// <param name="Peroid">期数</param>
        public TaxStatisData GetMonthStatistics(int Year, int Month, int Peroid)
        {
            // Every exception is logged and then rethrown. Callers still see the argument errors
            // below and any failure from the card calls or the invoice parsing.
            try
            {
                Log.Debug("月度统计资料 " + Year.ToString() + "," + Month.ToString() + "," + Peroid.ToString());
                // The month is checked before any card access, so an invalid month costs no card
                // call.
                if (Month > 12 || Month < 1)
                {
                    throw new ArgumentException("月份不能大于12或小于1");
                }
                // The card's current year is compared with Year below to decide how invoices are
                // counted.
                int syearnow = SysYear;
                TaxStatisData taxStatisData = new TaxStatisData();
                // This is the number of invoices walked below. It stays 0, so nothing is tallied,
                // when no branch sets it.
                long invCount = 0;
                // Old cards choose the count according to the period. Every other card type counts
                // the whole month with GetInvCount and filters by period later.
                if (_eCardType == ECardType.OldCard)
                {
                    Log.Debug("1");
                    // Old cards accept periods 0 to 7 only. Anything outside that is logged and
                    // thrown.
                    if (Peroid > 7 || Peroid < 0)
                    {
                        Log.Error("老卡期数不能大于7或小于0 ; Peroid = " + Peroid.ToString());
                        throw new ArgumentException("老卡期数不能大于7或小于0");
                    }

                    // This branch applies to a later period of the card's current month when the
                    // element at index 1 of GetPeriodCount(0) is above 1. In that case the count
                    // comes from HistFpNum for that period.
                    if (Year == syearnow && Month == SysMonth && Peroid > 0 && GetPeriodCount(0)[1] > 1)
                    {
                        invCount = HistFpNum(Peroid);
                    }
                    else
                    {
                        // Period 0 counts the whole month. Period 1 counts the month only when
                        // that same period count is exactly 1. Any other period leaves invCount at
                        // 0, so only the stock numbers are filled.
                        switch (Peroid)
                        {
                            case 0:
                                if (Year == syearnow)
                                {
                                    // Only the current year and the year before are counted here.
                                    // Any other year leaves invCount at 0.
                                    invCount = GetInvCount(Year, Month);
                                }
                                else if (Year == (syearnow - 1))
                                {
                                    // For the previous year the month is passed shifted down by
                                    // 12. For example, Month 11 is passed as -1.
                                    int cltmonth = (Month - 12);
                                    invCount = GetInvCount(Year, cltmonth);
                                }
                                // If GetInvCount returns -1, the method returns
                                // AcqTaxHistStaticsInfo directly and skips both the invoice tally
                                // and the stock merge below.
                                if (invCount == -1)
                                {
                                    return AcqTaxHistStaticsInfo(Month, Year);
                                }
                                break;
                            case 1:
                                if (GetPeriodCount(0)[1] == 1)
                                {
                                    invCount = GetInvCount(Year, Month);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // The full month count is taken here whatever the period. The period filter is
                    // applied per invoice in the loop.
                    invCount = GetInvCount(Year, Month);
                    Log.Debug("2");
                }
                Log.Debug("invCount： " + Year.ToString() + "," + Month.ToString() + "," + invCount.ToString());
                // Invoices are fetched by position, from 0 to invCount - 1, through GetInvRoughly.
                // A zero or negative count skips the loop.
                for (int iMsgIndex = 0; iMsgIndex < invCount; iMsgIndex++)
                {
                    var inv = GetInvRoughly(iMsgIndex);
                    Log.Debug("获取发票对象：" + (inv == null ? "发票对象为空" : "发票对象不为空"));

                    // Old-card invoices are always tallied. On other cards a positive Peroid keeps
                    // only invoices whose InvRepPeriod equals it, while a Peroid of 0 or less
                    // keeps every invoice.
                    if (_eCardType == ECardType.OldCard || Peroid <= 0 || inv.InvRepPeriod == Peroid)
                    {
                        Log.Debug("发票对象的发票种类：" + inv.InvType.ToString());
                        // An invoice whose type has no slot in the result is skipped without being
                        // counted.
                        InvAmountTaxStati invTaxStati = taxStatisData.InvTypeStatData(inv.InvType);
                        if (invTaxStati == null)
                        {
                            Log.Debug("InvAmountTaxStati对象为空");
                            continue;
                        }
                        else
                        {
                            Log.Debug("InvAmountTaxStati对象不为空");
                        }
                        // An amount of zero or more counts as a positive invoice. A voided invoice
                        // is counted twice, once in the invoice count and once in the void count
                        // of the same sign.
                        if (inv.Amount >= 0)
                        {
                            invTaxStati.PlusInvoiceNum += 1;
                            if (inv.CancelFlag)
                            {

                                invTaxStati.PlusInvWasteNum += 1;
                            }
                        }
                        else
                        {
                            invTaxStati.NegativeInvoiceNum += 1;
                            if (inv.CancelFlag)
                            {
                                invTaxStati.NegativeInvWasteNum += 1;
                            }
                        }

                        String temptext = String.Empty;
                        // OldTypeCode is decoded as GB18030. When its first 10 bytes read as the
                        // text BarcodeKey, the first 32 bytes are dropped before decoding. The
                        // array needs at least 10 bytes, or GetString throws into the outer catch.
                        temptext = System.Text.Encoding.GetEncoding("GB18030").GetString(inv.OldTypeCode, 0, 10) == "BarcodeKey" ? System.Text.Encoding.GetEncoding("GB18030").GetString(inv.OldTypeCode, 32, inv.OldTypeCode.Length - 32) : System.Text.Encoding.GetEncoding("GB18030").GetString(inv.OldTypeCode);
                        if (temptext != null)
                        {
                            // The per-rate breakdown is on the third line, after the first 'V'
                            // (index 0 is ignored). It is a ';'-separated list of
                            // "rate,amount,tax" entries, for example "0.17,100,17;0.06,50,3;".
                            // Text that is empty or has no third line takes the invoice's own TaxClass.
                            String[] arr = temptext.Split(new[] { "\n" }, StringSplitOptions.None);
                            if (arr != null)
                            {
                                String vstring = arr.Length > 2 ? arr[2] : String.Empty;
                                int index = vstring.IndexOf("V");
                                if (index > 0)
                                {
                                    String vstr = vstring.Substring(index + 1, vstring.Length - index - 1);
                                    // A 'V' that is the last character leaves an empty remainder.
                                    // That case also falls back to the invoice's own TaxClass.
                                    if (!String.IsNullOrEmpty(vstr))
                                    {
                                        // A trailing ';' is trimmed first. The list must have at
                                        // least two entries to be split by rate. A single entry
                                        // such as "0.17,100,17" falls back to the invoice's
                                        // TaxClass, using its full Amount and Tax.
                                        String[] taxs = vstr.TrimEnd(';').Split(';');
                                        if (taxs.Length > 1)
                                        {
                                            foreach (String tax in taxs)
                                            {
                                                // Each entry needs at least three comma fields. A
                                                // missing or unparsable amount makes Double.Parse or
                                                // the indexer throw, which ends the whole method
                                                // through the outer catch.
                                                String[] taxsub = tax.Split(',');
                                                // Rates are matched as exact text. A rate written as
                                                // "0.170" therefore lands in TaxClassOther, and an
                                                // entry with an empty rate field is skipped.
                                                switch (taxsub[0])
                                                {
                                                    case "":
                                                        break;
                                                    case "0.17":
                                                        CalcMultiTaxClassData(inv, invTaxStati.TaxClass17, Double.Parse(taxsub[1]), Double.Parse(taxsub[2]));
                                                        break;
                                                    case "0.13":
                                                        CalcMultiTaxClassData(inv, invTaxStati.TaxClass13, Double.Parse(taxsub[1]), Double.Parse(taxsub[2]));
                                                        break;
                                                    case "0.06":
                                                        CalcMultiTaxClassData(inv, invTaxStati.TaxClass6, Double.Parse(taxsub[1]), Double.Parse(taxsub[2]));
                                                        break;
                                                    case "0.04":
                                                        CalcMultiTaxClassData(inv, invTaxStati.TaxClass4, Double.Parse(taxsub[1]), Double.Parse(taxsub[2]));
                                                        break;
                                                    default:
                                                        CalcMultiTaxClassData(inv, invTaxStati.TaxClassOther, Double.Parse(taxsub[1]), Double.Parse(taxsub[2]));
                                                        break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            CallTaxClassData(inv, invTaxStati, inv.TaxClass);
                                        }
                                    }
                                    else
                                    {
                                        CallTaxClassData(inv, invTaxStati, inv.TaxClass);
                                    }
                                }
                                else
                                {
                                    CallTaxClassData(inv, invTaxStati, inv.TaxClass);
                                }
                                // Totals are rebuilt from the five rate classes after each invoice.
                                invTaxStati.Total.SJXSJE = invTaxStati.TaxClass17.SJXSJE + invTaxStati.TaxClass13.SJXSJE +
                                invTaxStati.TaxClass6.SJXSJE + invTaxStati.TaxClass4.SJXSJE + invTaxStati.TaxClassOther.SJXSJE;
                                invTaxStati.Total.SJXXSE = invTaxStati.TaxClass17.SJXXSE + invTaxStati.TaxClass13.SJXXSE +
                                    invTaxStati.TaxClass6.SJXXSE + invTaxStati.TaxClass4.SJXXSE + invTaxStati.TaxClassOther.SJXXSE;
                                invTaxStati.Total.XXFFJE = invTaxStati.TaxClass17.XXFFJE + invTaxStati.TaxClass13.XXFFJE +
                                    invTaxStati.TaxClass6.XXFFJE + invTaxStati.TaxClass4.XXFFJE + invTaxStati.TaxClassOther.XXFFJE;
                                invTaxStati.Total.XXFFSE = invTaxStati.TaxClass17.XXFFSE + invTaxStati.TaxClass13.XXFFSE +
                                    invTaxStati.TaxClass6.XXFFSE + invTaxStati.TaxClass4.XXFFSE + invTaxStati.TaxClassOther.XXFFSE;
                                invTaxStati.Total.XXFSJE = invTaxStati.TaxClass17.XXFSJE + invTaxStati.TaxClass13.XXFSJE +
                                    invTaxStati.TaxClass6.XXFSJE + invTaxStati.TaxClass4.XXFSJE + invTaxStati.TaxClassOther.XXFSJE;
                                invTaxStati.Total.XXFSSE = invTaxStati.TaxClass17.XXFSSE + invTaxStati.TaxClass13.XXFSSE +
                                    invTaxStati.TaxClass6.XXFSSE + invTaxStati.TaxClass4.XXFSSE + invTaxStati.TaxClassOther.XXFSSE;
                                invTaxStati.Total.XXZFJE = invTaxStati.TaxClass17.XXZFJE + invTaxStati.TaxClass13.XXZFJE +
                                    invTaxStati.TaxClass6.XXZFJE + invTaxStati.TaxClass4.XXZFJE + invTaxStati.TaxClassOther.XXZFJE;
                                invTaxStati.Total.XXZFSE = invTaxStati.TaxClass17.XXZFSE + invTaxStati.TaxClass13.XXZFSE +
                                    invTaxStati.TaxClass6.XXZFSE + invTaxStati.TaxClass4.XXZFSE + invTaxStati.TaxClassOther.XXZFSE;
                                invTaxStati.Total.XXZSJE = invTaxStati.TaxClass17.XXZSJE + invTaxStati.TaxClass13.XXZSJE +
                                    invTaxStati.TaxClass6.XXZSJE + invTaxStati.TaxClass4.XXZSJE + invTaxStati.TaxClassOther.XXZSJE;
                                invTaxStati.Total.XXZSSE = invTaxStati.TaxClass17.XXZSSE + invTaxStati.TaxClass13.XXZSSE +
                                    invTaxStati.TaxClass6.XXZSSE + invTaxStati.TaxClass4.XXZSSE + invTaxStati.TaxClassOther.XXZSSE;
                            }
                        }
                    }
                }

                // After the tally, the stock numbers come from the card buffer. Start stock,
                // purchases and end stock replace the tallied values, while returned, allotted and
                // reclaimed counts are added to them. Both results are matched by index i, so they
                // must list the types in the same order.
                var histTax = AcqTaxHistStaticsInfo(Month, Year);
                for (int i = 0; i < taxStatisData.Count; i++)
                {
                    taxStatisData[i].PeriodEarlyStockNum = histTax[i].PeriodEarlyStockNum;
                    taxStatisData[i].BuyNum = histTax[i].BuyNum;
                    taxStatisData[i].ReturnInvNum += histTax[i].ReturnInvNum;
                    taxStatisData[i].AllotInvNum += histTax[i].AllotInvNum;
                    taxStatisData[i].ReclaimStockNum += histTax[i].ReclaimStockNum;
                    taxStatisData[i].PeriodEndStockNum = histTax[i].PeriodEndStockNum;
                }

                return taxStatisData;
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Maps a tax class index to a rate slot: 0 goes to TaxClass17, 1 to TaxClass13, 2 to
        /// TaxClass6, 3 to TaxClass4, and 4 and 5 to TaxClassOther. Any other index leaves all
        /// amounts unchanged, although the caller has already counted the invoice.
        /// </summary>
        private void CallTaxClassData(InvDetail inv, InvAmountTaxStati invTaxStatics, int invClass)
        {
            switch (invClass)
            {
                case 0:
                    CalcTaxClassData(inv, invTaxStatics.TaxClass17);
                    break;
                case 1:
                    CalcTaxClassData(inv, invTaxStatics.TaxClass13);
                    break;
                case 2:
                    CalcTaxClassData(inv, invTaxStatics.TaxClass6);
                    break;
                case 3:
                    CalcTaxClassData(inv, invTaxStatics.TaxClass4);
                    break;
                case 4:
                case 5:
                    CalcTaxClassData(inv, invTaxStatics.TaxClassOther);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds one invoice to a rate slot. An amount above 0 goes to the positive sums. An amount
        /// of 0 or less goes to the negative sums with its sign flipped, so a -100 invoice adds 100
        /// to XXFSJE. A voided invoice is also added to the void sums of its sign. The net is
        /// recomputed on every call as positive minus positive void minus negative plus negative
        /// void. For example, 1000 sales with 200 voided and 300 negative give 1000 - 200 - 300 + 0
        /// = 500.
        /// </summary>
        private void CalcTaxClassData(InvDetail inv, AmountTax taxClassData)
        {
            if (inv.Amount > 0)
            {
                taxClassData.XXZSJE += inv.Amount;
                taxClassData.XXZSSE += inv.Tax;
            }
            else
            {
                taxClassData.XXFSJE -= inv.Amount;
                taxClassData.XXFSSE -= inv.Tax;
            }

            if (inv.CancelFlag)
            {
                if (inv.Amount > 0)
                {
                    taxClassData.XXZFJE += inv.Amount;
                    taxClassData.XXZFSE += inv.Tax;
                }
                else
                {
                    taxClassData.XXFFJE -= inv.Amount;
                    taxClassData.XXFFSE -= inv.Tax;
                }
            }

            taxClassData.SJXSJE = taxClassData.XXZSJE - taxClassData.XXZFJE - taxClassData.XXFSJE + taxClassData.XXFFJE;
            taxClassData.SJXXSE = taxClassData.XXZSSE - taxClassData.XXZFSE - taxClassData.XXFSSE + taxClassData.XXFFSE;

        }

        /// <summary>
        /// Follows the same rules as CalcTaxClassData, but the sums use the per-rate amount and tax
        /// parsed from the invoice text. The sign and void choices still follow the invoice's total
        /// Amount and CancelFlag. An entry amount of -50 on a negative invoice therefore adds 50 to
        /// XXFSJE.
        /// </summary>
        private void CalcMultiTaxClassData(InvDetail inv, AmountTax taxClassData,double invAmount, double invTax)
        {
            if (inv.Amount > 0)
            {
                taxClassData.XXZSJE += invAmount;
                taxClassData.XXZSSE += invTax;
            }
            else
            {
                taxClassData.XXFSJE -= invAmount;
                taxClassData.XXFSSE -= invTax;
            }

            if (inv.CancelFlag)
            {
                if (inv.Amount > 0)
                {
                    taxClassData.XXZFJE += invAmount;
                    taxClassData.XXZFSE += invTax;
                }
                else
                {
                    taxClassData.XXFFJE -= invAmount;
                    taxClassData.XXFFSE -= invTax;
                }
            }

            taxClassData.SJXSJE = taxClassData.XXZSJE - taxClassData.XXZFJE - taxClassData.XXFSJE + taxClassData.XXFFJE;
            taxClassData.SJXXSE = taxClassData.XXZSSE - taxClassData.XXZFSE - taxClassData.XXFSSE + taxClassData.XXFFSE;

        }

        /// <summary>
        /// 获得年度统计资料
        /// </summary>
        /// <param name="countYear">年份</param>
        /// <param name="StartMonth">起始月份</param>
        /// <param name="EndMonth">截至月份</param>
        public TaxStatisData GetYearStatistics(int countYear, int StartMonth, int EndMonth)
        {
            // Equal start and end months are allowed and cover a single month. The months are not
            // range-checked here; each value is passed on to the card calls.
            if (StartMonth > EndMonth)
            {
                throw new ArgumentException("起始月份大于结束月份");
            }
            TaxStatisData taxStatisData = new TaxStatisData();
            // Each month makes two reads: AcqTaxStaticInfo for amounts and invoice counts, and
            // AcqTaxHistStaticsInfo for stock numbers.
            for (int i = StartMonth; i <= EndMonth; i++)
            {
                List<TaxRepCommInfo> taxRepCommInfos = AcqTaxStaticInfo(i, countYear);
                TaxStatisData taxData = AcqTaxHistStaticsInfo(i, countYear);
                for (int j = 0; j < taxData.Count; j++)
                {
                    Log.Debug("统计发票：" + taxData[j].InvTypeStr);
                    // Opening stock comes from the first month and closing stock from the last.
                    // Purchase, return, allot and reclaim counts are summed over all months. For
                    // months 1 to 3, the opening stock is January's and the closing stock is
                    // March's.
                    if (i == StartMonth)
                    {
                        taxStatisData[j].PeriodEarlyStockNum = taxData[j].PeriodEarlyStockNum;
                    }
                    if (i == EndMonth)
                    {
                        taxStatisData[j].PeriodEndStockNum = taxData[j].PeriodEndStockNum;
                    }
                    taxStatisData[j].BuyNum += taxData[j].BuyNum;
                    taxStatisData[j].ReturnInvNum += taxData[j].ReturnInvNum;
                    taxStatisData[j].AllotInvNum += taxData[j].AllotInvNum;
                    taxStatisData[j].ReclaimStockNum += taxData[j].ReclaimStockNum;
                    int invtype = -1;
                    // Position j in the result is mapped to one of five invoice types in this
                    // fixed order. Positions from 5 on get -1, match no record and add no amounts.
                    switch (j)
                    {
                        case 0:
                            invtype = (int)InvType.InvType_Special;
                            break;
                        case 1:
                            invtype = (int)InvType.InvType_Common;
                            break;
                        case 2:
                            invtype = (int)InvType.InvType_RollInvoice;
                            break;
                        case 3:
                            invtype = (int)InvType.InvType_CommonRoll;
                            break;
                        case 4:
                            invtype = (int)InvType.InvType_CommonElector;
                            break;
                        default:
                            break;
                    }
                    Log.Debug("票种：" + invtype.ToString());
                    // The break after a match means only the first record of a matching type is
                    // merged for each month.
                    for (int k = 0; k < taxRepCommInfos.Count; k++)
                    {

                        if (invtype == taxRepCommInfos[k].InvType)
                        {
                            Log.Debug("合并票种：" + taxRepCommInfos[k].InvType.ToString());
                            TaxRepCommInfo info = taxRepCommInfos[k];
                            taxStatisData[j].Total.XXZFJE += info.InvWasteAmount;
                            taxStatisData[j].Total.XXZFSE += info.InvWasteTaxAmount;
                            taxStatisData[j].PlusInvWasteNum += info.InvWasteCount;
                            taxStatisData[j].Total.XXZSJE += info.InvAmount;
                            taxStatisData[j].Total.XXZSSE += info.InvTaxAmount;
                            // Invoice counts include voided invoices. For example, 10 issued plus
                            // 2 voided add 12 to PlusInvoiceNum.
                            taxStatisData[j].PlusInvoiceNum += info.InvCount + info.InvWasteCount;
                            taxStatisData[j].Total.XXFFJE += info.NavInvWasteAmount;
                            taxStatisData[j].Total.XXFFSE += info.NavInvWasteTaxAmount;
                            taxStatisData[j].NegativeInvWasteNum += info.NavInvWasteCount;
                            taxStatisData[j].NegativeInvoiceNum += info.NavInvCount + info.NavInvWasteCount;
                            taxStatisData[j].Total.XXFSJE += info.NavInvAmount;
                            taxStatisData[j].Total.XXFSSE += info.NavInvTaxAmount;
                            // After each merge the net is recalculated as positive minus negative
                            // amounts, without subtracting the void amounts.
                            taxStatisData[j].Total.SJXSJE = taxStatisData[j].Total.XXZSJE - taxStatisData[j].Total.XXFSJE;
                            taxStatisData[j].Total.SJXXSE = taxStatisData[j].Total.XXZSSE - taxStatisData[j].Total.XXFSSE;
                            break;
                        }
                    }
                }
            }

            return taxStatisData;
        }

        #region 加解密方法
        /// <summary>
        /// IDEA加密
        /// </summary>
        public String IDEAEncrypt(String Content)
        {
            // Content is encoded as GB18030, encrypted through the byte overload, and the result
            // is decoded with GB18030 again.
            byte[] src = System.Text.Encoding.GetEncoding("GB18030").GetBytes(Content);
            byte[] ret = IDEAEncrypt(src);
            // A failed encryption (null) gives null, as the byte form does.
            return ret == null ? null : System.Text.Encoding.GetEncoding("GB18030").GetString(ret);
        }

        /// <summary>
        /// IDEA 加密
        /// </summary>
        /// <param name="BytesIn">输入加密字符串</param>
        public byte[] IDEAEncrypt(byte[] BytesIn)
        {
            try
            {
                // Builds the C015 request from the tax code, the terminal and status fields, a
                // client flag, and the input encoded as Base64 in DataBuf.
                string AlgID = "C015";
                Dictionary<string, string> Parameters = new Dictionary<string, string>();
                Parameters.Add("id", AlgID);
                Parameters.Add("Nsrsbh", TaxCode);
                Parameters.Add("Zdh", _taxZDH);
                Parameters.Add("Status", _taxStatus);
                // When cardType does not start with _CARDTYPE, the client flag is _MacAddress.
                // Otherwise it is a fixed prefix joined with TaxCode, kpjh and _taxZDH by
                // underscores. The other server calls below build the flag the same way.
                if (!this.cardType.StartsWith(_CARDTYPE))
                {
                    Parameters.Add("ClientFlag", this._MacAddress);
                }
                else
                {
                    Parameters.Add("ClientFlag", "Alritec_" + TaxCode + "_" + kpjh.ToString() + "_" + _taxZDH);
                }
                String inputString = TaxCardTool.ToBase64String(BytesIn);
                Parameters.Add("DataBuf", inputString);

                Log.Debug("[C015] 开始发往服务器.....");
                // ParseCommand sends the request and returns the reply fields. A reply without
                // Code, or a successful reply without DataBuf, throws KeyNotFoundException and
                // lands in the catch.
                Dictionary<string, string> returnDictionary = ParseCommand(Parameters);
                Log.Debug("[C015] 完成发往服务器.....");
                // Both the numeric _retCode and the raw Code text are stored, so callers can read
                // either one afterwards.
                _retCode = TaxCardTool.GetReturnErrCode(returnDictionary["Code"]);
                _ErrorCode = returnDictionary["Code"];
                Log.Debug("[C015] 错误码："+_ErrorCode);
                if (_retCode == 0)
                {
                    return TaxCardTool.FromBase64String(returnDictionary["DataBuf"]);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a failed connection or a missing reply field, sets
                // _retCode to 90044, derives _ErrorCode from it with GetErrorCode and returns
                // null.
                _retCode = 90044;
                Log.Error("连接服务器地址：" + ServerURL);
                _ErrorCode = GetErrorCode(_retCode);
                Log.Error("[C015] " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// IDEA解密
        /// </summary>
        public byte[] IDEADecrypt(byte[] Content)
        {
            return new byte[1];
        }


        /// <summary>
        /// DB解密
        /// </summary>
        /// <param name="InvType">类别代码</param>
        /// <param name="InvNo">发票号码</param>
        /// <param name="Ciphertext">密文</param>
        public String DBDecrypt(String InvType, int InvNo, byte[] Ciphertext)
        {
            // The value stays empty for the catch, so any exception makes the method return an
            // empty string.
            String retValue = "";
            try
            {
                // The key material is the 10-character type code followed by six digits of the
                // invoice number. The code is left-padded with '0' or cut to its last 10
                // characters. The number is padded to 8 digits and its first 2 digits are dropped.
                // For example, code "12345" and number 1234567 give "0000012345" + "234567".
                if (InvType.Length < 10)
                {
                    InvType = InvType.PadLeft(10, '0');
                }
                else if (InvType.Length > 10)
                {
                    int sidx = InvType.Length - 10;
                    InvType = InvType.Substring(sidx, 10);
                }
                String temps = InvNo.ToString().PadLeft(8, '0');
                temps = temps.Substring(2, 6);
                String indate = InvType + temps;
                // Each char is cast to a byte, which keeps only its low 8 bits. Digits map one to
                // one.
                byte[] bytesIn = new byte[indate.Length];
                for (int i = 0; i < indate.Length; i++)
                {
                    bytesIn[i] = (byte)indate[i];
                }

                // The 16-byte text is encrypted on the server through IDEAEncrypt. The first 15
                // bytes of the reply are then shifted by the fixed offset table, with byte
                // addition wrapping past 255, and the result becomes the IDEA key.
                byte[] keyBytes = IDEAEncrypt(bytesIn);
                IDEA idea = new IDEA();
                byte[] offset = { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36 };
                for (int i = 0; i < 15; i++)
                {
                    keyBytes[i] += offset[i];
                }
                for (int i = 0; i < 15; i++)
                {
                    bytesIn[i] += offset[i];
                }
                // Both decrypting methods load the encryption key from keyBytes first and only
                // then call MakeDecryptoKey.
                idea.GetEncryptoKey(keyBytes);
                idea.MakeDecryptoKey();
                int cipherDataLen = Ciphertext.Length;
                // An empty ciphertext returns an empty string without decrypting.
                if (cipherDataLen == 0)
                {
                    return System.Text.Encoding.GetEncoding("GB18030").GetString(Ciphertext);
                }
                byte temp = Ciphertext[cipherDataLen - 1];
                // Trailing spaces are trimmed from the length, but never below 8 bytes. The last
                // byte left is read as the number of 8-byte blocks. For example, 25 bytes holding
                // 24 cipher bytes and a count byte of 3, followed by spaces, give padNum 3 and
                // decrypt bytes 0 to 23.
                while (Ciphertext[cipherDataLen - 1] == ' ' && cipherDataLen > 8)
                {
                    cipherDataLen--;
                    temp = Ciphertext[cipherDataLen - 1];
                }
                byte padNum = Ciphertext[cipherDataLen - 1];
                // A last byte of 32 or more marks the data as plain text. The whole array, spaces
                // included, is then decoded as GB18030 and returned.
                if (padNum >= 32)
                {
                    return System.Text.Encoding.GetEncoding("GB18030").GetString(Ciphertext);
                }
                byte[] dst = CommonTool.GetSubArray(Ciphertext, 0, 8 * padNum);
                retValue = idea.IdeaCrypto(dst, false);
                return retValue;
            }
            catch (Exception)
            {
                return retValue;
            }
        }

        /// <summary>
        /// 批量解密
        /// </summary>
        /// <param name="InvType">类别代码</param>
        /// <param name="InvNo">发票号码</param>
        /// <param name="CipherList">密文</param>
        public List<string> XXFPDecrypt(String InvType, int InvNo, List<byte[]> CipherList)
        {
            // The list is null until the log lines have run. An exception there, such as a null
            // CipherList, returns null, while a later exception returns the items decrypted so
            // far.
            List<string> decryptList = null;
            try
            {
                Log.Debug(">>>>>>>>>>>>>>>解密开始，类别代码" + InvType);
                Log.Debug(">>>>>>>>>>>>>>>解密开始，发票号码" + InvNo.ToString());
                Log.Debug(">>>>>>>>>>>>>>>解密开始，共几条数据" + CipherList.Count.ToString());
                decryptList = new List<string>();
                // An empty list returns before the server is called, so no encryption request is
                // made.
                if (CipherList.Count == 0)
                {
                    return decryptList;
                }
                if (InvType.Length < 10)
                {
                    InvType = InvType.PadLeft(10, '0');
                }
                else if (InvType.Length > 10)
                {
                    int sidx = InvType.Length - 10;
                    InvType = InvType.Substring(sidx, 10);
                }
                // The key is derived the same way as in DBDecrypt. One server encryption yields
                // one key, which is used for every item in the list.
                String temps = InvNo.ToString().PadLeft(8, '0');
                temps = temps.Substring(2, 6);
                String indate = InvType + temps;
                Log.Debug(">>>>>>>>>>>>>>>密钥:" + indate);
                byte[] bytesIn = new byte[indate.Length];
                for (int i = 0; i < indate.Length; i++)
                {
                    bytesIn[i] = (byte)indate[i];
                }

                byte[] keyBytes = IDEAEncrypt(bytesIn);
                IDEA idea = new IDEA();
                byte[] offset = { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36 };
                for (int i = 0; i < 15; i++)
                {
                    keyBytes[i] += offset[i];
                }
                Log.Debug(">>>>>>>>>>>>>>>密钥转换开始。");
                idea.GetEncryptoKey(keyBytes);
                idea.MakeDecryptoKey();
                Log.Debug(">>>>>>>>>>>>>>>密钥转换结束");
                // Each item handled adds one entry, so the output positions line up with
                // CipherList. An empty item gives an empty string, and an item whose last byte is
                // 32 or more is decoded as plain GB18030 text.
                for (int i = 0; i < CipherList.Count; i++)
                {
                    String retValue = "";
                    byte[] Ciphertext = CipherList[i];
                    int cipherDataLen = Ciphertext.Length;
                    if (cipherDataLen == 0)
                    {
                        retValue = System.Text.Encoding.GetEncoding("GB18030").GetString(Ciphertext);
                        decryptList.Add(retValue);
                    }
                    else
                    {
                        byte temp = Ciphertext[cipherDataLen - 1];
                        // Trailing spaces and the block count follow the same rules as in
                        // DBDecrypt.
                        while (Ciphertext[cipherDataLen - 1] == ' ' && cipherDataLen > 8)
                        {
                            cipherDataLen--;
                            temp = Ciphertext[cipherDataLen - 1];
                        }
                        byte padNum = Ciphertext[cipherDataLen - 1];
                        if (padNum >= 32)
                        {
                            retValue = System.Text.Encoding.GetEncoding("GB18030").GetString(Ciphertext);
                            decryptList.Add(retValue);
                        }
                        else
                        {
                            Log.Debug(">>>>>>>>>>>>>>>解密开始");
                            byte[] dst = CommonTool.GetSubArray(Ciphertext, 0, 8 * padNum);
                            retValue = idea.IdeaCrypto(dst, false);
                            decryptList.Add(retValue);
                            if (String.IsNullOrEmpty(retValue))
                            {
                                Log.Debug("解密第" + i.ToString() + "个为空");
                            }
                            else
                            {
                                Log.Debug("解密第" + i.ToString() + "个值为：" + retValue);
                            }
                            Log.Debug(">>>>>>>>>>>>>>>解密结束");
                        }
                    }
                }

                return decryptList;
            }
            catch (Exception)
            {
                Log.Debug(">>>>>>>>>>>>>>>解密异常");
                return decryptList;
            }
        }
        #endregion

        /// <summary>
        /// 获取哈希税号
        /// </summary>
        public string GetHashTaxCode()
        {
            // Returns the stored _hashCode without any card or server call.
            return _hashCode;
        }

        /// <summary>
        /// 获取9bity哈希税号
        /// </summary>
        public String Get9BitHashTaxCode(out byte[] result, int clientNum = 0)
        {
            try
            {
                // Sends a C019 request that carries no data buffer. On success, result holds the
                // Base64-decoded DataBuf; on failure it is null.
                string AlgId = "C019";
                Dictionary<string, string> Parameters = new Dictionary<string, string>();
                Parameters.Add("id", AlgId);
                Parameters.Add("Nsrsbh", TaxCode);
                Parameters.Add("Zdh", this._taxZDH);
                Parameters.Add("Status", this._taxStatus);
                if (!this.cardType.StartsWith(_CARDTYPE))
                {
                    Parameters.Add("ClientFlag", this._MacAddress);
                }
                else
                {
                    Parameters.Add("ClientFlag", "Alritec_" + TaxCode + "_" + kpjh.ToString() + "_" + _taxZDH);
                }
                Log.Debug("[C019] 开始发往服务器.....");
                Dictionary<string, string> returnDictionary = ParseCommand(Parameters);
                Log.Debug("[C019] 完成发往服务器.....");
                _retCode = TaxCardTool.GetReturnErrCode(returnDictionary["Code"]);
                _ErrorCode = returnDictionary["Code"];
                Log.Debug("[C019] 错误码：" + _ErrorCode);
                if (_retCode == 0)
                {
                    result = TaxCardTool.FromBase64String(returnDictionary["DataBuf"]);
                }
                else
                {
                    result = null;
                }
                // The method returns the ErrCode property, and the bytes come back through result.
                return ErrCode;
            }
            catch (Exception e)
            {
                // Any exception sets the same 90044 code as the other server calls and sets result
                // to null.
                _retCode = 90044;
                _ErrorCode = GetErrorCode(_retCode);
                Log.Error("连接服务器地址：" + ServerURL);
                Log.Error("[C019] " + e.ToString());
                result = null;
                return ErrCode;
            }
        }

        /// <summary>
        /// This overload returns only the bytes. The 9-byte array is replaced by the out value, so
        /// a failure returns null, with the error left in _retCode and _ErrorCode.
        /// </summary>
        public byte[] Get9BitHashTaxCode()
        {
            byte[] result = new byte[9];
            Get9BitHashTaxCode(out result);
            return result;
        }

        /// <summary>
        /// The version argument is not used, and the call is passed on to the three-argument
        /// RemoteRep.
        /// </summary>
        public byte[] RemoteRep(int invKind, string version, out DateTime startTime, out DateTime endTime)
        {
            return RemoteRep(invKind, out startTime, out endTime);
        }

        /// <summary>
        /// 远程抄报
        /// </summary>
        /// <param name="invKind"></param>
        public byte[] RemoteRep(int invKind, out DateTime startTime, out DateTime endTime)
        {
            try
            {
                Log.Debug("开始远程抄报....");
                // Sends a C008 request with the invoice kind in Fpzl and the same client flag rule
                // as the other requests.
                string AlgId = "C008";
                byte[] result = null;
                Dictionary<string, string> Parameters = new Dictionary<string, string>();
                Parameters.Add("id", AlgId);
                Parameters.Add("Nsrsbh", TaxCode);
                Parameters.Add("Zdh", this._taxZDH);
                Parameters.Add("Status", this._taxStatus);
                Parameters.Add("Fpzl", invKind.ToString());
                if (!this.cardType.StartsWith(_CARDTYPE))
                {
                    Parameters.Add("ClientFlag", this._MacAddress);
                }
                else
                {
                    Parameters.Add("ClientFlag", "Alritec_" + TaxCode + "_" + kpjh.ToString() + "_" + _taxZDH);
                }
                Log.Debug("[C008] 开始发送到服务器....");
                Dictionary<string, string> returnDictionary = ParseCommand(Parameters);
                Log.Debug("[C008] 完成发送到服务器....");
                _retCode = TaxCardTool.GetReturnErrCode(returnDictionary["Code"]);
                // Both times default to the current time. They are replaced only when a successful
                // reply carries StartTime or EndTime.
                startTime = DateTime.Now;
                endTime = DateTime.Now;
                _ErrorCode = returnDictionary["Code"];
                Log.Debug("[C008] 错误号:" + _ErrorCode);
                // On success, the optional DataBuf, StartTime, EndTime and StateBuf fields are
                // applied. If DataBuf is missing, the method returns null.
                if (TaxCardTool.GetReturnErrCode(returnDictionary["Code"]) == 0)
                {
                    
                    if (returnDictionary.ContainsKey("DataBuf"))
                    {
                           result = TaxCardTool.FromBase64String(returnDictionary["DataBuf"]);
                           Log.Debug("[C008] 远程抄报：初始返回数组长度：" + result.Length.ToString());
                           byte[] temphzcbdata = new byte[result.Length];
                           result.CopyTo(temphzcbdata, 0);
                    }
                    if (returnDictionary.ContainsKey("StartTime"))
                    {
                        startTime = TaxCardTool.ObjectToDateTime(returnDictionary["StartTime"]);
                    }
                    if (returnDictionary.ContainsKey("EndTime"))
                    {
                        endTime = TaxCardTool.ObjectToDateTime(returnDictionary["EndTime"]);
                    }
                    // StateBuf updates the card state through GetStateInfoBase before the period
                    // counts are copied.
                    if (returnDictionary.ContainsKey("StateBuf"))
                    {
                        byte[] stateinfo = TaxCardTool.FromBase64String(returnDictionary["StateBuf"]);
                        this.GetStateInfoBase(stateinfo);
                        Log.Debug("[C008] 远程抄报后更新盘状态......");
                    }
                    // Each period count present in the reply overwrites or adds the same key in
                    // _LoginInfo. Keys absent from the reply keep their old values.
                    string tempDicionaryName = "ZpPeriodCount";
                    if (returnDictionary.ContainsKey(tempDicionaryName))
                    {
                        if (_LoginInfo.ContainsKey(tempDicionaryName))
                        {
                            _LoginInfo[tempDicionaryName] = returnDictionary[tempDicionaryName];
                        }
                        else
                        {
                            _LoginInfo.Add(tempDicionaryName, returnDictionary[tempDicionaryName]);
                        }
                    }
                    tempDicionaryName = "PtPeriodCount";
                    if (returnDictionary.ContainsKey(tempDicionaryName))
                    {
                        if (_LoginInfo.ContainsKey(tempDicionaryName))
                        {
                            _LoginInfo[tempDicionaryName] = returnDictionary[tempDicionaryName];
                        }
                        else
                        {
                            _LoginInfo.Add(tempDicionaryName, returnDictionary[tempDicionaryName]);
                        }
                    }
                    tempDicionaryName = "HyPeriodCount";
                    if (returnDictionary.ContainsKey(tempDicionaryName))
                    {
                        if (_LoginInfo.ContainsKey(tempDicionaryName))
                        {
                            _LoginInfo[tempDicionaryName] = returnDictionary[tempDicionaryName];
                        }
                        else
                        {
                            _LoginInfo.Add(tempDicionaryName, returnDictionary[tempDicionaryName]);
                        }
                    }
                    tempDicionaryName = "JdcPeriodCount";
                    if (returnDictionary.ContainsKey(tempDicionaryName))
                    {
                        if (_LoginInfo.ContainsKey(tempDicionaryName))
                        {
                            _LoginInfo[tempDicionaryName] = returnDictionary[tempDicionaryName];
                        }
                        else
                        {
                            _LoginInfo.Add(tempDicionaryName, returnDictionary[tempDicionaryName]);
                        }
                    }
                    tempDicionaryName = "DzPeriodCount";
                    if (returnDictionary.ContainsKey(tempDicionaryName))
                    {
                        if (_LoginInfo.ContainsKey(tempDicionaryName))
                        {
                            _LoginInfo[tempDicionaryName] = returnDictionary[tempDicionaryName];
                        }
                        else
                        {
                            _LoginInfo.Add(tempDicionaryName, returnDictionary[tempDicionaryName]);
                        }
                    }
                    tempDicionaryName = "JSPeriodCount";
                    if (returnDictionary.ContainsKey(tempDicionaryName))
                    {
                        if (_LoginInfo.ContainsKey(tempDicionaryName))
                        {
                            _LoginInfo[tempDicionaryName] = returnDictionary[tempDicionaryName];
                        }
                        else
                        {
                            _LoginInfo.Add(tempDicionaryName, returnDictionary[tempDicionaryName]);
                        }
                    }
                    tempDicionaryName = "EscPeriodCount";
                    if (returnDictionary.ContainsKey(tempDicionaryName))
                    {
                        if (_LoginInfo.ContainsKey(tempDicionaryName))
                        {
                            _LoginInfo[tempDicionaryName] = returnDictionary[tempDicionaryName];
                        }
                        else
                        {
                            _LoginInfo.Add(tempDicionaryName, returnDictionary[tempDicionaryName]);
                        }
                    }
                    tempDicionaryName = "DzzyPeriodCount";
                    if (returnDictionary.ContainsKey(tempDicionaryName))
                    {
                        if (_LoginInfo.ContainsKey(tempDicionaryName))
                        {
                            _LoginInfo[tempDicionaryName] = returnDictionary[tempDicionaryName];
                        }
                        else
                        {
                            _LoginInfo.Add(tempDicionaryName, returnDictionary[tempDicionaryName]);
                        }
                    }
                    // GetCSDate runs for this invoice kind after all the updates and before the
                    // data is returned.
                    GetCSDate(invKind);
                    Log.Debug("[C008] 结束远程抄报....");
                    return result;
                }
                else
                {
                    // A server error returns a one-byte array rather than null, with _retCode and
                    // _ErrorCode set from the reply.
                    return new byte[1];
                }
            }
            catch (Exception e)
            {
                // On an exception the code becomes 90044, both times are set to the current time,
                // and a one-byte array is returned.
                _retCode = 90044;
                _ErrorCode = GetErrorCode(_retCode);
                Log.Error("连接服务器地址："+ServerURL);
                Log.Error(e.ToString());
                startTime = DateTime.Now;
                endTime = DateTime.Now;
                return new byte[1];
            }
        }

        public void RemoteClearCard(string data, int kind)
        {
            // ClearDevice runs first. The request is then built for CleanTheVolume with two text
            // parameters: 6, and the GB18030 byte length of data.
            ClearDevice();
            byte[] bdata = System.Text.Encoding.GetEncoding("GB18030").GetBytes(data);
            List<string> para = new List<string>();
            para.Add("6");
            para.Add(bdata.Length.ToString());
            byte[] bytesIn = GetParaBuffer((int)DriverFunctionInfoList.CleanTheVolume, 0, para);
            // Bytes 1000 and 1001 of the buffer from GetParaBuffer carry the kind and a flag of 1.
            // Kind must be between 0 and 255, or Convert.ToByte throws OverflowException.
            bytesIn[1000] = Convert.ToByte(kind);
            bytesIn[1001] = Convert.ToByte(1);
            // The outcome is left in _retCode and _OutPara, and the method returns nothing.
            _retCode = CallTax(bytesIn, _OutPara);  
        }
        #endregion

    }
}
