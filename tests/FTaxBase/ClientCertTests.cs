/*
 * Puts three self-signed certificates into the CurrentUser My store before each test and removes
 * them afterwards, then checks how KPSUKeyClient.ConnectSoftCert and the ClientCert dialog pick a
 * certificate and which values they leave behind. The constructor and Dispose run around each test
 * because xUnit makes a new instance for each test. The "TaxCard" collection keeps these tests
 * from running in parallel with other tests in that collection, since the assertions read static
 * fields on UKEYClient and ClientCert.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Alritec.FTaxBase;
using Alritec.FTaxBase.ClientCerts;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Tests.FTaxBase
{
    /// <summary>
    /// "aica" certificates in CurrentUser\My (Mono's certificate folder), removed afterwards: two with the
    /// SERVER/CLIENT extension and one without.
    /// </summary>
    [Collection("TaxCard")]
    public class ClientCertTests : IDisposable
    {
        /// <summary>
        /// The same three instances are added in the constructor and removed in Dispose, so the
        /// store is left as it was.
        /// </summary>
        private readonly X509Certificate2[] _certs;

        public ClientCertTests()
        {
            // All three certificates share this one 1024-bit RSA key pair. They differ only in
            // serial, subject and extension.
            RsaKeyPairGenerator keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();
            _certs = new[]
            {
                MakeCert(keys, "0A0B0C01", "(SERVER:440404123456789.1)(CLIENT:3)"),
                MakeCert(keys, "0A0B0C02", "(SERVER:550505123456789.2)(CLIENT:4)"),
                MakeCert(keys, "0A0B0C03", null),
            };
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.AddRange(new X509Certificate2Collection(_certs));
            }
        }

        public void Dispose()
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.RemoveRange(new X509Certificate2Collection(_certs));
            }
        }

        /// <summary>
        /// The serial is parsed as hex, and the subject is "CN=Owner" followed by the serial. The
        /// validity runs from a day ago to 30 days ahead, so the certificate is current whenever
        /// the test runs.
        /// </summary>
        private static X509Certificate2 MakeCert(AsymmetricCipherKeyPair keys, string serial, string extension)
        {
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(serial, 16));
            generator.SetIssuerDN(new X509Name("CN=aica"));
            generator.SetSubjectDN(new X509Name("CN=Owner" + serial));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(keys.Public);
            if (extension != null)
            {
                // This adds the SERVER/CLIENT text as a non-critical UTF-8 string under this OID.
                // A null extension gives the third certificate, which has no such extension at
                // all.
                generator.AddExtension("1.2.156.10260.4.1.1", false, new DerUtf8String(extension));
            }
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private)).GetEncoded());
        }

        [Fact]
        public void CertificateWithoutExtensionLeavesLookupWorking()
        {
            // No certificate carries 999999999999999, so this must fail. The next call must still
            // find the first certificate even though the certificate without the extension is in
            // the store.
            Assert.False(KPSUKeyClient.ConnectSoftCert(new[] { "PRINTER", "999999999999999", "1", "3" }));
            Assert.True(KPSUKeyClient.ConnectSoftCert(new[] { "PRINTER", "440404123456789", "1", "3" }));
            Assert.Equal("440404123456789", UKEYClient.Nsrsbh);
            // Both 1 and 3 match the call's arguments and the ".1" and "CLIENT:3" parts of the
            // first certificate's extension.
            Assert.Equal(1, UKEYClient.Fwqh);
            Assert.Equal(3, UKEYClient.Zdh);
        }

        [Fact]
        public void OkTakesTheRowSelectedWithTheKeyboard()
        {
            using (ClientCert dialog = new ClientCert())
            {
                // An earlier lookup leaves the first certificate in ClientCert's static fields.
                Assert.NotNull(dialog.checkCertExist("010c0b0a"));
                Func<Exception> failure = FormDriver.When<ClientCert>(form =>
                {
                    DataGridView grid = FormDriver.Find<DataGridView>(form).Single();
                    DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => "550505123456789".Equals(r.Cells["税号"].Value));
                    // Setting CurrentCell and Selected imitates a keyboard choice of the row whose
                    // 税号 cell is 550505123456789. The form's single button is then clicked.
                    grid.CurrentCell = row.Cells[0];
                    row.Selected = true;
                    FormDriver.Find<Button>(form).Single().PerformClick();
                });
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Null(failure());
            }
            // These expect the second certificate's values: the tax code, "2" from ".2", "4" from
            // "CLIENT:4", and the serial 0A0B0C02 byte-reversed as "020c0b0a". They replace what
            // the earlier lookup left behind.
            Assert.Equal("550505123456789", ClientCert.ClientSH);
            Assert.Equal("2", ClientCert.ClientKPJH);
            Assert.Equal("4", ClientCert.ClientZDHM);
            Assert.Equal("020c0b0a", ClientCert.ClientXh);
        }
    }
}
