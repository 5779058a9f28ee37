// Plain stand-in for the certificate check hook that the HTTP plug-in (third-party BestHTTP) adds
// to its own copy of the crypto library, not its code. The stand-in's requests use the platform's
// TLS, so a verifier given to a request is kept but not asked.
namespace Org.BouncyCastle.Crypto.Tls
{
    public interface ICertificateVerifyer
    {
    }
}
