/*
 * Defines the COM interface, giving each method a fixed DispId that late-bound callers invoke by.
 */
using System;
using System.Runtime.InteropServices;

namespace Com_Alritec_JdcScanner
{
    [Guid("C620454C-739E-451C-9748-CB5D7107C899")]
    public interface JdcScannerInterface
    {
        [DispId(1)]
        string jinkou(string str_com);
        [DispId(2)]
        string guochan(string str_com);
    }
}
