// Example for Alritec.FTaxBase: opens the tax card through the invoicing server (or its stand-in,
// stubs/kpserver) with a PRINTER identity, prints the company data and the card clock, closes.
//   mono FTaxExample.exe http://127.0.0.1:18080 PRINTER#<taxno>#<machine>#<terminal>
// The identity needs a certificate issued by "aica" in CurrentUser\My (see the README).
using System;
using Alritec.FTaxBase;

namespace FTaxExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono FTaxExample.exe <server url> PRINTER#<taxno>#<machine>#<terminal>");
                return 2;
            }
            TaxCard card = TaxCard.CreateInstance(CTaxCardType.tctBizCommerce);
            card.ServerURL = args[0];
            if (!card.TaxCardOpen(args[1]))
            {
                Console.Error.WriteLine("TaxCardOpen failed: RetCode " + card.RetCode + ", ErrCode " + card.ErrCode);
                return 1;
            }
            Console.WriteLine("Company:      " + card.Corporation);
            Console.WriteLine("Tax code:     " + card.TaxCode + " (compressed " + card.CompressCode + ")");
            Console.WriteLine("Machine:      " + card.Machine);
            Console.WriteLine("Region:       " + card.RegionCode);
            Console.WriteLine("Address:      " + card.Address);
            Console.WriteLine("Bank account: " + card.BankAccount);
            Console.WriteLine("Telephone:    " + card.Telephone);
            foreach (PZSQType kind in card.SQInfo.PZSQType)
            {
                Console.WriteLine("Invoice kind: " + kind.invType + ", limit " + kind.InvAmountLimit);
            }
            Console.WriteLine("Card clock:   " + card.GetCardClock().ToString("yyyy-MM-dd HH:mm:ss"));
            card.TaxCardClose();
            return 0;
        }
    }
}
