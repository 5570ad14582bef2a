/*
 * Walks through the library from the console. It loads the PKCS#11 drivers, prints every active
 * slot of every driver and takes the first token with a non-blank label. It logs in with the PIN
 * from the first argument and has the card produce a CSR for the distinguished name in the second,
 * which it prints between PEM markers. It then lists the card's certificates and its private-key
 * count before logging out. The exit code is 2 for wrong usage, 1 when no token is found and 0 on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cryptware.NCryptoki;
using NorsaVex.Pkcs11;
using Pkcs11 = NorsaVex.Pkcs11.Pkcs11;

namespace Example
{
    /// <summary>
    /// Loads the drivers, lists the tokens, logs in, makes a CSR on the card and lists its
    /// certificates.  Usage: NorsaVex.Example.exe PIN "CN=..., O=..., C=.."
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: NorsaVex.Example.exe PIN DISTINGUISHED_NAME");
                return 2;
            }

            Pkcs11.InitCryptokiFiles();
            Slot chosen = null;
            foreach (var cryptokiFile in Pkcs11.CryptokiFileList)
            {
                foreach (var slot in cryptokiFile.Cryptoki.ActiveSlots)
                {
                    var info = slot.Token.Info;
                    Console.WriteLine("Token: {0} | {1} | {2} ({3})", cryptokiFile.Manufacturer, slot.Info.Description.Trim(), info.Label.Trim(), info.SerialNumber);
                    // Every token is still printed; only the first one with a non-blank label is
                    // kept for the session.
                    if (chosen == null && info.Label.Trim() != "")
                        chosen = slot;
                }
            }
            if (chosen == null)
            {
                Console.Error.WriteLine("No token found.");
                return 1;
            }

            var session = Pkcs11.OpenSession(chosen);
            Pkcs11.CheckResult(session.Login(UserType.User, args[0]));

            Key[] keys;
            // The second argument is a fresh GUID in "N" format: 32 hex digits without dashes.
            var csr = session.GenerateCsr(args[1], Guid.NewGuid().ToString("N"), out keys);
            Console.WriteLine("-----BEGIN CERTIFICATE REQUEST-----");
            // InsertLineBreaks wraps the base64 text every 76 characters, giving the PEM line
            // layout between the markers.
            Console.WriteLine(Convert.ToBase64String(csr, Base64FormattingOptions.InsertLineBreaks));
            Console.WriteLine("-----END CERTIFICATE REQUEST-----");

            Dictionary<string, PrivateKey> privateKeys;
            foreach (var certificate in session.ScanCertificates(out privateKeys))
                Console.WriteLine("Certificate: {0}", new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate.CertificateValue).Subject);
            Console.WriteLine("Private keys: {0}", privateKeys.Count);

            session.Logout();
            session.Close();
            return 0;
        }
    }
}
