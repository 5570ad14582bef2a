/*
 * Represents one certificate with display text, held as both an X509Certificate2 and an NCryptoki
 * certificate, and derives renewal state from the X509Certificate2 expiry.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace VelreTix.UserControls
{
	public class Cert
	{
		#region Properties

		private const int RenewalDaysBeforeExpiration = 15;

		public string Text { get; set; }
		public X509Certificate2 X509Certificate2 { get; set; }
		public Cryptware.NCryptoki.X509Certificate X509Certificate { get; set; }

		public bool Renewal
		{
			get
			{
				var date = DateTime.Now.AddDays(RenewalDaysBeforeExpiration);
				// True when expiry is under 15 days away or already past, or whenever App.Renewal
				// is set.
				return date > X509Certificate2.NotAfter || App.Renewal;
			}
		}

		public bool ExclamationMarkVisible
		{
			get
			{
				var date = DateTime.Now.AddDays(RenewalDaysBeforeExpiration);
				return date > X509Certificate2.NotAfter || App.Renewal;
			}
		}

		public string RenewalTooltip
		{
			get
			{
				var timespan = X509Certificate2.NotAfter.Subtract(DateTime.Now);

				if (timespan.TotalMilliseconds < 0) return Properties.Resources.Info_CertExpired;

				var renewalPeriod = TimeSpan.FromDays(RenewalDaysBeforeExpiration);
				// E.g. 20 days left returns null; 10.7 days left formats the message with 10.
				if (timespan > renewalPeriod) return null;
				else return String.Format(Properties.Resources.Info_CertRenewalMessage, (int)timespan.TotalDays);
			}
		}

		#endregion
	}
}
