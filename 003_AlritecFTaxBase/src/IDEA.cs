/*
 * Wraps BouncyCastle's IDEA engine. GetEncryptoKey stores the key, and IdeaCrypto runs each 8-byte
 * block independently in the requested direction, then decodes the output bytes as GB18030 text.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// IDEA分组加解密（ECB，每组8字节），结果按GB18030文本返回
    /// </summary>
    public class IDEA
    {
        private byte[] _key;

        /// <summary>
        /// 设置16字节密钥
        /// </summary>
        public void GetEncryptoKey(byte[] key)
        {
            _key = key;
        }

        /// <summary>
        /// 准备解密密钥；解密子密钥在IdeaCrypto(data, false)时由同一密钥导出，这里无需另算
        /// </summary>
        public void MakeDecryptoKey()
        {
        }

        /// <summary>
        /// 加密或解密data（长度为8的倍数），返回结果的GB18030文本，去掉末尾的'\0'
        /// </summary>
        public string IdeaCrypto(byte[] data, bool encrypt)
        {
            IdeaEngine engine = new IdeaEngine();
            engine.Init(encrypt, new KeyParameter(_key));
            byte[] result = new byte[data.Length];
            // A trailing partial block is not processed, and its bytes stay zero in result.
            for (int i = 0; i + 8 <= data.Length; i += 8)
            {
                engine.ProcessBlock(data, i, result, i);
            }
            // Zero bytes used as padding are cut from the end of the text.
            return Encoding.GetEncoding("GB18030").GetString(result).TrimEnd('\0');
        }
    }
}
