/*
 * Holds a platform's authentication result, together with its type and number, as plain settable
 * properties.
 */
namespace Alritec.FTaxBase
{
    public class PubSvrPlatformAuth
    {
        /// <summary>
        /// Until set, HaveAuth is false and both strings are null; PlatformType is a string, so its
        /// codes 0, 1 and 2 are stored as text.
        /// </summary>
        private bool _haveAuth;
        private string _platformType;
        private string _platformNo;

        /// <summary>
        /// 平台是否认证校验通过
        /// </summary>
        public bool HaveAuth
        {
            get { return _haveAuth; }
            set { _haveAuth = value; }
        }
        /// <summary>
        /// 统计方式 0：无统计，1：安全芯片，2：银行卡
        /// </summary>
        public string PlatformType
        {
            get { return _platformType; }
            set { _platformType = value;}
        }
        /// <summary>
        /// 统计号码
        /// </summary>
        public string PlatformNO
        {
            get { return _platformNo; }
            set { _platformNo = value; }
        }
    }

}
