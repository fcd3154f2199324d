/*
 * Checks the card's cryptographic jobs against values computed locally in the test. These are
 * IDEA-ECB encryption with the key taken from the device text, decryption of invoice text under a
 * per-invoice key derived from that encryption, and a 9-byte SHA-1 of the tax code. The private
 * Encrypt helper is the reference in both directions: it predicts what the card's IDEAEncrypt
 * returns, and it builds the ciphertext that DBDecrypt and XXFPDecrypt must undo. Every check runs
 * inside WithCard, so a card is open only for the lambda.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Alritec.FTaxBase;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using Xunit;

namespace Tests.FTaxBase
{
    /// <summary>IDEA encryption through the server (C015), local decryption, the hashed tax codes (C019, C001).</summary>
    [Collection("TaxCard")]
    public class CryptoTests
    {
        /// <summary>
        /// GB18030 turns the Chinese strings into bytes, and the string overload of IDEAEncrypt is
        /// expected to give the same text as encrypting those bytes and decoding them back.
        /// </summary>
        private static readonly Encoding Gb = Encoding.GetEncoding("GB18030");
        private readonly TaxCardFixture kp;

        public CryptoTests(TaxCardFixture kp)
        {
            this.kp = kp;
        }

        private byte[] CardKey
        {
            // Takes the run of word characters after "IdeaKey=" in the fixture's device text and
            // hex-decodes it into the IDEA key.
            get { return Hex.Decode(Regex.Match(kp.DeviceText, @"IdeaKey=(\w+)").Groups[1].Value); }
        }

        /// <summary>IDEA-ECB encryption of data padded with '\0' to whole blocks.</summary>
        private static byte[] Encrypt(byte[] key, byte[] data)
        {
            // Rounds the length up to a multiple of 8, so 15 bytes give 16 with one zero byte of
            // padding.
            byte[] blocks = new byte[(data.Length + 7) / 8 * 8];
            Array.Copy(data, blocks, data.Length);
            IdeaEngine engine = new IdeaEngine();
            engine.Init(true, new KeyParameter(key));
            for (int i = 0; i < blocks.Length; i += 8)
            {
                // Each 8-byte block is encrypted in place on its own, with no chaining between
                // blocks.
                engine.ProcessBlock(blocks, i, blocks, i);
            }
            return blocks;
        }

        [Fact]
        public void IdeaEncryptIsTheCardsEncryptionAndNullOnServerError()
        {
            byte[] plain = Encoding.ASCII.GetBytes("110020413001200");
            kp.WithCard(null, card =>
            {
                Assert.Equal(Encrypt(CardKey, plain), card.IDEAEncrypt(plain));
                Assert.Equal(Gb.GetString(Encrypt(CardKey, Gb.GetBytes("发票"))), card.IDEAEncrypt("发票"));
            });
            // With the IdeaKey entry prefixed by '#', the server call fails, both overloads return
            // null, and RetCode holds 10015.
            kp.WithCard(kp.DeviceText.Replace("IdeaKey=", "#IdeaKey="), card =>
            {
                Assert.Null(card.IDEAEncrypt(plain));
                Assert.Null(card.IDEAEncrypt("发票"));
                Assert.Equal(10015, card.RetCode);
            });
        }

        [Fact]
        public void DecryptsTextEncryptedWithTheInvoiceKey()
        {
            // The invoice's key: the card's encryption of the type code and digits 3-8 of the
            // number, with "123456789012345" added to its first 15 bytes.
            byte[] key = Encrypt(CardKey, Encoding.ASCII.GetBytes("1100204130" + "012001"));
            // The add wraps in a byte, so 0xF0 plus '1' (0x31) gives 0x21. Only the first 15 of
            // the key's 16 bytes change.
            for (int i = 0; i < 15; i++)
            {
                key[i] += (byte)"123456789012345"[i];
            }
            string text = "北京阿尔泰克 办公用品";
            byte[] blocks = Encrypt(key, Gb.GetBytes(text));
            // Stored as the blocks, their count, and the column's trailing spaces.
            byte[] cipher = new byte[blocks.Length + 3];
            blocks.CopyTo(cipher, 0);
            // The text is 21 GB18030 bytes, padded to 24, so the count byte is 3.
            cipher[blocks.Length] = (byte)(blocks.Length / 8);
            cipher[blocks.Length + 1] = cipher[blocks.Length + 2] = (byte)' ';
            kp.WithCard(null, card =>
            {
                // DBDecrypt takes the type code with a two-character prefix and the number as an
                // int. The result must drop the count byte, the spaces and the zero padding to
                // match the text.
                Assert.Equal(text, card.DBDecrypt("031100204130", 12001, cipher));
                List<byte[]> list = new List<byte[]> { cipher, new byte[0], Gb.GetBytes("明文 text") };
                // An empty entry comes back as "", and bytes that are not in the stored layout
                // come back read as plain GB18030 text.
                Assert.Equal(new[] { text, "", "明文 text" }, card.XXFPDecrypt("1100204130", 12001, list));
            });
        }

        [Fact]
        public void HashTaxCodesAreTheCardsHash()
        {
            byte[] expected = new byte[9];
            using (SHA1 sha = SHA1.Create())
            {
                // The expected value is the first 9 bytes of SHA-1 over the GBK bytes of the
                // fixture's tax code.
                Array.Copy(sha.ComputeHash(Encoding.GetEncoding("GBK").GetBytes(kp.TaxCode)), expected, 9);
            }
            kp.WithCard(null, card =>
            {
                byte[] hash;
                // The out overload returns a status string beside the hash. GetHashTaxCode gives
                // the same 9 bytes as 12 Base64 characters.
                Assert.Equal("0000", card.Get9BitHashTaxCode(out hash));
                Assert.Equal(expected, hash);
                Assert.Equal(expected, card.Get9BitHashTaxCode());
                Assert.Equal(Convert.ToBase64String(expected), card.GetHashTaxCode());
            });
        }
    }
}
