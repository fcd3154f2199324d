// Example host of the JdcScanner component under Mono: registers the two stand-in scanner objects by CLSID with the
// ole32 shim (run with MONO_CONFIG set to ole32.config), then prints jinkou and guochan for the port given.
using System;
using System.Runtime.InteropServices;
using Com_Alritec_JdcScanner;
using ScannerStandIn;

namespace ScannerExample
{
    static class Program
    {
        [DllImport("ole32.dll")]
        static extern int RegisterClassObject(ref Guid clsid, IntPtr unknown);

        static void Register(object scanner)
        {
            Guid clsid = scanner.GetType().GUID;
            Marshal.ThrowExceptionForHR(RegisterClassObject(ref clsid, Marshal.GetIUnknownForObject(scanner)));
        }

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ScannerExample.exe <port>   (e.g. COM1)");
                return 2;
            }
            Register(new ImportCertificateScanner());
            Register(new DomesticCertificateScanner());
            JdcScanner scanner = new JdcScanner();
            Console.WriteLine("jinkou: " + scanner.jinkou(args[0]));
            Console.WriteLine("guochan: " + scanner.guochan(args[0]));
            return 0;
        }
    }
}
