/*
 * Tests the card's invoice stock jobs. They cover listing volumes with their counts and limits,
 * taking new volumes from the net, the IC card and reclaims, returning and allotting volumes, and
 * the per-volume month statistics. The card works from the device text. Volumes it adds or changes
 * are also written to the local file CommonTool.VolumnFile, which GetVolumns reads back. The
 * constructor and Dispose delete that file, so each test sees only what it stored itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alritec.FTaxBase;
using CSInvoice.FTaxBase.Util.Common;
using Xunit;

namespace Tests.FTaxBase
{
    /// <summary>
    /// The invoice stock jobs against the KpServer stand-in. device.txt's stock: kind 0 volumes 12001
    /// (3 issued, 22 left) and 12101 (25), kind 2 volume 34001 (2 issued, 48 left), kind 41 volume
    /// 56001 (limit 10^3); waiting: kind 0 12201 and a repeat of 12101 on the net, kind 2 34051 on the
    /// IC card, kind 2 34101 returned by a sub-machine. The local volume store is removed before and
    /// after each test.
    /// </summary>
    [Collection("TaxCard")]
    public class InvStockTests : IDisposable
    {
        private readonly TaxCardFixture kp;

        public InvStockTests(TaxCardFixture kp)
        {
            this.kp = kp;
            // File.Delete does not throw on a missing file, so this also works on a first run.
            File.Delete(CommonTool.VolumnFile);
        }

        public void Dispose()
        {
            File.Delete(CommonTool.VolumnFile);
        }

        [Fact]
        public void StockNumbersAndLimits()
        {
            kp.WithCard(null, card =>
            {
                List<InvVolumeApp> stock = card.GetInvStock();
                // HeadCode is the next unused number: 12001 with 3 issued gives 12004, and 34001
                // with 2 issued gives 34003. Untouched volumes keep their head code.
                Assert.Equal(new uint[] { 12004, 34003, 12101, 56001 }, stock.Select(v => v.HeadCode));
                InvVolumeApp first = stock[0];
                // Number 22 is what is left of the BuyNumber of 25.
                Assert.Equal(Tuple.Create("1100204130", (byte)0, (ushort)22, (ushort)25, 100000.0, '6'),
                    Tuple.Create(first.TypeCode, first.InvType, first.Number, first.BuyNumber, first.InvLimit, first.Status));
                Assert.Equal(new DateTime(2026, 11, 2, 9, 0, 0), first.BuyDate);
                Assert.Equal(new DateTime(2026, 12, 8, 11, 0, 0), first.SaledDate);
                // Special counts the 22 + 25 = 47 left on the two kind 0 volumes. Normal counts
                // the 48 on volume 34001.
                Assert.Equal(47u, card.GetInvNumber(InvoiceType.Special));
                Assert.Equal(48u, card.GetInvNumber(InvoiceType.Normal));
                Assert.Equal(99999.99, card.GetInvLimit(InvoiceType.Special));
                Assert.Equal(1000.0, card.GetInvLimit(InvoiceType.volticket));
                // A kind with no volume in stock gives a limit of 0.
                Assert.Equal(0.0, card.GetInvLimit(InvoiceType.ElSpecial));
            });
        }

        [Fact]
        public void EmptyStock()
        {
            // Drops every Volume= line, leaving a card with no stock.
            string text = string.Join("\n", kp.DeviceText.Split('\n').Where(line => !line.StartsWith("Volume=")));
            kp.WithCard(text, card =>
            {
                Assert.Empty(card.GetInvStock());
                // An empty stock is not an error: RetCode stays 0 and the counts are 0.
                Assert.Equal(0, card.RetCode);
                Assert.Equal(0u, card.GetInvNumber(InvoiceType.Special));
            });
        }

        [Fact]
        public void InvReadTakesNewVolumesAndCountsRepeats()
        {
            kp.WithCard(kp.DeviceText, card =>
            {
                // The net offers 12201 and a repeat of 12101. The repeat counts as a failure, with
                // its type, code and number in ErrInfo, and only 12201 is added.
                InvReadReValue value = card.InvRead("3", null, 0, 0);
                ReadNewInfoTotal total = value.NoReadInvStock;
                Assert.Equal(new[] { 1, 1, 2 }, new[] { total.InvSucess, total.InvFailed, total.InvNum });
                ErrInvFace error = Assert.Single(total.ErrInfo);
                Assert.Equal(Tuple.Create(0, "1100204130", 12101u), Tuple.Create(error.Type, error.InvCode, error.InvNo));
                InvVolumeApp read = Assert.Single(value.ReadNewInvStock);
                Assert.Equal(Tuple.Create(12201u, (ushort)25), Tuple.Create(read.HeadCode, read.Number));
                // The stock grows from 4 to 5. A second read finds nothing new, so volumes already
                // taken are not offered again.
                Assert.Equal(5, card.GetInvStock().Count);
                Assert.Empty(card.InvRead("3", null, 0, 0).ReadNewInvStock);
            });
        }

        [Fact]
        public void ReadFJNewInvAndInvReclaimReturnAndStoreTheAddedVolumes()
        {
            kp.WithCard(kp.DeviceText, card =>
            {
                // A second IC-card read returns nothing, and the reclaim adds 34101. Both go to
                // the card's stock (4 + 2 = 6) and to the local file, in that order.
                Assert.Equal(new uint[] { 34051 }, card.ReadFJNewInv(2, "3").Select(v => v.HeadCode));
                Assert.Empty(card.ReadFJNewInv(2, "3"));
                Assert.Equal(new uint[] { 34101 }, card.InvReclaim("3").Select(v => v.HeadCode));
                Assert.Equal(6, card.GetInvStock().Count);
                Assert.Equal(new uint[] { 34051, 34101 }, CommonTool.GetVolumns().Select(v => v.HeadCode));
            });
        }

        [Fact]
        public void InvReturnRemovesTheVolumeOnlyWhenInRange()
        {
            kp.WithCard(kp.DeviceText, card =>
            {
                // Index 4 is past the four volumes, so nothing is removed. Index 1 removes 34003,
                // the second entry.
                Assert.False(card.InvReturn(4, "3"));
                Assert.Equal(4, card.GetInvStock().Count);
                Assert.True(card.InvReturn(1, "3"));
                Assert.Equal(new uint[] { 12004, 12101, 56001 }, card.GetInvStock().Select(v => v.HeadCode));
            });
        }

        [Fact]
        public void InvAllotGivesPartOfAVolume()
        {
            kp.WithCard(kp.DeviceText, card =>
            {
                card.GetInvStock();
                Assert.True(card.InvAllot(0, "1100204130", 10, "3"));
                InvVolumeApp volume = card.GetInvStock()[0];
                // Allotting 10 from 12004, with 22 left, moves the head to 12014 and leaves 12.
                // Only the changed volume is written to the local file.
                Assert.Equal(Tuple.Create(12014u, (ushort)12), Tuple.Create(volume.HeadCode, volume.Number));
                InvVolumeApp stored = Assert.Single(CommonTool.GetVolumns());
                Assert.Equal(Tuple.Create(12014u, (ushort)12), Tuple.Create(stored.HeadCode, stored.Number));
            });
        }

        [Fact]
        public void MonthStatPerVolume()
        {
            // Adds an invoice on number 12004 in the clock's month, with a 1 in the flag field,
            // which the statistics count as waste.
            string text = kp.DeviceText + "\nInvoice=0|1100204130|00012004|2026-12-09 10:00:00|100.00|13.00|13|1|12\n";
            kp.WithCard(text, card =>
            {
                // A month before the clock's month throws, while a month after it is accepted.
                Assert.Throws<ArgumentException>(() => card.GetInvStockMonthStat(2026, 11));
                card.GetInvStockMonthStat(2027, 1);
                List<InvVolume> rows = card.GetInvStockMonthStat(2026, 12);
                // Rows follow the volumes of each type code, and each group is closed by a 小计 row
                // summing it, as in 2 + 0 = 2 and 21 + 25 = 46.
                Assert.Equal(new[] { "1100204130", "1100204130", "小计", "1100204320", "小计", "1100204560", "小计" }, rows.Select(r => r.TypeCode));
                Assert.Equal(new[] { 2, 0, 2, 1, 1, 0, 0 }, rows.Select(r => r.PrdThisIssueNum));
                Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0 }, rows.Select(r => r.WasteNum));
                // 21 is the 22 left on 12001 minus the added waste invoice.
                Assert.Equal(new[] { 21, 25, 46, 48, 48, 100, 100 }, rows.Select(r => r.PrdEndStockNum));
            });
        }
    }
}
