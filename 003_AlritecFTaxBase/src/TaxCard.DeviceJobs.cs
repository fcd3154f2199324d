/*
 * Drives a tax device and a remote tax server to report taxes, read, return and allot invoice
 * volumes, count issued invoices per month and set the device clock. Device jobs build a parameter
 * buffer with GetParaBuffer from a command code, a subcommand and a list of strings, then pass it
 * to CallTax. They read results from the shared _OutPara buffer and the return code left in
 * _retCode. Server jobs send a keyed dictionary through ParseCommand and map its "Code" entry into
 * _retCode and _ErrorCode. GetInvStock refreshes the cached _invStock; InvReclaim, ReadFJNewInv,
 * InvReturn and GetInvNumber call it before reading that cache, while InvAllot reads the cache
 * without refreshing it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alritec.FTaxBase.Util.Common;
using System.Diagnostics;
using System.Windows.Forms;
using Alritec.FTaxBase;
using CSInvoice.FTaxBase.Util.Common;

namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        /// <summary>
        /// 清空发票库存信息
        /// </summary>
        public void ClearInvStore()
        {
            // Sends command 4 with "OVER" and "0". The reply goes to a local buffer, so _OutPara
            // keeps its earlier contents and the only lasting result is _retCode.
            List<String> InList = new List<String>();
            byte[] OutPara1 = new byte[_outParaSize];
            InList.Clear();
            InList.Add("OVER");
            InList.Add("0");
            byte[] InPara = GetParaBuffer(4, 0, InList);
            _retCode = CallTax(InPara, OutPara1);
        }
        /// <summary>
        /// 抄税处理
        /// </summary>
        /// <param name="Period">抄税期间</param>
        public RepResult TaxReport(int Period, int invType, int kind,String version, out TaxReportResult result)
        {
            // Forwards to the overload that takes no version.
            return TaxReport(Period, invType, kind,  out result);
        }
        /// <summary>
        /// Maps the device return code to RepResult. Code 0 refreshes state and gives rrSuccess,
        /// 0x26 gives rrNextCard, and any other code or any exception gives rrFault. The out result
        /// is set to its default at the start and is not assigned afterwards.
        /// </summary>
        public RepResult TaxReport(int Period, int invType, int kind,  out TaxReportResult result)
        {
            result = default(TaxReportResult);
            try
            {
                // UsbKeyReportBf as shown returns 2, so neither the early rrFault for 1 nor the
                // isNcReg case for 3 is taken.
                int tb = UsbKeyReportBf();
                bool isNcReg = tb == 3;
                if (tb == 1)
                {
                    return RepResult.rrFault;
                }
                // When _isUsb2 or isNcReg holds, a wait message naming the reporting disk is shown
                // before the general one.
                if (_isUsb2 || isNcReg)
                {
                    MessageShow.MsgWait("正在将税务资料写入报税盘Ⅱ型 ...");
                }
                MessageShow.MsgWait("正在将税务资料写入金税设备 ...");
                List<String> InList = new List<String>();
                bool isRepReach = false;
                // isLockReach is not set true anywhere here, so the older-card branch below always
                // stores 0 for IsLockReached.
                bool isLockReach = false;
                // Only card types at or above tctBizCommerce send the period. Lower types send an
                // empty list, which is why the debug log below checks InList.Count before reading
                // the first entry.
                if (_taxCardType >= CTaxCardType.tctBizCommerce)
                {
                    InList.Add(Period.ToString());
                }
                // True when one month after the stored report date is not later than the device
                // clock. For example, a report date on the 5th and a clock on the 5th of the next
                // month gives true. Only the older-card branch below stores this flag.
                isRepReach = _repDate.AddMonths(1) <= _ftaxClock;
                byte[] InPara = GetParaBuffer(0x0b, 0, InList);
                // The invoice type goes into byte 1000 only when SQInfo.DHYBZ is "Z" or "Y";
                // otherwise that byte stays as GetParaBuffer left it.
                if (SQInfo.DHYBZ != "")
                {
                    if (SQInfo.DHYBZ == "Z" || SQInfo.DHYBZ == "Y")
                    {
                        InPara[1000] = Convert.ToByte(invType);
                    }
                }
                // 0x3e9 is 1001, so kind sits in the byte right after the invoice type.
                // Convert.ToByte throws OverflowException for values outside 0–255, and the catch
                // below turns that into rrFault.
                InPara[0x3e9] = Convert.ToByte(kind);
                _retCode = CallTax(InPara, _OutPara);
                Log.Debug(string.Format("Period = {0} ,InList[0] ={1}", Period, InList.Count > 0 ? InList[0] : string.Empty));
                if (RetCode == 0)
                {
                    if (_taxCardType < CTaxCardType.tctBizCommerce)
                    {
                        // Older cards: a zero in the first two reply bytes marks a report block.
                        // Its report date is built from the even bytes 2, 4, 6 and 8, while the
                        // reached flags it stores come from the locally computed values, not from
                        // the reply.
                        if (BitConverter.ToUInt16(_OutPara, 0) == 0)
                        {
                            DateTime repDate = CommonTool.AcqTaxDateTime(_OutPara[2], _OutPara[4], _OutPara[6], _OutPara[8]);
                            DateTime lockDate = CommonTool.AcqTaxDateTime(_OutPara[10], _OutPara[12], _OutPara[14], _OutPara[0x10]);
                            byte[] invCounts = CommonTool.GetSubArray(_OutPara, 0x11, 1040);

                            _stateInfo.IsRepReached = Convert.ToUInt16(isRepReach);
                            _stateInfo.IsLockReached = Convert.ToUInt16(isLockReach);
                            _repDate = repDate;

                        }
                    }
                    else
                    {
                        // Newer cards with invType 11 or 12 leave the stored report date and state
                        // flags unchanged.
                        if (invType == 11 || invType == 12)
                        {
                        }
                        else
                        {
                            // Newer-card layout: report date from bytes 2, 4, 6 and 8; flags and
                            // machine number in bytes 10–14; last report date from offset 0x10
                            // (16); company type, tutorial flag, large-amount count and IC
                            // capacity in bytes 0x16–0x19 (22–25).
                            _repDate = CommonTool.AcqTaxDateTime(_OutPara[2], _OutPara[4], _OutPara[6], _OutPara[8]);
                            _stateInfo.IsRepReached = _OutPara[10];
                            _stateInfo.IsLockReached = _OutPara[11];
                            _stateInfo.IsMainMachine = _OutPara[12];
                            _stateInfo.IsWithChild = _OutPara[13];
                            _stateInfo.MachineNumber = _OutPara[14];
                            _lastRepDate = CommonTool.AcqTaxDateTime(_OutPara, 0x10, 6, 1);
                            _stateInfo.CompanyType = _OutPara[0x16];
                            _stateInfo.TutorialFlag = _OutPara[0x17];
                            _stateInfo.BigAmountInvCount = _OutPara[0x18];
                            _stateInfo.ICCapacity = _OutPara[0x19];
                        }
                    }
                }
                switch (RetCode)
                {
                    case 0:
                        // After a success, state and the report date for kind are read again, and
                        // the cached period values _tMonPeriod and _lMonPeriod are reset to -1.
                        GetStateInfoBase();
                        GetCSDate(kind);
                        _tMonPeriod = -1;
                        _lMonPeriod = -1;
                        if (_isUsb2)
                        {
                            // GetPeriodCount must yield at least two entries here. Fewer throws
                            // IndexOutOfRangeException, which the catch below reports as rrFault
                            // even though the device call succeeded.
                            int[] drvPeriodcount = GetPeriodCount(0x00).ToArray();
                            int curMuchine = drvPeriodcount[1];
                        }
                        return RepResult.rrSuccess;
                    case 0x26:
                        return RepResult.rrNextCard;
                    default:
                        return RepResult.rrFault;
                }
            }
            catch (Exception ex)
            {
                Log.Error("抄税时错误: " + ex.ToString());
                return RepResult.rrFault;
            }
            finally
            {
                // Runs on every path, including the early rrFault return, so the wait call without
                // a message always follows the one with a message.
                MessageShow.MsgWait();
            }
        }

        /// <summary>
        /// Returns a constant 2, which TaxReport reads as neither the fault value 1 nor the value
        /// 3.
        /// </summary>
        private int UsbKeyReportBf()
        {
            return 2;
        }

        /// <summary>
        /// 抄税时是否读取当前状态
        /// </summary>
        public bool UKeyCSQry()
        {
            // True only when all three hold: IsTBEnable is 0, CompanyType is positive, and the
            // card type is not ectSK.
            if (this.StateInfo.IsTBEnable == 0x00 && this.StateInfo.CompanyType > 0x00 && this._eCardType != ECardType.ectSK)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Builds a text about the last reporting run from the line that Log.ReadUKey2LastLn
        /// yields. That line is expected as three '#'-separated fields: time, state and remark.
        /// Returns an empty string when neither _isUsb2 nor IsNCUsb2 is set.
        /// </summary>
        public string CheckTB2Status()
        {
            StringBuilder formatText = new StringBuilder();
            if (_isUsb2 || IsNCUsb2)
            {
                String uKeyStr = Log.ReadUKey2LastLn();
                // "000" is the marker for no status having been read.
                if (uKeyStr == "000")
                {
                    formatText.Append("没有读取到抄税状态信息");
                }
                else if (uKeyStr.Contains("#"))
                {
                    String[] strs = uKeyStr.Split('#');

                    // Exactly two '#' characters give three parts; "a#b" or "a#b#c#d" fall through
                    // to the error text.
                    if (strs.Length == 3)
                    {
                        String tstr = strs[0].Trim();
                        string strstate = strs[1].Trim();
                        string strremark = strs[2].Trim();

                        // State "1" and "0" become the success and failure texts, and any other
                        // value is shown as it came. For example, "t#1#r" shows success with time
                        // t and remark r.
                        if (strstate == "1")
                        {
                            strstate = "抄税成功";
                        }
                        else if (strstate == "0")
                        {
                            strstate = "抄税失败";
                        }
                        formatText.Append(" 上次抄税信息：\r\n");
                        formatText.AppendFormat("【抄税时间】 [{0}] \r\n", tstr);
                        formatText.AppendFormat("【抄税状态】 {0} \r\n", strstate);
                        formatText.AppendFormat("【抄税信息】 {0} \r\n", strremark);
                    }
                    else
                    {
                        formatText.Append("抄税状态信息有误");
                    }
                }
                else
                {
                    formatText.Append("抄税状态信息有误");
                }
            }
            return formatText.ToString();
        }
        /// <summary>
        /// 读取新的发票
        /// </summary>
        /// <param name="NetBuf">当前读取的设备返回的数据</param>
        /// <param name="NetBufLen">数据长度</param>
        /// <param name="invKind">发票种类,0 -专用发票,1 -普票,2 -卷票</param>
        public InvReadReValue InvRead(string type, byte[] NetBuf = null, int NetBufLen = 0, int invKind = 0)
        {
            // The value can come back without both stock fields set. A nonzero code leaves them as
            // the new InvReadReValue holds them, and an exception after the first buffer is
            // decoded leaves NoReadInvStock set but ReadNewInvStock not.
            InvReadReValue value = new InvReadReValue();
            try
            {
                // Server command C023 carries the tax code, _taxZDH, _taxStatus, the type, the
                // invoice kind and a client flag, with the device data in Base64 under DataBuf.
                string id = "C023";
                Dictionary<string, string> tbc = new Dictionary<string, string>();
                tbc.Add("id", id);
                tbc.Add("Nsrsbh", this.TaxCode);
                tbc.Add("Zdh", this._taxZDH);
                tbc.Add("Status", this._taxStatus);
                tbc.Add("Type", type.ToString());
                tbc.Add("Fpzl", invKind.ToString());
                // When cardType does not start with _CARDTYPE, the client flag is _MacAddress.
                // Otherwise it is a fixed prefix followed by TaxCode, kpjh and _taxZDH, joined by
                // underscores.
                if (!cardType.StartsWith(_CARDTYPE))
                {
                    tbc.Add("ClientFlag", _MacAddress);
                }
                else
                {
                    tbc.Add("ClientFlag", "Alritec_" + TaxCode + "_" + kpjh + "_" + _taxZDH);
                }
                string strbuf = TaxCardTool.ToBase64String(NetBuf);
                tbc.Add("DataBuf", strbuf);
                Log.Debug("[C023] 开始发往服务器.....");
                Dictionary<string, string> retComand = ParseCommand(tbc);
                Log.Debug("[C023] 完成发往服务器.....");
                // The raw code string is kept in _ErrorCode, while GetReturnErrCode turns it into
                // the numeric _retCode that the branch below tests. A reply without a "Code" key
                // throws KeyNotFoundException and ends in the catch.
                this._ErrorCode = retComand["Code"];
                _retCode = TaxCardTool.GetReturnErrCode(retComand["Code"]);
                Log.Debug("[C023] 错误码;" + _ErrorCode);
                if (_retCode == 0)
                {

                    // The buffer is Base64 of a text whose ';'-separated items are each Base64 of
                    // one InvStockRepeat record. An empty string means no repeat records and
                    // yields an empty total.
                    string readInvStockStr = retComand["InvStockRepeatDataBuf"];
                    if (readInvStockStr != "")
                    {
                        string[] infos = TaxCardTool.GetString(TaxCardTool.FromBase64String(readInvStockStr)).Split(';');
                        ReadNewInfoTotal total = new ReadNewInfoTotal();
                        total.InvFailed = 0;
                        total.InvSucess = 0;
                        foreach (string item in infos)
                        {
                            byte[] byteInfos = Convert.FromBase64String(item);
                            InvStockRepeat invProp = new InvStockRepeat();
                            invProp.DeSerialize(byteInfos);
                            // Failed and successful counts are summed over all records, and each
                            // unread invoice becomes an ErrInvFace tagged with its record's Kind.
                            total.InvFailed += invProp.InvNoReadNum;
                            total.InvSucess += invProp.InvSucessReadNum;

                            foreach (NoReadInvStock noFapiao in invProp.ErrInfo)
                            {
                                ErrInvFace errFapiao = new ErrInvFace();

                                errFapiao.Type = invProp.Kind;
                                errFapiao.InvCode = noFapiao.InvCode;
                                errFapiao.InvNo = noFapiao.InvNo;
                                total.ErrInfo.Add(errFapiao);
                            }
                        }
                        // For example, 3 successful and 2 failed reads across the records give
                        // InvNum 5.
                        total.InvNum = total.InvSucess + total.InvFailed;


                        value.NoReadInvStock = total;
                    }
                    else
                    {
                        value.NoReadInvStock = new ReadNewInfoTotal();
                    }

                    // Same two-level Base64 layout as above, with each item being one
                    // InvVolumeApp.
                    string invStockstr = retComand["InvReadReValueDataBuf"];
                    if (invStockstr != "")
                    {
                        string[] infos = TaxCardTool.GetString(TaxCardTool.FromBase64String(invStockstr)).Split(';');
                        List<InvVolumeApp> list = new List<InvVolumeApp>();
                        foreach (string item in infos)
                        {
                            byte[] byteInfos = Convert.FromBase64String(item);
                            InvVolumeApp invProp = new InvVolumeApp();
                            invProp.DeSerialize(byteInfos);
                            list.Add(invProp);
                        }
                        value.ReadNewInvStock = list;
                    }
                    else
                    {
                        value.ReadNewInvStock = new List<InvVolumeApp>();
                    }

                    return value;
                }
                else
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                // Any exception sets _retCode to 90044 and derives _ErrorCode from it, whether it
                // comes from the server call, a missing key or bad Base64. Partly filled results
                // are still returned below.
                _retCode = 90044; //ErrTaxCommand
                Log.Error("连接服务器地址：" + ServerURL);
                _ErrorCode = GetErrorCode(_retCode);
                Log.Error(ex.ToString());
            }
            return value;
        }

        /// <summary>
        /// 从税务服务器获取库存
        /// </summary>
        public List<InvVolumeApp> GetInvStock()
        {
            // Asks the server (command C014) for the stock, decodes it and caches it in _invStock.
            // On a nonzero code or an exception it returns a new empty list but leaves _invStock
            // as it was, so callers that read _invStock afterwards see the previous stock.
            try
            {
                String id = "C014";
                Dictionary<string, string> tbc = new Dictionary<string, string>();
                tbc.Add("id", id);
                tbc.Add("Nsrsbh", this.TaxCode);
                tbc.Add("Zdh", this._taxZDH);
                if (!cardType.StartsWith(_CARDTYPE))
                {
                    tbc.Add("ClientFlag", _MacAddress);
                }
                else
                {
                    tbc.Add("ClientFlag", "Alritec_" + TaxCode + "_" + kpjh + "_" + _taxZDH);
                }
                tbc.Add("Status", this._taxStatus);
                Log.Debug("[C014] 开始发往服务器.....");
                Dictionary<string, string> retComand = ParseCommand(tbc);
                Log.Debug("[C014] 完成发往服务器.....");
                this._retCode = TaxCardTool.GetReturnErrCode(retComand["Code"]);
                this._ErrorCode = retComand["Code"];
                Log.Error("[C014] 错误码：" + this._ErrorCode );
                if (_retCode == 0)
                {
                    // An empty DataBuf means empty stock; returning early avoids decoding an empty
                    // string into a single blank record, and the cached stock becomes empty too.
                    if (retComand["DataBuf"] == null || retComand["DataBuf"].Length == 0)
                    {
                        return _invStock = new List<InvVolumeApp>();
                    }
                    byte[] byteDataBuf = TaxCardTool.FromBase64String(retComand["DataBuf"]);
                    // Decoded as GBK text and split on ';'; each item is Base64 of one
                    // InvVolumeApp record.
                    string[] strInvStock = Encoding.GetEncoding("GBK").GetString(byteDataBuf).Split(';');
                    List<InvVolumeApp> InvStock = new List<InvVolumeApp>();
                    foreach (string strItem in strInvStock)
                    {
                        byte[] item = Convert.FromBase64String(strItem);
                        InvVolumeApp invProp = new InvVolumeApp();
                        invProp.DeSerialize(item);
                        InvStock.Add(invProp);
                    }
                    foreach (InvVolumeApp item in InvStock)
                    {
                        Log.Debug(string.Format("[C014] TypeCode：{0}，InvType：{1}，InvLimit：{2}，SaledDate：{3}，BuyDate:{4},BuyNumber：{5}, Number:{6}",
                                item.TypeCode, item.InvType, item.InvLimit, item.SaledDate, item.BuyDate, item.BuyNumber, item.Number));
                    }
                    // The cache is replaced only after every item has decoded, so an exception in
                    // the loop keeps the old cache.
                    _invStock = InvStock;
                    return InvStock;
                }
                return new List<InvVolumeApp>();
            }
            catch (Exception ex)
            {
                _retCode = 90044; //ErrTaxCommand
                Log.Error("连接服务器地址：" + ServerURL);
                _ErrorCode = GetErrorCode(_retCode);
                Log.Error("[C014]：" + ex.ToString());
                return new List<InvVolumeApp>();
            }
        }

        /// <summary>
        /// 发票退回返回退掉的发票份数
        /// </summary>
        /// <param name="type">JSP-税控开票软件的语言
        /// 1.	JSP
        /// 2.	DELPHI
        /// 3.	C#
        /// </param>
        public List<InvVolumeApp> InvReclaim(string type)
        {
            // Returns the volumes present after device command 0x0A that were not in the stock
            // read just before it, and also passes that list to CommonTool.AddVolumns. Exceptions
            // are logged and rethrown.
            try
            {

                MessageShow.MsgWait("正在读分开票机退票 ...");
                List<InvVolumeApp> invStockNowOld = new List<InvVolumeApp>();
                List<InvVolumeApp> invStockReturned = new List<InvVolumeApp>();
                GetInvStock();
                int sumInvStockNo = _invStock.Count;
                if (_invStock != null)
                {
                    foreach (InvVolumeApp invItem in _invStock)
                    {
                        invStockNowOld.Add(invItem);
                    }
                }
                string langTag = string.Empty;
                // Maps type "1", "2" and "3" to a tag. Any other value leaves the tag empty, so no
                // bytes are copied into the buffer.
                switch (type)
                {
                    case "1":
                        langTag = "JSP";
                        break;
                    case "2":
                        langTag = "BSP";
                        break;
                    case "3":
                        langTag = "NInvoiceFunction";
                        break;
                }
                List<InvVolumeApp> invStockReturn = new List<InvVolumeApp>();
                List<String> InList = new List<String>();
                byte[] InPara = GetParaBuffer(0x0A, 0x00, InList);
                // The GB18030 bytes of the tag are written starting at index 1000; for example,
                // "JSP" fills bytes 1000–1002.
                Encoding.GetEncoding("GB18030").GetBytes(langTag).CopyTo(InPara, 1000);
                _retCode = CallTax(InPara, _OutPara);
                if (RetCode == 0)
                {
                    GetInvStock();
                    int sumInvStockNew = _invStock.Count;
                    // New volumes are looked for only when the count grew. A volume is new when no
                    // old volume shares its InvType, TypeCode and HeadCode. For example, 3 volumes
                    // before and 5 after, with two unmatched keys, returns those two. If one
                    // volume leaves while another arrives, the count stays equal and the result is
                    // empty.
                    if (sumInvStockNo < sumInvStockNew)
                    {
                        foreach (InvVolumeApp invItem in _invStock)
                        {
                            bool flag = false;
                            foreach (InvVolumeApp invInfoItemNow in invStockNowOld)
                            {
                                if (invItem.InvType == invInfoItemNow.InvType && invItem.TypeCode == invInfoItemNow.TypeCode && invItem.HeadCode == invInfoItemNow.HeadCode)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                invStockReturned.Add(invItem);
                            }
                        }
                    }

                    // AddVolumns and the state refresh run after every successful command, even
                    // when the list is empty.
                    CommonTool.AddVolumns(invStockReturned);
                    GetStateInfoBase();
                }
                return invStockReturned;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                throw;
            }
            finally
            {
                MessageShow.MsgWait();
            }
        }

        /// <summary>
        /// 分开票读新发票
        /// </summary>
        /// <param name="invtype">发票类型
        /// 1、专用发票
        /// 2、普通发票
        /// </param>
        /// <param name="type">JSP-税控开票软件的语言
        /// 1.	JSP
        /// 2.	DELPHI
        /// 3.	C#
        /// </param>
        public List<InvVolumeApp> ReadFJNewInv(int invtype, string type)
        {
            // Same snapshot, command and compare steps as InvReclaim. It uses command 0x0C with
            // type and invtype as its list entries and writes no tag at index 1000.
            try
            {

                MessageShow.MsgWait("正在读分开票机新购票 ...");
                List<InvVolumeApp> invStockNowOld = new List<InvVolumeApp>();
                List<InvVolumeApp> invStockReturned = new List<InvVolumeApp>();
                GetInvStock();
                int sumInvStockNo = _invStock.Count;
                if (_invStock != null)
                {
                    foreach (InvVolumeApp invItem in _invStock)
                    {
                        invStockNowOld.Add(invItem);
                    }
                }
                List<InvVolumeApp> invStockReturn = new List<InvVolumeApp>();
                List<String> InList = new List<String>();
                InList.Add(type);
                InList.Add(invtype.ToString());
                byte[] InPara = GetParaBuffer(0x0C, 0x00, InList);
                _retCode = CallTax(InPara, _OutPara);
                if (RetCode == 0)
                {
                    GetInvStock();
                    int sumInvStockNew = _invStock.Count;
                    if (sumInvStockNo < sumInvStockNew)
                    {
                        foreach (InvVolumeApp invItem in _invStock)
                        {
                            bool flag = false;
                            foreach (InvVolumeApp invInfoItemNow in invStockNowOld)
                            {
                                if (invItem.InvType == invInfoItemNow.InvType && invItem.TypeCode == invInfoItemNow.TypeCode && invItem.HeadCode == invInfoItemNow.HeadCode)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                invStockReturned.Add(invItem);
                            }
                        }
                    }
                    CommonTool.AddVolumns(invStockReturned);
                    GetStateInfoBase();
                }
                return invStockReturned;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                throw;
            }
            finally
            {
                MessageShow.MsgWait();
            }
        }

        /// <summary>
        /// 退回发票卷
        /// </summary>
        /// <param name="type">JSP-税控开票软件的语言
        /// 1.	JSP
        /// 2.	DELPHI
        /// 3.	C#
        /// </param>
        public bool InvReturn(int Volume, string type)
        {
            // Refreshes the stock first, so Volume is checked against the current count; with 3
            // volumes, only 0, 1 and 2 pass. The ArgumentException is caught below and the method
            // returns false.
            try
            {

                MessageShow.MsgWait("正在将发票退回信息写入金税设备 ...");
                GetInvStock();
                if (Volume > _invStock.Count - 1 || Volume < 0)
                {
                    throw new ArgumentException("发票卷号超出库存");
                }
                InvVolumeApp invItem = _invStock[Volume];
                List<String> InList = new List<String>();
                // The first command (0x0d with type, volume and tag) is sent only when the driver
                // is not already in dsInvReturn. Return code 131 is remapped to 9506 through the
                // RetCode property.
                if (DriverState != DrvState.dsInvReturn)
                {
                    string langTag = string.Empty;
                    switch (type)
                    {
                        case "1":
                            langTag = "JSP";
                            break;
                        case "2":
                            langTag = "BSP";
                            break;
                        case "3":
                            langTag = "NInvoiceFunction";
                            break;
                    }
                    InList.Add(type);
                    InList.Add(Volume.ToString());
                    byte[] InPara = GetParaBuffer(0x0d, 0x00, InList);
                    Encoding.GetEncoding("GB18030").GetBytes(langTag).CopyTo(InPara, 1000);
                    _retCode = CallTax(InPara, _OutPara);
                    if (RetCode == 131)
                    {
                        RetCode = 9506;
                    }
                }
                // DriverState is read again here, so the follow-up command with "50" runs in two
                // cases: when the driver was already in dsInvReturn, and when it reads dsInvReturn
                // after the first command. Its code replaces the earlier one.
                if (DriverState == DrvState.dsInvReturn)
                {
                    InList.Clear();
                    InList.Add("50");
                    _retCode = CallTax(GetParaBuffer(0x0d, 0x00, InList), _OutPara);
                }


                // True exactly when the code of the last command sent is 0.
                if (RetCode == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
            finally
            {
                MessageShow.MsgWait();
            }
        }

        /// <summary>
        /// 发票分配
        /// </summary>
        /// <param name="type">JSP-税控开票软件的语言
        /// 1.	JSP
        /// 2.	DELPHI
        /// 3.	C#
        /// </param>
        public bool InvAllot(int Volume, string InvCode, int Number, string type)
        {
            // Reads the cached stock without refreshing it, so GetInvStock must have been called
            // and Volume must index that cache. Otherwise ArgumentOutOfRangeException propagates,
            // since this method has no catch.
            InvVolumeApp invItem = _invStock[Volume];
            List<String> InList = new List<String>();
            // An empty InvCode sends command 0x05 with the volume and six "000" entries and
            // returns at once. This happens before the 60-second guard and leaves _invAllotTime
            // unchanged.
            if (InvCode.Length == 0)
            {
                InList.Clear();
                InList.Add(Volume.ToString());
                for (int i = 0; i < 6; i++)
                {
                    InList.Add("000");
                }
                byte[] InPara1 = GetParaBuffer(0x05, 0x00, InList);
                _retCode = CallTax(InPara1, _OutPara);
                return RetCode == 0;
            }
            // A second allotment within 60 seconds of the last attempt is refused with code 561;
            // an attempt 30 s later fails, one 60 s later passes. The time is stamped before the
            // device call, so a failed attempt also starts the wait.
            if ((DateTime.Now - _invAllotTime).TotalSeconds < 60)
            {
                _retCode = 561;
                return false;
            }
            InList.Clear();
            // Older cards not yet in dsInvAllot first send subcommand 1 with an empty list, then
            // the main command below with that same empty list. Older cards in dsInvAllot send
            // type, "50", "0" and "1". Newer cards send type, volume, code and count.
            if (_taxCardType < CTaxCardType.tctBizCommerce)
            {
                if (DriverState != DrvState.dsInvAllot)
                {
                    byte[] InPara1 = GetParaBuffer(0x13, 0x01, InList);
                    _retCode = CallTax(InPara1, _OutPara);
                }
                else
                {
                    InList.Clear();
                    InList.Add(type);
                    InList.Add("50");
                    InList.Add("0");
                    InList.Add("1");
                }
            }
            else
            {
                InList.Add(type);
                InList.Add(Volume.ToString());
                InList.Add(InvCode);
                InList.Add(Number.ToString());
            }
            _invAllotTime = DateTime.Now;
            MessageShow.MsgWait("正在向分开票机分配发票 ...");
            byte[] InPara = GetParaBuffer(0x13, 0x00, InList);
            _retCode = CallTax(InPara, _OutPara);
            MessageShow.MsgWait();
            if (RetCode == 0)
            {
                // The volume record is updated when the volume, code and number were sent.
                if (InList.Count == 4)
                {
                    // Both the newer-card list and the older-card dsInvAllot list hold four
                    // entries, so either path reaches this update with the InvCode and Number
                    // passed in.
                    CommonTool.SetVolumnAllot(invItem, InvCode, Number);
                }
            }
            if (RetCode == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 将设备返回的库存数据解析到库存列表
        /// </summary>
        private void PutInvStock()
        {
            // Appends the volumes in _OutPara to _invStock without clearing it first, so the
            // caller decides whether old entries stay. A 2-byte count at offset 0 is followed by
            // at most 50 records starting at offset 2.
            int volumeCount = BitConverter.ToUInt16(_OutPara, 0);
            int offset = 2;
            for (int i = 0; i < volumeCount && i < 50; i++)
            {
                InvVolumeApp invItem = new InvVolumeApp();
                // Record fields by offset: HeadCode 4 bytes at +0, Number 2 bytes at +4, month at
                // +6, day at +8, hour at +10, year 2 bytes at +12, type code 5 bytes at +14.
                invItem.HeadCode = BitConverter.ToUInt32(_OutPara, offset);
                invItem.Number = BitConverter.ToUInt16(_OutPara, 4 + offset);
                ushort year = BitConverter.ToUInt16(_OutPara, 12 + offset);
                Byte month = _OutPara[6 + offset];
                Byte day = _OutPara[8 + offset];
                Byte hour = _OutPara[10 + offset];
                // A month, day or hour out of range throws in the DateTime constructor. The catch
                // leaves BuyDate at its default and parsing goes on.
                try
                {
                    invItem.BuyDate = new DateTime(year, month, day, hour, 0, 0);
                }
                catch
                {
                    //do nothing
                }
                Byte[] typeCode = new byte[5];
                for (int k = 0; k < 5; k++)
                {
                    typeCode[k] = _OutPara[14 + offset + k];
                }
                // When the two top bits of the first type-code byte are both set, the code goes
                // through UnpackTypeCode; otherwise it is read as 5 BCD bytes.
                if ((typeCode[0] & 0xc0) != 0xc0)
                {
                    invItem.TypeCode = DecodeBCD(typeCode, 5);
                }
                else
                {
                    invItem.TypeCode = UnpackTypeCode(typeCode);
                }
                // The base record is 19 bytes. Newer cards add 9 more (type, limit exponent,
                // 4-byte sale date, 2-byte buy number, status), so their second record begins at 2
                // + 28 = 30.
                offset += 19;
                if (_taxCardType >= CTaxCardType.tctBizCommerce)
                {
                    invItem.InvType = _OutPara[offset];
                    invItem.InvLimit = CommonTool.ToPow10(_OutPara[offset + 1]);
                    invItem.SaledDate = CommonTool.AcqTaxDateTime(_OutPara[offset + 2], _OutPara[offset + 3], _OutPara[offset + 4], _OutPara[offset + 5]);
                    invItem.BuyNumber = BitConverter.ToUInt16(_OutPara, offset + 6);
                    byte state = _OutPara[offset + 8];
                    // The status byte is shifted by 0x36 into a character; for example, 0x0B
                    // becomes 'A'.
                    invItem.Status = (char)(_OutPara[offset + 8] + 0x36);
                    offset += 9;
                }
                _invStock.Add(invItem);
            }
        }

        /// <summary>
        /// 得到两个时间间隔的月份
        /// </summary>
        public int GetMonth(DateTime dtbegin, DateTime dtend)
        {
            // Counts whole calendar months and ignores days. Returns -1 when the begin month is
            // later than the end month.
            int Month = 0;
            if (dtbegin.Year > dtend.Year || (dtbegin.Year == dtend.Year && dtbegin.Month > dtend.Month))
            {
                return -1;
            }
            else
            {
                if (dtend.Year - dtbegin.Year == 0)
                {
                    Month = dtend.Month - dtbegin.Month;
                }
                if (dtend.Year > dtbegin.Year)
                {
                    if (dtend.Month >= dtbegin.Month)
                    {
                        // Both branches give the year difference × 12 + end month − begin month.
                        // For example, begin month 11 and end month 2 of the next year: 0 × 12 +
                        // (12 − 11) + 2 = 3.
                        Month = (dtend.Year - dtbegin.Year) * 12 + dtend.Month - dtbegin.Month;
                    }
                    else
                    {
                        Month = (dtend.Year - dtbegin.Year - 1) * 12 + (12 - dtbegin.Month) + dtend.Month;
                    }
                }

                return Month;
            }
        }

        public long GetInvCount(int Month)
        {
            // Uses SysYear as the year.
            return GetInvCount(SysYear, Month);
        }

        /// <summary>
        /// 取当前月份发票张数
        /// 金税为0，认证系统认证状态类调用
        /// </summary>
        public long GetInvCount(int year, int Month)
        {
            Log.Error(string.Format("GetInvCount()开始：年{0}，月{1}", year,Month));
            long InvQuantity = 0;
            int cmoth = 0;
            // The month index sent is the month distance from the 1st of the requested month to
            // TaxClock, plus 1: the clock's month is 1 and the month before is 2. A requested
            // month after the clock returns -1 with no device call, and a Month outside 1–12
            // throws from the DateTime constructor.
            DateTime dtBegin = new DateTime(year, Month, 1);
            cmoth = GetMonth(dtBegin, this.TaxClock);
            if (cmoth == -1)
            {
                return -1;
            }
            cmoth = cmoth + 1;
            byte[] InPara = GetParaBuffer(0x04, cmoth, null);
            int retCode = CallTax(InPara, _OutPara);
            Log.Error("GetInvCount() retCode=" + retCode);
            this._retCode = retCode;
            if (RetCode == 0)
            {
                // Reads 4 bytes, and all ones becomes -1. _invCount is updated only on success; a
                // failed call returns 0.
                InvQuantity = BitConverter.ToUInt32(_OutPara, 0);
                Log.Debug(string.Format("取金税设备中某月的发票张数:2字节值{0}，四字节值{1}", BitConverter.ToUInt16(_OutPara, 0).ToString(), BitConverter.ToUInt32(_OutPara, 0)));
                if (InvQuantity == 0xffffffff)
                {
                    InvQuantity = -1;
                }
                _invCount = InvQuantity;
            }
            Log.Debug(string.Format("取金税设备中某月的发票张数:返回值{0}，发票张数{1}",this.RetCode,InvQuantity));
            return InvQuantity;
        }

        /// <summary>
        /// 取指定月份离线开票份数
        /// </summary>
        public long GetOffLineInvCount(int year, int month)
        {
            // Reset first, so a failed call leaves _invOffLineCount at 0. The year and month go in
            // as list entries with subcommand 0, whereas GetInvCount carries the month index in
            // the subcommand.
            _invOffLineCount = 0;
            List<String> InList = new List<String>();
            InList.Add(year.ToString());
            InList.Add(month.ToString());
            InList.Add("0");
            InList.Add("0");
            byte[] InPara = GetParaBuffer(0x04, 0x00, InList);
            this._retCode = CallTax(InPara, _OutPara);
            long InvQuantity = 0;
            if (_retCode == 0)
            {
                InvQuantity = BitConverter.ToUInt32(_OutPara, 0);
                Log.Debug(string.Format("取金税设备中月份的离线开票份数:2字节值{0}，四字节值{1}", BitConverter.ToUInt16(_OutPara, 0).ToString(), BitConverter.ToUInt32(_OutPara, 0)));
                if (InvQuantity == 0xffffffff)
                {
                    InvQuantity = -1;
                }
                _invOffLineCount = InvQuantity;
            }
            return InvQuantity;
        }

        /// <summary>
        /// 取当前报税期发票明细记录份数
        /// </summary>
        public long GetCurInvCount()
        {
            // Only cards exactly at tctBizCommerce delegate to GetHistInvCount. Others send
            // subcommand 1, the same index GetInvCount uses for the clock's month, and get -1 on
            // failure or an all-ones count.
            if (_taxCardType == CTaxCardType.tctBizCommerce)
            {
                return GetHistInvCount();
            }
            else
            {
                long iCurInvCount = -1;
                byte[] InPara = GetParaBuffer(0x04, 0x01, null);
                _retCode = CallTax(InPara, _OutPara);
                if (RetCode == 0)
                {
                    iCurInvCount = BitConverter.ToUInt32(_OutPara, 0);
                    Log.Debug(string.Format("取当前报税期发票明细份数:2字节值{0}，四字节值{1}", BitConverter.ToUInt16(_OutPara, 0).ToString(), BitConverter.ToUInt32(_OutPara, 0)));
                    if (iCurInvCount == 0xffffffff)
                    {
                        iCurInvCount = -1;
                    }
                }
                return iCurInvCount;
            }
        }

        /// <summary>
        /// 取历史月发票份数(默认为采集走的月份)
        /// </summary>
        public int GetHistInvCount()
        {
            int myCount = -1;
            // Both branches send subcommand 2, the index GetInvCount uses for the month before the
            // clock, and read 2 bytes with 0xffff turned into -1. The first branch reads the count
            // when RetCode is 0; the second reads it only when RetCode is positive, so a zero code
            // there returns -1.
            if (_taxCardType >= CTaxCardType.tctBizCommerce - 1)
            {
                byte[] InPara = GetParaBuffer(0x04, 0x02, null);
                _retCode = CallTax(InPara, _OutPara);
                if (RetCode == 0)
                {
                    myCount = BitConverter.ToUInt16(_OutPara, 0);
                    if (myCount == 0xffff)
                    {
                        myCount = -1;
                    }
                }
            }
            else
            {
                byte[] InPara = GetParaBuffer(0x04, 0x02, null);
                _retCode = CallTax(InPara, _OutPara);
                if (RetCode > 0)
                {
                    myCount = BitConverter.ToUInt16(_OutPara, 0);
                    if (myCount == 0xffff)
                    {
                        myCount = -1;
                    }
                }
            }
            return myCount;
        }

        /// <summary>
        /// 取上传月份发票份数
        /// </summary>
        /// <returns>取上传月份发票份数的顺序为：上月，上上月，上上上月</returns>
        public List<int> GetHistMonInvCount()
        {
            // Queries indices 1 to 13 in order and stops at the first nonzero code. The list holds
            // at most 13 counts, with entry k coming from index k + 1. Counts are 2-byte values,
            // and all ones is not mapped.
            List<int> invCount = new List<int>();
            int count = 0;
            for (int i = 1; i < 14; i++)
            {
                byte[] InPara = GetParaBuffer(0x04, i, null);
                _retCode = CallTax(InPara, _OutPara);
                if (_retCode != 0)
                {
                    break;
                }
                else
                {
                    count = BitConverter.ToUInt16(_OutPara, 0);
                    invCount.Add(count);
                    Log.Debug("GetHistMonInvCount()取历史月份发票张数=" + count);
                }
            }
            return invCount;
        }

        /// <summary>
        /// 读取授权金额(PTFP,ZYFP)
        /// </summary>
        public double GetInvLimit(InvoiceType invKind)
        {
            // Authorisation info is keyed by the enum's numeric value as a string. Without an
            // entry, a cached limit string for the kind is used when present.
            PZSQType invInfo = _invSQInfo[Convert.ToInt32(invKind).ToString()];
            if (invInfo != null)
            {
                return invInfo.InvAmountLimit;
            }
            else
            {
                if (invKind == InvoiceType.Special && (!String.IsNullOrEmpty(_cachZyfpLimit)))
                {
                    return Convert.ToDouble(_cachZyfpLimit);
                }
                if (invKind == InvoiceType.Normal && (!String.IsNullOrEmpty(_cachPtfpLimit)))
                {
                    return Convert.ToDouble(_cachPtfpLimit);
                }
                if (invKind == InvoiceType.transportation && (!String.IsNullOrEmpty(_cachHyfpLimit)))
                {
                    return Convert.ToDouble(_cachHyfpLimit);
                }
                if (invKind == InvoiceType.vehiclesales && (!String.IsNullOrEmpty(_cachJdcLimit)))
                {
                    return Convert.ToDouble(_cachJdcLimit);
                }
                if (invKind == InvoiceType.Electronic && (!String.IsNullOrEmpty(_cachPtfpDZLimit)))
                {
                    return Convert.ToDouble(_cachPtfpDZLimit);
                }
                if (invKind == InvoiceType.ElSpecial && (!String.IsNullOrEmpty(_cachZyfpDZLimit)))
                {
                    return Convert.ToDouble(_cachZyfpDZLimit);
                }
                else
                {
                    _cachInvLimit = string.Empty;
                    GetCurrentInvCode(invKind);
                    return Convert.ToDouble(_cachInvLimit);
                }
            }
        }

        /// <summary>
        /// 得到某类型发票库存张数(注意不要与通行费发票张数搞混就行)
        /// </summary>
        public uint GetInvNumber(InvoiceType invType)
        {
            Log.Debug(string.Format("GetInvNumber,invType:{0}",(int)invType));
            uint invNumber = 0;
            // Refreshes the stock, then sums Number over volumes whose InvType byte equals the
            // enum value; two such volumes with 25 and 50 give 75. If the refresh fails, the sum
            // uses the cached stock.
            GetInvStock();
            for (int j = 0; j < _invStock.Count; ++j)
            {
                if (_invStock[j].InvType == (byte)invType)
                {
                    invNumber += _invStock[j].Number;
                }
            }
            Log.Debug(string.Format("GetInvNumber,Number:{0}", invNumber));
            return invNumber;
        }

        public List<InvoiceAmountType> GetInvMonthAmount()
        {
            List<InvoiceAmountType> InvList = new List<InvoiceAmountType>();
            try
            {
                // Server command C024. On code 0, DataBuf is Base64-decoded and passed to
                // TaxCardTool.Deserialize with argument 6, and the result is cast to a list. A
                // nonzero code leaves the empty list; an exception also sets _retCode to 90044.
                string id = "C024";
                Dictionary<string, string> tbc = new Dictionary<string, string>();
                tbc.Add("id", id);
                tbc.Add("Nsrsbh", this.TaxCode);
                tbc.Add("Zdh", this._taxZDH);
                tbc.Add("Status", this._taxStatus);
                if (!cardType.StartsWith(_CARDTYPE))
                {
                    tbc.Add("ClientFlag", _MacAddress);
                }
                else
                {
                    tbc.Add("ClientFlag", "Alritec_" + TaxCode + "_" + kpjh + "_" + _taxZDH);
                }
                Log.Debug("[C024] 开始发往服务器.....");
                Dictionary<string, string> retComand = ParseCommand(tbc);
                Log.Debug("[C024] 完成发往服务器.....");
                this._retCode = TaxCardTool.GetReturnErrCode(retComand["Code"]);
                this._ErrorCode = retComand["Code"];
                Log.Debug("[C024] 错误码：" + this._ErrorCode );
                if (_retCode == 0)
                {
                    InvList = (List<InvoiceAmountType>)TaxCardTool.Deserialize(TaxCardTool.FromBase64String(retComand["DataBuf"]), 6);
                }
            }
            catch (Exception ex)
            {
                _retCode = 90044; //ErrTaxCommand
                Log.Error("连接服务器地址：" + ServerURL);
                _ErrorCode = GetErrorCode(_retCode);
                Log.Error(ex.ToString());
            }
            return InvList;
        }

        /// <summary>
        /// For ectSK cards, walks back from SysMonth one month at a time until AcqTaxHistStatInfo
        /// returns nonzero, and answers the month after that one. For example, SysMonth 5, with
        /// months 4 and 3 returning 0 and month 2 nonzero, gives 3. Other card types use
        /// HistEarlyMonth.
        /// </summary>
        private int HistStartMonth()
        {
            int startMonth = SysMonth;
            if (_eCardType == ECardType.ectSK)
            {
                int year = SysYear;
                int month = SysMonth;
                do
                {
                    month--;
                    if (month == 0)
                    {
                        // Reaching month 0 switches to the previous year and scans December back
                        // to January. A nonzero month i gives (i − 12) + 1 (10 gives −1), so
                        // months of that year come out as zero or negative. If none is found,
                        // SysMonth is returned.
                        year = SysYear - 1;
                        // Each month of the previous year is queried, from December back.
                        for (int i = 12; i > 0; --i)
                        {
                            if (AcqTaxHistStatInfo(i, year) != 0)
                            {
                                startMonth = (i - 12) + 1;
                                break;
                            }
                        }
                        return startMonth;
                    }
                }
                while (AcqTaxHistStatInfo(month, year) == 0);
                startMonth = month + 1;
            }
            else
            {
                startMonth = HistEarlyMonth();
            }
            return startMonth;
        }

        /// <summary>
        /// Counts the month indices from 1 upward that the device answers with code 0, stopping at
        /// the first failure or at 14, and returns SysMonth − j + 2. For example, indices 1–3
        /// succeed, 4 fails and SysMonth is 6: the result is 4. If index 1 fails it returns
        /// SysMonth + 1; if all 13 succeed it returns SysMonth − 12.
        /// </summary>
        private int HistEarlyMonth()
        {
            int j = 1;
            while (true)
            {
                if (j >= 14)
                {
                    break;
                }
                byte[] InPara = GetParaBuffer(0x04, j, null);
                _retCode = CallTax(InPara, _OutPara);
                Log.Error("GetInvCount() retCode=" + _retCode);
                if (RetCode != 0)
                {
                    break;
                }
                else
                {
                    int count = BitConverter.ToUInt16(_OutPara, 0);
                    j++;
                }
            }
            return SysMonth - j + 2;
        }

        /// <summary>
        /// 注册报税盘
        /// </summary>
        public RegResult TBRegister()
        {
            // Returns hasReged without any device command when the refreshed state already shows
            // TBRegFlag 1. Otherwise it reports success only if the flag reads 1 after command
            // 0x15, and fail on any error or exception.
            RegResult result = RegResult.fail;
            try
            {
                MessageShow.MsgWait("正在注册报税盘...");
                GetStateInfoBase();
                if (_stateInfo.TBRegFlag == 1)
                {
                    result = RegResult.hasReged;
                    return result;
                }
                // The list sent is "7" followed by this array's length, "2".
                byte[] invInbuff = { 0x02, 0x01 };
                List<String> InList = new List<String>();
                int invInbuffLen = invInbuff.Length;
                InList.Add("7");
                InList.Add(invInbuffLen.ToString());
                byte[] InPara = GetParaBuffer(0x15, 0x00, InList);
                _retCode = CallTax(InPara, _OutPara);
                if (RetCode == 0)
                {
                    GetStateInfoBase();
                    if (_stateInfo.TBRegFlag == 1)
                    {
                        result = RegResult.success;
                        return result;
                    }
                    else
                    {
                        return result;
                    }
                }
                else
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                return result;
            }
            finally
            {
                MessageShow.MsgWait();
            }
        }
        /// <summary>
        /// 修改时钟
        /// </summary>
        /// <param name="NewClock"></param>
        /// <returns>是否修改成功</returns>
        public bool SetCardClock(DateTime NewClock)
        {
            try
            {
                MessageShow.MsgWait("正在修改金税设备时钟 ...");
                List<String> InList = new List<String>();
                // DayOfWeek counts Sunday as 0, so Sunday is sent as "1" and Saturday as "7". The
                // year is sent as its last two digits.
                string dataweek = ((int)NewClock.DayOfWeek + 1).ToString();
                InList.Add((NewClock.Year % 100).ToString());
                InList.Add(NewClock.Month.ToString());
                InList.Add(NewClock.Day.ToString());
                InList.Add(dataweek);
                InList.Add(NewClock.Hour.ToString());
                InList.Add(NewClock.Minute.ToString());
                InList.Add(NewClock.Second.ToString());
                byte[] InPara = GetParaBuffer(0x12, 0x00, InList);
                _retCode = CallTax(InPara, _OutPara);
                if (RetCode == 0)
                {
                    // On success the new clock is kept, and _timespan holds its offset from the
                    // local clock at that moment.
                    _ftaxClock = NewClock;
                    _timespan = NewClock.Subtract(DateTime.Now);
                    MessageShow.MsgWait();
                    return true;
                }
                MessageShow.MsgWait();
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
            finally
            {
                MessageShow.MsgWait();
            }
        }

        /// <summary>
        /// 读取金税设备时钟
        /// </summary>
        public string GetCardClock(out DateTime result, int clientNum = 0)
        {
            // Reads the clock through the overload without arguments, then derives _ErrorCode from
            // the _retCode that call leaves.
            result = GetCardClock();
            this._ErrorCode = GetErrorCode(_retCode);
            return this.ErrCode;
        }
    }
}
