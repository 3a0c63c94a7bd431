/*
 * Answers TLS on each tunnel with a certificate for the requested host, signed by the loaded CA
 * and cached per host name in contextos. Carregar must succeed before Abrir, because Emitir signs
 * with ca. Any client certificate is accepted, while the real SEFAZ endpoints require a valid
 * ICP-Brasil one.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace servidor
{
    /// <summary>
    /// The TLS side of the CONNECT tunnel: the stand-in speaks as the host the client asked for,
    /// with a certificate for that name issued on first use by the test CA of
    /// stubs/certificados.sh (kept per host). It asks for the client's certificate and takes any,
    /// or none.
    /// </summary>
    static class Tls
    {
        static X509Certificate2 ca;
        static readonly ConcurrentDictionary<string, SslStreamCertificateContext> contextos = new ConcurrentDictionary<string, SslStreamCertificateContext>();

        public static bool Pronto => ca != null;

        /// <summary>Loads the CA from ca.crt + ca.key, or else ca.pfx (password 1234).</summary>
        public static bool Carregar(string pasta)
        {
            try
            {
                string crt = Path.Combine(pasta, "ca.crt"), key = Path.Combine(pasta, "ca.key");
                ca = File.Exists(key) ? X509Certificate2.CreateFromPemFile(crt, key)
                    : X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(pasta, "ca.pfx"), "1234");
                return ca.HasPrivateKey;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("servidor: AC em " + pasta + ": " + ex.Message);
                ca = null;
                return false;
            }
        }

        /// <summary>Answers the TLS handshake on the tunnel to alvo ("host:port").</summary>
        public static Stream Abrir(Stream fluxo, string alvo)
        {
            int i = alvo.LastIndexOf(':');
            string host = (i > 0 && !alvo.EndsWith("]") ? alvo.Substring(0, i) : alvo).Trim('[', ']').ToLowerInvariant();
            var ssl = new SslStream(fluxo, false);
            ssl.AuthenticateAsServer(new SslServerAuthenticationOptions
            {
                ServerCertificateContext = contextos.GetOrAdd(host, Emitir),
                ClientCertificateRequired = true,
                RemoteCertificateValidationCallback = (s, c, cadeia, erros) => true,
                CertificateRevocationCheckMode = X509RevocationMode.NoCheck,
            });
            return ssl;
        }

        static SslStreamCertificateContext Emitir(string host)
        {
            using RSA rsa = RSA.Create(2048);
            var pedido = new CertificateRequest("CN=" + host + ", O=Teste", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var nomes = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(host, out IPAddress ip)) nomes.AddIpAddress(ip); else nomes.AddDnsName(host);
            pedido.CertificateExtensions.Add(nomes.Build());
            pedido.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            pedido.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            pedido.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            pedido.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            DateTimeOffset agora = DateTimeOffset.UtcNow;
            DateTimeOffset inicio = agora.AddDays(-1) > ca.NotBefore ? agora.AddDays(-1) : ca.NotBefore;
            DateTimeOffset fim = agora.AddYears(1) < ca.NotAfter ? agora.AddYears(1) : ca.NotAfter;
            byte[] serie = RandomNumberGenerator.GetBytes(16);
            serie[0] = (byte)(serie[0] & 0x7F | 0x10);
            using X509Certificate2 emitido = pedido.Create(ca, inicio, fim, serie);
            X509Certificate2 certificado = emitido.CopyWithPrivateKey(rsa);
            return SslStreamCertificateContext.Create(certificado, new X509Certificate2Collection(ca), offline: true,
                trust: SslCertificateTrust.CreateForX509Collection(new X509Certificate2Collection(ca), sendTrustInHandshake: true));
        }
    }
}
