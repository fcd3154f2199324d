/*
 * Builds device commands and decodes device replies for TaxCard. GetParaBuffer packs a function
 * number and GBK parameters into a 1024-byte buffer. CallTax sends that buffer base64-encoded as a
 * C012 request through ParseCommand, copies the reply's DataBuf into the caller's buffer and
 * refreshes device state from StateBuf. The per-function helpers then deserialize or decode that
 * buffer; several share _OutPara and _retCode, so each result must be read before the next call.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 报税卡公共类：实例、错误码、扩展参数与设备数据的解码
    /// </summary>
    public partial class TaxCard
    {
        private static TaxCard _instance;
        private static readonly object _padLock = new object();
        private ClientBus _clientBus;
        private SQXXLIST _qylx;

        /// <summary>
        /// 关卡：清除开卡状态与登录信息
        /// </summary>
        public bool TaxCardClose()
        {
            // Only the first close after an open restores the URL; the field is then null, so
            // repeated closes leave TaxCardTool.SERVERURL alone.
            if (_baseServerURL != null)
            {
                TaxCardTool.SERVERURL = _baseServerURL;
                _baseServerURL = null;
            }
            _isCardOpen = false;
            _LoginInfo = null;
            // A new empty map replaces the old one, so extended parameters never carry over to the
            // next open.
            _extandParams = new Dictionary<string, string>();
            return true;
        }

        /// <summary>
        /// 开卡前的服务器地址：关卡（开卡失败时也关卡）时还原，再次开卡不会重复追加路径
        /// </summary>
        private string _baseServerURL;

        /// <summary>
        /// 错误码文本 TCD_返回码_功能号
        /// </summary>
        private string GetErrorCode(int retCode)
        {
            // Example: return code 90044 while _funcNo is 28 gives "TCD_90044_28"; _funcNo holds
            // the last function sent by CallTax.
            return "TCD_" + retCode + "_" + _funcNo;
        }

        /// <summary>
        /// 由票种授权得出企业类型；refresh为false时沿用已有结果
        /// </summary>
        private void GetQYLXInfo(bool refresh)
        {
            // Pass refresh as true after the authorization info changes, or the earlier flags
            // remain.
            if (_qylx != null && !refresh)
            {
                return;
            }
            SQXXLIST qylx = new SQXXLIST();
            // Without authorization info every flag keeps its default value.
            if (_invSQInfo != null)
            {
                // Each flag is set when the authorization info has a non-null entry for that
                // invoice-kind key, for example key "0" for ISZYFP.
                qylx.ISZYFP = _invSQInfo["0"] != null;
                qylx.ISPTFP = _invSQInfo["2"] != null;
                qylx.ISHY = _invSQInfo["11"] != null;
                qylx.ISJDC = _invSQInfo["12"] != null;
                qylx.ISPTFPJSP = _invSQInfo["41"] != null;
                qylx.ISESC = _invSQInfo["42"] != null;
                qylx.ISPTFPDZ = _invSQInfo["51"] != null;
                qylx.ISZYFPDZ = _invSQInfo["52"] != null;
                qylx.ISTDQY = _invSQInfo.IsTDQY;
                qylx.ISTLQY = _invSQInfo.IsTLQY;
            }
            _qylx = qylx;
        }

        /// <summary>
        /// 设备命令的输入缓冲：0-1功能号，2-3子功能号，4参数个数，5起各参数GBK文本以'\0'结尾，1000-1015为附加数据
        /// </summary>
        private byte[] GetParaBuffer(int func, int sub, List<string> paras = null)
        {
            // Unused bytes stay zero, and that zero ends each parameter string.
            byte[] buf = new byte[1024];
            // Two-byte fields use BitConverter's platform byte order, and the cast truncates
            // values above 65535.
            BitConverter.GetBytes((ushort)func).CopyTo(buf, 0);
            BitConverter.GetBytes((ushort)sub).CopyTo(buf, 2);
            int offset = 5;
            if (paras != null)
            {
                buf[4] = (byte)paras.Count;
                foreach (string para in paras)
                {
                    // Each parameter is followed by one zero byte. For example, ["3"] gives count
                    // 1 at byte 4, the text at byte 5 and a zero at byte 6, so the next parameter
                    // starts at byte 7.
                    byte[] bytes = TaxCardTool.GetBytes(para ?? "");
                    bytes.CopyTo(buf, offset);
                    offset += bytes.Length + 1;
                }
            }
            return buf;
        }

        /// <summary>
        /// 设备命令通道：参数缓冲作为C012的DataBuf经开票服务器送到金税设备；返回设备的返回码（0成功），
        /// 应答的DataBuf写入outPara，应答带StateBuf时刷新缓存的设备状态
        /// </summary>
        private int CallTax(byte[] inPara, byte[] outPara)
        {
            // Saved before the request so GetErrorCode can name the function even when the request
            // fails.
            _funcNo = BitConverter.ToUInt16(inPara, 0);
            Dictionary<string, string> cmd = new Dictionary<string, string>();
            cmd.Add("id", "C012");
            cmd.Add("Nsrsbh", TaxCode);
            cmd.Add("Zdh", _taxZDH);
            cmd.Add("Status", _taxStatus);
            cmd.Add("DataBuf", TaxCardTool.ToBase64String(inPara));
            // Card types beginning with _CARDTYPE identify the client by tax code, machine number
            // and _taxZDH; other card types send the MAC address.
            cmd.Add("ClientFlag", cardType.StartsWith(_CARDTYPE) ? "Alritec_" + TaxCode + "_" + kpjh + "_" + _taxZDH : _MacAddress);
            Dictionary<string, string> result = ParseCommand(cmd);
            if (result == null)
            {
                // A missing reply is reported as return code 90044.
                return 90044;
            }
            string data;
            // outPara is cleared first, so a reply without DataBuf, or a shorter one, leaves no
            // bytes from an earlier call; a longer reply is cut to outPara's length.
            Array.Clear(outPara, 0, outPara.Length);
            if (result.TryGetValue("DataBuf", out data) && data.Length > 0)
            {
                byte[] bytes = TaxCardTool.FromBase64String(data);
                Array.Copy(bytes, outPara, Math.Min(bytes.Length, outPara.Length));
            }
            if (result.TryGetValue("StateBuf", out data) && data.Length > 0)
            {
                // Device state is refreshed whenever StateBuf comes back, whatever the return
                // code.
                GetStateInfoBase(TaxCardTool.FromBase64String(data));
            }
            // The Code entry becomes the numeric return code, where 0 means success.
            return result["Code"].GetReturnErrCode();
        }

        /// <summary>
        /// 第一块可用网卡的MAC地址，如 00-1A-2B-3C-4D-5E
        /// </summary>
        private string GetMacAddress()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                // Loopback interfaces and those without a 6-byte address are skipped; the first
                // match in the order GetAllNetworkInterfaces lists them wins, whether or not it is
                // up.
                if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Length == 6)
                {
                    return BitConverter.ToString(mac);
                }
            }
            // With no suitable interface the result is "", which is then sent as ClientFlag.
            return "";
        }

        /// <summary>
        /// 服务器要求改用安全连接时切换地址；本库的C001应答不带该要求，地址不变
        /// </summary>
        private void ServerToClientSSL_SERVER_URL()
        {
            Log.Debug("[C001]服务器地址：" + ServerURL);
        }

        /// <summary>
        /// 设置扩展参数，已有的键覆盖
        /// </summary>
        private void SetExtandParams(string key, string value)
        {
            // Creates the map when it is null, so setting a parameter never meets a missing map.
            if (_extandParams == null)
            {
                _extandParams = new Dictionary<string, string>();
            }
            _extandParams[key] = value;
        }

        /// <summary>
        /// 税率授权块：每字节一个百分数税率，0xFF结束，最多30字节；返回如"17,13,6"
        /// </summary>
        private string GetTaxRateString(byte[] block)
        {
            List<string> rates = new List<string>();
            // Stops at 0xFF, after 30 bytes or at the end of block; for example, bytes 17 13 6 FF
            // give "17,13,6", and a block that starts with FF gives "".
            for (int i = 0; i < block.Length && i < 30 && block[i] != 0xFF; i++)
            {
                rates.Add(block[i].ToString());
            }
            return string.Join(",", rates.ToArray());
        }

        private string PadL(string s, int width, char pad)
        {
            return s.PadLeft(width, pad);
        }

        /// <summary>
        /// BCD码转数字文本，每字节两位，高半字节在前
        /// </summary>
        internal static string DecodeBCD(byte[] bcd, int len)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                // Example: bytes 0x20 0x24 give "2024"; len may be less than bcd.Length.
                text.Append(bcd[i] >> 4).Append(bcd[i] & 0x0F);
            }
            return text.ToString();
        }

        /// <summary>
        /// 压缩的类别代码：5字节去掉首字节高两位标志后的大端整数，补足10位
        /// </summary>
        internal static string UnpackTypeCode(byte[] packed)
        {
            // The top two bits are the compression flag, leaving six bits from the first byte and
            // four full bytes; for example, C0 00 00 30 39 gives 0x3039 = 12345 and "0000012345".
            long value = packed[0] & 0x3F;
            for (int i = 1; i < 5; i++)
            {
                value = (value << 8) | packed[i];
            }
            return value.ToString().PadLeft(10, '0');
        }

        /// <summary>
        /// offset起5字节的类别代码：首字节高两位都为1时为压缩形式，否则为BCD码
        /// </summary>
        internal static string DecodeTypeCode(byte[] buf, int offset)
        {
            byte[] typeCode = CommonTool.GetSubArray(buf, offset, 5);
            // A first byte such as 0x10 has the flag bits clear and is read as BCD; a first byte
            // of 0xC0 or above is unpacked.
            return (typeCode[0] & 0xc0) != 0xc0 ? DecodeBCD(typeCode, 5) : UnpackTypeCode(typeCode);
        }

        /// <summary>
        /// 当前发票卷的限额：取库存中该种类的第一卷，没有时为0
        /// </summary>
        private void GetCurrentInvCode(InvoiceType invType)
        {
            // The kind is remembered even when no roll matches, and the limit then stays "0".
            _currentInvType = invType;
            _cachInvLimit = "0";
            // Stock is scanned in the order GetInvStock returns it, so the first matching roll
            // decides the limit.
            foreach (InvVolumeApp vol in GetInvStock())
            {
                if (vol.InvType == (byte)invType)
                {
                    _cachInvLimit = vol.InvLimit.ToString();
                    return;
                }
            }
        }

        /// <summary>
        /// 抄税或清卡后读取该发票种类的抄税日期：设备功能0x0B子功能1，应答为DateInfo（上次抄税、锁死、下次抄税日期）
        /// </summary>
        private void GetCSDate(int kind)
        {
            Log.Debug("[GetCSDate] 发票种类：" + kind);
            List<string> para = new List<string>();
            para.Add(kind.ToString());
            byte[] outPara = new byte[_outParaSize];
            int ret = CallTax(GetParaBuffer(0x0b, 1, para), outPara);
            // The reply is deserialized from its bytes up to the first zero byte.
            List<string> dates = ret == 0 ? (List<string>)TaxCardTool.Deserialize(CommonTool.GetSubArray(outPara, 0, Array.IndexOf(outPara, (byte)0)), 3) : null;
            // On failure the dates held earlier are kept.
            if (dates == null || dates.Count < 3)
            {
                Log.Error("[GetCSDate] 读取抄税日期失败，返回码：" + ret);
                return;
            }
            // Only the first and third dates are used, the last report date and the next report
            // date; the middle one is ignored.
            _lastRepDate = DateTime.Parse(dates[0]);
            _repDate = DateTime.Parse(dates[2]);
        }

        /// <summary>
        /// 当月某报税期的发票份数：设备功能0x1C，参数为期数，应答0起4字节份数；设备随后按序号读取这些发票（GetInvRoughly）。失败或无数据为-1
        /// </summary>
        private long HistFpNum(int period)
        {
            List<string> para = new List<string>();
            para.Add(period.ToString());
            _retCode = CallTax(GetParaBuffer(0x1c, 0, para), _OutPara);
            long count = -1;
            // 0xFFFFFFFF in the first four bytes means no data and, like a nonzero return code,
            // yields -1.
            if (_retCode == 0 && BitConverter.ToUInt32(_OutPara, 0) != 0xffffffff)
            {
                count = BitConverter.ToUInt32(_OutPara, 0);
            }
            Log.Debug(string.Format("[HistFpNum] 期数{0}，返回码{1}，发票份数{2}", period, _retCode, count));
            return count;
        }

        /// <summary>
        /// 上次取份数（GetInvCount、GetOffLineInvCount、HistFpNum）所选发票中第index张（从0起）的概要：设备功能0x1D，
        /// 参数为序号，应答为InvDetailInfo；失败为null
        /// </summary>
        private InvDetail GetInvRoughly(int index)
        {
            List<string> para = new List<string>();
            para.Add(index.ToString());
            _retCode = CallTax(GetParaBuffer(0x1d, 0, para), _OutPara);
            // The return code stays in _retCode for the caller to inspect.
            if (_retCode != 0)
            {
                Log.Error("[GetInvRoughly] 序号" + index + "，返回码：" + _retCode);
                return null;
            }
            // Reads the shared _OutPara up to its first zero byte, so this must run before another
            // call reuses the buffer.
            return (InvDetail)TaxCardTool.Deserialize(CommonTool.GetSubArray(_OutPara, 0, Array.IndexOf(_OutPara, (byte)0)), 2);
        }

        /// <summary>
        /// 设备中最近一次取份数（功能0x04）的那个月的第index张发票（从0起，按开票时间）：
        /// 设备功能ReadInvoice，应答为InvDetailInfo的XML
        /// </summary>
        private InvDetail GetInvoice(int index)
        {
            List<string> para = new List<string>();
            para.Add(index.ToString());
            // A separate buffer keeps this read from changing _OutPara, which HistFpNum and
            // GetInvRoughly use.
            byte[] outPara = new byte[_outParaSize];
            int ret = CallTax(GetParaBuffer((int)DriverFunctionInfoList.ReadInvoice, 0, para), outPara);
            // Any nonzero return code gives null.
            return ret == 0 ? (InvDetail)TaxCardTool.Deserialize(CommonTool.GetSubArray(outPara, 0, Array.IndexOf(outPara, (byte)0)), 2) : null;
        }

        /// <summary>
        /// 清卡前清除设备中未写完的抄税：设备功能CleanTheVolume子功能1
        /// </summary>
        private void ClearDevice()
        {
            // The return code is only logged, so callers receive no failure signal.
            int ret = CallTax(GetParaBuffer((int)DriverFunctionInfoList.CleanTheVolume, 1), _OutPara);
            Log.Debug("[ClearDevice] 返回码：" + ret);
        }
    }
}
