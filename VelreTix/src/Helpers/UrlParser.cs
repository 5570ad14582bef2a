/*
 * Checks a custom-scheme URI, decodes its path from base64 as UTF-8 text, and splits that text on
 * '|' into colon-separated key-value pairs. The decoded text goes to DataToSign and the pairs to
 * Values, both static and shared process-wide, so Parse must run before either is read. TestEncode
 * builds a URI in the form Parse accepts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelreTix.Properties;

namespace VelreTix.Helpers
{
    static class UrlParser
    {
        private const string JallevanSignScheme = "pabasign";
        private const string JallevanSignAuthority = "sign";

        public static Dictionary<string, string> Values { get; private set; }

        static UrlParser()
        {
            Values = new Dictionary<string, string>();
        }

        public static string DataToSign { get; private set; }

        public static void Parse(Uri startUri)
        {
            // Scheme and host are compared lowercased with the constants, and any mismatch throws
            // before decoding starts.
            if (startUri.Scheme.ToLower() != JallevanSignScheme)
                throw new Exception(Resources.ExceptionWrongScheme);
            if (startUri.Host.ToLower() != JallevanSignAuthority)
                throw new Exception(Resources.ExceptionWrongUri);
            if (String.IsNullOrEmpty(startUri.LocalPath))
                throw new Exception(Resources.ExceptionWrongUri);

            string encodedData = startUri.LocalPath.TrimStart('/');
            // Invalid base64 throws FormatException.
            byte[] data = Convert.FromBase64String(encodedData);
            DataToSign = Encoding.UTF8.GetString(data);

            string[] strPairs = DataToSign.Split('|');
            foreach (string strPair in strPairs)
            {
                // The count of 2 splits only at the first colon, so "Reason:a:b" gives key Reason
                // and value "a:b". RemoveEmptyEntries turns ":x" into one entry, which is then
                // rejected.
                string[] input = strPair.Split(new []{':'}, 2, StringSplitOptions.RemoveEmptyEntries);
                // An empty segment, for example from "a:1||b:2", or a missing key or value rejects
                // the whole URI.
                if (input.Length != 2)
                    throw new Exception(Resources.ExceptionWrongUri);
                // Values is static and never cleared, so a repeated key, or a second Parse call
                // with the same keys, throws ArgumentException.
                Values.Add(input[0].Trim(), input[1].Trim());
            }

        }

        internal static Uri TestEncode()
        {
            // The Reason value holds extra colons, so it exercises the first-colon split.
            string data = @"Amount:100.00KN|Reason:Nešto:i još nešto|SourceTRR:347923847|DestTRR1:239874629|DestTRR2:239874629|DestTRR3:239874629|DestTRR4:239874629|DestTRR5:239874629|DestTRR6:239874629|DestTRR7:239874629|DestTRR8:239874629";
            byte[] bytesToSign = Encoding.UTF8.GetBytes(data);
            string encodedBytes = Convert.ToBase64String(bytesToSign);
            return new Uri("pabasign://sign/" + encodedBytes);
        }
    }
}
