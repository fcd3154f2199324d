/*
 * Holds the session state of a tax device that is reached through a certificate key and a remote
 * invoicing server, and opens that session. CreateInstance hands out one shared object. Callers
 * set ServerURL, whose setter normalizes scheme and port into the static TaxCardTool.SERVERURL,
 * and then call TaxCardOpen. Opening connects the key and reads the tax code, machine number and
 * terminal number from the key client. It then appends a service path to the URL, sends a C001
 * dictionary through ParseCommand to ClientBus, and fills fields, _stateInfo and the static
 * _extandParams from the reply. Results travel through _retCode and _ErrorCode rather than
 * exceptions, and device calls such as PassWordCheck and CheckIsSelf rely on buffers and values
 * set by a successful open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Alritec.FTaxBase.Synchro;
using System.Data;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Windows.Forms.VisualStyles;
using System.Threading;

namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        #region 初始化

        /// <summary>
        /// Path suffix added during opening when the port is 80 or matches the console port, or
        /// when the path already ends in a tax-code_machine segment.
        /// </summary>
        private const string NEWJAVAURL = "inv-api/ClientServiceNew";
        /// <summary>
        /// Suffix added instead when the port is neither 80 nor the console port, giving
        /// host:port/KpClient.do.
        /// </summary>
        private const string NEWKPSERVERURL = "/KpClient.do";
        /// <summary>
        /// Replaced by CommonTool.GetInvSignServer once opening succeeds; until then it keeps this
        /// starting value.
        /// </summary>
        private string _signDevFlag = "CARD";//签名服务器标识
        #endregion

        #region 构造函数
        /// <summary>
        /// Holds the reply's Code text after a C001 call, or GetErrorCode's text for codes set
        /// locally such as 90044; exposed through ErrCode.
        /// </summary>
        private string _ErrorCode = "";
		/// <summary>
		/// Prefix of cardType that selects the printer-style path. With it, the type string is
		/// split on '#' for the key connection, the client flag is built from tax code and numbers
		/// instead of the MAC address, and certificate dates are checked against the card clock.
		/// </summary>
		private const string _CARDTYPE = "PRINTER";
        /// <summary>
        /// Starting machine number; TaxCardOpen overwrites it with the key client's Fwqh and copies
        /// it into _machine.
        /// </summary>
        private int kpjh = 10000;
		private string dqbh = "";
		private string _MacAddress = "";
        private string _oldTaxCode = "";

        private long _AllInvTime;
        private int _AllInvNum;
        /// <summary>
        /// Reply dictionary from C001; GetTaxDriverVersion reads it later, so it is usable only
        /// after a TaxCardOpen that received a reply.
        /// </summary>
        private Dictionary<string, string> _LoginInfo;
        private Dictionary<string, string> InvDetailDic;
        private List<string> _cpyAuthList;

        public TaxRateAuth HisRateAuth
        {
            get { return _taxRateAuth; }
        }

        public List<string> CPYAuthList
        {
            get
            {
                return _cpyAuthList;
            }
            set
            {
                _cpyAuthList = value;
            }
        }
        /// <summary>
        /// Fixed at 51 whatever the card state.
        /// </summary>
        public int InvEleKindCode
        {
            get { return 51; }
        }

        /// <summary>
        /// Backed by the static TaxCardTool.SERVERURL rather than a field, so every reader of that
        /// static sees the same value.
        /// </summary>
        public string ServerURL
        {
            get
            {
                return TaxCardTool.SERVERURL;
            }
            set
            {
                // Values shorter than ten characters are logged and ignored, leaving the previous
                // URL in place.
                if (value == null || value.Length < 10)
                {
                    Log.Error("[C001] url is error:" + value);
                    return;
                }
                bool isHttps = value.StartsWith("https://");
                bool isHttp = value.StartsWith("http://");

                if (isHttps)
                    value = value.Replace("https://", "");

                if (isHttp)
                    value = value.Replace("http://", "");

                // Only one trailing slash is removed.
                if (value[value.Length - 1] == '/')
                    value = value.Substring(0, value.Length - 1);

                if (!value.StartsWith("["))
                {
                    string[] splitUrl = value.Split(':');
                    if (TaxCardTool.IsIpv4Address(splitUrl[0]) && splitUrl.Length == 1)
                    {
                        value += ":80";
                    }
                }
                else
                {
                    // For a bracketed IPv6 host the port is detected by the ']:' sequence; without
                    // it :80 is added.
                    if (value.IndexOf("]:") < 0)
                    {
                        value += ":80";
                    }
                }

                // 是否安全套接层加密方式
                if (isHttps)
                    value = "https://" + value;
                else
                    value = "http://" + value;

                // While a session is open, any URL not contained in the current one closes the
                // card. During TaxCardOpen the flag is still false when the service path is
                // appended, so that rewrite closes nothing.
                if (_isCardOpen)
                {
                    if (TaxCardTool.SERVERURL.IndexOf(value) < 0)
                    {
                        TaxCardClose();
                    }
                }
                TaxCardTool.SERVERURL = value;
            }
        }

        /// <summary>
        /// Terminal number as text; set from the key client's Zdh at open and copied into _reserve.
        /// </summary>
        private string _taxZDH = "1";
        private string _taxStatus = "";
        private string _fxDZZP = String.Empty;
        private string _cachZyfpDZLimit = string.Empty;
        private string _fxyjjb = "";
        public string Fxyjjb
        {
            get { return _fxyjjb; }
        }

        #region 下载清单时对参数部分的转移

        private string cardType = "CARD";
		private string hdlx = "0";
        /// <summary>
        /// Separate authorization objects for the two electronic invoice kinds, created with the
        /// instance and exposed read-only.
        /// </summary>
        private PubSvrPlatformAuth _pspAuth_dzfp = new PubSvrPlatformAuth();
        public PubSvrPlatformAuth PubSvrPlatformAuth_DZFP
        {
            get { return _pspAuth_dzfp; }
        }

        private PubSvrPlatformAuth _pspAuth_dzzp = new PubSvrPlatformAuth();
        public PubSvrPlatformAuth PubSvrPlatformAuth_DZZP
        {
            get { return _pspAuth_dzzp; }
        }

        /// <summary>
        /// Filled from the CertPwd reply entry and exposed by CertPassWord.
        /// </summary>
        private string _certPassword = String.Empty;
        /// <summary>
        /// Both certificate dates start at construction time and are replaced by the key client's
        /// ClientQSRQ and ClientQSRZ during open; the open fails when the chosen clock lies outside
        /// them.
        /// </summary>
        private DateTime _clientcertStartDate = System.DateTime.Now;
        public DateTime ClientCertStartDate
        {
            get { return _clientcertStartDate; }
        }
        private DateTime _clientcertEndDate = System.DateTime.Now;
        public DateTime ClientCertEndDate
        {
            get { return _clientcertEndDate; }
        }

        /// <summary>
        /// Always false in this class.
        /// </summary>
        public bool CertEqualOldTaxCode
        {
            get
            {
                return false;
            }
        }

        public string OldTaxCode
        {
            get
            {
                return _oldTaxCode;
            }
            set
            {
                _oldTaxCode = value;
            }
        }
        private string _isDZFPFlag = String.Empty;
        public string DZFPFlag
        {
            get
            {
                return _isDZFPFlag;
            }

            set
            {
                _isDZFPFlag = value;
            }
        }

        /// <summary>
        /// Set to true on every accepted C001 reply and never reset here.
        /// </summary>
        private bool _isLargeStorage = false;
        public bool IsLargeStorage
        {
            get
            {
                return _isLargeStorage;
            }
        }

        /// <summary>
        /// Always the empty string.
        /// </summary>
        public string RecordCheck
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Public field and property share this flag; it is set from the optional IsLargeInvDetail
        /// reply entry.
        /// </summary>
        public bool _isLargeInvDetail = false;
        public bool IsLargeInvDetail
        {
            get
            {
                return _isLargeInvDetail;
            }
            set
            {
                _isLargeInvDetail = value;
            }
        }

        /// <summary>
        /// Holds the Yssh reply value; CheckIsSelf compares the device's tax code against it.
        /// </summary>
        public string CompressCode
        {
            get
            {
                return _compressCode;
            }
            set
            {
                _compressCode = value;
            }
        }

        public string CardEffectDate
        {
            get
            {
                return _cardEffectDate;
            }
        }

        private DateTime _certStartTime;
        private DateTime _certEndTime;
        private string _cardEffectDate;

        public DateTime CardBeginDate
        {
            get
            {
                return _cardBigenDate;
            }
        }

        private DateTime _cardBigenDate;

        public string CertPassWord
        {
            get { return _certPassword; }
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsUseCert
        {
            get { return true; }
        }

        private bool _IsTrain = false;
        /// <summary>
        /// True only when the tax code has at least 12 characters, the six characters starting at
        /// index 6 are all nines, and the corporation name equals one fixed string. A code shorter
        /// than 12 returns false before Substring, which would otherwise throw.
        /// </summary>
        public bool IsTrain
        {
            get
            {
                if (_taxCode.Length >= 12)
                {
                    if (_taxCode.Substring(6, 6) == "999999")
                    {
                        if (_corporation == "航信培训企业")
                        {
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
        }
        #endregion


        private static List<KeyValuePair<KeyValuePair<string, string>, TaxCard>> _listInstance;

        /// <summary>
        /// Private, so instances come only from CreateInstance; _extandParams is static, so it is
        /// created once and shared by every instance.
        /// </summary>
        private TaxCard(CTaxCardType CardType)
        {
            Log.Debug("TaxCard构造函数调用");
            _taxCardType = CardType;
            if (_extandParams == null)
            {
                _extandParams = new Dictionary<string, string>();
            }
        }
        #endregion

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsQZD()
        {
            return false;
        }

        /// <summary>
        /// Always returns the empty string.
        /// </summary>
        public string GetDeviceType()
        {
            return "";
        }

        public TaxStateInfo StateInfo
        {
            get { return _stateInfo; }
        }

        private InvSQInfo _invSQInfo = null;
        public InvSQInfo SQInfo
        {
            get { return _invSQInfo; }
        }


        /// <summary>
        /// GetReportTimes
        /// </summary>
        /// <param name="fpzl">fplzl</param>
        /// <param name="sDate"></param>
        /// <param name="eDate"></param>
        public void GetReportTimes(int fpzl, out DateTime sDate, out DateTime eDate)
        {
            // Both outputs are set to default(DateTime) whatever fpzl is, so callers get no real
            // reporting window here.
            sDate = new DateTime();
            eDate = new DateTime();
        }

        /// <summary>
        /// Each read calls GetQYLXInfo(false) before returning _qylx.
        /// </summary>
        public SQXXLIST QYLX
        {
            get
            {
                GetQYLXInfo(false);
                return _qylx;
            }
        }

        public bool IsTaxOpen
        {
            get { return _isCardOpen; }
        }

        /// <summary>
        /// The mode can change only while the card is closed; assignments during an open session
        /// are silently dropped.
        /// </summary>
        private CTaxCardMode _taxMode = CTaxCardMode.tcmHave;
        public CTaxCardMode TaxMode
        {
            get { return _taxMode; }
            set
            {
                if (_isCardOpen == false)
                {
                    _taxMode = value;
                }
            }
        }

        private string _regionCode;
        public string RegionCode
        {
            get { return _regionCode; }
        }

        /// <summary>
        /// Same backing field as UkeyRetCode, but setting it here leaves _funcNo unchanged.
        /// </summary>
        public int RetCode
        {
            get { return _retCode; }
            set { _retCode = value; }
        }

        public string ErrCode
        {
            get { return this._ErrorCode; }
        }


        private string _taxCode = "";
        public string TaxCode { get { return _taxCode; } }

        private string _corporation = "";
        private string _bankAccount = "";
        private string _address = "";
        private string _telephone = "";

        /// <summary>
        /// Copied from kpjh at open; the Machine getter logs each read, and CheckIsSelf compares
        /// the device's machine number against it.
        /// </summary>
        private int _machine;
        public int Machine
        {
            get
            {
                Log.Debug("外部使用金税盘开票机号：" + _machine.ToString());
                return _machine;
            }
        }
        private string _corpCode = "";
        public string CorpCode
        {
            get
            {
                return _corpCode;
            }
        }

        private string _compressCode = string.Empty;

        private string _regType = "";
        private string _corpAgent = "";
        public string RegType
        {
            get { return _regType; }
        }

        private bool _isNewVersion = true;
        private bool _easyLevy = false;
        public bool EasyLevy
        {
            get
            {
                return _easyLevy;
            }
        }
        public string CorpAgent { get { return _corpAgent; } }

        #region 费率授权
        /// <summary>
        /// Two rate authorization objects created with the instance; only _zpfpTaxRate is exposed,
        /// through TaxRateAuthorize.
        /// </summary>
        private TaxRateAuthorize _zpfpTaxRate = new TaxRateAuthorize();
        private TaxRateAuthorize _ptfpTaxRate = new TaxRateAuthorize();
        public TaxRateAuthorize TaxRateAuthorize { get { return _zpfpTaxRate; } }

        private TaxRateAuth _taxRateAuth;
        #endregion


        public string Corporation
        {
            get
            {
                return _corporation;
            }
            set
            {
                // Writes are kept only in tcmNew mode; in any other mode the value is ignored.
                if (_taxMode == CTaxCardMode.tcmNew)
                {
                    _corporation = value;
                }
            }
        }
        public string BankAccount { get { return _bankAccount; } set { _bankAccount = value; } }
        public string Address { get { return _address; } set { _address = value; } }
        public string Telephone { get { return _telephone; } set { _telephone = value; } }
        private ECardType _eCardType = ECardType.ectSK;
        private string _cipherVersion = "11";
        public ECardType ECardType { get { return _eCardType; } }

        private int _lMonPeriod = -1;
        /// <summary>
        /// These read the _ftaxClock cached at open, whereas TaxClock calls GetCardClock on every
        /// read.
        /// </summary>
        public int SysMonth { get { return this._ftaxClock.Month; } }
        public int SysYear { get { return this._ftaxClock.Year; } }
        public DateTime TaxClock
        {
            get
            {
                return this.GetCardClock();
            }
        }

        /// <summary>
        /// Reports the _isUsb2 flag.
        /// </summary>
        public bool IsOldHZFW { get { return _isUsb2; } }
        #region 私有的变量和函数
        /// <summary>
        /// Setting a result through this property also resets _funcNo to -1, which the public
        /// RetCode setter does not do.
        /// </summary>
        private int UkeyRetCode
        {
            get { return _retCode; }
            set { _retCode = value; _funcNo = -1; }
        }
        internal int _retCode = 0;
        internal int _funcNo = 0;

        private InvCodeNum _currentInvCode;
        private InvoiceType _currentInvType;
        private bool _isUsb2;
        private long _invCount;
        private long _invOffLineCount;
        private int _certErrCode;
        private static Dictionary<string, string> _extandParams;
        internal bool IsNCUsb2;

        private DateTime _lastRepDate = DateTime.Parse("1978-01-01");
        private DateTime _repDate = DateTime.Parse("1978-01-01");
        private DateTime _invAllotTime = DateTime.Parse("1900-1-1");
        public DateTime RepDate { get { return _repDate; } }
        public int TaxDay { get { return (_repDate.Day); } }
        /// <summary>
        /// Reports dated on day 15 or earlier belong to the previous month, so the year drops by
        /// one when that month falls below January. Example: a report on the 10th of January gives
        /// month 0, so TaxYear returns the previous year and TaxMonth returns 12.
        /// </summary>
        private int TaxYear
        {
            get
            {
                int iYear = _repDate.Year, iMon = _repDate.Month;
                if (_repDate.Day <= 15) { iMon = _repDate.Month - 1; }
                if (iMon < 1) { iYear = _repDate.Year - 1; }
                return iYear;
            }
        }
        /// <summary>
        /// Mirrors TaxYear: day 15 or earlier steps back a month, wrapping 0 to 12; a report on the
        /// 20th keeps its own month.
        /// </summary>
        private int TaxMonth
        {
            get
            {
                int iMon = _repDate.Month;
                if (_repDate.Day <= 15) { iMon = _repDate.Month - 1; }
                if (iMon < 1) { iMon = 12; }
                return iMon;
            }
        }
        public DateTime LastRepDate { get { return _lastRepDate; } }
        public int LastRepDateYear { get { return _lastRepDate.Year; } }
        public int LastRepDateMonth { get { return _lastRepDate.Month; } }
        private string _embVer = "";
        public string CipherVersion { get { return this._cipherVersion; } }
        public string SoftVersion { get { return _softVersion; } set { _softVersion = value; } }
        public string SubSoftVersion { get { return _subSoftVersion; } set { _subSoftVersion = value; } }
        public string Reserve { get { return _reserve; } set { _reserve = value; } }

        /// <summary>
        /// Builds a parameter buffer for function 20 and discards it; the state returned is always
        /// dsOpen.
        /// </summary>
        private DrvState DriverState
        {
            get
            {
                GetParaBuffer(20, 0, null);
                return DrvState.dsOpen;
            }
        }
        private CTaxCardType _taxCardType = CTaxCardType.tctIDCard;

        private ulong[] _keyFlagNoInvQryNo = new ulong[2];
        private int _tMonPeriod = -1;
        private List<InvVolumeApp> _invStock = new List<InvVolumeApp>();
        #endregion

        #region 远程拨号抢票命令
        public event EventHandler ChangeDateEvent;

        /// <summary>
        /// Dispatches a request dictionary to the ClientBus method named by its id entry and
        /// returns that method's reply. A null or empty dictionary, or an id not listed (C034, C045
        /// and C046 among them), returns null. Any exception, including a missing id key, sets
        /// _retCode to 90044, logs the server address and yields null; TaxCardOpen then fails when
        /// it indexes that null reply.
        /// </summary>
        private Dictionary<string, string> ParseCommand(Dictionary<string, string> Dict)
        {
            try
            {
                if (Dict == null || Dict.Count == 0)
                {
                    Log.Error("网络输入参数为空");
                    return null;
                }
                Log.Debug(Dict["id"]);
                switch (Dict["id"])
                {
                    case "C001":
                        return _clientBus.C001(Dict);
                    case "C002":
                        return _clientBus.C002(Dict);
                    case "C003":
                        return _clientBus.C003(Dict);
                    case "C004":
                        return _clientBus.C004(Dict);
                    case "C005":
                        return _clientBus.C005(Dict);
                    case "C006":
                        return _clientBus.C006(Dict);
                    case "C007":
                        return _clientBus.C007(Dict);
                    case "C008":
                        return _clientBus.C008(Dict);
                    case "C009":
                        return _clientBus.C009(Dict);
                    case "C010":
                        return _clientBus.C010(Dict);
                    case "C011":
                        return _clientBus.C011(Dict);
                    case "C012":
                        return _clientBus.C012(Dict);
                    case "C013":
                        return _clientBus.C013(Dict);
                    case "C014":
                        return _clientBus.C014(Dict);
                    case "C015":
                        return _clientBus.C015(Dict);
                    case "C016":
                        return _clientBus.C016(Dict);
                    case "C017":
                        return _clientBus.C017(Dict);
                    case "C018":
                        return _clientBus.C018(Dict);
                    case "C019":
                        return _clientBus.C019(Dict);
                    case "C020":
                        return _clientBus.C020(Dict);
                    case "C021":
                        return _clientBus.C021(Dict);
                    case "C022":
                        return _clientBus.C022(Dict);
                    case "C023":
                        return _clientBus.C023(Dict);
                    case "C024":
                        return _clientBus.C024(Dict);
                    case "C025":
                        return _clientBus.C025(Dict);
                    case "C026":
                        return _clientBus.C026(Dict);
                    case "C027":
                        return _clientBus.C027(Dict);
                    case "C028":
                        return _clientBus.C028(Dict);
                    case "C029":
                        return _clientBus.C029(Dict);
                    case "C030":
                        return _clientBus.C030(Dict);
                    case "C031":
                        return _clientBus.C031(Dict);
                    case "C032":
                        return _clientBus.C032(Dict);
                    case "C033":
                        return _clientBus.C033(Dict);
                    case "C035":
                        return _clientBus.C035(Dict);
                    case "C036":
                        return _clientBus.C036(Dict);
                    case "C037":
                        return _clientBus.C037(Dict);
                    case "C038":
                        return _clientBus.C038(Dict);
                    case "C039":
                        return _clientBus.C039(Dict);
                    case "C040":
                        return _clientBus.C040(Dict);
                    case "C041":
                        return _clientBus.C041(Dict);
                    case "C042":
                        return _clientBus.C042(Dict);
                    case "C043":
                        return _clientBus.C043(Dict);
                    case "C044":
                        return _clientBus.C044(Dict);
                    case "C047":
                        return _clientBus.C047(Dict);
                    case "C048":
                        return _clientBus.C048(Dict);
                    case "C049":
                        return _clientBus.C049(Dict);
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                // Error state is set before logging so callers can read it through RetCode and
                // ErrCode even though the reply is null.
                _retCode = 90044;
                Log.Error("连接服务器地址：" + ServerURL);
                _ErrorCode = GetErrorCode(_retCode);
                Log.Error(e.ToString());
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Asks the device, through function 21 with parameters x and 0, whether it is the card
        /// this session opened. Success needs a zero return code, a non-empty tax code and a
        /// machine number other than -1, both read from offset 2 of the reply, with the tax code
        /// equal to CompressCode and the number equal to Machine; any other outcome returns false.
        /// </summary>
        public bool CheckIsSelf()
        {
            List<string> para = new List<string>();
            para.Clear();
            para.Add("x");
            para.Add("0");
            byte[] srcBuffer = GetParaBuffer(21, 0, para);
            // A fresh buffer of _outParaSize bytes is used, so this call does not depend on
            // _OutPara having been allocated.
            byte[] outBuffer = new byte[_outParaSize];
            _retCode = CallTax(srcBuffer, outBuffer);
            if (_retCode == 0)
            {
                string taxcode = JSPDisk.GetTaxCode(outBuffer, 2);
                int machineno = JSPDisk.CheckIsZFJ(outBuffer, 2);
                if (String.IsNullOrEmpty(taxcode) || machineno == -1)
                {
                    return false;
                }

                if (taxcode == CompressCode && machineno == Machine)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Used by PassWordCheck whenever the supplied password is blank.
        /// </summary>
        const int _passWordDefault = 23456789;

        /// <summary>
        /// Sends a length-prefixed password to the device under FuncNo and returns the resulting
        /// code. Blank or whitespace passwords are replaced by the default constant, so the
        /// parameters become its length then the password, for example 8 and 23456789. _OutPara is
        /// allocated in TaxCardOpen and must exist first; a null password throws at Trim.
        /// </summary>
        private int PassWordCheck(int FuncNo, string passWord)
        {
            // _qylx is cleared before every check, whatever the result.
            _qylx = null;
            List<string> para = new List<string>();
            if (passWord.Trim().Length == 0) { para.Add(_passWordDefault.ToString()); }
            else { para.Add(passWord); }
            para.Insert(0, para[0].Length.ToString());
            _retCode = CallTax(GetParaBuffer(FuncNo, 0, para), _OutPara);
            // Only a successful FuncNo 1 call parses the reply.
            if (RetCode == 0 && FuncNo == 1)
            {
                // The first two reply bytes are read as an unsigned 16-bit value and reduced by 46
                // before CommonTool.ToPow10; a raw value of 50 passes 4.
                int iCardLimit = BitConverter.ToUInt16(_OutPara, 0) - 46;
                _stateInfo.InvLimit = CommonTool.ToPow10(iCardLimit);
                // The tax code is taken only when the byte at offset 2 is above 32, the space
                // character, reading 16 bytes as GB18030 text.
                if (_OutPara[2] > 32)
                {
                    _stateInfo.TaxCode = Encoding.GetEncoding("GB18030").GetString(_OutPara, 2, 16);
                }
                // The same reply buffer is also handed to jxkkcsh, as TaxCardOpen does with its
                // decoded DataBuf.
                jxkkcsh(_OutPara);
            }
            return RetCode;
        }

        /// <summary>
        /// Size of the device output buffers; _OutPara is allocated with it during TaxCardOpen.
        /// </summary>
        private const int _outParaSize = 71680;
        byte[] _OutPara;
        private string _newTaxCode;
        private String _hashCode = String.Empty;
        private bool _IsHaveSignCert = false;

        /// <summary>
        /// Double-checked locking on _padLock creates one shared instance. CardType matters only on
        /// the first call; later calls return the existing instance whatever type they pass.
        /// </summary>
        public static TaxCard CreateInstance(CTaxCardType CardType)
        {
            if (_instance == null)
            {
                lock (_padLock)
                {
                    if (_instance == null)
                    {
                        _instance = new TaxCard(CardType);
                    }
                }
            }
            return _instance;
        }

        private bool _isCardOpen = false;
        private DateTime CipherDate;
        /// <summary>
        /// Shared by all instances; TaxCardOpen creates it only when still null and then fills it
        /// from the reply's state buffer.
        /// </summary>
        static TaxStateInfo _stateInfo;
        /// <summary>
        /// The argument is stored as cardType, which picks the connection path and the log type,
        /// before the shared open runs.
        /// </summary>
        public bool TaxCardOpen(string certPWD, string date)
        {
            cardType = certPWD;
            Log.setLogCardType(cardType);
            return TaxCardOpen();
        }

        public bool TaxCardOpen(string certPWD)
        {
            cardType = certPWD;
            Log.setLogCardType(cardType);
            return TaxCardOpen();
        }

        DateTime _ftaxClock = new DateTime(); // 金税盘时间
        TimeSpan _timespan = new TimeSpan(); // 金税盘时间与系统时间的时间差
        /// <summary>
        /// Opens the session: connects the certificate key, copies identity from the key client,
        /// builds the full server URL, sends C001 through ParseCommand and fills state from the
        /// reply. Returns true only after the certificate date check passes and _isCardOpen is set.
        /// Every other exit, exceptions included, returns false, and the finally block then calls
        /// TaxCardClose. A call made while already open returns true at once.
        /// </summary>
        private bool TaxCardOpen()
        {
            try
            {
                // Version text for the log is built from the assembly file's last write time.
                string xzsj = "V2.1." + File.GetLastWriteTime(GetType().Assembly.Location).ToString("yyyyMMdd");
                Log.Info("[C001]开始开卡, Version:" + xzsj);
                _retCode = -1;
                if (_isCardOpen == true)
                {
                    Log.Info("[C001]金税盘开卡，无需重复开卡。");
                    return true;
                }
                _baseServerURL = ServerURL;
                // 90044 is preset so any failure before the reply is parsed reports that code.
                _retCode = 90044;
                _ErrorCode = GetErrorCode(_retCode);
                string[] dat = null;
                // Only PRINTER-prefixed types are split on '#'; for any other type dat stays null
                // when passed to Connect.
                if (cardType.StartsWith(_CARDTYPE))
                {
                    dat = cardType.Split('#');
                }

                //如果dll目录下有ukey.dat文件则不使用证书设备连接
                string fileDatNoKeyName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "ukey.dat");
                if (File.Exists(fileDatNoKeyName))
                {
                    Log.Debug("DAT证书位置：" + fileDatNoKeyName);
                    Alritec.FTaxBase.ClientCerts.UKEYClient.ConnectNoKey();
                }
                else
                {
                    // A failing Connect sets -2000 and returns false; the no-key path above has no
                    // such check.
                    if (KPSUKeyClient.Connect(dat) == false)
                    {
                        _retCode = -2000;
                        Log.Error("[C001]读取证书失败：" + cardType);
                        return false;
                    }
                }
                // Stays false until every check passes, so the finally block closes the card on
                // any early return.
                _isCardOpen = false;

                Log.Info("[C001]正在进入开票软件 ...");
                MessageShow.MsgWait("正在进入开票软件 ...");

                // Identity comes from the key client: tax code, machine number (also written to
                // kpjh and _machine), terminal number and certificate dates.
                _taxCode = Alritec.FTaxBase.ClientCerts.UKEYClient.Nsrsbh;
                kpjh = Alritec.FTaxBase.ClientCerts.UKEYClient.Fwqh;
                _machine = kpjh; //机器机号
                _taxZDH = Alritec.FTaxBase.ClientCerts.UKEYClient.Zdh.ToString();
                _clientcertStartDate = Alritec.FTaxBase.ClientCerts.UKEYClient.ClientQSRQ;
                _clientcertEndDate = Alritec.FTaxBase.ClientCerts.UKEYClient.ClientQSRZ;

                //填充备用参数
                _reserve = _taxZDH;
                _MacAddress = GetMacAddress();

                //发送认证请求

                Log.Info("[C001]构造输入参数:" + cardType);
                string kp_Comd = "C001";
                Dictionary<string, string> dictPar1 = new Dictionary<string, string>();

                dictPar1.Add("id", kp_Comd);
                dictPar1.Add("Nsrsbh", TaxCode);
                dictPar1.Add("Kpjh", kpjh.ToString());//机器号
                dictPar1.Add("Dqbh", dqbh);
                dictPar1.Add("Zdh", _taxZDH); //终端号
                dictPar1.Add("ProtocolVer", "1.0");
                // PRINTER types identify themselves with a flag composed of a fixed prefix, tax
                // code, machine number and terminal number; other types send the MAC address.
                if (cardType.StartsWith(_CARDTYPE) == false)
                {
                    dictPar1.Add("ClientFlag", _MacAddress);
                }
                else
                {
                    dictPar1.Add("ClientFlag", "Alritec_" + TaxCode + "_" + kpjh.ToString() + "_" + _taxZDH);
                }

                // The console port defaults to 8080 unless consolePort.txt beside the assembly
                // supplies another, trimmed of whitespace; a missing file is only logged.
                string tempStr_consolePortNo = "8080";
                string filename_consolePortNo = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "consolePort.txt");
                if (File.Exists(filename_consolePortNo))
                {
                    tempStr_consolePortNo = File.ReadAllText(filename_consolePortNo);
                    tempStr_consolePortNo = tempStr_consolePortNo.Trim();
                }
                else
                {
                    Log.Error("consolePort.txt配置文件不存在，文件路径：" + filename_consolePortNo);
                }
                //判断配置的服务器类型
                if (ServerURL.IndexOf('[') < 0) //不含有IPV6的服务器地址
                {
                    string[] sitmp = ServerURL.Split(':');
                    if (sitmp.Length > 2)//地址包含协议或者端口
                    {
                        if (sitmp[2].StartsWith(tempStr_consolePortNo) || (sitmp[2] == "80"))
                        {
                            if (sitmp[2].IndexOf("/") != -1)
                            {
                                ServerURL = ServerURL + "/" + NEWJAVAURL;
                            }
                            else
                            {
                                ServerURL = ServerURL + "/" + Alritec.FTaxBase.ClientCerts.UKEYClient.Nsrsbh + "_" + Alritec.FTaxBase.ClientCerts.UKEYClient.Fwqh.ToString() + "/" + NEWJAVAURL;
                            }
                        }
                        else
                        {
                            ServerURL = ServerURL + NEWKPSERVERURL;
                        }
                    }
                    else
                    {
                        string[] serList = sitmp[1].Split('/');
                        string[] dkList = null;
                        if (serList[serList.Length - 1].IndexOf("_") != -1)
                        {
                            dkList = serList[serList.Length - 1].Split('_');
                        }
                        if (dkList != null && dkList.Length == 2 && TaxCardTool.StrIsDigit(dkList[1]) == true)
                        {
                            ServerURL = ServerURL + "/" + NEWJAVAURL;
                        }
                        else
                        {
                            ServerURL = ServerURL + "/" + Alritec.FTaxBase.ClientCerts.UKEYClient.Nsrsbh + "_" + Alritec.FTaxBase.ClientCerts.UKEYClient.Fwqh.ToString() + "/" + NEWJAVAURL;
                        }
                    }
                }
                else//含有IPV6的地址：：
                {
                    // For IPv6 the text after ']:' holds the port and any path; 80, exactly 8080,
                    // or a value starting with the console port take the new-service branch,
                    // anything else gets NEWKPSERVERURL.
                    string[] sitmp = System.Text.RegularExpressions.Regex.Split(ServerURL, "]:", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if ((sitmp[1] == "80") ||
                        (sitmp[1] == "8080") ||
                        sitmp[1].StartsWith(tempStr_consolePortNo))
                    {
                        if (sitmp[1].IndexOf("/") != -1)
                        {
                            ServerURL = ServerURL + "/" + NEWJAVAURL;
                        }
                        else
                        {
                            ServerURL = ServerURL + "/" + Alritec.FTaxBase.ClientCerts.UKEYClient.Nsrsbh + "_" + Alritec.FTaxBase.ClientCerts.UKEYClient.Fwqh.ToString() + "/" + NEWJAVAURL;
                        }
                    }
                    else
                    {
                        ServerURL = ServerURL + NEWKPSERVERURL;
                    }
                }


                TaxCardTool.SERVERURL = ServerURL;

                // ClientBus is created once and reused by later opens; ParseCommand dispatches
                // through it.
                if (null == _clientBus)
                {
                    _clientBus = new ClientBus();
                }

                WEBClient.Proxy = TaxBaseProxy.loadWebProxy();

                TaxPropertyUtil.Initialize(CommonTool.GetAppPath("CARD"), "Config");
                //发送请求+解析响应
                Log.Error("[C001]：" + TaxCode + ":" + kpjh.ToString() + ":" + _taxZDH + " URL:" + ServerURL);
                // A null reply from ParseCommand makes the next index throw, which the catch turns
                // into 90044 and false.
                _LoginInfo = ParseCommand(dictPar1);

                Log.Debug("[C001]errCode：" + _LoginInfo["Code"]);
                // The Code entry is mapped to a number and kept as text in _ErrorCode; only 0 and
                // 11115 go on to parse the reply.
                _retCode = TaxCardTool.GetReturnErrCode(_LoginInfo["Code"]);
                _ErrorCode = _LoginInfo["Code"];
                // _OutPara and _invSQInfo are recreated on every attempt that gets a reply, before
                // the result is checked.
                _OutPara = new byte[_outParaSize];
                _invSQInfo = new InvSQInfo();

                if (_retCode == 0 || RetCode == 11115)
                {
                    GetPeriodCount(52);
                    // DataBuf, Status, CertPwd, StateBuf, Yssh and Hxsh are read without
                    // ContainsKey, so a reply lacking any of them throws and the open fails; the
                    // other entries are optional.
                    string strDataBufBase64 = _LoginInfo["DataBuf"];
                    _taxStatus = _LoginInfo["Status"];
                    _isLargeStorage = true;
                    if (_stateInfo == null)
                    {
                        _stateInfo = new TaxStateInfo();
                    }
                    Log.Debug("[C001]判断1万行清单");
                    //1万行清单判断
                    if (_LoginInfo.ContainsKey("IsLargeInvDetail"))
                    {
                        _isLargeInvDetail = TaxCardTool.ObjectToBool(_LoginInfo["IsLargeInvDetail"]);
                        Log.Debug("[C001]1万行清单标志：" + _isLargeInvDetail.ToString());
                    }
                    _certPassword = _LoginInfo["CertPwd"];
                    byte[] dataBuf = TaxCardTool.FromBase64String(strDataBufBase64);
                    jxkkcsh(dataBuf);

                    #region 分析金税盘状态信息
                    Log.Debug("[C001]开卡时分析金税盘状态信息");
                    byte[] sbxx = TaxCardTool.FromBase64String(_LoginInfo["StateBuf"]);
                    GetStateInfoBase(sbxx);
                    Log.Debug("[C001]分析金税盘状态信息结束");
                    #endregion
                    //压缩后数据
                    _compressCode = _LoginInfo["Yssh"];

                    // The card type is derived only when DevVerison is present; otherwise
                    // DriverVersion becomes empty and _eCardType keeps its current value.
                    if (_LoginInfo.ContainsKey("DevVerison"))
                    {
                        Log.Error("[C001]底层版本号：" + _LoginInfo["DevVerison"]);
                        _stateInfo.DriverVersion = _LoginInfo["DevVerison"];
                        _eCardType = GetECardType();
                    }
                    else
                    {
                        _stateInfo.DriverVersion = "";
                    }

                    //哈希约简后数据
                    _hashCode = _LoginInfo["Hxsh"];

                    // The SSL server URL step runs only for types without the PRINTER prefix.
                    if (cardType.StartsWith(_CARDTYPE) == false)
                    {
                        ServerToClientSSL_SERVER_URL();
                    }

                    //解析下扩展字段，存入全局变量中
                    if (_LoginInfo.ContainsKey("ExtendParams"))
                    {
                        // The as cast yields null when the deserialized object is not a string
                        // dictionary; the null check further down recreates it before CertTaxCode
                        // is added.
                        _extandParams = TaxCardTool.Deserialize(TaxCardTool.FromBase64String(_LoginInfo["ExtendParams"]), 8) as Dictionary<string, string>;
                    }
                    if (_LoginInfo.ContainsKey("FirstOffLineDate"))
                    {
                        _extandParams.Add("FirstOffLineDate", _LoginInfo["FirstOffLineDate"]);
                    }

                    //解析获取老税号
                    if (_LoginInfo.ContainsKey("OldTaxCode"))
                    {
                        Log.Error("[C001]老税号：" + _LoginInfo["OldTaxCode"]);
                        _oldTaxCode = _LoginInfo["OldTaxCode"];
                    }
                    if (_extandParams == null)
                    {
                        _extandParams = new Dictionary<string, string>();
                    }
                    // CertTaxCode keeps the certificate's tax code before an optional NewTaxCode
                    // replaces _taxCode, so both stay available.
                    _extandParams.Add("CertTaxCode", Alritec.FTaxBase.ClientCerts.UKEYClient.Nsrsbh);

                    //解析获取新税号
                    if (_LoginInfo.ContainsKey("NewTaxCode"))
                    {
                        Log.Error("[C001]新税号：" + _LoginInfo["NewTaxCode"]);
                        _taxCode = _LoginInfo["NewTaxCode"];
                    }
                    // Address, bank account and phone arrive as Base64-encoded UTF-8 and overwrite
                    // the properties only when present.
                    if (_LoginInfo.ContainsKey("Qydz"))
                    {
                        _address = Encoding.UTF8.GetString(TaxCardTool.FromBase64String(_LoginInfo["Qydz"]));
                    }

                    if (_LoginInfo.ContainsKey("Qyyhzh"))
                    {
                        _bankAccount = Encoding.UTF8.GetString(TaxCardTool.FromBase64String(_LoginInfo["Qyyhzh"]));
                    }

                    if (_LoginInfo.ContainsKey("Qydh"))
                    {
                        _telephone = Encoding.UTF8.GetString(TaxCardTool.FromBase64String(_LoginInfo["Qydh"]));
                    }
                    GetQYLXInfo(true);
                    
                    // _ftaxClock is read right after, so the card clock must be fetched first;
                    // _timespan is card time minus local time.
                    GetCardClock();
                    _timespan = _ftaxClock.Subtract(DateTime.Now);
                    // Types without the PRINTER prefix check certificate dates against the local
                    // clock, PRINTER types against the card clock; outside the range both set
                    // 90046 and fail.
                    if (cardType.StartsWith(_CARDTYPE) == false)
                    {
                        DateTime nowTime = DateTime.Now;
                        if (nowTime.CompareTo(_clientcertStartDate) < 0 || nowTime.CompareTo(_clientcertEndDate) > 0)
                        {
                            Log.Error("[C001]证书失效，金税盘时间：" + TaxCardTool.FormatDateTime(_ftaxClock) + "证书起始效期" + TaxCardTool.FormatDateTime(_clientcertStartDate) + "证书终止效期：" + TaxCardTool.FormatDateTime(_clientcertEndDate));
                            _retCode = 90046;
                            _ErrorCode = GetErrorCode(_retCode);
                            return false;
                        }
                    }
                    else
                    {
                        if (_ftaxClock.CompareTo(_clientcertStartDate) < 0 || _ftaxClock.CompareTo(_clientcertEndDate) > 0)
                        {
                            Log.Error("[C001]证书失效，金税盘时间：" + TaxCardTool.FormatDateTime(_ftaxClock) + "证书起始效期" + TaxCardTool.FormatDateTime(_clientcertStartDate) + "证书终止效期：" + TaxCardTool.FormatDateTime(_clientcertEndDate));
                            _retCode = 90046;
                            _ErrorCode = GetErrorCode(_retCode);
                            return false;
                        }
                    }

                    //保存金税盘版本类型
                    SetExtandParams("UkeyType", "KC");
                    string kcvesion = KPSUKeyClient.GetClientVersion();
                    SetExtandParams("UkeyType", kcvesion);

                    // The flag is set only here, after all checks; from now on the finally block
                    // leaves the card open and a ServerURL change can close it.
                    _isCardOpen = true;
                    Log.Info("[C001]金税盘开启成功");

                    // Failures while compressing the tax code or reading the sign server are
                    // logged but do not undo the open, leaving _corpCode and _signDevFlag
                    // unchanged.
                    try
                    {
                        TaxCodeUtil taxCodeUtil = TaxCodeUtil.CreateInstance();
                        // _corpCode and _newTaxCode both receive the compressed form of the
                        // upper-cased tax code for RegionCode.
                        _corpCode = _newTaxCode = taxCodeUtil.CompressTaxCode(_taxCode.ToUpper(), RegionCode);
                        Log.Debug("_corpCode:" + _corpCode);
                        _signDevFlag = CommonTool.GetInvSignServer();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("sh:" + _taxCode + "tempRegCode:" + CommonTool.GetOrgCode());
                        Log.Error(ex.ToString());
                    }
                    return true;

                }//if (_retCode == 0 )
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("[C001]开卡失败:" + ex.ToString());
                _retCode = 90044;
                Log.Error("连接服务器地址：" + ServerURL);
                _ErrorCode = GetErrorCode(_retCode);
                return false;
            }
            finally
            {
                //等待，避免并发执行时出错
                Thread.Sleep(100);
                MessageShow.MsgWait();
                // Every failed path, whether by return or exception, arrives here with the flag
                // false and closes the card.
                if (!_isCardOpen)
                {
                    TaxCardClose();
                }
            }
        }

        /// <summary>
        /// Returns the DevVerison reply entry or null, logging either way; _LoginInfo must already
        /// hold a reply.
        /// </summary>
        private string GetTaxDriverVersion()
        {
            if (_LoginInfo.ContainsKey("DevVerison"))
            {
                Log.Error("底层版本号：" + _LoginInfo["DevVerison"]);
                return _LoginInfo["DevVerison"];
            }
            else
            {
                Log.Error("GetTaxDriverVersion获取底层版本号异常");
                return null;
            }
        }

        /// <summary>
        /// Maps the driver version string to a card type by prefix. KPN versions that compare above
        /// KPN6K02B, except KPN6K03B, give ectNewAN6; an SK prefix gives ectSK; any other prefix
        /// except KPH gives ectNewBulky; KPH stays ectDefault. Example: KPN6K05B gives ectNewAN6
        /// while KPN6K01B falls through to ectNewBulky. A version shorter than three characters
        /// makes Substring throw, which fails the open.
        /// </summary>
        private ECardType GetECardType()
        {
            ECardType retValue = ECardType.ectDefault;
            string s = GetTaxDriverVersion();
            s = s.Trim();
            //判断卡类型
            string sPre = s.Substring(0, 3);
            if (sPre == "KPN" && s.CompareTo("KPN6K02B") > 0 && s != "KPN6K03B")
            {	/* 能支持逆风的金税卡 */
                retValue = ECardType.ectNewAN6;
            }
            else if (s.Substring(0, 2) == "SK")//
            {/* 能支持逆风的USB数科南网卡 */
                retValue = ECardType.ectSK;
            }
            else if (sPre != "" && sPre != "KPH")
            {	/* 大报税卡 */
                retValue = ECardType.ectNewBulky;
            }
            return retValue;
        }

        string _cachZyfpLimit = string.Empty;
        string _cachPtfpLimit = string.Empty;
        string _cachPtfpDZLimit = string.Empty;
        string _cachHyfpLimit = string.Empty;
        string _cachJdcLimit = string.Empty;
        string _cachInvLimit = string.Empty;
        string _cachDeviceNo = string.Empty;

        string _isUseCert = string.Empty;

        private IntPtr hProv = IntPtr.Zero;

        public event WriteInvVolumn WriteInvVolumDB;

        public event CustomMsgBox CustomMessageBox;

        private bool UseRepairOpen = false;

        public event GetInvQryNo GetInvoiceQryNo;

        /// <summary>
        /// True only when a rate authorization exists, HaveAuth is set and its EndTime is on or
        /// after the card clock, read fresh through GetCardClock rather than from _ftaxClock.
        /// </summary>
        public bool GetOldTaxRateAuth()
        {
            bool result = false;
            if (_taxRateAuth != null && _taxRateAuth.HaveAuth)
            {
                DateTime dtTaxClock = GetCardClock();
                if (DateTime.Compare(_taxRateAuth.EndTime, dtTaxClock) >= 0)
                {
                    result = true;
                }
            }
            return result;
        }

        #region 导数据令

        private string _fxJDC = String.Empty;
        public string FXSJJDC
        {
            get { return _fxJDC; }
        }

        #endregion

        #region 导数据令

        private string _fxDZFP = String.Empty;
        public string FXSJDZ
        {
            get { return _fxDZFP; }
        }

        public string FXSJDZZP
        {
            get { return _fxDZZP; }
        }
        #endregion

        #region 导数据令

        private string _fxJTP = string.Empty;
        public string FXSJJT
        {
            get { return _fxJTP; }
        }

        #endregion

        #region 导数据令

        private string _fxESC = string.Empty;
        public string FXSJESC
        {
            get { return _fxESC; }
        }

        #endregion

        string _softVersion = "FWKP_V2.0_Svr_Client";
        string _subSoftVersion = "Linux";
        /// <summary>
        /// Overwritten with the terminal number during open and exposed through Reserve.
        /// </summary>
        string _reserve = string.Empty;
    }
}
