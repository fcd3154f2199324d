/*
 * Reads the tax device's clock, monthly tax totals, state block and invoice stock through CallTax
 * and ParseCommand, and turns the raw replies into TaxStateInfo, TaxRepCommInfo and InvVolume
 * objects. Most device calls build a request with GetParaBuffer, pass it to CallTax, store the
 * status in _retCode and leave the reply in the shared _OutPara buffer, so each reply must be
 * decoded before the next call overwrites it. The card clock cached in _ftaxClock and _timespan
 * supplies the default month and year for the monthly queries, so GetCardClock should have run
 * first. The stock reports merge stored volumes, current stock and the month's issued invoices
 * into per-volume rows, followed by subtotal rows for each invoice type and type code.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net;


namespace Alritec.FTaxBase
{
    /// <summary>
    /// 报税卡公共类
    /// </summary>
    public partial class TaxCard
    {
        /// <summary>
        /// 获得税控时钟时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetCardClock()
        {
            TimeSpan ts;
            string id = "C010";
            Dictionary<string, string> cmd, result;
            try
            {
                // 同一进程调用间隔不超过59分钟，返回缓存的时钟值
                DateTime tt = DateTime.Now;
                // The window is measured from the stored card time, not from the local time of the
                // fetch. With the card 5 minutes ahead of the local clock, the cache lasts about
                // 64 local minutes.
                ts = tt.Subtract(_ftaxClock);
                if (_isCardOpen && 59 >= ts.TotalMinutes)
                {
                    tt = DateTime.Now;
                    // Example: if the card reported 10:05 while the local clock read 10:00,
                    // _timespan is 5 minutes, and a cached call at local 10:20 returns 10:25.
                    DateTime now = tt.Add(_timespan);
                    Log.Error("[C010]cache：" + now.FormatDateTime() + "error:" + _ErrorCode);
                    // A cached answer always reports success and overwrites any earlier error
                    // code.
                    _retCode = 0;
                    _ErrorCode = GetErrorCode(_retCode);
                    return now;
                }
                cmd = new Dictionary<string, string>();
                cmd.Add("id", id);
                cmd.Add("Nsrsbh", this.TaxCode);
                cmd.Add("Zdh", _taxZDH);
                cmd.Add("Status", _taxStatus);
                // Card types that start with _CARDTYPE send a client flag built from the tax code,
                // kpjh and terminal number. All other card types send _MacAddress.
                if (!(cardType.StartsWith(_CARDTYPE)))
                {
                    cmd.Add("ClientFlag", _MacAddress);
                }
                else
                {
                    cmd.Add("ClientFlag", "Alritec_" + this.TaxCode + "_" + this.kpjh + "_" + _taxZDH);
                }
                Log.Debug("[C010] 开始发往服务器....");
                // ParseCommand returns the reply as key/value pairs. Code is converted to the
                // numeric status and is also kept as the raw error code.
                result = ParseCommand(cmd);
                Log.Debug("[C010] 完成发往服务器....");
                _retCode = result["Code"].GetReturnErrCode();
                _ErrorCode = result["Code"];
                Log.Debug("[C010] 错误码：" + _ErrorCode);
                if (_retCode == 0)
                {
                    string strClock = result["Jspsj"];
                    // Jspsj is normalised by FormatDateTimeEx before parsing. A value that
                    // DateTime.Parse rejects throws and ends in the catch block below.
                    _ftaxClock = DateTime.Parse(strClock.FormatDateTimeEx());
                    // The offset is taken right after parsing, so later cached calls reproduce the
                    // card time as the local time plus this difference.
                    _timespan = _ftaxClock.Subtract(DateTime.Now);
                    return _ftaxClock;
                }
                else
                {
                    // A non-zero server code returns DateTime.MinValue and leaves _ftaxClock and
                    // _timespan as they were.
                    return DateTime.MinValue;
                }
            }
            catch (System.Exception ex)
            {
                Log.Debug("[C010] 取金税盘时钟异常：" + ex.ToString());
                // Any exception, including a reply without the Code or Jspsj key, sets status
                // 90044 and returns the local time. Callers must check the status to tell this
                // result apart from a card time.
                _retCode = 90044;
                Log.Error("连接服务器地址：" + ServerURL);
                _ErrorCode = GetErrorCode(_retCode);
                Log.Error("[C010]" + ex.ToString());
                return DateTime.Now;
            }
        }

        /// <summary>
        /// 月税款总额汇总
        /// </summary>
        public RepResult TaxTotal()
        {
            // The wait message stays up during the blocking CallTax and is closed by the
            // parameterless MsgWait call below.
            MessageShow.MsgWait("正在读入分开票机金税设备税务资料 ...");

            byte[] dataBuf = GetParaBuffer(BatchCmd.TaxTotal, 0);

            // The reply goes into the shared _OutPara buffer, and its first two bytes carry the
            // summary signal.
            _retCode = CallTax(dataBuf, _OutPara);

            MessageShow.MsgWait();

            int taxSignal = 0;
            if (this.RetCode == 0)
                taxSignal = BitConverter.ToInt16(this._OutPara, 0);

            if (this.RetCode == 0)
            {
                // Signals 20 and 33 both mean success, and 32 asks for the next card. Any other
                // value is shown to the user and reported as a fault, as is any non-zero return
                // code.
                switch (taxSignal)
                {
                    case 20:
                    case 33:
                        return RepResult.rrSuccess;

                    case 32:
                        return RepResult.rrNextCard;

                    default:
                        MessageShow.PromptDlg("汇总分开票机操作产生错误汇总标志：" + taxSignal.ToString());
                        break;
                }
            }
            return RepResult.rrFault;
        }

        public List<int> GetMonthStatPeriod(int AccYear)
        {
            List<int> resultMonth = new List<int>();
            resultMonth.Clear();
            // Months are probed in order. Code 83 stops the scan, code 0 records the month, and
            // any other code skips it. Example: codes 0, 0, 5, 83 for months 1 to 4 give [1, 2],
            // and months 5 to 12 are never queried.
            for (int Month = 1; Month < 13; Month++)
            {
                // Each probe is a device call that overwrites _OutPara, so only the status codes
                // of this loop are kept.
                int RetCode = AcqTaxHistStatInfo(Month, AccYear);
                if (RetCode == 83)//月份历史数据结束
                    break;

                if (RetCode == 0)//成功
                    resultMonth.Add(Month);
            }
            Log.Debug("GetMonth:" + resultMonth.Count);
            return resultMonth;
        }

        /// <summary>
        /// 金税盘是否被验证使用
        /// </summary>
        /// <returns>true使用，false未使用</returns>
        public bool USBKeyExist()
        {
            // Always returns true, and no device check is made.
            bool result = true;
            return result;
        }

        /// <summary>
        /// 当前是不是清卡金税盘
        /// </summary>
        /// <returns></returns>
        public bool blQDEWM()
        {
            // Always returns false, whatever CompanyType holds.
            bool bl = false;
            int t = StateInfo.CompanyType;
            return bl;
        }

        /// <summary>
        /// 获取驱动状态
        /// </summary>
        /// <returns></returns>
        public DrvState GetDriverState()
        {
            // Returns the DriverState member as it stands, without querying the driver.
            return DriverState;
        }

        
        #region 状态

        /// <summary>
        /// 读状态结构
        /// </summary>
        /// <returns></returns>
        public TaxStateInfo GetStateInfo(bool showTip = false)
        {
            try
            {
                // GetStateInfoBase is called without a buffer, so this returns the current
                // _stateInfo without reading the device. Any exception is logged and turned into a
                // null result.
                return GetStateInfoBase();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 税控装置状态
        /// </summary>
        private TaxStateInfo GetStateInfoBase(byte[] dataBuf = null)
        {
            Log.Debug(">>>>>>>GetStateInfoBase>>>>>>>>");
            // Without a buffer nothing is parsed, and the cached state is returned unchanged, null
            // included.
            if (dataBuf == null)
            {
                Log.Error("GetStateInfoBase中参数为空");
                return _stateInfo;
            }
            // The same TaxStateInfo object is reused and updated in place, so callers holding an
            // earlier reference see the new values.
            if (_stateInfo == null)
            {
                _stateInfo = new TaxStateInfo();
            }
            // Bytes 1 to 15 of the buffer fill the base flags, one byte per field. Byte 0 is not
            // read here.
            _stateInfo.IsInvEmpty = 0;
            _stateInfo.IsRepReached = dataBuf[1] ;//是否已到报税期
            _stateInfo.IsLockReached = dataBuf[2] ;//是否已到锁死期
            _stateInfo.IsMainMachine = dataBuf[3] ;//是否主开票机
            _stateInfo.MachineNumber = dataBuf[4] ;//发票机号
            _stateInfo.IsWithChild = dataBuf[5] ;//是否区分子开票机
            _stateInfo.MajorVersion = dataBuf[6] ;//发行版本主版本号
            _stateInfo.MinorVersion = dataBuf[7] ;//发行版本副版本号
            
            Log.Debug(string.Format("专普票：已到报税期{0},已到锁死期{1}，是主开票机{2}", _stateInfo.IsRepReached, _stateInfo.IsMainMachine, _stateInfo.MachineNumber));
            _stateInfo.LockedDays = dataBuf[8] ;//锁死剩余天数 （下次报税剩余天数）
            _stateInfo.ICCardNo = dataBuf[9] ;//发票卡对应开票机号
            Log.Debug("卡对应开票机号:" + _stateInfo.ICCardNo);
            Log.Debug("本机开票机号：" + Machine);
            _stateInfo.ICBuyInv = dataBuf[10] ;//发票卡是否已在本机购票
            _stateInfo.ICRepInfo = dataBuf[11] ;//发票卡本月未抄报税已过期
            _stateInfo.ICRetInv = dataBuf[12] ;//发票卡是回收发票卡
            _stateInfo.ICAuthInfo = dataBuf[13] ;//发票卡是否授权发票卡
            _stateInfo.ICRepDone = dataBuf[14] ;//发票卡是否已经抄报税
            _stateInfo.ICInvSegm = dataBuf[15] ;//发票卡当前票段已用完
            
            // When byte 33 equals 0xfe, bytes 18 to 32 replace the base flags read above and fill
            // the TB fields. Otherwise the TB fields keep whatever an earlier parse left in the
            // reused object.
            if (dataBuf[33] == 0xfe)//如果3个盘中有TCS控件连接
            {
                _stateInfo.TBRegFlag = 1;
                _stateInfo.IsInvEmpty = 0;//无发票代码和号码[专普票在BIT0]
                _stateInfo.IsRepReached = dataBuf[18] ;//是否已到报税期[专普票在BIT1]
                _stateInfo.IsLockReached = dataBuf[19] ;//是否已到锁死期[专普票在BIT2]
                _stateInfo.IsMainMachine = dataBuf[20] ;//是否主开票机[专普票在BIT3]
                _stateInfo.MachineNumber = dataBuf[21] ;   //发票机号[介质中发票机号的低8位]

                _stateInfo.IsWithChild = dataBuf[22];//存储介质是否用于区分子开票机
                _stateInfo.MajorVersion = dataBuf[23] ;     //发行版本主版本号
                _stateInfo.MinorVersion = dataBuf[24] ;     //发行版本副版本号
                _stateInfo.LockedDays = dataBuf[25] ;    //锁死剩余天数 （下次报税剩余天数）
                _stateInfo.TBCardNo = dataBuf[26] ;     //发票卡对应开票机号[专普票]
                _stateInfo.TBBuyInv = dataBuf[27] ;     //发票卡是否已在本机购票[专普票]
                _stateInfo.TBRepInfo = dataBuf[28] ;  //发票卡是否本月需进行抄税[专普票]
                _stateInfo.TBRetInv = dataBuf[29] ;   //发票卡是回收发票卡[专普票]
                _stateInfo.TBAuthInfo = dataBuf[30];   //发票卡是否授权发票卡[专普票]
                _stateInfo.TBRepDone = dataBuf[31];   //发票卡是否已经抄报税[专普票]
                // Byte 32 counts blocks of 128, so a value of 3 gives a capacity of 384. Any
                // non-zero value also sets IsTBEnable to 1.
                _stateInfo.TBCapacity = (ushort)(dataBuf[32] * 128);  //每卷发票开具数量

                _stateInfo.IsTBEnable = (ushort)(dataBuf[32] > 0 ? 1 : 0);  //是否启用发票代码、号码、开票机号[专普票]
            }

            // Bytes 39 to 246 hold eight 26-byte records, copied out so each record can be
            // addressed from offset num * 26. The buffer must therefore be at least 247 bytes
            // long, and at least 1001 for the machine number read below.
            byte[] arryBuf = new byte[26 * 8];
            for (int i = 0; i < 208; i++)
            {
                arryBuf[i] = dataBuf[i + 39];
            }

            
            // The list is cleared before refilling, so repeated parses do not accumulate duplicate
            // records.
            _stateInfo.InvTypeInfo.Clear();//从介质获取之前先清空原有数据
            for (int num = 0; num < 8; num++)
            {
                int offset = num * 26;
                
                InvTypeInfo oneInvInfo = new InvTypeInfo();

                oneInvInfo.InvType = arryBuf[offset];//存储介质#1中保存的发票种类代码
                // A record whose first byte is not one of these six type codes is skipped and
                // leaves no entry in InvTypeInfo.
                if (oneInvInfo.InvType == 11 || oneInvInfo.InvType == 12 || oneInvInfo.InvType == 51 || oneInvInfo.InvType == 41 || oneInvInfo.InvType == 42 || oneInvInfo.InvType == 52)
                {
                    Log.Debug("GetStateInfo:" + oneInvInfo.InvType);
                    oneInvInfo.IsRepTime = arryBuf[offset + 1];   //是否已到报税期[专普票]
                    oneInvInfo.IsLockTime = arryBuf[offset + 2];    //是否已到锁死期[专普票]
                    oneInvInfo.ICRepInfo = arryBuf[offset + 3]; //发票卡过了报税期还未报税[专普票]
                    oneInvInfo.ICRepDone = arryBuf[offset + 4];   //发票卡是否已经抄报税[专普票]
                    Log.Debug(string.Format("货运机动车：已到报税期{0},已到锁死期{1}，票种{2}", oneInvInfo.IsRepTime, oneInvInfo.IsLockTime, oneInvInfo.InvType));

                    oneInvInfo.ICBuyInv = arryBuf[offset + 5];    //发票卡是否在本机用过一次[专普票]
                    oneInvInfo.ICRetInv = arryBuf[offset + 6];    //发票卡是回收发票卡[专普票]
                    oneInvInfo.Reserve = arryBuf[offset + 7];   //用于指示当授权发票卡
                                                                //立此方发票介质时税控卡进入监控 
                    oneInvInfo.LastRepDate = BitConverter.ToString(arryBuf, offset + 8, 1) + BitConverter.ToString(arryBuf, offset + 8 + 1, 1) + "-"
                                        + BitConverter.ToString(arryBuf, offset + 8 + 2, 1) + "-" + BitConverter.ToString(arryBuf,
                                        offset + 8 + 3, 1) + " " + BitConverter.ToString(arryBuf, offset + 8 + 4, 1) + ":"
                                        + BitConverter.ToString(arryBuf, offset + 8 + 5, 1);                        //上次报税时间[专普票]
                    // BitConverter.ToString renders each date byte as two hex digits, so the
                    // digits are used as written. For example, bytes 0x12 0x34 0x05 0x06 give
                    // NextRepDate 1234-05-06. LastRepDate reads two more bytes, written as hours
                    // and minutes after a space.
                    oneInvInfo.NextRepDate = BitConverter.ToString(arryBuf, offset + 14, 1) + BitConverter.ToString(arryBuf, offset + 14 + 1, 1) + "-"
                                        + BitConverter.ToString(arryBuf, offset + 14 + 2, 1) + "-" + BitConverter.ToString(arryBuf,
                                        offset + 14 + 3, 1);                  //下次报税日期[专普票]
                    oneInvInfo.LockedDate = BitConverter.ToString(arryBuf, offset + 18, 1) + BitConverter.ToString(arryBuf, offset + 18 + 1, 1) + "-"
                                        + BitConverter.ToString(arryBuf, offset + 18 + 2, 1) + "-" + BitConverter.ToString(arryBuf,
                                        offset + 18 + 3, 1); //下次锁死时间[专普票]
                    oneInvInfo.JSPRepInfo = arryBuf[offset + 22];       //金税盘抄报信息[专普票]
                    oneInvInfo.JSPRepDone = arryBuf[offset + 23];   //金税盘是否完成本次抄报税[专普票]
                    oneInvInfo.JSPBuyInv = arryBuf[offset + 24];     //金税盘是否已购票[专普票]
                    oneInvInfo.JSPRetInv = arryBuf[offset + 25];    //金税盘是否已经初始化为回收状态[专普票]
                    _stateInfo.InvTypeInfo.Add(oneInvInfo);
                }

            }
            // Byte 247 sits just past the last record.
            _stateInfo.ICCapacity = dataBuf[247];      //发票容量
            //开票机号
            ushort hVal = Convert.ToUInt16(dataBuf[1000] * 0x100);
            Log.Debug("1000bit value is:" + BitConverter.ToString(dataBuf, 1000, 1));
            Log.Debug("hVal value is:" + hVal);
            // The machine number combines the low byte read earlier with byte 1000 as the high
            // byte. The low byte comes from byte 4, or from byte 21 in the 0xfe case. A low byte
            // of 5 and a high byte of 1 give 261.
            _stateInfo.MachineNumber = Convert.ToUInt16(_stateInfo.MachineNumber + hVal);
            // A main machine is stored as machine 0 in _machine, whatever number the card reports.
            // Other machines keep the combined number.
            if (_stateInfo.IsMainMachine != 0)
            {
                _machine = 0;
            }
            else
            {
                _machine = _stateInfo.MachineNumber;
            }
            Log.Debug(string.Format("状态查询：是否主机{0}，开票机号{1}，开票机数量{2}", _stateInfo.IsMainMachine, _machine, _stateInfo.MachineNumber));
            //票种列表
            InvTypeInfo hy = _stateInfo[InvoiceType.transportation];//获取货物运输
            // The records for the transportation and vehicle sales types are looked up through the
            // TaxStateInfo indexer only to log their dates.
            Log.Debug("货运刷新状态：上个抄税日" + hy.LastRepDate + ",下个抄税日" + hy.NextRepDate + "，锁死日" + hy.LockedDate);
            InvTypeInfo jdc=_stateInfo[InvoiceType.vehiclesales]; 
           Log.Debug("机动车刷新状态：上个抄税日" + jdc.LastRepDate + ",下个抄税日" + jdc.NextRepDate + "，锁死日" + jdc.LockedDate);
            return _stateInfo;
        }

        #endregion


        /// <summary>
        /// 取指定月的月税款汇总
        /// </summary>
        /// <param name="Month"></param>
        /// <param name="Year"></param>
        /// <returns></returns>
        private List<TaxRepCommInfo> AcqTaxStaticInfo(int Month, int Year)
        {
            List<TaxRepCommInfo> resResult = new List<TaxRepCommInfo>();

            // A Month or Year of 0 is replaced by the month or year of the cached card clock, so
            // GetCardClock must have set _ftaxClock for these defaults to mean anything.
            int iTmp = 0;
            iTmp = _ftaxClock.Month;
            Month = Month == 0 ? iTmp : Month;
            iTmp = _ftaxClock.Year;
            Year = Year == 0 ? iTmp : Year;

            List<string> list = new List<string>();
            // The period travels as the decimal string Year * 100 + Month. Month 3 gives a string
            // ending in 03, and month 12 one ending in 12.
            string strYYYYMM = (Year * 100 + Month).ToString();
            list.Add(strYYYYMM);

            byte[] dataBuf = GetParaBuffer(BatchCmd.AcqMonthTax, 0, list);

            _retCode = CallTax(dataBuf, _OutPara);

            // The reply holds eight 177-byte records. Each has one type byte, then four groups of
            // a 4-byte count, a 20-character amount and a 20-character tax amount, which gives 1 +
            // 4 × 44 = 177 bytes. Record 2, for example, starts at byte 354.
            if (RetCode == 0)
            {
                for (int inv = 0; inv < 8; inv++)
                {
                    TaxRepCommInfo xm = new TaxRepCommInfo();
                    ushort invType = Convert.ToUInt16(_OutPara[inv * 177]);
                    // Only types 0, 2, 11, 12 and 51 are kept. Any other type byte skips the whole
                    // record.
                    switch (invType)
                    {
                        case 0:
                        case 2:
                        case 11:
                        case 12:
                        case 51:
                            break;
                        default:
                            continue;
                    }
                    xm.InvType = invType;//100_0
                    xm.InvWasteCount = BitConverter.ToUInt32(_OutPara, inv * 177 + 1);//100_1
                    xm.InvWasteAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, inv * 177 + 1 + 4, 20));//100_2
                    xm.InvWasteTaxAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, inv * 177 + 1 + 24, 20));//100_3
                    xm.InvCount = BitConverter.ToUInt32(_OutPara, inv * 177 + 1 + 44);//100_4
                    xm.InvAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, inv * 177 + 1 + 48, 20));//100_5
                    xm.InvTaxAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, inv * 177 + 1 + 68, 20));//100_6
                    // The Nav fields repeat the same count, amount and tax layout, starting 88
                    // bytes into the record body.
                    xm.NavInvWasteCount = BitConverter.ToUInt32(_OutPara, inv * 177 + 1 + 88);//100_7
                    xm.NavInvWasteAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, inv * 177 + 1 + 92, 20));//100_8
                    xm.NavInvWasteTaxAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, inv * 177 + 1 + 112, 20));//100_9
                    xm.NavInvCount = BitConverter.ToUInt32(_OutPara, inv * 177 + 1 + 132);//100_10
                    xm.NavInvAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, inv * 177 + 1 + 136, 20));//100_11
                    xm.NavInvTaxAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(_OutPara, inv * 177 + 1 + 156, 20));//100_12
                    resResult.Add(xm);

                }
            }

            return resResult;
        }
        public string AcqMonthTax(int Year, int Month)
        {
            string sResult = "";
            double dAmount = 0;
            double dTaxAmount = 0;
            try
            {
                // The arguments are given month first because AcqTaxStaticInfo takes Month before
                // Year. An empty result, a failed query or an exception all leave an empty string.
                List<TaxRepCommInfo> taxInfo = AcqTaxStaticInfo(Month, Year);

                if (taxInfo.Count > 0)
                {
                    foreach (TaxRepCommInfo tr in taxInfo)
                    {//INV_TYPE_COMMON =0;
                        // Only the first type-0 record counts, and its Nav totals are subtracted.
                        // InvAmount 1000 with NavInvAmount 200, and tax 130 with Nav tax 26, give
                        // "800,104".
                        if (tr.InvType == 0)
                        {
                            dAmount = tr.InvAmount - tr.NavInvAmount;
                            dTaxAmount = tr.InvTaxAmount - tr.NavInvTaxAmount;

                            break;
                        }
                    }
                    // If records exist but none has type 0, the result is "0,0" rather than an
                    // empty string.
                    sResult = string.Format("{0},{1}", dAmount, dTaxAmount);
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Month ={0}, Year ={1};{2}", Month, Year, ex));
            }
            return sResult;
        }


        /// <summary>
        /// 读取指定月份的的发票使用情况
        /// </summary>
        /// <param name="Month">传0表示月份与当前月份相同,无论当前月份是几月</param>
        /// <param name="Year">传0表示年份与当前月份相同,无论当前月份是几月</param>
        /// <returns></returns>
        private int AcqTaxHistStatInfo(int Month, int Year)
        {
            int iTmp = 0;
            iTmp = _ftaxClock.Month;
            Log.Debug("_ftaxClock.Month：" + iTmp);
            int iTmp1 = _ftaxClock.Year;
            Log.Debug("_ftaxClock.Year：" + iTmp1);
            Log.Debug("input Month：" + Month);
            Log.Debug("input Year：" + Year);
            // Month 0 and Year 0 default to the cached card clock, as in AcqTaxStaticInfo.
            Month = Month == 0 ? iTmp : Month;
            Year = Year == 0 ? iTmp1 : Year;
            Log.Debug("result Month：" + Month);
            Log.Debug("result Year：" + Year);
            List<string> list = new List<string>();
            string strYYYYMM = (Year * 100 + Month).ToString();
            list.Add(strYYYYMM);
            // The reply stays in _OutPara and only the status code is returned, so
            // GetMonthStatPeriod sees just 0, 83 or another code.
            byte[] dataBuf = GetParaBuffer(BatchCmd.AcqHistoryInvState, 0, list);
            Log.Debug("功能号8调用，参数：" + strYYYYMM);
            // The request buffer must hold at least 50 bytes, or BitConverter.ToString throws
            // here.
            Log.Debug("功能号8调用，参数BUF：" + BitConverter.ToString(dataBuf, 0, 50));
            return CallTax(dataBuf, _OutPara);
        }

        /// <summary>
        /// 读取发票卷情况
        /// </summary>
    
        public string GetPeriodCount(int invType, out List<int> result,int clientNum=0)
        {
            try
            {
                Log.Error("[GetPeriodCount]：" + invType);
                // The period counts come from the login data, not from the device. Each invoice
                // type maps to one key, whose value is base64 text of a SOAP-serialised List<int>.
                // Without login data the out list is empty and the status string is TCD_1_1. A
                // successful lookup returns TCD_0_1.
                if (_LoginInfo != null && _LoginInfo.Count > 0)
                {
                    Log.Debug("获取发票期数：" + _LoginInfo.Count);
                    InvoiceType vType = (InvoiceType)invType;
                    switch (vType)
                    {
                        case InvoiceType.special:
                            {
                                byte[] by = TaxCardTool.FromBase64String(_LoginInfo["ZpPeriodCount"]);
                                result = (List<int>)TaxCardTool.Deserialize(by, TransportType.Soap);
                                break;
                            }
                        case InvoiceType.common:
                            {
                                byte[] by = TaxCardTool.FromBase64String(_LoginInfo["PtPeriodCount"]);
                                result = (List<int>)TaxCardTool.Deserialize(by, TransportType.Soap);
                                break;
                            }
                        case InvoiceType.transportation:
                            {
                                byte[] by = TaxCardTool.FromBase64String(_LoginInfo["HyPeriodCount"]);
                                result = (List<int>)TaxCardTool.Deserialize(by, TransportType.Soap);
                                break;
                            }
                        case InvoiceType.vehiclesales:
                            {
                                byte[] by = TaxCardTool.FromBase64String(_LoginInfo["JdcPeriodCount"]);
                                result = (List<int>)TaxCardTool.Deserialize(by, TransportType.Soap);
                                break;
                            }
                        case InvoiceType.Electronic:
                            {
                                byte[] by = TaxCardTool.FromBase64String(_LoginInfo["DzPeriodCount"]);
                                result = (List<int>)TaxCardTool.Deserialize(by, TransportType.Soap);
                                break;
                            }
                        case InvoiceType.volticket:
                            {
                                byte[] by = TaxCardTool.FromBase64String(_LoginInfo["JSPeriodCount"]);
                                result = (List<int>)TaxCardTool.Deserialize(by, TransportType.Soap);
                                break;
                            }
                        case InvoiceType.ElSpecial:
                            {
                                byte[] by = TaxCardTool.FromBase64String(_LoginInfo["DzzyPeriodCount"]);
                                result = (List<int>)TaxCardTool.Deserialize(by, TransportType.Soap);
                                break;
                            }
                        case InvoiceType.secondhandcar:
                            {
                                byte[] by = TaxCardTool.FromBase64String(_LoginInfo["EscPeriodCount"]);
                                result = (List<int>)TaxCardTool.Deserialize(by, TransportType.Soap);
                                break;
                            }
                        default:
                            {
                                // An unknown type gives an empty list but still reaches the same
                                // TCD_0_1 return as a successful lookup.
                                result = new List<int>();
                                Log.Error("发票种类错误，种类为：" + vType);
                                break;
                            }

                    }
                    return "TCD_" + 0 + "_" + 1;
                }
                else
                {
                    result = new List<int>();
                    return "TCD_" + 1 + "_" + 1;
                }
            }
            catch (Exception ex)
            {
                // Any failure in looking up, decoding or casting is logged and reported as TCD_1_1
                // with an empty list, so the out parameter is always assigned.
                Log.Error(ex.ToString());
                result = new List<int>();
                return "TCD_" + 1 + "_" + 1;
            }
        }

        /// <summary>
        /// 读取发票卷情况
        /// </summary>
        public List<int> GetPeriodCount(int invType)
        {
            List<int> result = new List<int>();
            // The status string is dropped, so a failed lookup and an empty period list look the
            // same to callers of this overload.
            GetPeriodCount(invType, out result);
                return result;
            
        }

        /// <summary>
        /// Builds one row per invoice volume for the given month and fills it from stock and the
        /// month's issued invoices. It then inserts a subtotal row after each run of rows that
        /// share invoice type and type code, and appends the last subtotal at the end.
        /// </summary>
        public List<InvVolume> GetInvStockMonthStat(int Year, int Month)
        {
            // A month before the last report month, taken from LastRepDateYear and
            // LastRepDateMonth, throws ArgumentException. The report month itself is allowed.
            if (Year < this.LastRepDateYear || (Year == this.LastRepDateYear && Month < this.LastRepDateMonth))
                throw new ArgumentException("月份不能到上次抄税月之前");

            SortedDictionary<string, InvVolume> dict = new SortedDictionary<string, InvVolume>();

            List<InvVolumeApp> vols = CommonTool.GetVolumns();
            // When GetVolumns returns no volumes, the current stock from GetInvStock is appended
            // to that list and used instead.
            if (vols.Count == 0)
            {
                GetInvStock();
                for (int K = this._invStock.Count, i = 0; i < K; i++)
                {
                    vols.Add(_invStock[i]);
                }
            }



            DateTime yearMouthDay = new DateTime(Year, Month, 1);

            for (int i = 0; i < vols.Count; i++)
            {
                InvVolumeApp vol = vols[i];

                InvVolume invoiceVol = new InvVolume();
                invoiceVol.InvType = (InvoiceType)vols[i].InvType;
                invoiceVol.TypeCode = vol.TypeCode;

                // The volume's start number is HeadCode - BuyNumber + Number, and EndCode is one
                // past the last number. HeadCode 1050, BuyNumber 100 and Number 50 give a start of
                // 1000 and an EndCode of 1100, the exclusive bound used when matching invoices.
                uint endCode = invoiceVol.HeadCode = vol.HeadCode - Convert.ToUInt32(vol.BuyNumber) + Convert.ToUInt32(vol.Number);
                invoiceVol.EndCode = vol.HeadCode + Convert.ToUInt32(vol.Number);


                int year = vols[i].BuyDate.Year;
                // The buy month is shifted by twelve for each year between the buy year and the
                // queried year. A volume bought in month 11 of the previous year gets -1 and so
                // counts as before any queried month.
                int month = vols[i].BuyDate.Month - (Year - year) * 12;
                //购票月与查看月相同，则显示当月发票购入信息
                if (month <= Month)
                {
                    // Only a volume bought in the queried month itself records a purchase here.
                    if (month >= Month && month == Month)
                    {
                        invoiceVol.PrdThisBuyNum = vol.BuyNumber;
                        invoiceVol.PrdThisBuyNO = vol.HeadCode.ToString("00000000");
                    }
                    // The key joins type, type code and the start number padded to eight digits.
                    // Volumes of one type and code therefore sort by start number, and a later
                    // volume with the same key is ignored.
                    string invKey = vols[i].InvType + "#" + invoiceVol.TypeCode + "@" + endCode.ToString().PadLeft(8, '0');
                    //投开始发票号作为key，只显示上个月月底之前的库存之末
                    if (!dict.ContainsKey(invKey))
                    {
                        dict.Add(invKey, invoiceVol);
                    }
                }

            }

            // The second pass revisits every volume with the same key. Existing rows get end
            // stock, purchase and early stock values. Volumes bought after the queried month,
            // skipped above, are added here as new rows.
            for (int i = 0; i < vols.Count; i++)
            {
                InvVolumeApp vol = vols[i];
                uint endCode = vol.HeadCode - Convert.ToUInt32(vol.BuyNumber) + Convert.ToUInt32(vol.Number);

                string invKey = vol.InvType + "#" + vol.TypeCode + "@" + endCode.ToString().PadLeft(8, '0');
                //有可能此条库存信息的购票日小于想查看的月份
                if (dict.ContainsKey(invKey))
                {
                    InvVolume invoiceVol = dict[invKey];
                    invoiceVol.PrdEndStockNO = vol.HeadCode.ToString().PadLeft(8, '0');
                    invoiceVol.PrdEndStockNum = vol.Number;
                    // BuyNumber - Number is how many numbers were used, so HeadCode minus that is
                    // the start number: 1050 - (100 - 50) gives 00001000.
                    invoiceVol.PrdEarlyStockNO = (vol.HeadCode - (vol.BuyNumber - invoiceVol.PrdEndStockNum)).ToString().PadLeft(8, '0');
                    //购票数量在本月
                    invoiceVol.PrdThisBuyNum = vol.BuyNumber;
                    invoiceVol.PrdThisBuyNO = invoiceVol.PrdEarlyStockNO;

                    // PrdThisBuyNum was just set to BuyNumber for every volume, whatever its buy
                    // month. Any volume with a non-zero BuyNumber therefore loses its early stock
                    // number here.
                    if (invoiceVol.PrdThisBuyNum > 0)
                    {
                        invoiceVol.PrdEarlyStockNO = "";//本月购票，本月期初没有该卷
                    }
                }
                else
                {
                    InvVolume invoiceVol = new InvVolume();
                    invoiceVol.InvType = (InvoiceType)vol.InvType;
                    invoiceVol.TypeCode = vol.TypeCode;

                    invoiceVol.HeadCode = vol.HeadCode - Convert.ToUInt32(vol.BuyNumber) + Convert.ToUInt32(vol.Number);
                    invoiceVol.EndCode = vol.HeadCode + Convert.ToUInt32(vol.Number);


                    invoiceVol.PrdEndStockNO = vol.HeadCode.ToString().PadLeft(8, '0');
                    invoiceVol.PrdEndStockNum = vol.Number;
                    invoiceVol.PrdEarlyStockNO = (vol.HeadCode - (vol.BuyNumber - invoiceVol.PrdEndStockNum)).ToString().PadLeft(8, '0');
                    invoiceVol.PrdThisBuyNum = vol.BuyNumber;
                    invoiceVol.PrdThisBuyNO = invoiceVol.PrdEarlyStockNO;
                    if (invoiceVol.PrdThisBuyNum > 0)
                    {
                        invoiceVol.PrdEarlyStockNO = "";
                    }

                    dict.Add(invKey, invoiceVol);
                }
            }




            List<InvVolume> result = new List<InvVolume>();

            // The sorted dictionary yields rows in key order, which keeps rows of the same type
            // and type code together for the subtotal pass.
            foreach (KeyValuePair<string, InvVolume> pair in dict)
            {
                InvVolume iv = pair.Value;
                result.Add(iv);
            }

            // Each invoice of the month is read by index. It counts against the first row whose
            // type, type code and number range [HeadCode, EndCode) match, and invoices outside
            // every range are not counted.
            long invCount = GetInvCount(Year, Month);
            for (int i = 0; i < invCount; i++)
            {
                InvDetail inv = GetInvoice(i);
                for (int j = 0; j < result.Count; j++)
                {
                    if (inv.InvType == (ushort)result[j].InvType
                        && inv.TypeCode == result[j].TypeCode
                        && inv.InvNo >= result[j].HeadCode
                        && inv.InvNo < result[j].EndCode
                        )
                    {
                        InvVolume iv = result[j];
                        // Cancelled invoices count as waste and also as issued. Their numbers are
                        // appended with a trailing space.
                        if (inv.CancelFlag)
                        {
                            iv.WasteNum++;
                            iv.WasteNO = iv.WasteNO + inv.InvNo.ToString().PadLeft(8, '0') + " ";

                        }

                        // The first matching invoice sets PrdThisIssueNO, so the value depends on
                        // the order in which GetInvoice returns invoices. For a row with no
                        // purchase, it also becomes the early stock number.
                        if (iv.PrdThisIssueNO.Length == 0)
                        {
                            iv.PrdThisIssueNO = inv.InvNo.ToString().PadLeft(8, '0');
                            if (iv.PrdThisBuyNum == 0)
                            {
                                iv.PrdEarlyStockNO = iv.PrdThisIssueNO;
                            }
                        }

                        iv.PrdThisIssueNum++;

                        // For rows without a purchase, every issued invoice adds one to the early
                        // stock count.
                        if (iv.PrdThisBuyNum == 0)
                        {
                            iv.PrdEarlyStockNum++;
                        }
                        break;
                    }

                }
            }

            InvVolume total = new InvVolume();

            // cValue holds the group key of the previous row, and the empty string starts the
            // first group.
            string cValue = "";
            for (int i = 0; i < result.Count; i++)
            {
                string cv = (int)result[i].InvType + result[i].TypeCode;
                // Example: rows A1, A2, B1 become A1, A2, subtotal A, B1, subtotal B. At B1 the
                // running total is copied into a new row inserted at B1's index. B1 shifts one
                // place and is summed on the next iteration, because cValue now equals its key.
                if (cValue == cv || cValue.Length == 0)
                {
                    total.InvType = result[i].InvType;
                    total.TypeCode = "小计";
                    total.PrdEarlyStockNum += result[i].PrdEarlyStockNum;
                    total.PrdThisBuyNum += result[i].PrdThisBuyNum;
                    total.PrdThisIssueNum += result[i].PrdThisIssueNum;
                    total.WasteNum += result[i].WasteNum;
                    total.MistakeNum += result[i].MistakeNum;
                    total.PrdEndStockNum += result[i].PrdEndStockNum;
                }
                else
                {
                    InvVolume iv1 = new InvVolume();
                    iv1.InvType = total.InvType;
                    iv1.TypeCode = total.TypeCode;
                    iv1.PrdEarlyStockNum = total.PrdEarlyStockNum;
                    iv1.PrdThisBuyNum = total.PrdThisBuyNum;
                    iv1.PrdThisIssueNum = total.PrdThisIssueNum;
                    iv1.WasteNum = total.WasteNum;
                    iv1.MistakeNum = total.MistakeNum;
                    iv1.PrdEndStockNum = total.PrdEndStockNum;
                    // Only the counters are reset. InvType and TypeCode are set again when the
                    // next row is summed.
                    total.PrdEarlyStockNum = 0;
                    total.PrdThisBuyNum = 0;
                    total.PrdThisIssueNum = 0;
                    total.WasteNum = 0;
                    total.MistakeNum = 0;
                    total.PrdEndStockNum = 0;
                    result.Insert(i, iv1);
                }

                cValue = cv;
            }
            // The running total left after the loop becomes the subtotal of the last group. With
            // no rows, it is an InvVolume this loop never filled.
            result.Add(total);


            return result;
        }

        private List<InvVolume> GetInvStockMonthStatY(int Year, int Month)
        {
            if (Year < this.LastRepDateYear || (Year == this.LastRepDateYear && Month < this.LastRepDateMonth))
                throw new ArgumentException("月份不能到上次抄税月之前");

            // GetMonthStatPeriod queries every month of the year on the device. GetInvStock
            // refreshes _invStock, which the second pass reads.
            List<int> periods = this.GetMonthStatPeriod(Year);
            this.GetInvStock();

            SortedDictionary<string, InvVolume> dict = new SortedDictionary<string, InvVolume>();

            List<InvVolumeApp> vols = CommonTool.GetVolumns();

            for (int i = 0; i < vols.Count; i++)
            {
                InvVolumeApp vol = vols[i];

                InvVolume invoiceVol = new InvVolume();
                invoiceVol.InvType = (InvoiceType)vols[i].InvType;
                invoiceVol.TypeCode = vol.TypeCode;
                invoiceVol.HeadCode = vol.HeadCode;
                // This first pass takes HeadCode as the start and HeadCode + BuyNumber as the
                // exclusive end. HeadCode 1000 and BuyNumber 100 cover 1000 to 1099.
                invoiceVol.EndCode = vol.HeadCode + Convert.ToUInt32(vol.BuyNumber);
                //购票月与查看月相同，则显示当月发票购入信息
                if (vols[i].BuyDate.Month <= Month)
                {
                    if (vols[i].BuyDate.Month >= Month && vols[i].BuyDate.Month == Month)
                    {
                        invoiceVol.PrdThisBuyNum = vol.BuyNumber;
                        invoiceVol.PrdThisBuyNO = vol.HeadCode.ToString("00000000");
                    }

                    // The start number is not padded, so keys compare as text. A start of 999
                    // sorts after 1000 within the same type and code.
                    string invKey = vols[i].InvType + invoiceVol.TypeCode + "|" + invoiceVol.HeadCode;
                    //投开始发票号作为key，只显示上个月月底之前的库存之末
                    if (!dict.ContainsKey(invKey))
                    {
                        dict.Add(invKey, invoiceVol);
                    }
                }

            }

            for (int i = 0; i < _invStock.Count; i++)
            {
                InvVolumeApp vol = _invStock[i];
                // Stock volumes bought after the queried month, judged by month only, are left out
                // of the report.
                if (vol.BuyDate.Month <= Month)
                {
                    // The start is recomputed from the current stock so that it matches the
                    // first-pass key: HeadCode 1050, BuyNumber 100 and Number 50 give 1000.
                    uint endCode = vol.HeadCode - Convert.ToUInt32(vol.BuyNumber) + Convert.ToUInt32(vol.Number);

                    string invKey = vol.InvType + vol.TypeCode + "|" + endCode;

                    if (dict.ContainsKey(invKey))
                    {
                        InvVolume invoiceVol = dict[invKey];
                        invoiceVol.PrdEndStockNO = vol.HeadCode.ToString().PadLeft(8, '0');
                        invoiceVol.PrdEndStockNum = vol.Number;
                        invoiceVol.PrdEarlyStockNO = (vol.HeadCode - (vol.BuyNumber - invoiceVol.PrdEndStockNum)).ToString().PadLeft(8, '0');
                        //购票数量在本月
                        invoiceVol.PrdThisBuyNum = vol.BuyNumber;
                        invoiceVol.PrdThisBuyNO = invoiceVol.PrdEarlyStockNO;
                        if (invoiceVol.PrdThisBuyNum > 0)
                        {
                            invoiceVol.PrdEarlyStockNO = "";//本月购票，本月期初没有该卷
                        }
                    }
                    else
                    {
                        InvVolume invoiceVol = new InvVolume();
                        invoiceVol.InvType = (InvoiceType)vol.InvType;
                        invoiceVol.TypeCode = vol.TypeCode;

                        invoiceVol.HeadCode = vol.HeadCode - Convert.ToUInt32(vol.BuyNumber) + Convert.ToUInt32(vol.Number);
                        // New rows from stock use HeadCode + BuyNumber as EndCode, while
                        // GetInvStockMonthStat uses HeadCode + Number.
                        invoiceVol.EndCode = vol.HeadCode + Convert.ToUInt32(vol.BuyNumber);


                        invoiceVol.PrdEndStockNO = vol.HeadCode.ToString().PadLeft(8, '0');
                        invoiceVol.PrdEndStockNum = vol.Number;
                        invoiceVol.PrdEarlyStockNO = (vol.HeadCode - (vol.BuyNumber - invoiceVol.PrdEndStockNum)).ToString().PadLeft(8, '0');
                        invoiceVol.PrdThisBuyNum = vol.BuyNumber;
                        invoiceVol.PrdThisBuyNO = invoiceVol.PrdEarlyStockNO;
                        if (invoiceVol.PrdThisBuyNum > 0)
                        {
                            invoiceVol.PrdEarlyStockNO = "";
                        }
                        dict.Add(invKey, invoiceVol);
                    }
                }

            }




            List<InvVolume> result = new List<InvVolume>();

            foreach (KeyValuePair<string, InvVolume> pair in dict)
            {
                InvVolume iv = pair.Value;
                result.Add(iv);
            }

            // Issued invoices of the month are matched against the rows in key order by type, type
            // code and number range, as in GetInvStockMonthStat.
            long invCount = GetInvCount(Year, Month);
            for (int i = 0; i < invCount; i++)
            {
                InvDetail inv = GetInvoice(i);
                for (int j = 0; j < result.Count; j++)
                {
                    if (inv.InvType == (ushort)result[j].InvType
                        && inv.TypeCode == result[j].TypeCode
                        && inv.InvNo >= result[j].HeadCode
                        && inv.InvNo < result[j].EndCode
                        )
                    {
                        InvVolume iv = result[j];
                        if (inv.CancelFlag)
                        {
                            iv.WasteNum++;
                            iv.WasteNO = iv.WasteNO + inv.InvNo.ToString().PadLeft(8, '0') + " ";

                        }

                        if (iv.PrdThisIssueNO.Length == 0)
                        {
                            iv.PrdThisIssueNO = inv.InvNo.ToString().PadLeft(8, '0');
                            if (iv.PrdThisBuyNum == 0)
                            {
                                iv.PrdEarlyStockNO = iv.PrdThisIssueNO;
                            }
                        }

                        iv.PrdThisIssueNum++;

                        if (iv.PrdThisBuyNum == 0)
                        {
                            iv.PrdEarlyStockNum++;
                        }
                        // The loop stops at the first matching row, so overlapping ranges credit
                        // only the earlier row in key order.
                        break;
                    }

                }
            }

            // Subtotal rows are inserted after each run of equal type and type code, and the final
            // total is appended, in the same way as in GetInvStockMonthStat.
            InvVolume total = new InvVolume();

            string cValue = "";
            for (int i = 0; i < result.Count; i++)
            {
                string cv = (int)result[i].InvType + result[i].TypeCode;
                if (cValue == cv || cValue.Length == 0)
                {
                    total.InvType = result[i].InvType;
                    total.TypeCode = "小计";
                    total.PrdEarlyStockNum += result[i].PrdEarlyStockNum;
                    total.PrdThisBuyNum += result[i].PrdThisBuyNum;
                    total.PrdThisIssueNum += result[i].PrdThisIssueNum;
                    total.WasteNum += result[i].WasteNum;
                    total.MistakeNum += result[i].MistakeNum;
                    total.PrdEndStockNum += result[i].PrdEndStockNum;
                }
                else
                {
                    InvVolume iv1 = new InvVolume();
                    iv1.InvType = total.InvType;
                    iv1.TypeCode = total.TypeCode;
                    iv1.PrdEarlyStockNum = total.PrdEarlyStockNum;
                    iv1.PrdThisBuyNum = total.PrdThisBuyNum;
                    iv1.PrdThisIssueNum = total.PrdThisIssueNum;
                    iv1.WasteNum = total.WasteNum;
                    iv1.MistakeNum = total.MistakeNum;
                    iv1.PrdEndStockNum = total.PrdEndStockNum;
                    total.PrdEarlyStockNum = 0;
                    total.PrdThisBuyNum = 0;
                    total.PrdThisIssueNum = 0;
                    total.WasteNum = 0;
                    total.MistakeNum = 0;
                    total.PrdEndStockNum = 0;
                    result.Insert(i, iv1);
                }

                cValue = cv;
            }
            result.Add(total);


            return result;
        }


    }
}
