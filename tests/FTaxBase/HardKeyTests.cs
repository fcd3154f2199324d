/*
 * Drives the hard USB key client through the key library, whose answers come from a data file. The
 * file holds the client and server serials, a tax number with a server number after the dot, a
 * terminal, a version, and the name of a step to fail. Each test rewrites that file with WriteKey,
 * then calls ConnectHardCert, CertEncryt or DisConnect and reads the outcome from UKEYClient's
 * static fields and the saved serials. The constructor saves the file and blanks both saved
 * serials, and Dispose restores them, so every test starts with no serials remembered from before.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Alritec.FTaxBase;
using Alritec.FTaxBase.ClientCerts;
using Xunit;

namespace Tests.FTaxBase
{
    /// <summary>
    /// The hard USB key through the ClientLib.dll stand-in (stubs/clientlib), which reads the key's data from clientlib.txt
    /// beside it and the library. That file and the saved serials (HKCU, Mono's registry) are put back afterwards.
    /// </summary>
    [Collection("TaxCard")]
    public class HardKeyTests : IDisposable
    {
        private const string ClientSerial = "6f5e4d3c2b1a";
        /// <summary>
        /// The data file sits beside the assembly holding KPSUKeyClient.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetDirectoryName(typeof(KPSUKeyClient).Assembly.Location), "clientlib.txt");
        private readonly string _savedData;
        /// <summary>
        /// Field initializers run before the constructor body blanks the serials, so these keep the
        /// earlier values for Dispose.
        /// </summary>
        private readonly string _savedClient = UKEYClient.ReadRegedit("clientSerial");
        private readonly string _savedServer = UKEYClient.ReadRegedit("serverSerial");

        public HardKeyTests()
        {
            _savedData = File.ReadAllText(_data);
            UKEYClient.WriteRegedit("clientSerial", "");
            UKEYClient.WriteRegedit("serverSerial", "");
        }

        public void Dispose()
        {
            File.WriteAllText(_data, _savedData);
            UKEYClient.WriteRegedit("clientSerial", _savedClient);
            UKEYClient.WriteRegedit("serverSerial", _savedServer);
        }

        private void WriteKey(string fail)
        {
            // fail picks the step that is made to fail, as the theories below pair it with an
            // error code. An empty value lets every step succeed.
            File.WriteAllText(_data, "client=" + ClientSerial + "\nserver=0a1b2c3d4e5f\ntaxno=330303123456789.2\nterminal=7\nversion=0831\nfail=" + fail + "\n");
        }

        [Fact]
        public void HardKeyConnectsWrapsRequestAndDisconnects()
        {
            WriteKey("");
            Assert.True(KPSUKeyClient.ConnectHardCert(), UKEYClient.ErrMsg);
            Assert.Equal("0000", UKEYClient.ErrCode);
            // The part of taxno before the dot becomes Nsrsbh and the part after it becomes Fwqh
            // (2). terminal becomes Zdh.
            Assert.Equal("330303123456789", UKEYClient.Nsrsbh);
            Assert.Equal(2, UKEYClient.Fwqh);
            Assert.Equal(7, UKEYClient.Zdh);
            // A successful connect saves both serials.
            Assert.Equal(ClientSerial, UKEYClient.SubString(UKEYClient.ReadRegedit("clientSerial")));
            Assert.Equal("0a1b2c3d4e5f", UKEYClient.SubString(UKEYClient.ReadRegedit("serverSerial")));
            Assert.Equal("\b1" + new string('\0', 14), KPSUKeyClient.GetClientVersion());

            // The stand-in wraps a request as its bytes XOR the client serial, then their FNV-1a hash.
            byte[] request = Encoding.ASCII.GetBytes("<kpserver id=\"C001\"/>");
            // This is FNV-1a: start from the 32-bit offset basis, then for each byte XOR it in and
            // multiply by the prime. uint arithmetic wraps mod 2^32.
            uint hash = 2166136261;
            foreach (byte b in request)
            {
                hash = (hash ^ b) * 16777619;
            }
            // Byte i is XORed with serial character i mod 12. The 4 hash bytes then follow in the
            // machine's byte order.
            byte[] expected = request.Select((b, i) => (byte)(b ^ ClientSerial[i % ClientSerial.Length]))
                .Concat(BitConverter.GetBytes(hash)).ToArray();
            Assert.Equal(expected, KPSUKeyClient.CertEncryt(request));
            Assert.True(KPSUKeyClient.DisConnect());
            // UKEYSTATUS goes back to 0 after the disconnect.
            Assert.Equal(0, UKEYClient.UKEYSTATUS);

            // The next connect sets the saved serials and needs no selection on the key.
            WriteKey("client_SelectCer");
            Assert.True(KPSUKeyClient.ConnectHardCert(), UKEYClient.ErrMsg);
            Assert.True(KPSUKeyClient.DisConnect());
        }

        [Theory]
        [InlineData(null, "UKEY-0001")]
        [InlineData("client_SelectCer", "UKEY-0002")]
        [InlineData("client_SetClientCer", "UKEY-0004")]
        [InlineData("client_ClientVersion", "UKEY-0001")]
        [InlineData("client_TaxNumber", "UKEY-0005")]
        [InlineData("client_CertSerNum", "UKEY-0006")]
        public void ConnectFailureGivesItsCode(string fail, string code)
        {
            if (fail != null)
            {
                WriteKey(fail);
            }
            else
            {
                // With the data file deleted, connect fails with UKEY-0001, the same code as a
                // failing version step.
                File.Delete(_data);
            }
            Assert.False(KPSUKeyClient.ConnectHardCert());
            Assert.Equal(code, UKEYClient.ErrCode);
            // A failed connect never leaves a saved client serial behind.
            Assert.Equal("", UKEYClient.ReadRegedit("clientSerial"));
        }

        [Theory]
        [InlineData("client_GenerateBusinessRequest", "UKEY-0009")]
        [InlineData("client_GenerateBusinessRequest:out", "UKEY-0010")]
        [InlineData("client_Finalize", "UKEY-0007")]
        public void RequestAndDisconnectFailureGivesItsCode(string fail, string code)
        {
            WriteKey(fail);
            Assert.True(KPSUKeyClient.ConnectHardCert(), UKEYClient.ErrMsg);
            // A Finalize failure shows on DisConnect. The other failures show on CertEncryt, which
            // returns null.
            bool ok = fail == "client_Finalize" ? KPSUKeyClient.DisConnect() : KPSUKeyClient.CertEncryt(new byte[] { 1, 2 }) != null;
            Assert.False(ok);
            Assert.Equal(code, UKEYClient.ErrCode);
        }
    }
}
