/*
 * Runs the card's device jobs through WithCard against a server built from the device text. It
 * covers invoice counts by month and by history, setting the card clock and keeping it across a
 * reopen, a query that depends on the driver version, one-time registration, the disk identity
 * check, and the driver and state readouts. Variants change one line of the device text with
 * Replace, so each case differs from the base text in that line alone. The clock test opens and
 * closes the card by hand, because it must reopen on the same server to see the set time kept.
 */
using System;
using System.Collections.Generic;
using Alritec.FTaxBase;
using Alritec.FTaxBase.Util.Common;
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
            kp.WithCard(null, card =>
            {
                // A month before the card's first month, or after the device clock's month, gives
                // -1 rather than 0.
                Assert.Equal(3, card.GetInvCount(2026, 11));
                // The one-argument form gives the same 2 as the first entry of GetHistMonInvCount,
                // the clock's month.
                Assert.Equal(2, card.GetInvCount(12));
                Assert.Equal(-1, card.GetInvCount(2019, 12));
                Assert.Equal(-1, card.GetInvCount(2027, 1));
                Assert.Equal(1, card.GetOffLineInvCount(2026, 12));
                Assert.Equal(0, card.GetOffLineInvCount(2026, 11));
                Assert.Equal(3, card.GetCurInvCount()); // a commerce card (the fixture's type) counts its history month
                Assert.Equal(3, card.GetHistInvCount());
                List<int> months = card.GetHistMonInvCount();
                // There are 13 months, newest first: the clock's month (2), the month before (3),
                // then an empty month.
                Assert.Equal(13, months.Count);
                Assert.Equal(new[] { 2, 3, 0 }, months.GetRange(0, 3));
            });
        }

        [Fact]
        public void SetCardClockIsReadBackAndHoldsAcrossReopen()
        {
            // One time after the PC clock, then one before the device's clock at open, read back on the same open card.
            DateTime later = DateTime.Now.Date.AddDays(6).AddHours(8), earlier = new DateTime(2026, 12, 11, 20, 17, 0);
            using (KpServer server = new KpServer(kp.DeviceText))
            {
                TaxCard card = kp.Open(server);
                try
                {
                    DateTime set = DateTime.Now;
                    foreach (DateTime t in new[] { later, earlier })
                    {
                        set = DateTime.Now;
                        Assert.True(card.SetCardClock(t));
                        // The window runs from the set time to the set time plus the real time
                        // spent since the call, with 2 seconds of slack, because the card clock
                        // keeps running once set.
                        Assert.InRange(card.GetCardClock(), t, t.Add(DateTime.Now - set).AddSeconds(2));
                    }
                    // A new TaxCard on the same server instance still reads the last set time, so
                    // the time is held by the server rather than by the card object.
                    kp.Close();
                    card = kp.Open(server);
                    // set still holds the moment before the last SetCardClock, so the window
                    // covers all the time since earlier was written, the reopen included.
                    Assert.InRange(card.GetCardClock(), earlier, earlier.Add(DateTime.Now - set).AddSeconds(2));
                }
                finally
                {
                    // Closing in finally keeps a failed assertion from leaving a card open for the
                    // next test in the collection.
                    kp.Close();
                }
            }
        }

        [Theory]
        [InlineData("SK-1.0.26", false)]
        [InlineData("KPN6K05B", true)]
        public void UKeyCSQryFollowsTheCardTypeOfTheDriverVersion(string driverVersion, bool expected)
        {
            kp.WithCard(kp.DeviceText.Replace("DriverVersion=SK-1.0.26", "DriverVersion=" + driverVersion), card =>
            {
                // Only the DriverVersion line differs between the two cases, so the result depends
                // on the driver version alone.
                Assert.Equal(expected, card.UKeyCSQry());
            });
        }

        [Fact]
        public void TBRegisterRegistersOnce()
        {
            kp.WithCard(kp.DeviceText, card =>
            {
                // The first registration moves TBRegFlag from 0 to 1, and a second call reports
                // hasReged instead of registering again.
                Assert.Equal(0, card.StateInfo.TBRegFlag);
                Assert.Equal(RegResult.success, card.TBRegister());
                Assert.Equal(1, card.StateInfo.TBRegFlag);
                Assert.Equal(RegResult.hasReged, card.TBRegister());
            });
        }

        [Theory]
        [InlineData("CompressCode=110108MA00KPS01", true)]
        [InlineData("CompressCode=", false)]
        public void CheckIsSelfComparesTheDiskIdentity(string compressCode, bool expected)
        {
            // An empty CompressCode makes the identity check fail.
            kp.WithCard(kp.DeviceText.Replace("CompressCode=110108MA00KPS01", compressCode), card =>
            {
                Assert.Equal(expected, card.CheckIsSelf());
            });
        }

        [Fact]
        public void StateDriverAndStoreJobs()
        {
            kp.WithCard(kp.DeviceText, card =>
            {
                Assert.Equal(DrvState.dsOpen, card.GetDriverState());
                TaxStateInfo state = card.GetStateInfo();
                // The five state fields are compared as one array, in the order listed.
                Assert.Equal(new ushort[] { 1, 0, 3, 2, 32 }, new[] { state.IsMainMachine, state.MachineNumber, state.MajorVersion, state.MinorVersion, state.LockedDays });
                // ClearInvStore returns nothing, so its success is read from RetCode.
                card.ClearInvStore();
                Assert.Equal(0, card.RetCode);
            });
        }
    }
}
