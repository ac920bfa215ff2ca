/*
 * Builds RSA key pairs and PKCS#10 signing requests for a kiosk, and converts requests to and from
 * PEM. Once a signed bundle comes back, it rebuilds that bundle as a PKCS#12 file that also holds
 * the private key generated for the request. CertificateAuthority is the issuing side: it checks a
 * request's signature and signs a one-year certificate for the request's subject and public key.
 * CSR carries the key pair, subject and request between these steps, so it must be kept until the
 * signed bundle arrives.
 */
using Generic = System.Collections.Generic;
using IO = System.IO;
using LINQ = System.Linq;
using Numerics = System.Numerics;
using Security = System.Security;
using Text = System.Text;

using OpenSsl = Org.BouncyCastle.OpenSsl;
using Asn1 = Org.BouncyCastle.Asn1;
using Math = Org.BouncyCastle.Math;
using PKCS = Org.BouncyCastle.Pkcs;
using Operators = Org.BouncyCastle.Crypto.Operators;
using X509 = Org.BouncyCastle.X509;
using Crypto = Org.BouncyCastle.Crypto;
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.X509;

namespace Galdelin.Kiosk.Processing.Certificates.Common.Helpers
{
    public static class CertificateSigningRequestHelper
    {
        public static CSR GenerateCSR(int kioskId, int keySize = 2048)
        {            
            // The CN uses mixed-case Terminal№, which the terminal-id parsers still match because
            // they uppercase the value. The organization, state and country are fixed values.
            return GenerateCSR(cn: $"Terminal№{kioskId}", "Garvifen Inc.", "UA", "KIEV" , keySize);
        }

        public static CSR GenerateCSR(string cn, string organization, string country, string s, int keySize = 2048)
        {
            // Generates a fresh key pair on each call, sized to keySize bits from a secure random
            // source. The private key is returned inside the CSR object and is needed later by
            // AddPrivateKeyToCertificate.
            var keyPairGenerator = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            keyPairGenerator.Init(new Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), keySize));
            var keyPair = keyPairGenerator.GenerateKeyPair();

            var subject = new X509Name($"CN={cn},O={organization},ST={s},C={country}");

            var csr = GenerateCSR(keyPair, subject);

            return new CSR
            {
                x509Name = subject,
                pkcs10CertificationRequest = csr,
                KeyPair = keyPair,
                CsrPem = csr.GetPem()
            };
        }

        public static Pkcs10CertificationRequest GenerateCSR(Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair keyPair, X509Name subject)
        {
            // Signed with SHA256withRSA using the private key and no attributes; the request
            // itself carries only the public key.
            var pkcs10 = new Pkcs10CertificationRequest("SHA256withRSA", subject, keyPair.Public, null, keyPair.Private);

            return pkcs10;
        }

        public static string GetPem(this Pkcs10CertificationRequest csr)
        {
            var encodedCsr = csr.GetEncoded();
            var pem = new StringBuilder();
            pem.AppendLine("-----BEGIN CERTIFICATE REQUEST-----");
            // Base64 with line breaks every 76 characters, placed between the standard request
            // header and footer lines.
            pem.AppendLine(Convert.ToBase64String(encodedCsr, Base64FormattingOptions.InsertLineBreaks));
            pem.AppendLine("-----END CERTIFICATE REQUEST-----");

            return pem.ToString();
        }

        public static Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest ParsePemToCsr(this string pem)
        {
            // Strips the header, the footer and the line endings before decoding. Input that is
            // not valid base64 makes FromBase64String throw.
            var base64 = pem.Replace("-----BEGIN CERTIFICATE REQUEST-----", "")
                                            .Replace("-----END CERTIFICATE REQUEST-----", "")
                                            .Replace("\r", "")
                                            .Replace("\n", "");
            var der = Convert.FromBase64String(base64);
            return new Pkcs10CertificationRequest(der);
        }

        public static byte[] AddPrivateKeyToCertificate(this byte[] rawData, string password, CSR csr)
        {
            Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();

            using (var ms = new MemoryStream(rawData))
            {
                // Opens the signed bundle with the same password that later protects the rebuilt
                // one.
                store.Load(ms, password.ToCharArray());
            }

            Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder pfxBuilder = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder();
            pfxBuilder.SetUseDerEncoding(true);
            Org.BouncyCastle.Pkcs.Pkcs12Store pfxNew = pfxBuilder.Build();


           // The bundle must name its certificates by the alias Root and by the request's subject
           // string as produced by X509Name.ToString.
           var  RootCertificate = store.GetCertificate("Root");
           var TermCertificate = store.GetCertificate(csr.x509Name.ToString());
           


            AsymmetricKeyEntry myKey = new AsymmetricKeyEntry(csr.KeyPair.Private);
            // Stores the private key from the CSR under the subject alias plus _key, with the
            // chain ordered terminal certificate first and root second.
            pfxNew.SetKeyEntry(csr.x509Name.ToString() + "_key", myKey, new Org.BouncyCastle.Pkcs.X509CertificateEntry[] { TermCertificate, RootCertificate  });

            using (var ms = new MemoryStream())
            {
                pfxNew.Save(ms, password.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());

                return ms.ToArray();
            }
        }


    }

    public class CertificateAuthority
    {
        private readonly Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair _caKeyPair;
        private readonly X509Name _issuerName;

        public CertificateAuthority(Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair caKeyPair, string issuerName)
        {
            _caKeyPair = caKeyPair;
            _issuerName = new X509Name("CN=" + issuerName);
        }

        public X509Certificate IssueCertificate(Pkcs10CertificationRequest csr)
        {
            // Rejects any request whose signature does not verify against its own public key,
            // which shows that the requester holds the matching private key.
            if (!csr.Verify())
                throw new Exception("Підпис запиту недійсний");

            var certGen = new X509V3CertificateGenerator();

            // A random 120-bit probable prime serves as the serial number: it is positive and,
            // with high probability, different on each call.
            certGen.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ProbablePrime(120, new Org.BouncyCastle.Security.SecureRandom()));
            certGen.SetIssuerDN(_issuerName);
            certGen.SetSubjectDN(csr.GetCertificationRequestInfo().Subject);
            // The certificate is valid from now in UTC for one year, and no extensions are added.
            certGen.SetNotBefore(DateTime.UtcNow);
            certGen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certGen.SetPublicKey(csr.GetPublicKey());

            // The CA private key must be RSA to match the SHA256WithRSA algorithm.
            var signatureFactory = new Asn1SignatureFactory("SHA256WithRSA", _caKeyPair.Private);

            return certGen.Generate(signatureFactory);
        }

        public X509Certificate IssueCertificateFromPem(string pem)
        {
            var csr = ParsePemToCsr(pem);
            return IssueCertificate(csr);
        }

        private Pkcs10CertificationRequest ParsePemToCsr(string pem)
        {
            var base64 = pem.Replace("-----BEGIN CERTIFICATE REQUEST-----", "")
                            .Replace("-----END CERTIFICATE REQUEST-----", "")
                            .Replace("\r", "")
                            .Replace("\n", "");
            var der = Convert.FromBase64String(base64);
            return new Pkcs10CertificationRequest(der);
        }
        
    }

    public class CSR
    {
        public PKCS.Pkcs10CertificationRequest pkcs10CertificationRequest { get; set; }

        public string CsrPem { get; set; }

        public X509Name x509Name { get; set; }

        public Crypto.AsymmetricCipherKeyPair KeyPair { get; set; }

    }
}
