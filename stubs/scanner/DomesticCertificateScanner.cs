// Stand-in for the scanner vendor's COM object VCertificate (CLSID 77910FEF-...), an outside device that reads a
// domestic vehicle's certificate barcode through the scanner on a port. Instead of the scan it reads the barcode held
// for the port in barcodes.txt next to this assembly; the key is not checked.
using System.Runtime.InteropServices;

namespace ScannerStandIn
{
    [ComVisible(true)]
    [Guid("77910FEF-6F36-48DA-B5EC-787B0D07BB56")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DomesticCertificateScanner : VCertificate.VehCert
    {
        private string port = "";
        private string tmxx = "";

        public string Veh_Connect { set { port = value; } }

        public void ViewBarcodeInfo(string key)
        {
            tmxx = Barcodes.Read("VCertificate", port);
        }

        public string Veh_Tmxx { get { return tmxx; } }
    }
}
