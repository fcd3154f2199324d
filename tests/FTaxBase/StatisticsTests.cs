/*
 * Checks the card's tax statistics by month, by year and as history, along with the month tax
 * string and the month's amounts per kind. The device text is edited so the card's first month
 * falls in the clock's year, and two invoices are added. TaxStatisData is indexed by kind. Counts
 * turns a kind's four counters into an array, so whole rows compare at once, while the amounts are
 * read per tax class and from Total.
 */
using System;
using System.Collections.Generic;
using Alritec.FTaxBase;
using Xunit;

namespace Tests.FTaxBase
{
    /// <summary>Statistics jobs (issue 8) through TaxCard against the KpServer stand-in.</summary>
    [Collection("TaxCard")]
    public class StatisticsTests
    {
        private readonly TaxCardFixture kp;

        /// <summary>
        /// device.txt with the card's first month March 2026 and a negative (returned) invoice of kind 0
        /// in December: November holds kind 0 1000 at 13 % and 2000 at 9 %, kind 2 500 at 6 % voided;
        /// December (the clock's month) kind 0 3000 at 13 % and -1000 at 13 %, kind 2 800 at 6 %; a November
        /// invoice of kind 41, which has no statistics bucket, is left out of the statistics.
        /// </summary>
        private readonly string device;

        public StatisticsTests(TaxCardFixture kp)
        {
            this.kp = kp;
            device = kp.DeviceText.Replace("CardBeginDate=20200115", "CardBeginDate=20260315")
                + "\nInvoice=0|1100204130|00012004|2026-12-12 09:00:00|-1000.00|-130.00|13|0|12\n"
                + "Invoice=41|1100204560|00056001|2026-11-22 10:00:00|100.00|13.00|13|0|11\n";
        }

        private static uint[] Counts(InvAmountTaxStati kind)
        {
            // The order is plus issued, plus voided, negative issued, negative voided.
            return new[] { kind.PlusInvoiceNum, kind.PlusInvWasteNum, kind.NegativeInvoiceNum, kind.NegativeInvWasteNum };
        }

        [Fact]
        public void MonthStatisticsSumTheInvoicesPerKindAndTaxClass()
        {
            kp.WithCard(device, card =>
            {
                TaxStatisData november = card.GetMonthStatistics(2026, 11, 0);
                // Kind 0 in the previous month: 1000 at 13 % and 2000 at 9 %. The 9 % tax of 180
                // lands in TaxClassOther, and Total holds 3000 and 130 + 180 = 310.
                Assert.Equal(new uint[] { 2, 0, 0, 0 }, Counts(november[0]));
                Assert.Equal(1000, november[0].TaxClass13.XXZSJE);
                Assert.Equal(180, november[0].TaxClassOther.XXZSSE);
                Assert.Equal(3000, november[0].Total.SJXSJE);
                Assert.Equal(310, november[0].Total.SJXXSE);
                // The voided kind 2 invoice counts as both issued and voided. Its 500 goes to
                // XXZFJE, and it adds nothing to Total.
                Assert.Equal(new uint[] { 1, 1, 0, 0 }, Counts(november[1]));
                Assert.Equal(500, november[1].TaxClass6.XXZFJE);
                Assert.Equal(0, november[1].Total.SJXSJE);

                // The third argument is matched against each invoice's last field: 12 picks this
                // month's invoices and 11 picks none. The year test passes 0 and gets them all.
                TaxStatisData december = card.GetMonthStatistics(2026, 12, 12);
                Assert.Equal(new uint[] { 1, 0, 1, 0 }, Counts(december[0]));
                // The -1000 return is held in XXFSJE as 1000, and Total is 3000 - 1000 = 2000.
                Assert.Equal(1000, december[0].TaxClass13.XXFSJE);
                Assert.Equal(2000, december[0].Total.SJXSJE);
                Assert.Equal(new uint[] { 0, 0, 0, 0 }, Counts(card.GetMonthStatistics(2026, 12, 11)[0]));
            });
        }

        [Fact]
        public void YearStatisticsAddUpEachKindsMonths()
        {
            kp.WithCard(device, card =>
            {
                // Every counter and total of each of the five kinds must be the sum of months 11
                // and 12. For kind 0 that is 3000 + 2000 = 5000.
                TaxStatisData year = card.GetYearStatistics(2026, 11, 12);
                TaxStatisData november = card.GetMonthStatistics(2026, 11, 0), december = card.GetMonthStatistics(2026, 12, 0);
                Assert.Equal(5, year.Count);
                for (int kind = 0; kind < year.Count; kind++)
                {
                    uint[] months = Counts(november[kind]), sum = Counts(year[kind]);
                    for (int i = 0; i < sum.Length; i++)
                    {
                        Assert.Equal(months[i] + Counts(december[kind])[i], sum[i]);
                    }
                    Assert.Equal(november[kind].Total.SJXSJE + december[kind].Total.SJXSJE, year[kind].Total.SJXSJE);
                    Assert.Equal(november[kind].Total.SJXXSE + december[kind].Total.SJXXSE, year[kind].Total.SJXXSE);
                }
                Assert.Equal(5000, year[0].Total.SJXSJE);
                Assert.Equal(500, year[1].Total.XXZFJE);
            });
        }

        [Fact]
        public void HistoryMonthsRunFromTheCardsFirstMonthToTheClock()
        {
            kp.WithCard(device, card =>
            {
                // The months run from the card's first month (3) to the clock's month (12). The
                // year after the clock has none.
                Assert.Equal(new List<int> { 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, card.GetMonthStatPeriod(2026));
                Assert.Empty(card.GetMonthStatPeriod(2027));
                // The history for a month the device holds has five kind entries and leaves
                // RetCode at 0.
                Assert.Equal(5, card.AcqTaxHistStaticsInfo(11, 2026).Count);
                Assert.Equal(0, card.RetCode);
            });
        }

        [Fact]
        public void MonthTaxIsTheSpecialKindsNetAmountAndTax()
        {
            kp.WithCard(device, card =>
            {
                // The string is the amount and the tax of kind 0's Total for the month. In month
                // 12 that is 3000 - 1000 = 2000 and 390 - 130 = 260.
                Assert.Equal("3000,310", card.AcqMonthTax(2026, 11));
                Assert.Equal("2000,260", card.AcqMonthTax(2026, 12));
            });
        }

        [Fact]
        public void InvMonthAmountGivesTheMonthsIssuedAndReturnedAmountsPerKind()
        {
            kp.WithCard(device, card =>
            {
                // There is one entry each for kinds 0, 2 and 51, with issued and returned amounts
                // to two decimals. The returned 1000 is listed as a positive amount.
                List<InvoiceAmountType> amounts = card.GetInvMonthAmount();
                Assert.Equal(new[] { "0:3000.00:1000.00", "2:800.00:0.00", "51:0.00:0.00" },
                    amounts.ConvertAll(a => a.InvType + ":" + a.KPMoney + ":" + a.TPMoney).ToArray());
            });
        }

        /// <summary>A month after the clock's (the device's end of history) and one before the card's first month.</summary>
        [Theory]
        [InlineData(2027, 1)]
        [InlineData(2026, 1)]
        public void AMonthTheDeviceDoesNotHoldGivesEmptyResults(int year, int month)
        {
            kp.WithCard(device, card =>
            {
                // A month outside the span gives an empty tax string and a non-zero RetCode from
                // the history call. Every kind in the history, month and year results has zero
                // counters and amounts.
                Assert.Equal("", card.AcqMonthTax(year, month));
                TaxStatisData history = card.AcqTaxHistStaticsInfo(month, year);
                Assert.NotEqual(0, card.RetCode);
                foreach (TaxStatisData data in new[] { history, card.GetMonthStatistics(year, month, 0), card.GetYearStatistics(year, month, month) })
                {
                    for (int kind = 0; kind < data.Count; kind++)
                    {
                        Assert.Equal(new uint[] { 0, 0, 0, 0 }, Counts(data[kind]));
                        Assert.Equal(0, data[kind].Total.XXZSJE);
                    }
                }
            });
        }
    }
}
