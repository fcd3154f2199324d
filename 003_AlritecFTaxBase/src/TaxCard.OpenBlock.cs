/*
 * Decodes the byte buffer returned when the tax device is opened and loads it into this TaxCard's
 * fields, chiefly _stateInfo, _invSQInfo, the special and common rate lists _zpfpTaxRate and
 * _ptfpTaxRate, and _extandParams. Fixed header fields come first, then two rate-authorisation
 * blocks, then a tag-length-value section starting at offset 237, then fixed flags from offset
 * 4096. A variable-length per-invoice-type limits block follows at 4355, and its length decides
 * where the common rates, cipher version and card dates are read. Order matters: tag 6 builds the
 * PZSQType list, the 4355 block updates or extends it, and the rate lists then overwrite the
 * TaxRate lists of types "0" and "2". A final clock and taxpayer-type check may append a 1% rate
 * to every entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        /// <summary>
        /// The caller must pass the whole open-device buffer, which must reach at least 4357 +
        /// vLen1 + 38 bytes because the card dates are read there. A shorter buffer, or a tag whose
        /// length runs past the end, raises an out-of-range exception. Only the final date parse
        /// catches its own error, so any other exception leaves the card state partly updated.
        /// </summary>
        private void jxkkcsh(byte[] outPara)
        {
            // These two fields are reset before parsing so that values from an earlier open do not
            // survive when tags 34 or 38 are absent from this buffer.
            _oldTaxCode = "";
            _cpyAuthList = null;
            // Byte 0 is offset by 46 to give the exponent passed to CommonTool.ToPow10; for
            // example, a byte of 50 gives an exponent of 4.
            int invLimitTemp = outPara[0] - 46;
            Log.Info("jxkkcsh _stateInfo.InvLimit oragion:" + invLimitTemp.ToString());
            _stateInfo.InvLimit = CommonTool.ToPow10(invLimitTemp);
            Log.Info("jxkkcsh _stateInfo.InvLimit:" + BitConverter.ToString(outPara, 0, 2) + "invLimit:" + _stateInfo.InvLimit.ToString());
            // The tax code is read only when byte 2 is above 32, the space character. Otherwise
            // the field keeps its earlier value.
            if (outPara[2] > 32)
            {
                // Sixteen GBK bytes are read, covering offsets 2 to 17.
                _stateInfo.TaxCode = Encoding.GetEncoding("GBK").GetString(outPara, 2, 16);
            }
            // The device clock occupies the seven bytes starting at offset 18. It is used below to
            // choose which default rates are added.
            _ftaxClock = CommonTool.AcqTaxDateTime(outPara, 18, 7, 2);

            // The report date is taken from the four bytes starting at offset 32.
            _repDate = CommonTool.AcqTaxDateTime(outPara, 32, 4, 2);
            // Offsets 40 to 44 are one-byte status flags, stored unchanged with no range check.
            _stateInfo.IsInvEmpty = outPara[40];
            _stateInfo.IsRepReached = outPara[41];
            _stateInfo.IsLockReached = outPara[42];
            _stateInfo.IsMainMachine = outPara[43];
            _stateInfo.IsWithChild = outPara[44];
            // The machine number is split across the buffer, with the high byte at offset 1 and
            // the low byte at offset 45. For example, 0x01 and 0x02 give 258. The sum never
            // exceeds 65535, so the UInt16 conversions cannot overflow.
            ushort machineNumberHigh = Convert.ToUInt16(outPara[1] * 256);
            _stateInfo.MachineNumber = Convert.ToUInt16(outPara[45] + machineNumberHigh);
            //是否主机
            if (_stateInfo.IsMainMachine > 0)
            {
                // A main machine is always recorded with machine number 0, whatever value is at
                // offsets 1 and 45.
                _machine = 0;
            }
            else
            {
                _machine = _stateInfo.MachineNumber;
            }
            Log.Debug(string.Format("开启金税设备：是否主机{0}，开票机号{1}，开票机数量{2}", _stateInfo.IsMainMachine, _machine, _stateInfo.MachineNumber));
            // Offset 46 holds the length of the name that starts at offset 47. When the length is
            // zero, _corporation keeps its earlier value.
            int corporationLength = outPara[46];
            if (corporationLength > 0)
            {
                _corporation = Encoding.GetEncoding("GBK").GetString(outPara, 47, corporationLength).Trim();
            }
            Log.Info("Size：" + corporationLength.ToString() + "，_corporation" + _corporation);

            Int64 curInvTime = Convert.ToInt64(_ftaxClock.ToString("yyyyMMdd"));
            // The last report date is built from the six single bytes at offsets 155 to 160.
            _lastRepDate = CommonTool.AcqTaxDateTime(outPara[155], outPara[156], outPara[157], outPara[158], outPara[159], outPara[160], 0);

            _stateInfo.CompanyType = outPara[161];
            _stateInfo.TutorialFlag = outPara[162];
            _stateInfo.BigAmountInvCount = outPara[163];
            _stateInfo.ICCapacity = outPara[164];
            _stateInfo.MajorVersion = outPara[165];   //主版本号
            _stateInfo.MinorVersion = outPara[166];   //此版本号
            // CompanyAuth is empty when offset 167 holds zero. Otherwise it is the ten bytes from
            // offset 167 decoded with the default encoding.
            _stateInfo.CompanyAuth = (outPara[167] == 0) ? "" : Encoding.Default.GetString(outPara, 167, 10);

            // The text read at offset 167 is forced to exactly ten characters followed by ';'. For
            // example, "ABC" becomes "ABC       ;", and a 12-character string is cut to its first
            // ten.
            _corpAgent = CommonTool.GetStingByteArray(outPara, 167);
            if (_corpAgent.Length > 10)
            {
                _corpAgent = _corpAgent.Substring(0, 10) + ";";
            }
            else
            {
                _corpAgent = _corpAgent.PadRight(10, ' ') + ";";
            }

            // The tax code read from offsets 2 to 17 is replaced here by the _taxCode field, so
            // the buffer value does not survive in _stateInfo.
            _stateInfo.TaxCode = _taxCode;

            //解析税率
            string specialTaxRateNoTax = "";
            string specialTaxRate = "";
            // A value of 0xFF at offset 177 means there is no tax-exclusive special-invoice rate
            // block. Otherwise GetTaxRateString is given everything from offset 177 to the end of
            // the buffer.
            if (outPara[177] != 0xFF)//增值税专票税率授权，不含税
            {
                byte[] specialTaxRateNoTaxInfo = CommonTool.GetSubArray(outPara, 177, outPara.Length - 177);
                specialTaxRateNoTax = GetTaxRateString(specialTaxRateNoTaxInfo);
                Log.Info("=====专票不含税税率授权：" + specialTaxRateNoTax);
            }
            // The tax-inclusive block follows at offset 207, 30 bytes after the first, and again
            // 0xFF means it is absent.
            if (outPara[207] != 0xFF)//增值税专票税率授权，含税
            {
                byte[] specialTaxRateInfo = CommonTool.GetSubArray(outPara, 207, outPara.Length - 207);
                specialTaxRate = GetTaxRateString(specialTaxRateInfo);
            }
            Log.Info("=====专票含税税率授权：" + specialTaxRate);

            // Both special-invoice lists are rebuilt from scratch on each open. Each
            // comma-separated item is a percentage divided by 100, so "17" becomes 0.17. Items
            // that fail TryParse are skipped, so an absent block adds nothing.
            _zpfpTaxRate.TaxRateNoTax.Clear();
            _zpfpTaxRate.TaxRateTax.Clear();
            string[] Temp1 = specialTaxRateNoTax.Split(',');
            foreach (string item in Temp1)
            {
                double tempValue = 0;
                if (double.TryParse(item, out tempValue))
                {
                    _zpfpTaxRate.TaxRateNoTax.Add(tempValue / 100);
                }
            }
            string[] Temp2 = specialTaxRate.Split(',');
            foreach (string item in Temp2)
            {
                double tempValue = 0;
                if (double.TryParse(item, out tempValue))
                {
                    _zpfpTaxRate.TaxRateTax.Add(tempValue / 100);
                }
            }

            // These fixed rates are added alongside the authorised rates. The code also tests 0.16
            // and 0.10 against 0.17 and 0.11 further down.
            double jsTaxRate = 0.05;
            double jyTaxRate = 0.015;
            double ZzTaxRate = 0.16;
            double PsTaxRate = 0.10;
            DateTime invDate = new DateTime(2016, 5, 1);
            TimeSpan Diff = _ftaxClock.Subtract(invDate);
            // When the device clock is on or after the fixed cut-off date, 0.05 is added to the
            // tax-exclusive list and 0.015 to the tax-inclusive list, and CEBTVisble is set to
            // "1". Before the cut-off only the flag is written, as "0". This happens even when
            // both rate blocks were absent.
            if (Diff.TotalDays >= 0)
            {
                _zpfpTaxRate.TaxRateNoTax.Add(jsTaxRate);
                _zpfpTaxRate.TaxRateTax.Add(jyTaxRate);
                // The key is updated in place or added, so repeated opens never throw on a
                // duplicate key.
                if (_extandParams.ContainsKey("CEBTVisble"))
                {
                    _extandParams["CEBTVisble"] = "1";
                }
                else
                {
                    _extandParams.Add("CEBTVisble", "1");
                }
            }
            else
            {
                if (_extandParams.ContainsKey("CEBTVisble"))
                {
                    _extandParams["CEBTVisble"] = "0";
                }
                else
                {
                    _extandParams.Add("CEBTVisble", "0");
                }
            }

            string reserveTemp = Encoding.Default.GetString(outPara);
            int temp = 0;

            // The 0xAA marker at offset 237 introduces a tag-length-value section. temp is the
            // cursor relative to offset 237 and starts at 1, so the first tag is read at offset
            // 238. Each record is a 1-byte tag, a 2-byte length in BitConverter order, and a value
            // of that length whose last byte is a checksum. Every known case advances temp by
            // length + 3.
            if (outPara[237] == 0xAA)	 //标准开卡	结构体：类型code（1）+ 内容长度len（2）+ 内容value（len-1）+结尾和校验（1）
            {
                temp++;
                string invAuth_common = "";//票种授权
                string industryAuth = "";
                string taxAuthdepart = "";  //主管税务机关代码
                string businessauthdepart = "";  //登记户类型明称
                string pzhyAuth = "";  //票种行业授权 Type30
                // zpfpAuth keeps the default "Y" unless tag 31 is present.
                string zpfpAuth = "Y";
                string invIssueDateAuth = "";
                string invTaxRateAuthResult = "";
                string fxbz = "Y";
                string dhybz = "H";
                // isParsing is cleared only in the default branch. The loop therefore ends only on
                // an unknown tag with zero length or one that would move the cursor past 4096, or
                // on an exception.
                bool isParsing = true;
                while (isParsing)
                {
                    ushort vlen = 0;
                    string tempStr = string.Empty;
                    switch (outPara[237 + temp])
                    {
                        // Tags 6 and 33 advance temp past the tag and length bytes first, so their
                        // value offsets omit the "+ 1 + 2" that the other cases use.
                        case 6:			//票种授权 type6: type-2:len-len:  数据 
                            Log.Debug("========解析票种授权");
                            temp++;
                            vlen = BitConverter.ToUInt16(outPara, (237 + temp));
                            temp += 2;
                            if (vlen > 0)
                            {
                                // The checksum is the byte-wrapping sum of the first vlen - 1
                                // value bytes, compared with the last value byte. On a mismatch no
                                // entries are parsed, but the cursor still skips the record.
                                byte checkSum = 0;
                                for (int i = 0; i < (vlen - 1); i++)
                                {
                                    checkSum += outPara[237 + temp + i];
                                }
                                if (checkSum == outPara[237 + temp + vlen - 1])
                                {
                                    // Each entry is laid out as follows: a type byte, three 6-byte
                                    // amounts, a count byte at relative offset 19, and then count
                                    // pairs of 6 bytes each. The entry size is 20 + 6 × count. The
                                    // output form is "type-a-b-c-count-code-rate-...,".
                                    int j = 0;
                                    do
                                    {
                                        invAuth_common = invAuth_common + Convert.ToString(outPara[237 + temp + j]) + "-";//票种代码
                                        // An 8-byte read reduced modulo 2^48 keeps only six bytes.
                                        // The number is cents shown with two decimals after
                                        // left-padding to at least three digits, so 12345 gives
                                        // "123.45" and 5 gives "0.05".
                                        string sTemp = Convert.ToString(BitConverter.ToUInt64(outPara, 237 + 1 + temp + j) % 0x1000000000000);
                                        for (; sTemp.Length < 3;)
                                        {
                                            sTemp = '0' + sTemp;
                                        }
                                        invAuth_common = invAuth_common + sTemp.Substring(0, sTemp.Length - 2) + "." + sTemp.Substring(sTemp.Length - 2, 2) + '-';
                                        sTemp = Convert.ToString(BitConverter.ToUInt64(outPara, (237 + 1 + 6 + temp + j)) % 0x1000000000000);
                                        for (; sTemp.Length < 3;)
                                        {
                                            sTemp = '0' + sTemp;
                                        }
                                        invAuth_common = invAuth_common + sTemp.Substring(0, sTemp.Length - 2) + "." + sTemp.Substring(sTemp.Length - 2, 2) + '-';
                                        sTemp = Convert.ToString(BitConverter.ToUInt64(outPara, (237 + 1 + 12 + temp + j)) % 0x1000000000000);
                                        for (; sTemp.Length < 3;)
                                        {
                                            sTemp = '0' + sTemp;
                                        }
                                        invAuth_common = invAuth_common + sTemp.Substring(0, sTemp.Length - 2) + "." + sTemp.Substring(sTemp.Length - 2, 2) + '-';
                                        byte Num = outPara[237 + 19 + temp + j];
                                        invAuth_common = invAuth_common + Convert.ToString(outPara[237 + 19 + temp + j]) + "-";
                                        for (int i = 0; i < Num; i++)
                                        {
                                            // Each pair holds a 3-byte code, padded to six digits,
                                            // and a 3-byte rate in thousandths. For example, 170
                                            // is written as 0.17.
                                            uint entryValue = BitConverter.ToUInt32(outPara, (237 + 20 + temp + j + i * 6));
                                            invAuth_common = invAuth_common + PadL((entryValue % 0x01000000).ToString(), 6, '0') + "-";
                                            entryValue = BitConverter.ToUInt32(outPara, (237 + 20 + temp + j + i * 6 + 3));
                                            entryValue = entryValue % 0x01000000;
                                            invAuth_common = invAuth_common + (entryValue / 1000.0).ToString() + "-";
                                        }
                                        invAuth_common = invAuth_common + ",";
                                        // The stride matches the layout above. An entry with two
                                        // pairs moves j forward by 32.
                                        j = j + 20 + 6 * Num;
                                    } while (j < (vlen - 1));
                                }

                                temp += vlen;
                            }
                            break;
                        case 7:	//行业
                            Log.Debug("========解析行业");
                            // From this tag onward the length sits at 237 + 1 + temp and the value
                            // at 237 + 3 + temp, with temp still pointing at the tag byte.
                            vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                            if (vlen > 0)
                            {
                                byte checkSum = 0;
                                for (int i = 0; i < (vlen - 1); i++)
                                {
                                    checkSum += outPara[237 + 1 + 2 + temp + i];
                                }
                                if (checkSum == outPara[237 + 1 + 2 + temp + vlen - 1])
                                {
                                    // The first value byte is the industry count. Each industry is
                                    // a 3-byte code, a 1-byte name length, and the name, so it
                                    // takes 4 + nameLength bytes.
                                    byte nCount = outPara[237 + 1 + 2 + temp];
                                    int position = 0;
                                    for (int i = 0; i < nCount; i++)
                                    {
                                        uint industryCode = BitConverter.ToUInt32(outPara, (237 + 1 + 3 + temp + position)) % 0x01000000;
                                        industryAuth = industryAuth + (industryCode % 0x01000000).ToString();
                                        // Each industry is appended as the code, then the code
                                        // padded to six digits, then ',' and the name and ','. For
                                        // example, code 1234 with name X gives "1234001234,X,".
                                        industryAuth = industryAuth + PadL((industryCode).ToString(), 6, '0') + ",";
                                        byte industryNameLength = outPara[237 + 1 + 3 + 3 + temp + position];
                                        industryAuth = industryAuth + System.Text.Encoding.Default.GetString(outPara, 237 + 1 + 3 + 3 + 1 + temp + position, industryNameLength) + ",";
                                        position = position + 4 + industryNameLength;
                                    }
                                }
                            }
                            // The cursor advances by the declared length even when vlen is zero or
                            // the checksum failed.
                            temp = temp + (vlen + 3);
                            break;

                        case 28://主管网格代码	
                            {
                                Log.Debug("========解析主管机关代码、名称");
                                vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                                // The authority code is the low 40 bits, or five bytes, of an
                                // 8-byte read. The name is the remaining vlen - 5 value bytes, so
                                // vlen must be at least 5.
                                UInt64 authorityCode = BitConverter.ToUInt64(outPara, (237 + 1 + 2 + temp));
                                taxAuthdepart = taxAuthdepart + Convert.ToString(authorityCode % 1099511627776) + ",";
                                string authorityName = Encoding.Default.GetString(outPara, (237 + 1 + 2 + 5 + temp), (vlen - 5)).Trim();
                                taxAuthdepart = taxAuthdepart + authorityName;
                                temp = temp + (vlen + 3);
                                break;
                            }
                        case 29://登记户类型
                            vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                            // The whole value, trimmed, is taken as the registration-type text.
                            // This tag has no checksum test.
                            string registrationType = Encoding.Default.GetString(outPara, (237 + 1 + 2 + temp), vlen).Trim();
                            businessauthdepart = businessauthdepart + registrationType;
                            temp = temp + (vlen + 3);
                            break;
                        case 34://旧税号标志
                            {
                                Log.Debug("========解析旧税号标志");
                                vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                                // This fills the _oldTaxCode that was reset to "" at the start.
                                _oldTaxCode = Encoding.Default.GetString(outPara, (237 + 1 + 2 + temp), vlen).Trim();

                                temp = temp + (vlen + 3);
                                break;
                            }
                        case 30://票种行业相关信息 成品油
                            vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                            if (vlen > 0)
                            {
                                byte checkSum = 0;
                                for (int i = 0; i < (vlen - 1); i++)
                                {
                                    checkSum += outPara[237 + 1 + 2 + temp + i];
                                }
                                if (checkSum == outPara[237 + 1 + 2 + temp + vlen - 1])
                                {
                                    // Each entry is a type byte, a count byte, and then count
                                    // pairs of length-prefixed strings, appended as
                                    // "type-count-first-second-...,". The do loop stops before the
                                    // final checksum byte.
                                    int position = 0;
                                    do
                                    {
                                        pzhyAuth = pzhyAuth + outPara[237 + 1 + 2 + position + temp].ToString() + "-";
                                        position++;
                                        byte Num = outPara[237 + 1 + 2 + temp + position];
                                        pzhyAuth = pzhyAuth + Num.ToString() + "-";
                                        position++;
                                        for (int i = 0; i < Num; i++)
                                        {
                                            byte firstTextLength = outPara[237 + 1 + 2 + temp + position];
                                            position++;
                                            pzhyAuth = pzhyAuth + Encoding.Default.GetString(outPara, 237 + 1 + 2 + temp + position, firstTextLength) + "-";
                                            position = position + firstTextLength;
                                            byte secondTextLength = outPara[237 + 1 + 2 + temp + position];
                                            position++;
                                            pzhyAuth = pzhyAuth + Encoding.Default.GetString(outPara, 237 + 1 + 2 + temp + position, secondTextLength) + "-";
                                            position = position + secondTextLength;
                                        }
                                        pzhyAuth = pzhyAuth + ",";
                                    }
                                    while (position < vlen - 1);
                                }
                            }
                            temp = temp + (vlen + 3);
                            break;
                        case 31:	//增值税专普票授权
                            Log.Debug("========解析增值税专普票授权");
                            vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                            // All bytes from the value start to the end of the buffer are decoded
                            // and trimmed, and only the first vlen characters are kept. Substring
                            // throws if the trimmed text is shorter than vlen.
                            string remainingText = Encoding.Default.GetString(outPara, (237 + 1 + 2 + temp), outPara.Length - 237 - 1 - 2 - temp).Trim();
                            zpfpAuth = remainingText.Substring(0, vlen);
                            temp = temp + (vlen + 3);
                            break;
                        case 33://发行时间，机动车type=12，新增电子发票，电子percel发票
                            {
                                Log.Debug("========解析新增机动车发票、电子发票、增值税普通发票（卷式）发行时间（年月日）");
                                temp++;
                                ushort svlen = BitConverter.ToUInt16(outPara, 237 + temp);
                                temp += 2;
                                int t = 0;
                                if (svlen > 0)
                                {
                                    // Entries are nine bytes: a type byte and eight characters of
                                    // date text. For example, svlen = 19 yields entries at 0 and
                                    // 9, and the third is skipped because 18 + 9 exceeds 19.
                                    for (int i = 0; i < 6; i++)
                                    {
                                        t = 9 * i;
                                        // Reads at most 6 entries, each whole within the value.
                                        if (t + 9 > svlen)
                                        {
                                            break;
                                        }
                                        // Entries are joined with ';' into the form
                                        // "type-text;type-text".
                                        if (!string.Empty.Equals(invIssueDateAuth))
                                        {
                                            invIssueDateAuth += ";";
                                        }
                                        invIssueDateAuth = invIssueDateAuth + outPara[237 + temp + t].ToString() + "-" + Encoding.GetEncoding("GBK").GetString(outPara, 237 + temp + 1 + t, 8);
                                        // Type codes 12, 51, 41, 42 and 52 also store their date
                                        // text in dedicated fields. A type that is not listed
                                        // appears only in invIssueDateAuth.
                                        if (outPara[237 + temp + t] == 12)
                                        {
                                            _fxJDC = Encoding.GetEncoding("GBK").GetString(outPara, 237 + temp + t + 1, 8);
                                        }
                                        if (outPara[237 + temp + t] == 51)
                                        {
                                            _fxDZFP = Encoding.GetEncoding("GBK").GetString(outPara, 237 + temp + t + 1, 8);
                                        }
                                        if (outPara[237 + temp + t] == 41)
                                        {
                                            _fxJTP = Encoding.GetEncoding("GBK").GetString(outPara, 237 + temp + t + 1, 8);
                                        }
                                        if (outPara[237 + temp + t] == 42)
                                        {
                                            _fxESC = Encoding.GetEncoding("GBK").GetString(outPara, 237 + temp + t + 1, 8);
                                        }
                                        if (outPara[237 + temp + t] == 52)
                                        {
                                            _fxDZZP = Encoding.GetEncoding("GBK").GetString(outPara, 237 + temp + t + 1, 8);
                                        }
                                    }
                                    // The cursor moves by the whole declared length, however many
                                    // entries were read. When svlen is zero, only the three header
                                    // bytes are skipped.
                                    temp = temp + svlen;
                                    Log.Debug("机动车发票、电子发票、增值税普通发票（卷式）发行时间type21：" + invIssueDateAuth + "二手车：" + _fxESC.ToString());
                                }
                                break;
                            }
                        case 36://成品油企业相关日期
                            vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                            tempStr = Encoding.Default.GetString(outPara, (237 + 1 + 2 + temp), vlen).Trim();
                            Log.Debug("========成品油企业相关日期:" + tempStr);
                            Log.Debug("成品油日期中@数：" + Regex.Matches(tempStr, "@").Count);
                            // At least three '@' separators, meaning four parts, are needed to set
                            // the four oil dates. Five separators also set the two JY dates. For
                            // example, "a@b@c@d" fills only CPYQYSJ through CPYBMDJZSJ.
                            if (!string.IsNullOrWhiteSpace(tempStr) && Regex.Matches(tempStr, "@").Count >= 3)
                            {
                                string[] datesInfo = tempStr.Split('@');
                                if (datesInfo != null && datesInfo.Length >= (3 + 1))
                                {
                                    _invSQInfo.CPYQYSJ = datesInfo[0];
                                    _invSQInfo.CPYJZSJ = datesInfo[1];
                                    _invSQInfo.CPYBMDQYSJ = datesInfo[2];
                                    _invSQInfo.CPYBMDJZSJ = datesInfo[3];
                                }
                                if (datesInfo != null && datesInfo.Length >= (5 + 1))
                                {
                                    _invSQInfo.JYQYQYSJ = datesInfo[4];
                                    _invSQInfo.JYQYJZSJ = datesInfo[5];
                                }
                            }
                            temp = temp + (vlen + 3);
                            break;
                        case 38://成品油企业授权(成品油)
                            {
                                // The list is created even when the value is too short to hold
                                // codes. Presence of tag 38 therefore gives an empty list rather
                                // than the null set at the start.
                                _cpyAuthList = new List<string>();
                                vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                                if (vlen > 4)
                                {
                                    // Offset 240 + temp equals 237 + 3 + temp, the start of the
                                    // value. Only the first vlen - 4 bytes are looked up. Codes
                                    // missing from OilTools.F2CList are dropped.
                                    for (int i = 0; i < vlen - 4; i++)
                                    {
                                        int oiltypevalue = outPara[240 + i + temp];
                                        string oiltypename = OilTools.F2CList.ContainsKey(oiltypevalue) ? OilTools.F2CList[oiltypevalue] : "";
                                        if (!string.IsNullOrEmpty(oiltypename))
                                        {
                                            _cpyAuthList.Add(oiltypename);
                                        }
                                    }
                                }
                                temp = temp + (vlen + 3);
                                break;
                            }
                        case 39://蓝票特殊税率开票截止时间
                            vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                            tempStr = Encoding.Default.GetString(outPara, (237 + 1 + 2 + temp), 14).Trim();
                            Log.Debug("========蓝票特殊税率开票截止时间:" + tempStr);
                            // A 14-character yyyyMMddHHmmss value that is not all zeros enables
                            // _taxRateAuth. Non-digit text makes Convert.ToInt32 throw.
                            if ("00000000000000".Equals(tempStr) == false && tempStr.Length == 14)
                            {
                                int ayear = Convert.ToInt32(tempStr.Substring(0, 4));
                                int amonth = Convert.ToInt32(tempStr.Substring(4, 2));
                                int aday = Convert.ToInt32(tempStr.Substring(6, 2));
                                int ahour = Convert.ToInt32(tempStr.Substring(8, 2));
                                int aminute = Convert.ToInt32(tempStr.Substring(10, 2));
                                int asecond = Convert.ToInt32(tempStr.Substring(12, 2));
                                _taxRateAuth = new TaxRateAuth(true, new DateTime(ayear, amonth, aday, ahour, aminute, asecond));
                            }
                            temp = temp + (vlen + 3);
                            break;
                        case 45://公共服务平台是否对接
                            {
                                vlen = BitConverter.ToUInt16(outPara, 237 + 1 + temp);
                                // A new object is created here on every tag 45, so an unconnected
                                // platform yields HaveAuth false with no type or number. Tag 46
                                // instead writes into the existing _pspAuth_dzzp, which must
                                // already be set.
                                _pspAuth_dzfp = new PubSvrPlatformAuth();

                                //是否对接公共服务平台0-未对接 1-已对接
                                if (outPara[237 + 1 + 2 + temp] == 1)
                                {
                                    _pspAuth_dzfp.HaveAuth = true;
                                    // The second value byte gives the text length. The first two
                                    // characters are the platform type and the rest is the
                                    // platform number, so the text must be at least two characters
                                    // long.
                                    tempStr = Encoding.Default.GetString(outPara, (237 + 1 + 2 + 2 + temp), outPara[237 + 1 + 2 + temp + 1]).Trim();
                                    //平台类别+平台税号
                                    _pspAuth_dzfp.PlatformType = tempStr.Substring(0, 2);
                                    _pspAuth_dzfp.PlatformNO = tempStr.Substring(2, tempStr.Length - 2);
                                }
                                else
                                {
                                    _pspAuth_dzfp.HaveAuth = false;
                                }
                                Log.Debug("========公共服务平台授权-电子发票:" + tempStr);
                                temp = temp + (vlen + 3);
                                break;
                            }
                        case 46://公共服务平台是否对接
                            {
                                vlen = BitConverter.ToUInt16(outPara, 237 + 1 + temp);
                                if (outPara[237 + 1 + 2 + temp] == 1)
                                {
                                    _pspAuth_dzzp.HaveAuth = true;
                                    tempStr = Encoding.Default.GetString(outPara, (237 + 1 + 2 + 2 + temp), outPara[237 + 1 + 2 + temp + 1]).Trim();
                                    //平台类别+平台税号
                                    _pspAuth_dzzp.PlatformType = tempStr.Substring(0, 2);
                                    _pspAuth_dzzp.PlatformNO = tempStr.Substring(2, tempStr.Length - 2);
                                }
                                else
                                {
                                    _pspAuth_dzzp.HaveAuth = false;
                                }
                                Log.Debug("========公共服务平台授权-电子专票:" + tempStr);
                                temp = temp + (vlen + 3);
                                break;
                            }
                        case 47://一般纳税人小规模企业税率认定结果
                            vlen = BitConverter.ToUInt16(outPara, 237 + 1 + temp);
                            for (int i = 0; i < vlen - 1; i++)//最后一位为校验位，所以uint16内容长度要-1
                            {
                                // Integer division by 10 drops the last digit, so a byte of 130
                                // gives "13,". This string is later divided by 100 to give 0.13
                                // for ElSpecial.
                                invTaxRateAuthResult = invTaxRateAuthResult + outPara[240 + i + temp] / 10 + ",";
                            }
                            temp = temp + (vlen + 3);
                            break;
                        case 48://卷烟企业时间相关日期
                            vlen = BitConverter.ToUInt16(outPara, 237 + 1 + temp);
                            tempStr = Encoding.Default.GetString(outPara, 237 + 1 + 2 + temp, vlen).Trim();

                            Log.Debug("========卷烟企业时间相关日期:" + tempStr);

                            Log.Debug("卷烟企业时间中@数：" + Regex.Matches(tempStr, "@").Count);
                            // A single '@' is enough here, and the first two parts overwrite the
                            // JY dates that tag 36 may have set.
                            if (!string.IsNullOrWhiteSpace(tempStr) && Regex.Matches(tempStr, "@").Count >= 1)
                            {
                                string[] datesInfo = tempStr.Split('@');
                                _invSQInfo.JYQYQYSJ = datesInfo[0];
                                _invSQInfo.JYQYJZSJ = datesInfo[1];
                            }
                            temp = temp + (vlen + 3);
                            break;
                        default:
                            vlen = BitConverter.ToUInt16(outPara, (237 + 1 + temp));
                            // An unknown tag is skipped by its length. A zero length, or a skip
                            // that would move the cursor past 4096, is treated as the end of the
                            // section.
                            if (vlen == 0)
                            {
                                Log.Debug("========解析不识别的关键字,数据非法，跳出解析");
                                isParsing = false;
                            }
                            else if ((temp + (vlen + 3)) > 4096)
                            {
                                Log.Debug("========解析不识别的关键字,数据非法，跳出解析");
                                isParsing = false;
                            }
                            else
                            {
                                Log.Debug("========解析不识别的关键字,跳过长度：" + (vlen + 3));
                                temp = temp + (vlen + 3);
                            }
                            break;
                    }
                }

                // These two single bytes at offsets 4096 and 4097 always replace the defaults "Y"
                // and "H" when the 0xAA section was parsed.
                fxbz = Encoding.Default.GetString(outPara, 4096, 1);
                dhybz = Encoding.Default.GetString(outPara, 4097, 1);

                // Three bytes become lowercase hex. The first is unpadded and the next two are
                // padded to two digits, so 0x11, 0x02, 0x0A give "11020a".
                _regionCode = Convert.ToString(outPara[4098], 16) ;
                string codetemp = Convert.ToString(outPara[4099], 16);
                if (codetemp.Length == 1) { codetemp = "0" + codetemp; }
                _regionCode += codetemp;
                codetemp = Convert.ToString(outPara[4100], 16);
                if (codetemp.Length == 1) { codetemp = "0" + codetemp; }
                _regionCode += codetemp;

                // The 208 bytes from offset 4101 are eight records of 26 bytes each.
                byte[] invTypeBuf = new byte[208];	//密文从4101开始

                for (int i = 0; i < 208; i++)
                {
                    invTypeBuf[i] = outPara[i + 4101];
                }
                _stateInfo.InvTypeInfo.Clear();
                Log.Debug("清除26*8字节授权信息");
                // Only records whose first byte is one of the six listed invoice types are kept.
                // Other types in the 208 bytes are ignored after InvTypeInfo has been cleared.
                for (int i = 0; i < 8; i++)
                {
                    int n = i * 26;
                    int type = invTypeBuf[n];
                    if (type == (int)InvoiceType.transportation || type == (int)InvoiceType.vehiclesales || type == (int)InvoiceType.Electronic || type == (int)InvoiceType.volticket || type == (int)InvoiceType.secondhandcar || type == (int)InvoiceType.ElSpecial)
                    {
                        Log.Debug("新加类型：" + type.ToString());
                        InvTypeInfo busInfo = new InvTypeInfo();
                        busInfo.InvType = invTypeBuf[n];
                        busInfo.IsRepTime = invTypeBuf[n + 1];
                        busInfo.IsLockTime = invTypeBuf[n + 2];
                        busInfo.ICRepInfo = invTypeBuf[n + 3];
                        busInfo.ICRepDone = invTypeBuf[n + 4];
                        busInfo.ICBuyInv = invTypeBuf[n + 5];
                        busInfo.ICRetInv = invTypeBuf[n + 6];
                        busInfo.Reserve = invTypeBuf[n + 7];
                        // Each byte is printed as two uppercase hex digits, so BCD bytes keep
                        // their digits. For example, 0x12 0x34 0x05 0x06 0x07 0x08 gives
                        // "1234-05-06 07:08".
                        busInfo.LastRepDate = BitConverter.ToString(invTypeBuf, (n + 8), 1) + BitConverter.ToString(invTypeBuf, n + 8 + 1, 1) + "-" + BitConverter.ToString(invTypeBuf, n + 8 + 2, 1) + "-" + BitConverter.ToString(invTypeBuf, n + 8 + 3, 1) + " " + BitConverter.ToString(invTypeBuf, n + 8 + 4, 1) + ":" + BitConverter.ToString(invTypeBuf, n + 8 + 5, 1);
                        // The next and lock dates are four bytes each, at record offsets 14 and
                        // 18, with no time part.
                        busInfo.NextRepDate = BitConverter.ToString(invTypeBuf, (n + 14), 1) + BitConverter.ToString(invTypeBuf, n + 14 + 1, 1) + "-" + BitConverter.ToString(invTypeBuf, n + 14 + 2, 1) + "-" + BitConverter.ToString(invTypeBuf, n + 14 + 3, 1);
                        busInfo.LockedDate = BitConverter.ToString(invTypeBuf, (n + 18), 1) + BitConverter.ToString(invTypeBuf, n + 18 + 1, 1) + "-" + BitConverter.ToString(invTypeBuf, n + 18 + 2, 1) + "-" + BitConverter.ToString(invTypeBuf, n + 18 + 3, 1);
                        busInfo.JSPRepInfo = invTypeBuf[n + 22];
                        busInfo.JSPRepDone = invTypeBuf[n + 23];
                        busInfo.JSPBuyInv = invTypeBuf[n + 24];
                        busInfo.JSPRetInv = invTypeBuf[n + 25];
                        _stateInfo.InvTypeInfo.Add(busInfo);
                        Log.Debug(string.Format("开卡状态：票种类别{0}，上个抄税日{1},下个抄税日{2}，锁死日{3}", type, busInfo.LastRepDate, busInfo.NextRepDate, busInfo.LockedDate));
                    }
                }

                InvTypeInfo invTypeInfo_transportation = _stateInfo[InvoiceType.transportation];
                Log.Debug("货运开卡状态：上个抄税日" + invTypeInfo_transportation.LastRepDate + ",下个抄税日" + invTypeInfo_transportation.NextRepDate + "，锁死日" + invTypeInfo_transportation.LockedDate);
                InvTypeInfo invTypeInfo_vehiclesales = _stateInfo[InvoiceType.vehiclesales];
                Log.Debug("机动车开卡状态：上个抄税日" + invTypeInfo_vehiclesales.LastRepDate + ",下个抄税日" + invTypeInfo_vehiclesales.NextRepDate + "，锁死日" + invTypeInfo_vehiclesales.LockedDate);

                //type6
                string TotalInfor = invAuth_common;
                Log.Debug("票种授权type6：" + invAuth_common);
                _invSQInfo.PZSQType.Clear();
                if (!string.IsNullOrEmpty(TotalInfor))
                {
                    string[] Total = TotalInfor.Split(',');
                    if (Total.Length != 0)
                    {
                        foreach (string Info in Total)
                        {
                            if (!string.IsNullOrEmpty(Info.Trim()))
                            {
                                PZSQType pzsq = new PZSQType();
                                string[] item = Info.Split('-');
                                if (item.Length != 0)
                                {
                                    // Codes that are not listed map to bk1, so every entry gets a
                                    // type.
                                    InvoiceType Type = InvoiceType.vehiclesales;
                                    switch (item[0])
                                    {
                                        case "0":    //增值税专用发票
                                            Type = InvoiceType.special;
                                            break;
                                        case "2":    //增值税普通发票
                                            Type = InvoiceType.common;
                                            break;
                                        case "11":  //货物运输业增值税专用发票
                                            Type = InvoiceType.transportation;
                                            break;
                                        case "12":  //机动车销售统一发票
                                            Type = InvoiceType.vehiclesales;
                                            break;
                                        case "51":  //增值税电子发票
                                            Type = InvoiceType.Electronic;
                                            break;
                                        case "41":  //增值税电子普通发票卷票
                                            Type = InvoiceType.volticket;
                                            break;
                                        case "42":  //二手车统一发票
                                            Type = InvoiceType.secondhandcar;
                                            break;
                                        case "52":  //电子发票（系统不会作数据显示，是发票打印接口需要判断 2015-08-19）
                                            Type = InvoiceType.ElSpecial;
                                            break;
                                        default:
                                            Type = InvoiceType.bk1;
                                            break;
                                    }

                                    pzsq.invType = Type;
                                    pzsq.InvAmountLimit = Convert.ToDouble(item[1]);
                                    pzsq.MonthAmountLimit = Convert.ToDouble(item[2]);
                                    pzsq.ReturnAmountLimit = Convert.ToDouble(item[3]);// 退稽天数
                                    int rateCount = Convert.ToInt32(item[4]);
                                    string taxRateTemp = "";
                                    for (int j = 0; j < rateCount; j++)
                                    {
                                        TaxRateType taxtype = new TaxRateType();
                                        // For pair j, the code is at 5 + 2j and the rate at 6 +
                                        // 2j. For example, with one pair the code is item[5] and
                                        // the rate item[6].
                                        taxtype.Sm = item[4 + 1 + j * 2];
                                        // The rate was written as a fraction ("0.17"), which is stored as is.
                                        double doubleSl = Convert.ToDouble(item[4 + 1 + 1 + j * 2]);
                                        string value = doubleSl.ToString();
                                        taxtype.Rate = Convert.ToDouble(value);
                                        pzsq.TaxRate.Add(taxtype);
                                        Log.Debug(string.Format("=====票种授权，票种：{0}，税率：{1}", pzsq.invType, taxtype.Rate));
                                    }
                                    Log.Debug(string.Format("=====type6票种授权，票种：{0}，InvAmountLimit：{1}，MonthAmountLimit：{2}，ReturnAmountLimit：{3}", pzsq.invType, pzsq.InvAmountLimit, pzsq.MonthAmountLimit, pzsq.ReturnAmountLimit));

                                    // Electronic entries always gain 0.05 in TaxRate and 0.015 in
                                    // TaxRate2, regardless of the device clock.
                                    if (pzsq.invType == InvoiceType.Electronic)
                                    {
                                        //电子发票增加税率0.05时
                                        TaxRateType taxtype_js = new TaxRateType();
                                        taxtype_js.Rate = jsTaxRate;
                                        pzsq.TaxRate.Add(taxtype_js);

                                        TaxRateType taxtype_jy = new TaxRateType();
                                        taxtype_jy.Rate = jyTaxRate;
                                        pzsq.TaxRate2.Add(taxtype_jy);
                                    }
                                    else if (pzsq.invType == InvoiceType.ElSpecial)
                                    {
                                        // ElSpecial takes its TaxRate2 values from tag 47 divided
                                        // by 100, so "13," becomes 0.13, followed by 0.015.
                                        if (!string.IsNullOrEmpty(invTaxRateAuthResult))
                                        {
                                            invTaxRateAuthResult = invTaxRateAuthResult.TrimEnd(',');
                                            string[] taxRateAuthItems = invTaxRateAuthResult.Split(',');
                                            foreach (string oneTaxRateAuth in taxRateAuthItems)
                                            {
                                                TaxRateType taxtype12 = new TaxRateType();
                                                taxtype12.Rate = double.Parse(oneTaxRateAuth) / 100;
                                                pzsq.TaxRate2.Add(taxtype12);
                                            }
                                        }

                                        TaxRateType taxtype_jy = new TaxRateType();
                                        taxtype_jy.Rate = jyTaxRate;
                                        pzsq.TaxRate2.Add(taxtype_jy);
                                    }
                                    if (taxRateTemp.IndexOf("0.17;") >= 0 && taxRateTemp.IndexOf("0.16;") < 0)
                                    {
                                        TaxRateType taxtype_zzs = new TaxRateType();
                                        taxtype_zzs.Rate = ZzTaxRate;
                                        pzsq.TaxRate.Add(taxtype_zzs);
                                        Log.Debug(string.Format("=====票种授权，票种：{0}，税率：{1}", pzsq.invType, taxtype_zzs.Rate));
                                    }
                                    if (taxRateTemp.IndexOf("0.11;") >= 0)
                                    {
                                        if (taxRateTemp.IndexOf("0.10;") < 0 || taxRateTemp.IndexOf("0.1;") < 0)
                                        {
                                            TaxRateType taxtype_zzs = new TaxRateType();
                                            taxtype_zzs.Rate = PsTaxRate;
                                            pzsq.TaxRate.Add(taxtype_zzs);
                                            Log.Debug(string.Format("=====票种授权，票种：{0}，税率：{1}", pzsq.invType, taxtype_zzs.Rate));
                                        }
                                    }
                                    // Entries are appended without a duplicate check, so a type
                                    // listed twice in tag 6 appears twice in PZSQType.
                                    _invSQInfo.PZSQType.Add(pzsq);
                                }
                            }
                        }
                    }
                }

                // These fields are assigned only when the 0xAA marker was present. Otherwise they
                // keep their earlier values.
                _invSQInfo.HYSQ = industryAuth;   //type7
                _invSQInfo.ZGJGDMMC = taxAuthdepart;  //type28
                _invSQInfo.DJKHZC = businessauthdepart;//type29
                _invSQInfo.PZHYSQ = pzhyAuth;//type30
                _invSQInfo.ZPFPSQ = zpfpAuth;//type31
                _invSQInfo.FXBZ = fxbz;
                _invSQInfo.DHYBZ = dhybz;
            }

            // The fields from offset 4338 onward are read whether or not the 0xAA section exists.
            // NSRXZ is the decimal text of a single byte.
            _invSQInfo.NSRXZ = Convert.ToString(outPara[4338]);
            _invSQInfo.HYLX = Encoding.ASCII.GetString(outPara, 4339, 10);

            //分行业的数据处理
            if (Encoding.ASCII.GetString(outPara, 4339, 1) == "1")
            {
                _invSQInfo.IsTDQY = true;
            }
            else
            {
                _invSQInfo.IsTDQY = false;
            }

            _invSQInfo.NCPBZ = Encoding.ASCII.GetString(outPara, 4340, 1);
            // NCPBZ value "2" is stored as "0" and "3" as "1". Any other character is kept as
            // read.
            if (_invSQInfo.NCPBZ == "2")
            {
                _invSQInfo.NCPBZ = "0";
            }
            else if (_invSQInfo.NCPBZ == "3")
            {
                _invSQInfo.NCPBZ = "1";
            }

            _invSQInfo.DZFPQY = Encoding.ASCII.GetString(outPara, 4341, 1);

            _invSQInfo.DXQY = Encoding.ASCII.GetString(outPara, 4342, 1);
            Log.Debug("电信企业标识:" + _invSQInfo.DXQY.ToString());

            _invSQInfo.XGMKZP = Encoding.ASCII.GetString(outPara, 4343, 1);
            Log.Debug("小规模开专票标志:" + _invSQInfo.XGMKZP.ToString());

            _invSQInfo.ESCHYLX = Encoding.ASCII.GetString(outPara, 4344, 1);
            Log.Debug("二手车行业类型标识:" + _invSQInfo.ESCHYLX.ToString());

            _invSQInfo.CPYBZ = Encoding.ASCII.GetString(outPara, 4345, 1);
            Log.Debug("成品油企业类别:" + _invSQInfo.CPYBZ.ToString());

            _invSQInfo.CPYBMDBZ = Encoding.ASCII.GetString(outPara, 4346, 1);
            Log.Debug("成品油消费税白名单企业:" + _invSQInfo.CPYBMDBZ.ToString());

            _invSQInfo.JYQYBZ = Encoding.ASCII.GetString(outPara, 4347, 1);
            Log.Debug("卷烟企业标识:" + _invSQInfo.JYQYBZ.ToString());

            _invSQInfo.TLQYBS = Encoding.ASCII.GetString(outPara, 4349, 1);
            // IsTLQY is true for "1" or "2" at offset 4349. Offset 4348 is not read.
            if (Encoding.ASCII.GetString(outPara, 4349, 1) == "1" || Encoding.ASCII.GetString(outPara, 4349, 1) == "2")
            {
                _invSQInfo.IsTLQY = true;
            }
            else
            {
                _invSQInfo.IsTLQY = false;
            }

            _invSQInfo.LXSSQ = outPara[4350];//连续失控
            // Offsets 4351 to 4354 hold a 4-byte count.
            _invSQInfo.LXKPTIME = BitConverter.ToUInt32(outPara, 4351);

            int j2 = 0;
            string curpzsq = string.Empty;
            // Offset 4355 holds the 2-byte length of a per-type limits block. j2 starts at 2, so
            // the first entry's type byte is at offset 4357.
            ushort vLen1 = BitConverter.ToUInt16(outPara, 4355);
            j2 += 2;
            if (vLen1 > 0)
            {
                do
                {
                    curpzsq = Convert.ToString(outPara[4355 + j2]);
                    // An entry that tag 6 already created is updated in place. Only a type not yet
                    // present is built and appended.
                    PZSQType pzsq = _invSQInfo[curpzsq];
                    bool isnew = false;
                    if (pzsq == null)
                    {
                        isnew = true;
                        pzsq = new PZSQType();
                        int intType = Convert.ToInt32(curpzsq);
                        switch (intType)
                        {
                            case 0:    //增值税专用发票
                                pzsq.invType = InvoiceType.special;
                                break;
                            case 2:    //增值税普通发票
                                pzsq.invType = InvoiceType.common;
                                break;
                            case 11:  //货物运输业增值税专用发票
                                pzsq.invType = InvoiceType.transportation;
                                break;
                            case 12:  //机动车销售统一发票
                                pzsq.invType = InvoiceType.vehiclesales;
                                break;
                            case 51:  //增值税电子发票
                                pzsq.invType = InvoiceType.Electronic;
                                break;
                            case 41:  //增值税电子普通发票卷票
                                pzsq.invType = InvoiceType.volticket;
                                break;
                            case 42:  //二手车统一发票
                                pzsq.invType = InvoiceType.secondhandcar;
                                break;
                            case 52:  //电子发票（系统不会作数据显示，是发票打印接口需要判断 2015-08-19）
                                pzsq.invType = InvoiceType.ElSpecial;
                                break;
                            default:
                                pzsq.invType = InvoiceType.bk1;
                                break;
                        }
                    }

                    // The 6-byte cent amount follows the same rule as in tag 6, so 100000 becomes
                    // 1000.00.
                    string invAmountLimitT = Convert.ToString(BitConverter.ToUInt64(outPara, 4356 + j2) % 0x1000000000000);
                    for (; invAmountLimitT.Length < 3;)
                    {
                        invAmountLimitT = '0' + invAmountLimitT;
                    }
                    pzsq.InvAmountLimit = Convert.ToDouble(invAmountLimitT.Substring(0, invAmountLimitT.Length - 2) + "." + invAmountLimitT.Substring(invAmountLimitT.Length - 2, 2));
                    invAmountLimitT = Convert.ToString(BitConverter.ToUInt64(outPara, 4362 + j2) % 0x1000000000000);
                    for (; invAmountLimitT.Length < 3;)
                    {
                        invAmountLimitT = '0' + invAmountLimitT;
                    }
                    invAmountLimitT = Convert.ToString(BitConverter.ToUInt64(outPara, 4368 + j2) % 0x1000000000000);
                    for (; invAmountLimitT.Length < 3;)
                    {
                        invAmountLimitT = '0' + invAmountLimitT;
                    }
                    // OffLineAmoutLimit comes from the third 6-byte amount, at 4368 + j2.
                    pzsq.OffLineAmoutLimit = Convert.ToDouble(invAmountLimitT.Substring(0, invAmountLimitT.Length - 2) + "." + invAmountLimitT.Substring(invAmountLimitT.Length - 2, 2));
                    byte TempReturnDays = outPara[4374 + j2];
                    Log.Debug(string.Format("=====票种新增授权 4096 + 227 + 32，票种：{0}，InvAmountLimit：{1}，MonthAmountLimit：{2}，OffLineAmoutLimit：{3}", pzsq.invType, pzsq.InvAmountLimit, pzsq.MonthAmountLimit, pzsq.OffLineAmoutLimit));
                    if (isnew)
                    {
                        _invSQInfo.PZSQType.Add(pzsq);
                    }
                    // The byte at 4374 + j2 extends the stride beyond the fixed 20 bytes. For
                    // example, a value of 6 moves j2 forward by 26.
                    j2 = j2 + 20 + TempReturnDays;
                }
                while (j2 < vLen1 - 1);
            }

#region 读取税率授权

            _ptfpTaxRate.TaxRateNoTax.Clear();
            _ptfpTaxRate.TaxRateTax.Clear();
            // The common-invoice lists are always cleared, but they are refilled only when
            // QYLX.ISPTFP is true.
            if (QYLX.ISPTFP == false)
            {

            }
            else if (outPara[4357 + vLen1] != 0xFF)//读取税率
            {
                ushort tempLen = Convert.ToUInt16(outPara[4357 + vLen1]);
                Log.Debug(string.Format("税率授权数据长度：{0} ,所处位置{1}", tempLen, 4357 + vLen1));

                byte[] commonTaxRateNoTaxInfo = CommonTool.GetSubArray(outPara, 4357 + vLen1, outPara.Length - 4096 - 229 - 32 - vLen1);
                // Each item is a percentage divided by 100, as for the special lists. The fixed
                // 0.05 and 0.015 are added only when the clock is on or after the cut-off date.
                string commonTaxRateNoTax = GetTaxRateString(commonTaxRateNoTaxInfo);
                Log.Info("普票不含税税率授权：" + commonTaxRateNoTax);
                string[] TempCommon = commonTaxRateNoTax.Split(',');
                foreach (string item in TempCommon)
                {
                    double tempValue = 0;
                    if (double.TryParse(item, out tempValue))
                    {
                        _ptfpTaxRate.TaxRateNoTax.Add(tempValue / 100);
                    }
                }
                TimeSpan Diff1 = _ftaxClock.Subtract(invDate);
                if (Diff1.TotalDays >= 0)
                {
                    _ptfpTaxRate.TaxRateNoTax.Add(jsTaxRate);
                    _ptfpTaxRate.TaxRateTax.Add(jyTaxRate);
                }
            }
#endregion

            // The cipher version sits 30 bytes after the common rate block start, whether or not
            // that block was read.
            _cipherVersion = Convert.ToString(outPara[4357 + vLen1 + 30]);//基础密文版本号
            Log.Debug(string.Format("加密版本号：{0} ,所处位置{1}", _cipherVersion, 4357 + vLen1 + 30));
            ushort YYvalue = BitConverter.ToUInt16(outPara, 4357 + vLen1 + 30 + 1);
            ushort MMvalue = Convert.ToUInt16(outPara[4357 + vLen1 + 30 + 3]);

            // A 2-byte year and a 1-byte month are joined with the month padded to two digits, so
            // month 7 becomes "07".
            _cardEffectDate = YYvalue.ToString() + MMvalue.ToString().PadLeft(2, '0');

            Log.Debug(string.Format("发行有效期：{0} ,所处位置{1}", _cardEffectDate, 4357 + vLen1 + 30 + 1));

            // Eight single bytes are taken as characters and shaped into "yyyy-MM-dd" text for
            // DateTime.Parse.
            string dateToSring = string.Empty + (char)outPara[4357 + vLen1 + 30 + 3 + 1] +
                (char)outPara[4357 + vLen1 + 30 + 3 + 2] +
                (char)outPara[4357 + vLen1 + 30 + 3 + 3] +
                (char)outPara[4357 + vLen1 + 30 + 3 + 4] + "-" +
                (char)outPara[4357 + vLen1 + 30 + 3 + 5] +
                (char)outPara[4357 + vLen1 + 30 + 3 + 6] + "-" +
                (char)outPara[4357 + vLen1 + 30 + 3 + 7] +
                (char)outPara[4357 + vLen1 + 30 + 3 + 8];
            try
            {
                _cardBigenDate = DateTime.Parse(dateToSring);
            }
            catch (Exception)
            {
                Log.Error(string.Format("发行有效期：{0}-{1}", YYvalue, MMvalue));
                // The fallback is the first day of the effective year and month. It still throws
                // if those values are not a valid year and month.
                _cardBigenDate = new DateTime(YYvalue, MMvalue, 1);
            }


            #region 兼容票控授权
            //金三比智能盘版本低方式授权

            if (_invSQInfo["0"] != null)
            {
                if (_zpfpTaxRate.TaxRateNoTax.Contains(0.17) && !_zpfpTaxRate.TaxRateNoTax.Contains(ZzTaxRate))  //增值税专票授权过滤掉
                {
                    Log.Info("专票不含税税率授权add:0.16");
                    _zpfpTaxRate.TaxRateNoTax.Add(ZzTaxRate);
                }
                if (_zpfpTaxRate.TaxRateNoTax.Contains(0.11) && !_zpfpTaxRate.TaxRateNoTax.Contains(PsTaxRate))  //普票授权过滤掉
                {
                    Log.Info("专票不含税税率授权add:0.10");
                    _zpfpTaxRate.TaxRateNoTax.Add(PsTaxRate);
                }

                // TaxRate and TaxRate2 are replaced only when the matching list is non-empty. With
                // an empty list the type-6 rates for type "0" survive unchanged.
                if (_zpfpTaxRate.TaxRateNoTax.Count > 0)
                {
                    _invSQInfo["0"].TaxRate.Clear();
                    foreach (double value in _zpfpTaxRate.TaxRateNoTax)
                    {

                        TaxRateType taxtype = new TaxRateType();
                        taxtype.Rate = value;
                        _invSQInfo["0"].TaxRate.Add(taxtype);
                    }
                }
                if (_zpfpTaxRate.TaxRateTax.Count > 0)
                {
                    _invSQInfo["0"].TaxRate2.Clear();
                    foreach (double value in _zpfpTaxRate.TaxRateTax)
                    {
                        TaxRateType taxtype = new TaxRateType();
                        taxtype.Rate = value;
                        _invSQInfo["0"].TaxRate2.Add(taxtype);
                    }
                }
            }

            // Type "2" receives the common rates in the same way, with the same 0.16 and 0.10
            // additions.
            if (_invSQInfo["2"] != null)
            {
                if (_ptfpTaxRate.TaxRateNoTax.Contains(0.17) && !_ptfpTaxRate.TaxRateNoTax.Contains(ZzTaxRate))  //增值税专票授权过滤掉
                {
                    Log.Info("普票不含税税率授权add:0.16");
                    _ptfpTaxRate.TaxRateNoTax.Add(ZzTaxRate);
                }
                if (_ptfpTaxRate.TaxRateNoTax.Contains(0.11) && !_ptfpTaxRate.TaxRateNoTax.Contains(PsTaxRate))  //普票授权过滤掉
                {
                    Log.Info("普票不含税税率授权add:0.10");
                    _ptfpTaxRate.TaxRateNoTax.Add(PsTaxRate);
                }

                if (_ptfpTaxRate.TaxRateNoTax.Count > 0)
                {
                    _invSQInfo["2"].TaxRate.Clear();
                    foreach (double value in _ptfpTaxRate.TaxRateNoTax)
                    {

                        TaxRateType taxtype = new TaxRateType();
                        taxtype.Rate = value;
                        _invSQInfo["2"].TaxRate.Add(taxtype);
                    }
                }
                if (_ptfpTaxRate.TaxRateTax.Count > 0)
                {
                    _invSQInfo["2"].TaxRate2.Clear();
                    foreach (double value in _ptfpTaxRate.TaxRateTax)
                    {
                        TaxRateType taxtype = new TaxRateType();
                        taxtype.Rate = value;
                        _invSQInfo["2"].TaxRate2.Add(taxtype);
                    }
                }
            }
            #endregion

            DateTime minDate1X = new DateTime(2022, 1, 1, 0, 0, 1);
            // When the clock is at or after the cut-off time, or NSRXZ is "1" (byte 4338 equal to
            // 1), the method ends here. Otherwise every PZSQType gains an extra 0.01 rate.
            if (DateTime.Compare(_ftaxClock, minDate1X) >= 0 || _invSQInfo.NSRXZ == "1")
            {
                return; //不在有效期内
            }
            // The 0.01 rate is appended after the type "0" and "2" lists have been replaced, so it
            // survives in those entries too.
            foreach (PZSQType item in _invSQInfo.PZSQType)
            {
                TaxRateType rateItem = new TaxRateType();
                rateItem.Rate = 0.01;
                item.TaxRate.Add(rateItem);
            }
        }
    }
}
