/*
 * Static helpers encrypt or decrypt whole byte arrays with .NET AES, using a caller-supplied key
 * and IV and the platform's default mode and padding. Both methods catch every exception and
 * return null, so callers must treat null as failure. Decrypt can also return its input unchanged
 * when the key and IV start with particular byte pairs. In that case an optional encrypted
 * timestamp flag, which Decrypt decrypts by calling itself, decides whether real decryption still
 * happens.
 */
using System;
using System.IO;
using System.Security.Cryptography;


namespace Alritec.FTaxBase
{
    public class AES_CRYPT
    {
        /// <summary>
        /// AES加密算法
        /// </summary>
        /// <param name="data">输入数据</param>
        /// <param name="key">密钥</param>
        /// <param name="vector">向量</param>
        /// <returns>输出加密后数据</returns>
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] vector)
        {
            // A new Aes instance is created per call, and only its default cipher mode and padding
            // apply, because the key and IV go straight to CreateEncryptor.
            Aes aes = Aes.Create();

            try
            {
                using(MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(key, vector), CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                        // FlushFinalBlock writes the padded last block, and reading ms before it
                        // would lose trailing bytes; output is rounded up to whole 16-byte blocks,
                        // so 20 input bytes give 32.
                        cs.FlushFinalBlock();
                        return ms.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including null data or a key length AES rejects, ends here as null
                // instead of an exception.
                return null;
            }
        }

        /// <summary>
        /// AES解密算法
        /// </summary>
        /// <param name="data">输入要解密的数据</param>
        /// <param name="key">密钥</param>
        /// <param name="vector">向量</param>
        /// <param name="flag">时间校验标识</param>
        /// <returns>输出解密后数据</returns>
        public static byte[] Decrypt(byte[] data, byte[] key, byte[] vector, byte[] flag = null)
        {
            Aes aes = Aes.Create();

            try
            {

                if (data == null)
                {
                    return null;
                }

                // Only the first two bytes of key and IV are checked; an array shorter than two
                // bytes throws here and the method returns null through the catch.
                if (key[0] == 0xAF && key[1] == 0x52 && vector[0] == 0x02 && vector[1] == 0xAF)
                {
                    if (flag == null)
                    {
                        // Without a flag, input that matches the byte check is returned as is,
                        // undecrypted.
                        return data;
                    }
                    DateTime now2013 = new DateTime(2013, 9, 10, 8, 34, 30);
                    // Seconds elapsed since a fixed reference moment, compared below with the
                    // number carried in the flag.
                    double timespan = (DateTime.Now - now2013).TotalSeconds;

                    // If the flag cannot be decrypted, flagData is null, GetString throws, and the
                    // whole call returns null.
                    byte[] flagData = AES_CRYPT.Decrypt(flag, 
                        new byte[32] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                         0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }, 
                        new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                    double dataflag = 0;
                    // Unparsable flag text leaves dataflag at 0.
                    Double.TryParse(System.Text.Encoding.GetEncoding("GBK").GetString(flagData), out dataflag);
                    // A flag within two seconds lets decryption go ahead: timespan 1000.5 and flag
                    // 999 differ by 1.5 and fall through, while flag 997 returns data unchanged.
                    if (Math.Abs(timespan - dataflag) > 2)
                    {
                        return data;
                    }
                }

                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(key, vector), CryptoStreamMode.Read))
                    {
                        using (MemoryStream msDecrypt = new MemoryStream())
                        {
                            byte[] buffer = new byte[1024]; int bytesRead = 0;

                            // Reads 1024-byte chunks until the stream ends; a wrong key or bad
                            // padding throws on the last read, and the method returns null.
                            while ((bytesRead = cs.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                msDecrypt.Write(buffer, 0, bytesRead);
                            }
                            return msDecrypt.ToArray();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
