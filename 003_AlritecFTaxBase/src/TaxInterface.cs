/*
 * Encrypts and decrypts byte arrays with DES under one fixed key and IV, and declares plain data
 * holders for download progress and for special invoice error details. The two DESTool methods
 * mirror each other, so bytes from EncryptDES come back through DecryptDES only while both use the
 * same key and IV. Neither method keeps state between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;


namespace Alritec.FTaxBase
{
    internal class DESTool
    {
        /// <summary>
        /// Returns the ciphertext padded up to whole 8-byte blocks under the provider's default CBC
        /// mode and PKCS7 padding: 13 input bytes give 16, and 16 give 24. On any exception it
        /// returns the input array itself.
        /// </summary>
        internal static byte[] EncryptDES(byte[] inputByteArray)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes("KEY_PLHD");
                byte[] rgbIV = Encoding.UTF8.GetBytes("IV__PLHD");
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                MemoryStream baseStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(baseStream, provider.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cryptoStream.Write(inputByteArray, 0, inputByteArray.Length);
                // Writes the padded final block. Without this call, that block would be missing
                // from the array returned below.
                cryptoStream.FlushFinalBlock();
                return baseStream.ToArray();
            }
            catch
            {
                return inputByteArray;
            }
        }

        /// <summary>
        /// Reverses EncryptDES. If the input is not made of whole blocks or its padding does not
        /// check out, the exception is caught and the same input array is returned.
        /// </summary>
        internal static byte[] DecryptDES(byte[] inputByteArray)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes("KEY_PLHD");
                byte[] rgbIV = Encoding.UTF8.GetBytes("IV__PLHD");
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                MemoryStream baseStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(baseStream, provider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cryptoStream.Write(inputByteArray, 0, inputByteArray.Length);
                cryptoStream.FlushFinalBlock();
                return baseStream.ToArray();
            }
            catch
            {
                return inputByteArray;
            }
        }
    }

    /// <summary>
    /// Carries download progress. The setters store values without checks, so nothing keeps
    /// BytesReceived within TotalBytes.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        private int bytesReceived; //已接收字节
        private int totalBytes; //总共字节
        private byte[] receivedData; //收到的数据

        /// <summary>
        /// 已接收字节
        /// </summary>
        public int BytesReceived
        {
            get { return bytesReceived; }
            set { bytesReceived = value; }
        }

        /// <summary>
        /// 总共字节
        /// </summary>
        public int TotalBytes
        {
            get { return totalBytes; }
            set { totalBytes = value; }
        }

        /// <summary>
        /// 收到的数据
        /// </summary>
        public byte[] ReceivedData
        {
            get { return receivedData; }
            set { receivedData = value; }
        }
    }

    /// <summary>
    /// 专用发票错误信息
    /// </summary>
    public class ErrInvFace
    {
        /// <summary>
        /// 错误类型
        /// </summary>
        public int Type;
        /// <summary>
        /// 错误号
        /// </summary>
        public int ErrNo;
        /// <summary>
        /// 发票代码
        /// </summary>
        public string InvCode;
        /// <summary>
        /// 发票号码
        /// </summary>
        public uint InvNo;
        /// <summary>
        /// 发票张数
        /// </summary>
        public int Count;
        /// <summary>
        /// 保留
        /// </summary>
        public byte[] Reserve = new byte[6];
    }

    internal class HashCode
    {
    }
}
