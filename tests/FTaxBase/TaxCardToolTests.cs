/*
 * Checks TaxCardTool's static helpers by feeding them literal input and comparing the results. It
 * covers GBK text and Base64 conversion, date formatting, lenient object-to-number conversion,
 * error-code parsing, file and byte serialization, and the numbered XML forms that
 * Deserialize(byte[], int) turns into typed results. The expected values fix the conversion rules,
 * including what comes back for empty, null, malformed or repeated input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Alritec.FTaxBase;
using Xunit;

namespace Tests.FTaxBase
{
    public class TaxCardToolTests
    {
        [Fact]
        public void ConvertsTextDatesAndValues()
        {
            // In GBK each of the two Chinese characters takes two bytes and the letter takes one,
            // so GetByteCount gives 5 and GetString(gbk, 2, 2) returns only the second character.
            byte[] gbk = TaxCardTool.GetBytes("税控A");
            Assert.Equal(new byte[] { 0xCB, 0xB0, 0xBF, 0xD8, 0x41 }, gbk);
            Assert.Equal("税控A", TaxCardTool.GetString(gbk));
            Assert.Equal("控", TaxCardTool.GetString(gbk, 2, 2));
            Assert.Equal(5, TaxCardTool.GetByteCount("税控A"));
            Assert.Equal("AQI=", TaxCardTool.ToBase64String(new byte[] { 1, 2 }));
            Assert.Equal("", TaxCardTool.ToBase64String(null));
            Assert.Equal(new byte[] { 1, 2 }, TaxCardTool.FromBase64String("AQI="));
            Assert.Equal("2024-03-05 07:08:09", new DateTime(2024, 3, 5, 7, 8, 9).FormatDateTime());
            // FormatDateTimeEx accepts slashes and dots as separators and rewrites them into the
            // dash-and-colon form that FormatDateTime produces.
            Assert.Equal("2024-03-05 07:08:09", "2024/03/05 07.08.09".FormatDateTimeEx());
            // The ObjectTo* converters trim spaces and give zero for text that does not parse or
            // for DBNull. They keep the full range of their target type, as the ushort maximum and
            // the value past Int32 show.
            Assert.Equal(12.5, TaxCardTool.ObjectToDouble(" 12.5 "));
            Assert.Equal(7, TaxCardTool.ObjectToInt("7"));
            Assert.Equal(0, TaxCardTool.ObjectToInt("x"));
            Assert.Equal((ushort)65535, TaxCardTool.ObjectToushort("65535"));
            Assert.Equal((byte)0, TaxCardTool.ObjectToByte(DBNull.Value));
            Assert.Equal(5000000000L, TaxCardTool.ObjectToInt64("5000000000"));
            Assert.Equal(1.25m, TaxCardTool.ObjectToDecimal("1.25"));
            Assert.True(TaxCardTool.ObjectToBool("是"));
            Assert.False(TaxCardTool.ObjectToBool("0"));
            Assert.Equal(new DateTime(2024, 3, 5), TaxCardTool.ObjectToDateTime("2024-03-05"));
        }

        /// <summary>
        /// The number after the first underscore is taken, up to any further underscore, and bare
        /// digits parse directly. Text with no number gives 1, and empty or null gives -1.
        /// </summary>
        [Theory]
        [InlineData("0000", 0)]
        [InlineData("0", 0)]
        [InlineData("KPS_11115", 11115)]
        [InlineData("TCD_90044_1", 90044)]
        [InlineData("12", 12)]
        [InlineData("ERR", 1)]
        [InlineData("", -1)]
        [InlineData(null, -1)]
        public void GetReturnErrCodeReadsServerAndDeviceCodes(string code, int expected)
        {
            Assert.Equal(expected, TaxCardTool.GetReturnErrCode(code));
        }

        [Fact]
        public void SerializesToFilesAndBytes()
        {
            List<int> list = new List<int> { 3, 1, 4 };
            string file = Path.GetTempFileName();
            try
            {
                // The bool picks the file format. The bytes written with false can also be read
                // through the TransportType.Soap byte overload.
                TaxCardTool.Serialize(true, file, list);
                Assert.Equal(list, (List<int>)TaxCardTool.Deserialize(true, file));
                TaxCardTool.Serialize(false, file, list);
                Assert.Equal(list, (List<int>)TaxCardTool.Deserialize(false, file));
                Assert.Equal(list, (List<int>)TaxCardTool.Deserialize(File.ReadAllBytes(file), TransportType.Soap));
            }
            finally
            {
                File.Delete(file);
            }
            // Once the file is deleted, Deserialize returns null instead of throwing.
            Assert.Null(TaxCardTool.Deserialize(true, file));

            byte[] bytes = TaxCardTool.Serialize((object)list);
            Assert.Equal(list, (List<int>)TaxCardTool.Deserialize(bytes, TransportType.Binary));
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, list);
                // The byte overload's output has the same length as BinaryFormatter's output for
                // the same list, and TransportType.Binary reads it back.
                Assert.Equal(stream.Length, bytes.Length);
            }
        }

        /// <summary>
        /// Encodes the XML as UTF-8 and passes the form number, which selects the root element and
        /// result type Deserialize expects.
        /// </summary>
        private static object Xml(string xml, int type)
        {
            return TaxCardTool.Deserialize(Encoding.UTF8.GetBytes(xml), type);
        }

        [Fact]
        public void DeserializesEachXmlForm()
        {
            ClearCardInfo clear = (ClearCardInfo)Xml("<ClearInfo><InvKind>2</InvKind><InvPeriod>1</InvPeriod><CSTime>2024-03-01</CSTime></ClearInfo>", 0);
            Assert.Equal((ushort)2, clear.InvKind);
            Assert.Equal("2024-03-01", clear.CSTime);
            List<ClearCardInfo> clears = (List<ClearCardInfo>)Xml("<ClearCardInfos><ClearInfo><InvKind>0</InvKind><InvPeriod>3</InvPeriod></ClearInfo><ClearInfo><InvKind>51</InvKind><InvPeriod>4</InvPeriod></ClearInfo></ClearCardInfos>", 1);
            Assert.Equal(new ushort[] { 3, 4 }, clears.ConvertAll(c => c.InvPeriod).ToArray());
            // keyFlagNo lies beyond the uint range and has to survive as a ulong. The InvSeqNo
            // element fills the InvSqeNo property, and CancelFlag "1" becomes true.
            InvDetail detail = (InvDetail)Xml("<InvDetailInfo><Amount>10.5</Amount><InvNo>123</InvNo><InvSeqNo>S1</InvSeqNo><CancelFlag>1</CancelFlag><TypeCode>1100</TypeCode><keyFlagNo>4294967296</keyFlagNo></InvDetailInfo>", 2);
            Assert.Equal(10.5, detail.Amount);
            Assert.Equal(123u, detail.InvNo);
            Assert.Equal("S1", detail.InvSqeNo);
            Assert.True(detail.CancelFlag);
            Assert.Equal(4294967296ul, detail.KeyFlagNo);
            Assert.Equal(new List<string> { "20240315", "20240320" }, (List<string>)Xml("<DateInfo><LastRepDate>20240315</LastRepDate><LockedDate>20240320</LockedDate></DateInfo>", 3));
            // A date form with an empty element yields null rather than a partial list.
            Assert.Null(Xml("<DateInfo><LastRepDate></LastRepDate><LockedDate>1</LockedDate></DateInfo>", 3));
            UnlockInvoice unlock = (UnlockInvoice)Xml("<UnlockInvoiceInfo><Kind>2</Kind><Number>N1</Number><Buffer>AQI=</Buffer><Machine>3</Machine></UnlockInvoiceInfo>", 4);
            Assert.Equal(new byte[] { 1, 2 }, unlock.Buffer);
            Assert.Equal(3, unlock.Machine);
            // Form 5 returns an InvReadReValue even when the root holds no known child.
            Assert.IsType<InvReadReValue>(Xml("<UnlockInvoiceInfo><A>1</A></UnlockInvoiceInfo>", 5));
            // An AmountTypeItem with no children is dropped, so only the filled item remains.
            List<InvoiceAmountType> amounts = (List<InvoiceAmountType>)Xml("<InvoiceAmountTypes><AmountTypeItem><InvType>0</InvType><KPMoney>100</KPMoney><TPMoney>5</TPMoney></AmountTypeItem><AmountTypeItem/></InvoiceAmountTypes>", 6);
            Assert.Equal("100", Assert.Single(amounts).KPMoney);
            Assert.Equal(new List<int> { 1, 2, 3 }, (List<int>)Xml("<DateInfo><LastRepDate>1</LastRepDate><LockedDate>2</LockedDate><NextRepDate>3</NextRepDate></DateInfo>", 7));
            // Form 8 maps each child element name to its trimmed text. A repeated name makes the
            // whole result null.
            Dictionary<string, string> extend = (Dictionary<string, string>)Xml("<Data><A> 1 </A><B>x</B></Data>", 8);
            Assert.Equal("1", extend["A"]);
            Assert.Null(Xml("<Data><A>1</A><A>2</A></Data>", 8));
            InvVolumeFace face = Assert.Single((List<InvVolumeFace>)Xml("<Data><InvVolumeFace><InvNo>9</InvNo><InvCode>C1</InvCode><Count>25</Count><Flag>1</Flag></InvVolumeFace></Data>", 9));
            Assert.Equal(9u, face.InvNo);
            Assert.Equal((ushort)25, face.Count);
            InvSimpleDetail simple = Assert.Single((List<InvSimpleDetail>)Xml("<Data><SimpleDetail><InvNo>8</InvNo><Index>I</Index><TypeCode>T</TypeCode></SimpleDetail></Data>", 10));
            Assert.Equal("T", simple.TypeCode);
            // Both an empty Data root for form 11 and a root that does not match the form give
            // null.
            Assert.Null(Xml("<Data/>", 11));
            Assert.Null(Xml("<Other/>", 0));
        }
    }
}
