/*
 * Models a refined-oil stock list in which each OilInventoryItem pairs a two-digit flag with a
 * 19-digit product code and a decimal quantity. Items can be created only for flags or codes
 * present in the static OilTools tables, so those tables decide which products are valid, and both
 * item constructors throw otherwise. OilInventory keeps the byte buffer passed at construction, so
 * Reset can clear its state and hand the same bytes to ReadOilInventory again. Its two indexers
 * look items up by flag or by code. OilTools also holds a per-code value table and a size check
 * for stock quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 成品油库存
    /// </summary>
    public class OilInventory
    {
        /// <summary>
        /// Held for the object's lifetime so that each Reset re-reads exactly the bytes given to
        /// the constructor.
        /// </summary>
        private byte[] inBuf;

        private string _sllsh = string.Empty;
        /// <summary>
        /// 费控或升腾流水号
        /// </summary>
        public string SLLSH
        {
            get { return _sllsh; }
            set { _sllsh = value; }
        }

        /// <summary>
        /// -1 is the unset value, and Reset restores it; the setter accepts any int and checks
        /// nothing against the listed codes.
        /// </summary>
        private int _type = -1;
        /// <summary>
        /// 操作类型：
        ///     100:库存初始化（设备首次使用或密码卡重新发行）
        ///     200:库存同步（开票前库存校验并同步库存）
        ///     1000:增加库存（单次相同油品增加量）
        ///     2000:上报库存（增加或减少之后，上报最新库存）
        ///     3000:专票退票 
        ///     3100:商品退货
        /// </summary>
        public int OPType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Kept apart from OilStock; Reset sets it back to null.
        /// </summary>
        private OilInventoryItem _tempStock;
        /// <summary>
        /// 临时库存
        /// </summary>
        public OilInventoryItem OilStockCache
        {
            get { return _tempStock; }
            set { _tempStock = value; }
        }

        /// <summary>
        /// Created once in the constructor and only cleared, never replaced, so a reference
        /// obtained from OilStock stays valid across Reset. The getter hands out the list itself,
        /// so callers can add or remove items directly.
        /// </summary>
        private List<OilInventoryItem> _oilStock;
        /// <summary>
        /// 实际库存
        /// </summary>
        public List<OilInventoryItem> OilStock
        {
            get { return _oilStock; }
        }

        /// <summary>
        /// 以单品种数量索引库存
        /// </summary>
        public OilInventoryItem this[int flag]
        {
            // Scans the list in order and returns the first item whose Flag equals flag, or null
            // when none does; for example, this[53] finds the item coded 1070101050300000000 if
            // one is present.
            get
            {
                OilInventoryItem r = null;
                foreach (OilInventoryItem item in _oilStock)
                {
                    if (item.Flag == flag)
                    {
                        return item;
                    }
                }
                return r;
            }
        }

        /// <summary>
        /// 以单品种数量索引库存
        /// </summary>
        /// <param name="code">商品编码</param>
        public OilInventoryItem this[string code]
        {
            // Uses an exact, case-sensitive string match against the 19-digit code, so an 11-digit
            // entry from OilTools.CodeList never matches. It returns the first match, or null.
            get 
            {
                OilInventoryItem r = null;
                foreach (OilInventoryItem item in _oilStock)
                {
                    if (item.Code == code)
                    {
                        return item;
                    }
                }
                return r;
            }
        }

        internal byte[] OutBuf
        {
            get { return null; }
        }

        /// <summary>
        /// 恢复初始状态
        /// </summary>
        public void Reset()
        {
            // Restores the declaration defaults, then empties the list before re-reading, so the
            // re-read starts from nothing and any Value changes made to earlier items are lost.
            _sllsh = string.Empty;
            _type = -1;
            _tempStock = null;
            _oilStock.Clear();
            ReadOilInventory(inBuf);
        }

        internal OilInventory(byte[] buf)
        {
            // The list must exist before ReadOilInventory runs; capacity 1 is only the starting
            // size.
            _oilStock = new List<OilInventoryItem>(1);
            inBuf = buf;
            ReadOilInventory(inBuf);
        }

        private void ReadOilInventory(byte[] buf)
        {
        }
    }

    /// <summary>
    /// 成品油库存项
    /// </summary>
    public class OilInventoryItem
    {
        /// <summary>
        /// Assigned only in the constructors, and always one of the F2CList keys.
        /// </summary>
        private int _flag;
        internal int Flag
        {
            get { return _flag; }
        }

        private string _code;
        /// <summary>
        /// 商品编码
        /// </summary>
        public string Code
        {
            get { return _code; }
        }

        private decimal _value;
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string ValueString
        {
            get { return _value.ToString(); }
        }

        /// <summary>
        /// The flag must be a key of F2CList, and Code is looked up from it; for example, f = 22
        /// gives 1070101020200000000. decimal.Parse uses the current culture and throws on a null
        /// or malformed v.
        /// </summary>
        internal OilInventoryItem(int f, string v)
        {
            if (!OilTools.F2CList.Keys.Contains(f))
            {
                throw new Exception("数据异常：有不属于成品油的数据，请核实后再重新操作。");
            }
            _flag = f;
            _code = OilTools.F2CList[f];
            _value = decimal.Parse(v);
        }

        /// <summary>
        /// Public counterpart keyed by the 19-digit code, so an 11-digit CodeList entry fails the
        /// check and throws. Flag comes from C2FList; for example, 1070101070300000000 gives 73.
        /// </summary>
        public OilInventoryItem(string c, string v)
        {
            if (!OilTools.C2FList.Keys.Contains(c))
            {
                throw new Exception("数据异常：有不属于成品油的数据，请核实后再重新操作。");
            }
            _code = c;
            _flag = OilTools.C2FList[c];
            _value = decimal.Parse(v);
        }
    }

    /// <summary>
    /// 成品油工具
    /// </summary>
    public class OilTools
    {
        /// <summary>
        /// Each 11-digit entry is the first 11 digits of a 19-digit key in the tables below, which
        /// pad it with eight zeros.
        /// </summary>
        private static List<string> codeList;
        /// <summary>
        /// c2fList holds the same 21 pairs reversed. Each flag's two digits equal the 9th and 11th
        /// digits of its code, e.g. 34 and 1070101030400000000.
        /// </summary>
        private static SortedList<int, string> f2cList;
        private static SortedList<string, int> c2fList;
        /// <summary>
        /// Keyed by the same 21 codes as c2fList, with one double per code.
        /// </summary>
        private static SortedList<string, double> t2rList;

        /// <summary>
        /// These getters return the live static collections, so a caller that adds or removes
        /// entries changes validation for every OilInventoryItem created afterwards.
        /// </summary>
        public static SortedList<int, string> F2CList
        {
            get { return f2cList; }
        }
        public static SortedList<string, int> C2FList
        {
            get { return c2fList; }
        }
        public static SortedList<string, double> T2RList
        {
            get { return t2rList; }
        }

        public static List<string> CodeList
        {
            get { return codeList; }
        }

        /// <summary>
        /// Runs once, before OilTools is first used. SortedList.Add throws on a duplicate key,
        /// which would surface as a TypeInitializationException and leave OilTools unusable, so
        /// every key added here must stay unique.
        /// </summary>
        static OilTools()
        {
            codeList = new List<string>();
            f2cList = new SortedList<int, string>();
            c2fList = new SortedList<string, int>();
            t2rList = new SortedList<string, double>();

            // 商品代码
            codeList.Add("10701010101");//国Ⅱ车用汽油（95号）
            codeList.Add("10701010102");//国Ⅱ车用汽油（93号）
            codeList.Add("10701010103");//国Ⅱ车用汽油（90号）
            codeList.Add("10701010104");//国Ⅱ车用汽油（97号）
            codeList.Add("10701010105");//国Ⅱ车用汽油（方兴牌95号）
            codeList.Add("10701010201");//国Ⅲ车用汽油（95号）
            codeList.Add("10701010202");//国Ⅲ车用汽油（93号）
            codeList.Add("10701010301");//国Ⅳ车用汽油（97号）
            codeList.Add("10701010302");//国Ⅳ车用汽油（95号）
            codeList.Add("10701010303");//国Ⅳ车用汽油（93号）
            codeList.Add("10701010304");//国Ⅳ车用汽油（90号）
            codeList.Add("10701010401");//国Ⅴ车用汽油（97号）
            codeList.Add("10701010402");//国Ⅴ车用汽油（95号）
            codeList.Add("10701010403");//国Ⅴ车用汽油（93号）
            codeList.Add("10701010501");//Ⅱ类车用柴油（5号）
            codeList.Add("10701010502");//Ⅱ类车用柴油（0号）
            codeList.Add("10701010503");//Ⅱ类车用柴油（-10号）
            codeList.Add("10701010601");//Ⅲ类车用柴油（5号）
            codeList.Add("10701010701");//Ⅳ类车用柴油（5号）
            codeList.Add("10701010702");//Ⅳ类车用柴油（0号）
            codeList.Add("10701010703");//Ⅳ类车用柴油（-10号）

            // 单品种标识(flag)ZPZBZ
            f2cList.Add(11, "1070101010100000000");
            f2cList.Add(12, "1070101010200000000");
            f2cList.Add(13, "1070101010300000000");
            f2cList.Add(14, "1070101010400000000");
            f2cList.Add(15, "1070101010500000000");
            f2cList.Add(21, "1070101020100000000");
            f2cList.Add(22, "1070101020200000000");
            f2cList.Add(31, "1070101030100000000");
            f2cList.Add(32, "1070101030200000000");
            f2cList.Add(33, "1070101030300000000");
            f2cList.Add(34, "1070101030400000000");
            f2cList.Add(41, "1070101040100000000");
            f2cList.Add(42, "1070101040200000000");
            f2cList.Add(43, "1070101040300000000");
            f2cList.Add(51, "1070101050100000000");
            f2cList.Add(52, "1070101050200000000");
            f2cList.Add(53, "1070101050300000000");
            f2cList.Add(61, "1070101060100000000");
            f2cList.Add(71, "1070101070100000000");
            f2cList.Add(72, "1070101070200000000");
            f2cList.Add(73, "1070101070300000000");

            // code 2 flag
            c2fList.Add("1070101010100000000", 11);
            c2fList.Add("1070101010200000000", 12);
            c2fList.Add("1070101010300000000", 13);
            c2fList.Add("1070101010400000000", 14);
            c2fList.Add("1070101010500000000", 15);
            c2fList.Add("1070101020100000000", 21);
            c2fList.Add("1070101020200000000", 22);
            c2fList.Add("1070101030100000000", 31);
            c2fList.Add("1070101030200000000", 32);
            c2fList.Add("1070101030300000000", 33);
            c2fList.Add("1070101030400000000", 34);
            c2fList.Add("1070101040100000000", 41);
            c2fList.Add("1070101040200000000", 42);
            c2fList.Add("1070101040300000000", 43);
            c2fList.Add("1070101050100000000", 51);
            c2fList.Add("1070101050200000000", 52);
            c2fList.Add("1070101050300000000", 53);
            c2fList.Add("1070101060100000000", 61);
            c2fList.Add("1070101070100000000", 71);
            c2fList.Add("1070101070200000000", 72);
            c2fList.Add("1070101070300000000", 73);

            // 用于设置默认零售价
            t2rList.Add("1070101010100000000", 1388);
            t2rList.Add("1070101010200000000", 1388);
            t2rList.Add("1070101010300000000", 1388);
            t2rList.Add("1070101010400000000", 1388);
            t2rList.Add("1070101010500000000", 1388);
            t2rList.Add("1070101020100000000", 1246);
            t2rList.Add("1070101020200000000", 1176);
            t2rList.Add("1070101030100000000", 1176);
            t2rList.Add("1070101030200000000", 1176);
            t2rList.Add("1070101030300000000", 1176);
            t2rList.Add("1070101030400000000", 1176);
            t2rList.Add("1070101040100000000", 1015);
            t2rList.Add("1070101040200000000", 1015);
            t2rList.Add("1070101040300000000", 1015);
            t2rList.Add("1070101050100000000", 1385);
            t2rList.Add("1070101050200000000", 1385);
            t2rList.Add("1070101050300000000", 1385);
            t2rList.Add("1070101060100000000", 1282);
            t2rList.Add("1070101070100000000", 1126);
            t2rList.Add("1070101070200000000", 1126);
            t2rList.Add("1070101070300000000", 1126);
        }

        /// <summary>
        /// 检查数量字段。
        /// </summary>
        public static bool CheckStockCount(decimal nCount)
        {
            // Passes when the integer part of the absolute value has at most 10 digits; the
            // invariant culture makes '.' the separator. For example, 12345678901.5 gives
            // "12345678901" (11 digits, false), while -9999999999.99 gives "9999999999" (true).
            string strCount = Math.Abs(nCount).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A decimal's string always has a digit before '.', so a found separator sits at index
            // 1 or later and this test catches it; trailing zeros such as in 5.00 are cut off with
            // the fraction.
            if (strCount.IndexOf('.') > 0)
            {
                strCount = strCount.Substring(0, strCount.IndexOf('.'));
            }
            if (strCount.Length > 10)
            {
                return false;
            }
            return true;
        }
    }
}
