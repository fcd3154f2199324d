/*
 * Declares the shared codes of the tax-device layer: device, card and invoice-kind enums, driver
 * and batch function numbers, and delegate types through which callers supply volume writing,
 * message boxes and query-number lookup.
 */
using System.Collections.Generic;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 金税设备类型；声明的先后次序即比较的大小
    /// </summary>
    public enum CTaxCardType
    {
        /// <summary>
        /// Without explicit values these members are 0, 1 and 2, so comparisons follow declaration
        /// order; inserting a member shifts every later one.
        /// </summary>
        tctIDCard,
        tctBizCommerce,
        TaxCardType_808G
    }

    public enum CTaxCardMode
    {
        tcmHave,
        tcmNew
    }

    public enum ECardType
    {
        ectDefault,
        ectNewAN6,
        ectSK,
        ectNewBulky,
        OldCard
    }

    /// <summary>
    /// 发票种类，取值即金税设备与服务器使用的种类代码
    /// </summary>
    public enum InvoiceType
    {
        /// <summary>
        /// special/Special and common/Normal are aliases with equal values, so ToString() on 0 or 2
        /// may return either name; compare values, not names.
        /// </summary>
        special = 0,
        Special = 0,
        common = 2,
        Normal = 2,
        transportation = 11,
        vehiclesales = 12,
        volticket = 41,
        secondhandcar = 42,
        Electronic = 51,
        ElSpecial = 52,
        bk1 = 255
    }

    /// <summary>
    /// 统计用的发票种类，次序与TaxStatisData中的次序一致
    /// </summary>
    public enum InvType
    {
        InvType_Special = 0,
        InvType_Common = 2,
        InvType_RollInvoice = 11,
        InvType_CommonRoll = 12,
        InvType_CommonElector = 51
    }

    public enum DrvState
    {
        dsOpen,
        dsInvReturn,
        dsInvAllot
    }

    public enum RepResult
    {
        rrSuccess,
        rrFault,
        rrNextCard
    }

    public enum TransportType
    {
        Binary,
        Soap
    }

    /// <summary>
    /// 金税设备功能号
    /// </summary>
    public enum DriverFunctionInfoList
    {
        CleanTheVolume = 0x16,
        ReadInvoice = 0x1A
    }

    /// <summary>
    /// 批量命令的功能号
    /// </summary>
    public static class BatchCmd
    {
        public const int TaxTotal = 6;
        public const int AcqMonthTax = 7;
        public const int AcqHistoryInvState = 8;
    }

    public delegate void WriteInvVolumn(List<InvVolumeApp> volumes);

    public delegate System.Windows.Forms.DialogResult CustomMsgBox(MsgBoxInfo info);

    public delegate int GetInvQryNo(string typeCode, uint invNo);
}
