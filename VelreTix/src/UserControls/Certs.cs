/*
 * Observable list of Cert items for binding: Refresh replaces all entries, AddCert appends,
 * RemoveCert drops one by thumbprint; design mode shows a single sample.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VelreTix.Helpers;

namespace VelreTix.UserControls
{
	public class Certs : ObservableCollection<Cert>
	{
		#region Constructors

		public Certs()
		{
			if (DesignTimeHelper.IsInDesignMode)
				this.Add(new Cert { Text = "This is a certificate", X509Certificate2 = new System.Security.Cryptography.X509Certificates.X509Certificate2() });
		}

		#endregion

		#region Methods

		internal void Refresh(IEnumerable<Cert> certificates)
		{
			try
			{
				// Any exception while clearing or enumerating is swallowed, leaving whatever was
				// added so far.
				this.Clear();

				foreach (var cert in certificates)
					this.Add(cert);
			}
			catch (Exception) { }
		}

		internal void AddCert(Cert certificate)
		{
			this.Add(certificate);
		}

		internal void RemoveCert(string thumbprint)
		{
			try
			{
				// Only the first entry with a matching thumbprint is removed.
				var cert = this.FirstOrDefault(x => thumbprint == x.X509Certificate2.Thumbprint);
				if (cert != null) Remove(cert);
			}
			catch { }
		}

		#endregion
	}
}
