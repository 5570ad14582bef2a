/*
 * Builds PKCS#10 certificate requests whose signatures are made on a PKCS#11 token, and stores
 * issued X.509 certificates back on that token. One GenerateCsr overload first creates an RSA key
 * pair on the token; the other reuses a key pair that already exists. Both then build the request
 * info, sign its DER form with SHA1-RSA, and wrap the result in a DER CertificationRequest.
 * InstallCertificate writes a certificate as a permanent, non-modifiable token object.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Cryptware.NCryptoki;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Session = Cryptware.NCryptoki.Session;

namespace NorsaVex.Pkcs11
{
    public static class CertificateIssue
    {
       public static byte[] GenerateCsr(this Session session, string distinguishedName, string id,
            out Key[] keys, int keyLength = 2048, X509NameEntryConverter fenteRixX509Converter = null, bool oberthur= false)
        {
            // Takes the text after the first "SERIALNUMBER=" part, whose prefix is 13 characters
            // long. For "CN=A, SERIALNUMBER=IT123" this gives "IT123"; it is null when no such
            // part exists. The prefix match is case-sensitive, and a comma inside a value splits
            // that value.
            var sn = distinguishedName.Split(',').Where(c => c.Trim().StartsWith("SERIALNUMBER=")).Select(c => c.Trim().Substring(13)).FirstOrDefault();
            var rsaKeyPair = session.GenerateRsaKeyPair(sn, keyLength,id: id, oberthur: oberthur);
            // Public key at index 0 and private key at index 1, the order the other overload
            // expects.
            keys = new Key[2];
            keys[0] = rsaKeyPair.RsaPublicKey;
            keys[1] = rsaKeyPair.RsaPrivateKey;

            var rsaPrivateKey = rsaKeyPair.RsaPrivateKey;
            var rsaPublicKey = rsaKeyPair.RsaPublicKey;

            var certificationRequestInfo = CreateCertificationRequestInfo(distinguishedName, rsaPublicKey, fenteRixX509Converter);
            var sig = GenSig(session, certificationRequestInfo, rsaPrivateKey);

            // The algorithm named here must match the SHA1_RSA_PKCS mechanism used in GenSig, or
            // the signature will not verify.
            return new CertificationRequest(certificationRequestInfo,
                    new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha1WithRsaEncryption,
                        DerNull.Instance),
                    new DerBitString(sig)).GetDerEncoded();
        }

       public static byte[] GenerateCsr(this Session session, string distinguishedName,
            Key[] keys, X509NameEntryConverter fenteRixX509Converter = null)
        {
            // Casts throw if keys does not hold the public key first and the private key second.
            var rsaPrivateKey = (RSAPrivateKey)keys[1];
            var rsaPublicKey = (RSAPublicKey)keys[0];
            var certificationRequestInfo = CreateCertificationRequestInfo(distinguishedName, rsaPublicKey, fenteRixX509Converter);
            var sig = GenSig(session, certificationRequestInfo, rsaPrivateKey);

            return new CertificationRequest(certificationRequestInfo,
                    new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha1WithRsaEncryption,
                        DerNull.Instance),
                    new DerBitString(sig)).GetDerEncoded();
        }

        private static byte[] GenSig(Session session, CertificationRequestInfo certificationRequestInfo, RSAPrivateKey rsaPrivateKey)
        {
            // SignInit must succeed before Sign; the mechanism hashes the data itself, so the raw
            // DER bytes are passed.
            Pkcs11.CheckResult(session.SignInit(Cryptware.NCryptoki.Mechanism.SHA1_RSA_PKCS, rsaPrivateKey), false);

            return session.Sign(certificationRequestInfo.GetDerEncoded());
        }

        private static CertificationRequestInfo CreateCertificationRequestInfo(string distinguishedName, RSAPublicKey rsaPublicKey, X509NameEntryConverter fenteRixX509Converter = null)
        {
            // A converter picks the ASN.1 string type for each name value; without one, X509Name
            // uses its own defaults.
            return new CertificationRequestInfo(
                    fenteRixX509Converter != null 
                    ? new X509Name(distinguishedName, fenteRixX509Converter)
                    : new X509Name(distinguishedName),
                    new SubjectPublicKeyInfo(GetAlgorithmIdentifier(),
                        GetPublicKeyBytes(rsaPublicKey)),
                    GetAttributeSet(rsaPublicKey));
        }

        private static byte[] GetPublicKeyBytes(RSAPublicKey rsaPublicKey)
        {
            // The modulus is read as unsigned (+1), so a top bit set in its first byte does not
            // make it negative. The exponent is read as signed, which stays positive for values
            // such as 01 00 01.
            return new RsaPublicKeyStructure(new BigInteger(+1, rsaPublicKey.Modulus),
                                    new BigInteger(rsaPublicKey.PublicExponent)).GetDerEncoded();
        }

        private static AlgorithmIdentifier GetAlgorithmIdentifier()
        {
            return new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption,
                                        DerNull.Instance);
        }

        private static Asn1Set GetAttributeSet(RSAPublicKey rsaPublicKey)
        {
            // The request always carries an empty attribute set, whatever key is passed.
            return new DerSet();
        }

        public static Cryptware.NCryptoki.Certificate InstallCertificate(this Session session, X509Certificate2 certificate, string label, string id)
        {
            var template = new CryptokiCollection
            {
                new ObjectAttribute(ObjectAttributeTypes.Class, ObjectClasses.Certificate),
                new ObjectAttribute(ObjectAttributeTypes.CertificateType, CertificateType.X509_PUBLIC_KEY),
                new ObjectAttribute(ObjectAttributeTypes.Subject, certificate.SubjectName.RawData),
                new ObjectAttribute(ObjectAttributeTypes.Issuer, certificate.IssuerName.RawData),
                // GetSerialNumber gives the serial's bytes least significant first.
                new ObjectAttribute(ObjectAttributeTypes.SerialNumber, new DerInteger(certificate.GetSerialNumber().Reverse().ToArray()).GetDerEncoded()),
                new ObjectAttribute(ObjectAttributeTypes.Token, true),
                new ObjectAttribute(ObjectAttributeTypes.Label, label),
                new ObjectAttribute(ObjectAttributeTypes.Id, id),
                new ObjectAttribute(ObjectAttributeTypes.Value, certificate.RawData),
                new ObjectAttribute(ObjectAttributeTypes.Modifiable, false)
            };

            // The as cast yields null if the created object is not a Certificate.
            return session.Objects.Create(template) as Cryptware.NCryptoki.Certificate;
        }

    }
}
