/*
 * Connects the tax client to a certificate and protects outgoing messages with it, keeping the
 * outcome in static state inherited from UKEYClient: Nsrsbh, Fwqh, Zdh, UKEYSTATUS, UKEYHARD,
 * ErrCode and ErrMsg. Connect takes the soft-certificate route. With four strings it does a direct
 * lookup; otherwise it uses a serial remembered in the registry or a selection dialog.
 * ConnectHardCert instead drives the native ClientLib.dll in a fixed order: client_Init,
 * certificate setup through SetCert or client_SelectCer, then the version, tax number and
 * certificate serial queries, and finally it saves the serials to the registry. CertEncryt and
 * DisConnect call into the same native library.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Alritec.FTaxBase.ClientCerts;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// All members are static, so connection state is shared process-wide through the UKEYClient
    /// statics rather than held per instance.
    /// </summary>
    public class KPSUKeyClient:UKEYClient
    {
        #region DLL导入方法

        /// <summary>
        /// 初始化clientlib库
        /// </summary>
        /// <returns>borlandApi库初始化错误代码， 0成功， <0失败</returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_Init();

        /// <summary>
        /// 设置服务器证书的序列号
        /// </summary>
        /// <param name="clientSerial">用户证书序列号［出参］</param>
        /// <param name="serverSerial">服务器证书序列号［出参］</param>
        /// <returns>错误代码， 0 成功， <0 失败</returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_SelectCer(byte[] clientSerial, byte[] serverSerial);

        /// <summary>
        /// 设置客户端证书
        /// </summary>
        /// <param name="clientSerial">客户端证书序列号［入参］ </param>
        /// <returns>错误代码， 0 成功， <0 失败 </returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_SetClientCer(String clientSerial);

        /// <summary>
        /// 设置服务器证书
        /// </summary>
        /// <param name="serverSerial">服务器证书序列号［入参］</param>
        /// <returns>错误代码， 0 成功， <0 失败</returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_SetServerCer( String serverSerial);

        /// <summary>
        /// 退出deviceapi库，释放该库占用的资源
        /// </summary>
        /// <returns>错误代码，0成功， <0 失败</returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_Finalize();

        /// <summary>
        /// 生成业务请求报文(包括md5, 公钥签名，私钥加密)
        /// </summary>
        /// <param name="inputBuf">转换前的业务报文［入参］</param>
        /// <param name="inputLen">转换前的业务报文长度［入参］</param>
        /// <param name="outputBuf">转换后的业务报文［出参］</param>
        /// <param name="outputLen">转换后的业务报文长度［出参］</param>
        /// <returns>错误代码，0成功， <0 失败 </returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_GenerateBusinessRequest(byte[] inputBuf, uint inputLen, byte[] outputBuf, ref uint outputLen);

        /// <summary>
        /// 解析业务应答报文(包括：私钥解密，公钥验签，md5)
        /// </summary>
        /// <param name="inputBuf">转换前的业务报文［入参］</param>
        /// <param name="inputLen">转换前的业务报文长度［入参］</param>
        /// <param name="outputBuf">转换前的业务报文［出参］</param>
        /// <param name="outputLen">转换前的业务报文长度［出参］</param>
        /// <returns>错误代码，0成功， <0 失败</returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_DecompositBusinessAnswer(byte[] inputBuf, uint inputLen, byte[] outputBuf, ref uint outputLen);

        /// <summary>
        /// 获取证书序列号
        /// </summary>
        /// <param name="clientSerNum"> 客户端证书序列号［出参］</param>
        /// <param name="clientCerType">客户端证书类型［出参］</param>
        /// <param name="clientUserID">客户端证书客户机号［出参］</param>
        /// <returns>错误代码；0 成功； <0 失败 </returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_CertSerNum(byte[] clientSerNum, byte[] clientCerType, byte[] clientUserID);

        /// <summary>
        /// 获取当前usbkey的纳税人识别号和服务器号
        /// </summary>
        /// <param name="pbyTaxNumber">纳税人识别号和服务器号</param>
        /// <param name="pdwTaxNumberLen">返回纳税人识别号和服务器号的实际长度</param>
        /// <returns>错误代码；0 成功；信息≥0；错误<0 </returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_TaxNumber(byte[] pbyTaxNumber, out uint pdwTaxNumberLen);

        /// <summary>
        /// 判断是否有私钥
        /// </summary>
        /// <returns></returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_IfPrivateKey();

        /// <summary>
        /// 1.0标准报卡使用 0x07-蓝色 0x08-粉色
        /// 1.1标准报卡受票方税控客户端 0x20-金色
        /// 1.0标准报卡使用 0x09-税控设备客户端
        /// 1.1标准报卡受票方防伪税控客户端 0x30-金色 0x31-紫色
        /// {0x08, 0x31}-紫色金盘OK
        /// </summary>
        /// <param name="clientVersion">8个字节的协议版本</param>
        /// <returns></returns>
        [DllImport("ClientLib.dll")]
        private static extern uint client_ClientVersion(byte[] clientVersion);

        #endregion DLL导入方法

        /// <summary>
        /// 软证书的连接方法
        /// </summary>
        /// <param name="nsr"></param>
        /// <returns></returns>
        public static bool Connect(string[] nsr)
        {
            // Exactly four entries select the lookup overload, which reads only elements 1 to 3. A
            // null or differently sized array falls back to the registry/dialog route.
            if (nsr != null && nsr.Length == 4)
            {
                return ConnectSoftCert(nsr);
            }
            // Neither route here touches the hard key; ConnectHardCert is a separate entry point.
            if (ConnectSoftCert())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 连接软证书
        /// </summary>
        public static bool ConnectSoftCert(string[] nsr) {
            ClientCert cert = new ClientCert();
            // A null result means no certificate matched. The method then returns false and leaves
            // Nsrsbh, Fwqh and Zdh unchanged.
            CertItemInfo item = cert.checkCertExist(nsr[1], nsr[2], nsr[3]);
            if (item == null)
            {
                return false;
            }
            // Unlike the parameterless overload, this path sets only the three identity fields and
            // leaves UKEYSTATUS and UKEYHARD as they were.
            UKEYClient.Nsrsbh = item.NSRSBH;
            UKEYClient.Fwqh = TaxCardTool.ObjectToInt(item.KPJH);
            UKEYClient.Zdh = TaxCardTool.ObjectToInt(item.ZDHM);
            return true;
        }

        /// <summary>
        /// 连接软证书
        /// </summary>
        public static bool ConnectSoftCert()
        {
            Log.Info("[开始读取pfx证书或者硬key....]");
            // The remembered client serial comes from the registry value clientSerial via
            // SubString. An empty result counts as nothing remembered and leads straight to the
            // dialog.
            string xh = UKEYClient.SubString( UKEYClient.ReadRegedit("clientSerial"));
            ClientCert cert = new ClientCert();
            if (xh == "")
            {
                Log.Info("[本机器开始选择证书]");
                // The dialog is modal. Any result other than OK returns false before any shared
                // field is written.
                if (cert.ShowDialog() != DialogResult.OK)
                {
                    Log.Info("[未选择对应证书.]");
                    return false;
                }
                // After OK, the chosen certificate's details are read from ClientCert's static
                // properties, not from the cert instance.
                xh = ClientCert.ClientXh;
                UKEYClient.Nsrsbh = ClientCert.ClientSH;
                UKEYClient.Fwqh = TaxCardTool.ObjectToInt(ClientCert.ClientKPJH);
                UKEYClient.Zdh = TaxCardTool.ObjectToInt(ClientCert.ClientZDHM);
                // The serial is stored only when IsLastCert is set; otherwise the registry stays
                // empty and the dialog appears again on the next connect.
                if (ClientCert.IsLastCert)
                {
                    UKEYClient.WriteRegedit("clientSerial", xh);
                }
            }
            else
            {
                // A remembered serial is looked up first. When it still matches, no dialog is
                // shown and the registry value is left as it is.
                CertItemInfo item = cert.checkCertExist(xh);
                if (item != null)
                {
                    UKEYClient.Nsrsbh = item.NSRSBH;
                    UKEYClient.Fwqh = TaxCardTool.ObjectToInt(item.KPJH);
                    UKEYClient.Zdh = TaxCardTool.ObjectToInt(item.ZDHM);
                }else{
                    // A serial with no matching certificate falls back to the same dialog flow as
                    // the empty case, overwriting the registry value only when IsLastCert is set.
                    Log.Error("证书序号未找到对应证书，重新选择,序号："+xh);
                    if (cert.ShowDialog() != DialogResult.OK)
                    {
                        Log.Info("[未选择对应证书.]");
                        return false;
                    }
                    xh = ClientCert.ClientXh;
                    UKEYClient.Nsrsbh = ClientCert.ClientSH;
                    UKEYClient.Fwqh = TaxCardTool.ObjectToInt(ClientCert.ClientKPJH);
                    UKEYClient.Zdh = TaxCardTool.ObjectToInt(ClientCert.ClientZDHM);
                    if (ClientCert.IsLastCert)
                    {
                        UKEYClient.WriteRegedit("clientSerial", xh);
                    }
                }
            }
            // Both flags are set on every successful path of this overload, whether the
            // certificate came from the registry or the dialog.
            UKEYSTATUS = 1;
            UKEYHARD = 1;
            Log.Info("[完成读取pfx证书或者硬key.]");
            return true;
        }

        /// <summary>
        /// Returns true only after every native step succeeds. Each failure returns false with its
        /// own ErrCode (UKEY-0001 to UKEY-0006, or UKEY-0013 for exceptions) and usually a message
        /// in ErrMsg. Fields such as clientCerSerial, Nsrsbh and Fwqh may already be updated when a
        /// later step fails.
        /// </summary>
        public static bool ConnectHardCert()
        {
            ErrCode = "0000";
            ErrMsg = string.Empty;
            uint retValue = 9999;
            try
            {
                Log.Debug("开始读取硬证书....");
                retValue = client_Init();
                // The imports return uint, so a failure documented as "<0" arrives as a large
                // positive number; testing for non-zero catches both. Stopping here keeps every
                // later native call from running after a failed client_Init.
                if (retValue != 0)
                {
                    string msg = string.Format("client_Init调用失败，返回值={0}", retValue);
                    Log.Error(msg);
                    ErrCode = "UKEY-0001";
                    ErrMsg = msg;
                    return false;
                }
                // When SetCert accepts these saved serials, the selection call below is skipped
                // entirely.
                clientCerSerial = SubString( ReadRegedit("clientSerial"));
                serverCerSerial =SubString( ReadRegedit("serverSerial"));
                Log.Info("证书信息clientCerSerial: " + clientCerSerial + " serverCerSerial: " + serverCerSerial);
                // SetCert returns false both for an empty serial and for a native rejection;
                // either way control falls through to client_SelectCer.
                if (!SetCert(clientCerSerial, serverCerSerial))
                {
                    // The 64-byte buffers receive the selected serials. They are converted to
                    // strings before retValue is checked, so clientCerSerial and serverCerSerial
                    // are overwritten even when selection fails.
                    byte[] clientCerSerialTemp = new byte[64];
                    byte[] serverCerSerialTemp = new byte[64];

                    retValue = client_SelectCer(clientCerSerialTemp, serverCerSerialTemp);

                    clientCerSerial = TaxCardTool.GetString(clientCerSerialTemp);
                    serverCerSerial = TaxCardTool.GetString(serverCerSerialTemp);
                    if (retValue != 0)
                    {
                        string msg = string.Format("client_SelectCer调用失败，返回值={0}", retValue);
                        Log.Error(msg);
                        ErrCode = "UKEY-0002";
                        ErrMsg = msg;
                        return false;
                    }
                    // A zero return code with an empty serial is still treated as failure, with
                    // UKEY-0003.
                    if (string.IsNullOrEmpty(clientCerSerial) || string.IsNullOrEmpty(serverCerSerial))
                    {
                        string msg = "客户端或服务器证书为空，clientCer=" + clientCerSerial + "，serverCer=" + serverCerSerial;
                        Log.Error(msg);
                        ErrCode = "UKEY-0003";
                        ErrMsg = msg;
                        return false;
                    }
                    Log.Debug("客户端或服务器证书为空，clientCer=" + clientCerSerial + "，serverCer=" + serverCerSerial);
                    // If SetCert fails natively here, its ErrCode (UKEY-0004 or UKEY-0008) is
                    // replaced with UKEY-0004, while ErrMsg keeps the message SetCert wrote.
                    if (!SetCert(clientCerSerial, serverCerSerial))
                    {
                        Log.Error("证书设置错误");
                        ErrCode = "UKEY-0004";
                        return false;
                    }
                }

                // The whole 16-byte buffer is decoded as GBK, so any unused trailing bytes become
                // part of ukeyType too.
                byte[] clientVersion = new byte[16];
                retValue = client_ClientVersion(clientVersion);
                if (retValue != 0)
                {
                    string msg = string.Format("client_ClientVersion调用失败，返回值={0}", retValue);
                    Log.Error(msg);
                    ErrCode = "UKEY-0001";
                    ErrMsg = msg;
                    return false;
                }
                ukeyType = Encoding.GetEncoding("GBK").GetString(clientVersion);
                // Only taxNumberLen bytes of the 40-byte buffer are decoded. A reported length
                // beyond 40 makes GetString throw, which ends in UKEY-0013.
                byte[] taxNumber = new byte[40];
                uint taxNumberLen = 0;
                retValue = client_TaxNumber(taxNumber, out taxNumberLen);
                if (retValue != 0)
                {
                    string msg = string.Format("client_TaxNumber调用失败，返回值={0}", retValue);
                    Log.Error(msg);
                    ErrCode = "UKEY-0005";
                    ErrMsg = msg;
                    return false;
                }

                string[] nsr = Encoding.GetEncoding("GBK").GetString(taxNumber, 0, Convert.ToInt32(taxNumberLen)).Split('.');
                // The text is split on '.': for example, "ABC.3" gives Nsrsbh "ABC" and Fwqh 3.
                // Any other number of parts leaves Nsrsbh and Fwqh at their previous values and is
                // not treated as an error.
                if (nsr.Length == 2)
                {
                    Nsrsbh = nsr[0];
                    // On a non-numeric second part, TryParse has already set Fwqh to 0 before
                    // UKEY-0005 is returned.
                    if (!int.TryParse(nsr[1], out Fwqh))
                    {
                        string msg = "client_TaxNumber调用失败，服务器号获取失败，可能是证书选择不正确，返回值=" + nsr[1];
                        Log.Error(msg); 
                        ErrCode = "UKEY-0005";
                        ErrMsg = msg;
                        return false;
                    }
                }

                byte[] clientSerNum = new byte[20];
                byte[] clientCerType = new byte[20];
                byte[] clientUserID = new byte[20];
                retValue = client_CertSerNum(clientSerNum, clientCerType, clientUserID);
                // Zdh comes from the clientUserID buffer, which is converted before retValue is
                // checked.
                string strZdh = TaxCardTool.GetString(clientUserID);
                if (retValue != 0)
                {
                    string msg = string.Format("client_CertSerNum调用失败，返回值={0}", retValue);
                    Log.Error(msg);
                    ErrCode = "UKEY-0006";
                    ErrMsg = msg;
                    return false;
                }
                // Zdh must parse as an int and must not be -1; both failures report UKEY-0006.
                if (!int.TryParse(strZdh, out Zdh))
                {
                    string msg = "client_TaxNumber调用失败，终端号获取失败，可能是证书选择不正确，返回值=" + strZdh;
                    Log.Error(msg);
                    ErrCode = "UKEY-0006";
                    ErrMsg = msg;
                    return false;
                }
                if (Zdh == -1)
                {
                    string msg = "client_TaxNumber调用失败，终端号获取失败，可能是证书选择不正确，返回值=" + strZdh;
                    Log.Error(msg);
                    ErrCode = "UKEY-0006";
                    ErrMsg = msg;
                    return false;
                }

                // Registry writes happen only after every check passes, so a failed connect never
                // replaces serials that worked before.
                WriteRegedit("", "AlritecHardKey");
                WriteRegedit("clientSerial", clientCerSerial);
                WriteRegedit("serverSerial", serverCerSerial);

                // Clearing the error here also discards any code SetCert recorded when the saved
                // serials were rejected and a fresh selection then succeeded.
                ErrCode = "0000";
                ErrMsg = "";
                UKEYSTATUS = 1;
                UKEYHARD = 1;
                Log.Debug("完成读取硬证书....");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a failure to load ClientLib.dll or an overflow in
                // Convert.ToInt32, is logged and mapped to UKEY-0013.
                string msg = string.Format("UsbKeyClient.Connect调用出现异常，异常描述：{0}", ex.ToString());
                Log.Error(msg);
                ErrCode = "UKEY-0013";
                ErrMsg = msg;
                return false;
            }
        }

        /// <summary>
        /// 断开usbkey
        /// </summary>
        /// <returns></returns>
        public static bool DisConnect()
        {
            ErrCode = "0000";
            ErrMsg = string.Empty;
            uint retValue = 9999;
            try
            {
                retValue = client_Finalize();
                // UKEYSTATUS is cleared before the return code is checked, so it reads 0 even when
                // client_Finalize reports an error. Only an exception leaves it unchanged.
                UKEYSTATUS = 0;
                if (retValue != 0)
                {
                    string msg = string.Format("client_Finalize调用失败，返回值={0}", retValue);
                    Log.Error(msg);
                    ErrCode = "UKEY-0007";
                    ErrMsg = msg;
                    return false;
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("UsbKeyClient.DisConnect调用出现异常，异常描述：{0}", ex.ToString());
                Log.Error(msg);
                ErrCode = "UKEY-0012";
                ErrMsg = msg;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] CertEncryt(byte[] data)
        {
            ErrCode = "0000";
            ErrMsg = string.Empty;
            uint retValue = 9999;
            byte[] encryptOut = null; 
            uint encryptLen = 0;
           
            // A null data argument throws at data.Length and ends in the catch with UKEY-0011.
            try
            {
                //调用2次，主意输出区要足够大
                byte[] tempEncryptOut = null;
                // The first call passes a null buffer, marshalled as a null pointer, to obtain the
                // required output size in encryptLen.
                retValue = client_GenerateBusinessRequest(data, (uint)data.Length, tempEncryptOut, ref encryptLen);

                // Because retValue is uint, "> 0" means the same as "!= 0": any non-zero code
                // fails, with UKEY-0009 for the size query and UKEY-0010 for the real call.
                if (retValue > 0)
                {
                    string msg = string.Format("client_GenerateBusinessRequest调用失败，返回值={0}", retValue);
                    Log.Error(msg);
                    ErrCode = "UKEY-0009";
                    ErrMsg = msg;
                    return null;
                }

                // The buffer is sized from the first call's length, and the copy below uses the
                // length reported by the second call. If that length exceeds the buffer,
                // Array.Copy throws and the result is null with UKEY-0011.
                tempEncryptOut = new byte[encryptLen];
                retValue = client_GenerateBusinessRequest(data, (uint)data.Length, tempEncryptOut, ref encryptLen);

                if (retValue > 0)
                {
                    string msg = string.Format("client_GenerateBusinessRequest调用失败，返回值={0}", retValue);
                    Log.Error(msg);
                    ErrCode = "UKEY-0010";
                    ErrMsg = msg;
                    return null;
                }

                encryptOut = new byte[encryptLen];
                Array.Copy(tempEncryptOut, encryptOut, encryptLen);

                return encryptOut;
            }
            catch (Exception ex)
            {
                string error = string.Format("CertEncryt调用出现异常，异常描述：{0}", ex.ToString());
                Log.Error(error);
                ErrCode = "UKEY-0011";
                ErrMsg = error; 
                return null;
            }
        }

        /// <summary>
        /// 设置客户端序列号和服务器序列号
        /// </summary>
        /// <param name="clientCerSerial"></param>
        /// <param name="serverCerSerial"></param>
        /// <returns></returns>
        private static bool SetCert(string clientCerSerial, string serverCerSerial)
        {
            // Empty input returns false without calling the library or setting ErrCode, so
            // ConnectHardCert moves on to client_SelectCer without an error being recorded here.
            if (string.IsNullOrEmpty(clientCerSerial) || string.IsNullOrEmpty(serverCerSerial))
            {
                return false;
            }
            // The client certificate is set before the server one. If the server call then fails,
            // the client setting is not rolled back.
            uint retValue = client_SetClientCer(clientCerSerial);
            if (retValue != 0)
            {
                string msg = string.Format("client_SetClientCer调用失败，返回值={0}", retValue);
                Log.Error(msg);
                ErrCode = "UKEY-0004";
                ErrMsg = msg;
                return false;
            }
            retValue = client_SetServerCer(serverCerSerial);
            if (retValue != 0)
            {
                string msg = string.Format("client_SetServerCer调用失败，返回值={0}", retValue);
                Log.Error(msg);
                ErrCode = "UKEY-0008";
                ErrMsg = msg;
                return false;
            }
            return true;
        }

        public static string GetClientVersion()
        {
            // Holds the value saved by ConnectHardCert once client_ClientVersion succeeds, even if
            // a later step of that connect fails; before that it is whatever ukeyType holds in
            // UKEYClient.
            return ukeyType;
        }
    }
}
