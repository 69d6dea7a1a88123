/*
 * Ten kinds of item that can be set, ranging from certificates and keys to resources.
 */
namespace Calrebex.AuthCollection.Enums
{
    public enum SetCertificateTypeEnum
    {
        SPInfo,
        publicKeyMatter,
        slCrt,
        registerCenterMf,
        publicKeyMtls,
        mtlsCrt,
        matterDacCrt,
        matterPaiCrt,
        matterResource,
        localAuthSignMessage
    }
}
