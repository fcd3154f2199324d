using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Alritec.FTaxBase;
using Alritec.FTaxBase.ClientCerts;
using Xunit;

namespace Tests.FTaxBase
{
    /// <summary>Issue 10 job 1: TaxCardOpen("CARD") with no saved serial lets the user pick the certificate in ClientCert.</summary>
    [Collection("TaxCard")]
    public class CertDialogTests
    {
        private readonly TaxCardFixture kp;

        public CertDialogTests(TaxCardFixture kp)
        {
            this.kp = kp;
        }

        [Fact]
        public void PickedCertificateOpensTheCardIsRememberedAndCancelFails()
        {
            DateTime notAfter = new DateTime(2039, 6, 1, 12, 0, 0);
            X509Certificate2 certificate = TaxCardFixture.MakeCertificate(kp.TaxCode, kp.Machine, kp.Terminal, new DateTime(2020, 6, 1), notAfter);
            string serial = BitConverter.ToString(certificate.GetSerialNumber()).Replace("-", "").ToLower();
            string saved = UKEYClient.ReadRegedit("clientSerial");
            kp.AddCertificate(certificate);
            UKEYClient.WriteRegedit("clientSerial", "");
            try
            {
                // The dialog lists the certificate; its row is selected, "remember" ticked, OK pressed.
                Func<Exception> failure = FormDriver.When<ClientCert>(form =>
                {
                    DataGridView grid = FormDriver.Find<DataGridView>(form).Single();
                    DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single(r => serial.Equals(r.Cells["序号"].Value));
                    Assert.Equal(new object[] { "aica", kp.TaxCode, kp.Machine, kp.Terminal, "aica" },
                        new[] { "证书拥有者", "税号", "开票机号", "终端号码", "证书颁发者" }.Select(column => row.Cells[column].Value));
                    Assert.Equal(notAfter, DateTime.Parse((string)row.Cells["有效期止"].Value));
                    grid.CurrentCell = row.Cells[0];
                    row.Selected = true;
                    FormDriver.Find<CheckBox>(form).Single().Checked = true;
                    FormDriver.Find<Button>(form).Single().PerformClick();
                });
                TaxCard card = kp.Open(identity: "CARD");
                Assert.Null(failure());
                Assert.Equal(kp.TaxCode, card.TaxCode);
                Assert.Equal(notAfter, card.ClientCertEndDate);
                Assert.Equal(serial, UKEYClient.ReadRegedit("clientSerial"));
                kp.Close();

                // The saved serial: the next open finds the certificate without the dialog. The driver set here would
                // close a dialog (the open then fails); it stays waiting and closes the one of the open after it.
                failure = FormDriver.When<ClientCert>(form => form.Close());
                card = kp.Open(identity: "CARD");
                Assert.Equal(notAfter, card.ClientCertEndDate);
                kp.Close();

                // No serial saved and the dialog closed without OK: the open fails.
                UKEYClient.WriteRegedit("clientSerial", "");
                card = kp.Connect();
                Assert.False(card.TaxCardOpen("CARD"));
                Assert.Null(failure());
                Assert.Equal(-2000, card.RetCode);
            }
            finally
            {
                kp.Close();
                UKEYClient.WriteRegedit("clientSerial", saved);
                kp.RemoveCertificate(certificate);
            }
        }
    }
}
