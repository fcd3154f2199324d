// Stand-in for the scanner vendor's COM object VehCertI (CLSID C637D003-...), an outside device that reads an imported
// vehicle's certificate barcode through the scanner on a port. Instead of a scan window it reads the barcode held for
// the port in barcodes.txt next to this assembly.
using System.Runtime.InteropServices;

namespace ScannerStandIn
{
    [ComVisible(true)]
    [Guid("C637D003-9E2D-4E63-8A5D-C19B99297181")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ImportCertificateScanner : VehCertI.VCertificateI
    {
        private string port = "";
        private string barcodeInfo = "";

        public string Connect { set { port = value; } }

        public void ViewBarcodeInfoByWindow()
        {
            barcodeInfo = Barcodes.Read("VehCertI", port);
        }

        public string BarcodeInfo { get { return barcodeInfo; } }
    }
}
