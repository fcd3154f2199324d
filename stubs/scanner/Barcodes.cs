// Part of the scanner stand-ins: the barcodes the stand-in scanners "read", one per scanner and port, from
// barcodes.txt next to this assembly (lines: scanner, port, barcode, separated by tabs; '#' starts a comment line).
using System.IO;

namespace ScannerStandIn
{
    static class Barcodes
    {
        public static string Read(string scanner, string port)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(Barcodes).Assembly.Location), "barcodes.txt");
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split(new[] { '\t' }, 3);
                if (fields.Length == 3 && fields[0] == scanner && fields[1] == port)
                    return fields[2];
            }
            return "";
        }
    }
}
