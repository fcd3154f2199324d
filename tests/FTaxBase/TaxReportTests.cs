/*
 * Each test takes the fixture's device text, rewrites some of its lines, and opens a card on it
 * through the fixture. The rewritten lines cover the clock, the last report date, the card
 * capacity and the child count. The assertions follow the return codes of TaxReport, TaxTotal,
 * RemoteRep and RemoteClearCard, and the dates and state flags the card refreshes afterwards.
 * Because of the shared TaxCard collection, xUnit runs these tests one after another.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Alritec.FTaxBase;
using Alritec.FTaxBase.Util.Common;
using Xunit;

namespace Tests.FTaxBase
{
    /// <summary>Tax report jobs (issue 7) through TaxCard against the KpServer stand-in.</summary>
    [Collection("TaxCard")]
    public class TaxReportTests
    {
        /// <summary>
        /// The shared fixture holds the base device text and opens a card on any given text through
        /// WithCard.
        /// </summary>
        private readonly TaxCardFixture kp;

        public TaxReportTests(TaxCardFixture kp)
        {
            this.kp = kp;
        }

        /// <summary>device.txt with the clock on 5 Jan 2027 (past the report date, before the lock date) and the given replacements (old, new, …).</summary>
        private string InJanuary(params string[] replacements)
        {
            // Only an exact match of this clock line is moved. If the base text differs, the clock
            // stays as it was.
            string text = kp.DeviceText.Replace("Clock=2026-12-14 09:30:00", "Clock=2027-01-05 09:30:00");
            // Replacements must come in old/new pairs. Each pair applies to the text left by the
            // pairs before it.
            for (int i = 0; i < replacements.Length; i += 2)
            {
                text = text.Replace(replacements[i], replacements[i + 1]);
            }
            return text;
        }

        /// <summary>Three invoices of kind 0 since its last report, two to an IC card.</summary>
        private static readonly string[] ThreeUnreportedTwoACard = { "Kind.0.LastRepDate=2026-12-02 10:15", "Kind.0.LastRepDate=2026-11-01 00:00", "ICCapacity=100", "ICCapacity=2" };

        [Fact]
        public void TaxReportWritesTheCardsAndMovesTheDatesOn()
        {
            kp.WithCard(InJanuary(ThreeUnreportedTwoACard), card =>
            {
                TaxReportResult result;
                // The first call stops at rrNextCard and a second call completes the kind 0
                // report. Kind 51 then reports in one call, which moves the report dates on, and
                // kind 11 gives rrFault.
                Assert.Equal(RepResult.rrNextCard, card.TaxReport(12, 0, 0, out result));
                Assert.Equal(RepResult.rrSuccess, card.TaxReport(12, 0, 0, out result));
                Assert.Equal(RepResult.rrSuccess, card.TaxReport(12, 51, 51, out result));
                Assert.Equal(new DateTime(2027, 2, 1), card.RepDate);
                Assert.Equal(new DateTime(2027, 1, 5), card.LastRepDate.Date);
                Assert.Equal("2027-02-01", card.StateInfo[InvoiceType.Electronic].NextRepDate);
                Assert.StartsWith("2027-01-05", card.StateInfo[InvoiceType.Electronic].LastRepDate);
                Assert.Equal(RepResult.rrFault, card.TaxReport(12, 11, 11, out result));
            });
        }

        [Fact]
        public void RemoteRepReturnsTheReportAndRefreshesStateAndPeriods()
        {
            kp.WithCard(InJanuary(), card =>
            {
                Assert.Equal(1, card.StateInfo.IsRepReached);
                DateTime start, end;
                // RemoteRep returns GBK-encoded report text split by pipes and gives the reported
                // span through start and end. Afterwards IsRepReached drops to 0, and kind 0's
                // period list gains one period compared with what it holds right after opening.
                byte[] data = card.RemoteRep(0, out start, out end);
                Assert.Equal(0, card.RetCode);
                Assert.Equal("0|1100204130|00012003|2026-12-08 11:30:00|3000.00|390.00|13|0|12", Encoding.GetEncoding("GBK").GetString(data));
                Assert.Equal(new DateTime(2026, 12, 2, 10, 15, 0), start);
                Assert.Equal(new DateTime(2027, 1, 5), end.Date);
                Assert.Equal(0, card.StateInfo.IsRepReached);
                Assert.Equal(new DateTime(2027, 1, 5), card.LastRepDate.Date);
                Assert.Equal(new List<int> { 11, 12, 1 }, card.GetPeriodCount(0));
            });
        }

        [Fact]
        public void TaxTotalFollowsTheDevicesTotalFlag()
        {
            kp.WithCard(null, card =>
            {
                // Before the report date the device answers flag 17: a prompt, then rrFault.
                RepResult total = RepResult.rrSuccess;
                // total is preset to rrSuccess, so the rrFault check proves that the call inside
                // ClosingDialogs assigned it.
                Assert.Equal(1, ClosingDialogs(() => total = card.TaxTotal()));
                Assert.Equal(RepResult.rrFault, total);
            });
            // With WithChild set to 2 in the device text, TaxTotal needs two calls: first
            // rrNextCard, then rrSuccess.
            kp.WithCard(InJanuary("WithChild=0", "WithChild=2"), card =>
            {
                Assert.Equal(RepResult.rrNextCard, card.TaxTotal());
                Assert.Equal(RepResult.rrSuccess, card.TaxTotal());
            });
        }

        [Fact]
        public void RemoteClearCardClearsTheKindAndTheUnfinishedReport()
        {
            // The second Replace moves the clock further on, so both the report flag and the lock
            // flag are set before the clear.
            kp.WithCard(InJanuary(ThreeUnreportedTwoACard).Replace("Clock=2027-01-05", "Clock=2027-01-20"), card =>
            {
                TaxReportResult result;
                Assert.Equal(RepResult.rrNextCard, card.TaxReport(12, 0, 0, out result));
                InvTypeInfo electronic = card.StateInfo[InvoiceType.Electronic];
                Assert.Equal(new[] { 1, 1 }, new int[] { electronic.IsRepTime, electronic.IsLockTime });
                card.RemoteClearCard("", 51);
                Assert.Equal(0, card.RetCode);
                // GetStateInfo reads the state again rather than relying on the StateInfo held
                // from before the clear.
                electronic = card.GetStateInfo()[InvoiceType.Electronic];
                Assert.Equal(new[] { 0, 0 }, new int[] { electronic.IsRepTime, electronic.IsLockTime });
                Assert.Equal("2027-02-15", electronic.LockedDate);
                Assert.Equal(1, card.StateInfo.IsLockReached);
                // ClearDevice dropped the report left on its first card: it starts again.
                Assert.Equal(RepResult.rrNextCard, card.TaxReport(12, 0, 0, out result));
            });
        }

        /// <summary>
        /// After opening, kind 0 lists two login periods. Kind 11 and the unknown kind 99 both give
        /// an empty list rather than an error.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { 11, 12 })]
        [InlineData(11, new int[0])]
        [InlineData(99, new int[0])]
        public void GetPeriodCountAfterOpenGivesTheLoginPeriods(int kind, int[] periods)
        {
            kp.WithCard(null, card =>
            {
                Assert.Equal(new List<int>(periods), card.GetPeriodCount(kind));
            });
        }

        [Fact]
        public void WithoutAReportingDiskThereIsNoReportStatus()
        {
            kp.WithCard(null, card =>
            {
                Assert.Equal("", card.CheckTB2Status());
                Assert.False(card.UKeyCSQry());
            });
        }

        /// <summary>Runs the action and closes each modal dialog it shows (a WinForms timer on this thread); returns how many it closed.</summary>
        private static int ClosingDialogs(Action action)
        {
            int closed = 0;
            // A WinForms timer ticks through this thread's message loop. A modal ShowDialog keeps
            // that loop pumping, so ticks still arrive while action is blocked in a dialog.
            // Disposing the timer at the end of the block stops it.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // OpenForms is copied first because closing a form removes it from that
                    // collection while it is being looped over.
                    foreach (Form form in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                    {
                        if (form.Modal)
                        {
                            closed++;
                            form.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }
            return closed;
        }
    }
}
