/*
 * Tests the helpers of the signing program that need no card: decoding sign links, reading quoted
 * values out of text, XML round trips, reading a certificate context from unmanaged memory, and
 * the renewal tooltip of a certificate.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using VelreTix.Helpers;
using VelreTix.Properties;
using VelreTix.UserControls;
using Xunit;

namespace Security.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Builds a link with the pabasign scheme, the host sign and the UTF-8 bytes of the data in
        /// Base64, which is the form UrlParser.Parse reads.
        /// </summary>
        static Uri SignUri(string data)
        {
            return new Uri("pabasign://sign/" + Convert.ToBase64String(Encoding.UTF8.GetBytes(data)));
        }

        [Fact]
        public void Sign_url_gives_its_values_and_refuses_wrong_ones()
        {
            // Pairs are split on | and each name ends at its first colon, so Reason keeps the
            // later colons in its value; DataToSign holds the whole decoded text.
            UrlParser.Parse(SignUri("Amount:100.00KN|Reason:Nešto:i još nešto|SourceTRR:347923847"));
            Assert.Equal("100.00KN", UrlParser.Values["Amount"]);
            Assert.Equal("Nešto:i još nešto", UrlParser.Values["Reason"]);
            Assert.Equal("Amount:100.00KN|Reason:Nešto:i još nešto|SourceTRR:347923847", UrlParser.DataToSign);

            // A wrong scheme has its own message, while a wrong host, an empty pair between two
            // bars and a pair with no colon all give ExceptionWrongUri.
            Assert.Equal(Resources.ExceptionWrongScheme, Assert.Throws<Exception>(() => UrlParser.Parse(new Uri("http://sign/QQ=="))).Message);
            Assert.Equal(Resources.ExceptionWrongUri, Assert.Throws<Exception>(() => UrlParser.Parse(new Uri("pabasign://other/QQ=="))).Message);
            Assert.Equal(Resources.ExceptionWrongUri, Assert.Throws<Exception>(() => UrlParser.Parse(SignUri("First:1||Second:2"))).Message);
            Assert.Equal(Resources.ExceptionWrongUri, Assert.Throws<Exception>(() => UrlParser.Parse(SignUri("NoValue"))).Message);
        }

        [Fact]
        public void Parser_reads_quoted_values_after_their_name()
        {
            Assert.Equal("CN=Ana, O=Firma", Parser.ParseCertInfoRequest("x\nSubjectDN = \"CN=Ana, O=Firma\"\n"));
            Assert.Equal("MIIB", Parser.ParseCertResponse("szPKCS7= \"MIIB\""));
            // An empty quoted value gives null, and so does a name written with no space between
            // the = and the quote.
            Assert.Null(Parser.ParseCertInfoRequest("SubjectDN = \"\""));
            Assert.Null(Parser.ParseCertInfoRequest("SubjectDN=\"CN=Ana\""));
        }

        public class Item
        {
            public string Name;
        }

        [Fact]
        public void Serialization_round_trips_through_xml()
        {
            var xml = new Item { Name = "kartica" }.Serialize();
            Assert.Contains("utf-16", xml);
            Assert.Equal("kartica", xml.Deserialize<Item>().Name);
        }

        [Fact]
        public void Cert_context_is_read_from_native_memory()
        {
            var encoded = new byte[] { 0x30, 0x03, 0x02, 0x01, 0x05 };
            var bytes = Marshal.AllocHGlobal(encoded.Length);
            // Lays out five pointer-sized slots in the order CertContext is read: the encoding
            // type, a pointer to the encoded bytes, their length, and two null pointers.
            var context = Marshal.AllocHGlobal(5 * IntPtr.Size);
            Marshal.Copy(encoded, 0, bytes, encoded.Length);
            Marshal.WriteInt32(context, 0, 1);
            Marshal.WriteIntPtr(context, IntPtr.Size, bytes);
            Marshal.WriteInt32(context, 2 * IntPtr.Size, encoded.Length);
            Marshal.WriteIntPtr(context, 3 * IntPtr.Size, IntPtr.Zero);
            Marshal.WriteIntPtr(context, 4 * IntPtr.Size, IntPtr.Zero);

            // PtrToStructure fills CertContext from the slots, so pbCertEncoded must point at the
            // same bytes and cbCertEncoded must give their count of 5.
            var read = (CertContext)Marshal.PtrToStructure(context, typeof(CertContext));
            var copy = new byte[read.cbCertEncoded];
            Marshal.Copy(read.pbCertEncoded, copy, 0, copy.Length);
            Assert.Equal(encoded, copy);
            Marshal.FreeHGlobal(context);
            Marshal.FreeHGlobal(bytes);
        }

        [Fact]
        public void Renewal_tooltip_counts_days_within_fifteen_and_marks_expired()
        {
            // The extra hour keeps the time left just above the whole number of days while the
            // test runs.
            Func<int, string> tooltip = days => new Cert { X509Certificate2 = CardFixture.Certificate(null, "CN=Ana", DateTime.UtcNow.AddDays(days).AddHours(1)) }.RenewalTooltip;
            // A certificate one day past its end is marked expired, ten days falls within fifteen
            // and is shown in the message, and sixteen gives no tooltip.
            Assert.Equal(Resources.Info_CertExpired, tooltip(-1));
            Assert.Equal(string.Format(Resources.Info_CertRenewalMessage, 10), tooltip(10));
            Assert.Null(tooltip(16));
        }
    }
}
