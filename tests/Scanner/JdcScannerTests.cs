using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Scanner
{
    // JdcScanner runs in the scanner example, a process of its own: the ole32 shim is mapped in only through the
    // MONO_CONFIG set at the start of a process. The stand-in scanners read barcodes.txt from stubs/scanner.
    public class JdcScannerTests
    {
        [Theory]
        [InlineData("jinkou", "JK2026004|JTHBA1D28K5087654|LEXUS ES300H")]
        [InlineData("guochan", "WCA2026000456|LGBH52E09KY654321|DFL7202VAN1")]
        public void ScanReturnsTheBarcodeOfThePort(string job, string barcode)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo start = new ProcessStartInfo("mono", "ScannerExample.exe COM3");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = folder;
            start.EnvironmentVariables["MONO_CONFIG"] = Path.Combine(folder, "ole32.config");
            using (Process example = Process.Start(start))
            {
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                Assert.Contains(job + ": " + barcode + Environment.NewLine, output);
            }
        }
    }
}
