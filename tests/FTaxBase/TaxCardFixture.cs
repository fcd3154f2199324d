// Shared fixture for every TaxCard test against the KpServer stand-in (stubs/kpserver).
// TaxCard is a process-wide singleton, so every test class that touches it joins the one
// collection "TaxCard" (never run in parallel) and takes the fixture in its constructor. So does any
// test that changes what TaxCard reads process-wide (TaxCardTool.SERVERURL, ..\Bin\proxy.xml, forms):
//
//   [Collection("TaxCard")]
//   public class MyJobTests
//   {
//       private readonly TaxCardFixture kp;
//       public MyJobTests(TaxCardFixture kp) { this.kp = kp; }
//
//       [Fact]
//       public void Job()
//       {
//           kp.WithCard(null, card => { ... });   // opened as kp.Identity against kp.Server, closed after
//       }
//   }
//
// kp.Server runs stubs/kpserver/device.txt. A test needing another device state gives its own text
// (WithCard starts a KpServer on it): kp.WithCard(kp.DeviceText.Replace("Clock=2026-12-14 09:30:00", "Clock=…"), card => { ... });
// kp.Identity is "PRINTER#<TaxCode>#<Machine>#<Terminal>" of device.txt; the fixture puts the
// matching "aica" certificate (SERVER:/CLIENT: extension, valid 2020–2040, made by openssl) into
// Mono's CurrentUser\My store and removes it at dispose. MakeCertificate/AddCertificate make others.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Alritec.FTaxBase;
using Xunit;

namespace Tests.FTaxBase
{
    [CollectionDefinition("TaxCard")]
    public class TaxCardCollection : ICollectionFixture<TaxCardFixture>
    {
    }

    /// <summary>The KpServer stand-in run under mono on a free 127.0.0.1 port with a data file of its own.</summary>
    public class KpServer : IDisposable
    {
        private readonly Process process;
        public readonly string Folder, Url;

        /// <summary>Starts the stand-in with the given data file text (null: stubs/kpserver/device.txt).</summary>
        public KpServer(string deviceText = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "kpserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string dataFile = Path.Combine(Folder, "device.txt");
            File.WriteAllText(dataFile, deviceText ?? File.ReadAllText(Path.Combine(StubDir, "device.txt")));
            int port = FreePort();
            Url = "http://127.0.0.1:" + port;
            string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            string exe = Path.Combine(StubDir, "bin", config, "net48", "KpServer.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + dataFile + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            ManualResetEvent listening = new ManualResetEvent(false);
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            process.ErrorDataReceived += (s, e) => { };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!listening.WaitOne(30000))
            {
                Dispose();
                throw new InvalidOperationException("KpServer did not start: " + exe);
            }
        }

        public static string StubDir
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "kpserver")))
                {
                    dir = dir.Parent;
                }
                return Path.Combine(dir.FullName, "stubs", "kpserver");
            }
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            Directory.Delete(Folder, true);
        }
    }

    public class TaxCardFixture : IDisposable
    {
        private readonly List<X509Certificate2> added = new List<X509Certificate2>();
        public readonly KpServer Server;
        public readonly string DeviceText, TaxCode, Machine, Terminal, Identity;

        public TaxCardFixture()
        {
            DeviceText = File.ReadAllText(Path.Combine(KpServer.StubDir, "device.txt"));
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (string line in DeviceText.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.StartsWith("#"))
                {
                    keys[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            TaxCode = keys["TaxCode"];
            Machine = keys["Machine"];
            Terminal = keys["Terminal"];
            Identity = "PRINTER#" + TaxCode + "#" + Machine + "#" + Terminal;
            Server = new KpServer();
            try
            {
                AddCertificate(MakeCertificate(TaxCode, Machine, Terminal, new DateTime(2020, 1, 1), new DateTime(2040, 1, 1)));
            }
            catch
            {
                Server.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A certificate issued by (and for) "aica" whose extension holds
        /// "SERVER:taxCode.machine)CLIENT:terminal)", made by openssl; the private key stays in a temp folder that is deleted.
        /// </summary>
        public static X509Certificate2 MakeCertificate(string taxCode, string machine, string terminal, DateTime notBefore, DateTime notAfter)
        {
            string dir = Path.Combine(Path.GetTempPath(), "aica-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "index.txt"), "");
                File.WriteAllText(Path.Combine(dir, "serial"), Guid.NewGuid().ToString("N").Substring(0, 16) + "\n");
                File.WriteAllText(Path.Combine(dir, "ca.cnf"), "[ca]\ndefault_ca=d\n[d]\ndatabase=index.txt\nnew_certs_dir=.\nserial=serial\n"
                    + "default_md=sha256\npolicy=p\nunique_subject=no\n[p]\ncommonName=supplied\n[x]\n"
                    + "1.2.156.10260.4.1.1=ASN1:UTF8String:SERVER:" + taxCode + "." + machine + ")CLIENT:" + terminal + ")\n");
                OpenSsl(dir, "req -new -newkey rsa:2048 -nodes -keyout k.pem -subj /CN=aica -out r.csr");
                OpenSsl(dir, "ca -batch -selfsign -config ca.cnf -keyfile k.pem -in r.csr -extensions x -notext -out c.pem"
                    + " -startdate " + notBefore.ToUniversalTime().ToString("yyyyMMddHHmmss") + "Z"
                    + " -enddate " + notAfter.ToUniversalTime().ToString("yyyyMMddHHmmss") + "Z");
                OpenSsl(dir, "x509 -in c.pem -outform DER -out c.der");
                return new X509Certificate2(File.ReadAllBytes(Path.Combine(dir, "c.der")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static void OpenSsl(string dir, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("openssl", arguments)
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("openssl " + arguments + ": " + error);
                }
            }
        }

        /// <summary>Puts the certificate into CurrentUser\My; it is removed at dispose (or by RemoveCertificate).</summary>
        public void AddCertificate(X509Certificate2 certificate)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
            added.Add(certificate);
        }

        public void RemoveCertificate(X509Certificate2 certificate)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(certificate);
            store.Close();
            added.Remove(certificate);
        }

        /// <summary>The TaxCard singleton, closed, with ServerURL pointing at the server (default: Server).</summary>
        public TaxCard Connect(KpServer server = null)
        {
            TaxCard card = TaxCard.CreateInstance(CTaxCardType.tctBizCommerce);
            card.TaxCardClose();
            card.ServerURL = (server ?? Server).Url;
            return card;
        }

        /// <summary>Connect, then TaxCardOpen(identity, default Identity); asserts that it opened.</summary>
        public TaxCard Open(KpServer server = null, string identity = null)
        {
            TaxCard card = Connect(server);
            bool opened = card.TaxCardOpen(identity ?? Identity);
            Assert.True(opened, "TaxCardOpen failed, RetCode " + card.RetCode + " ErrCode " + card.ErrCode);
            return card;
        }

        public void Close()
        {
            TaxCard.CreateInstance(CTaxCardType.tctBizCommerce).TaxCardClose();
        }

        /// <summary>Opens the card against a KpServer of its own running deviceText (null: against Server), runs the job, closes the card and stops that server.</summary>
        public void WithCard(string deviceText, Action<TaxCard> job)
        {
            using (KpServer own = deviceText == null ? null : new KpServer(deviceText))
            {
                TaxCard card = Open(own);
                try
                {
                    job(card);
                }
                finally
                {
                    Close();
                }
            }
        }

        public void Dispose()
        {
            Close();
            foreach (X509Certificate2 certificate in added.ToArray())
            {
                RemoveCertificate(certificate);
            }
            Server.Dispose();
        }
    }
}
