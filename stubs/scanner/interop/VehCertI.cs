// Stand-in for the scanner vendor's type library interop "VehCertI" (imported-vehicle certificate scanner), which a
// real build gets by importing the vendor's COM library. Only the members JdcScanner calls; the IID is this
// stand-in's own (the vendor's is not known here).
using System.Runtime.InteropServices;

namespace VehCertI
{
    [ComImport]
    [Guid("C9F4934B-BB4E-460E-810D-CC2A81B307D3")]
    public interface VCertificateI
    {
        string Connect { set; }
        void ViewBarcodeInfoByWindow();
        string BarcodeInfo { get; }
    }
}
