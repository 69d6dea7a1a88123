/*
 * Chooses whether a write targets a certificate or a private key.
 */
namespace Calrebex.AuthCollection.Enums
{
    public enum WriteCertificateKeyEnum
    {
        Certificate,
        privateKey
    }
}
