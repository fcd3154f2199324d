// Stand-in for the scanner vendor's type library interop "VCertificate" (domestic vehicle certificate scanner), which a
// real build gets by importing the vendor's COM library. Only the members JdcScanner calls; the IID is this
// stand-in's own (the vendor's is not known here).
using System.Runtime.InteropServices;

namespace VCertificate
{
    [ComImport]
    [Guid("DEB15C09-8494-4CE5-9721-840CA1B6F0FB")]
    public interface VehCert
    {
        string Veh_Connect { set; }
        void ViewBarcodeInfo(string key);
        string Veh_Tmxx { get; }
    }
}
