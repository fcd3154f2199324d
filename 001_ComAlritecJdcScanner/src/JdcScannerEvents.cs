using System;
using System.Runtime.InteropServices;

namespace Com_Alritec_JdcScanner
{
    /// <summary>
    /// JdcScanner的事件接口（未触发任何事件）
    /// </summary>
    [Guid("D0F4980C-C82E-45AC-85CE-518596A43972")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface JdcScannerEvents
    {
    }
}
