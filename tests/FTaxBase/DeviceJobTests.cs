using System;
using System.Collections.Generic;
using Alritec.FTaxBase;
using Xunit;

namespace Tests.FTaxBase
{
    /// <summary>The device jobs of TaxCard through the C012 channel against the KpServer stand-in (device.txt: clock 2026-12-14, card from 2020-01).</summary>
    [Collection("TaxCard")]
    public class DeviceJobTests
    {
        private readonly TaxCardFixture kp;

        public DeviceJobTests(TaxCardFixture kp)
        {
            this.kp = kp;
        }

        [Fact]
        public void InvoiceCountsFromIssuedInvoices()
        {
            TaxCard card = kp.Open();
            try
            {
                Assert.Equal(3, card.GetInvCount(2026, 11));
                Assert.Equal(2, card.GetInvCount(12));
                Assert.Equal(-1, card.GetInvCount(2019, 12));
                Assert.Equal(-1, card.GetInvCount(2027, 1));
                Assert.Equal(1, card.GetOffLineInvCount(2026, 12));
                Assert.Equal(0, card.GetOffLineInvCount(2026, 11));
                Assert.Equal(2, card.GetCurInvCount());
                Assert.Equal(3, card.GetHistInvCount());
                List<int> months = card.GetHistMonInvCount();
                Assert.Equal(13, months.Count);
                Assert.Equal(new[] { 2, 3, 0 }, months.GetRange(0, 3));
            }
            finally
            {
                kp.Close();
            }
        }
    }
}
