/*
 * Plain data holders with only public fields: one class keeps string values from a certificate,
 * the other keeps ten double amount and tax totals.
 */
using System.Security.Cryptography.X509Certificates;

namespace Alritec.FTaxBase
{
	public class CertInfo
	{
		public string Nsrsbh;

		public string Qsrq;

		public string Jzrq;
	}

	public class AmountTax
	{
		public double XXZFJE;

		public double XXZSJE;

		public double XXFFJE;

		public double XXFSJE;

		public double SJXSJE;

		public double XXZFSE;

		public double XXZSSE;

		public double XXFFSE;

		public double XXFSSE;

		public double SJXXSE;
	}
}
