/*
 * Names the general write or read operations, from local sign steps to configuration writing.
 */
using System.Resources;

namespace Calrebex.AuthCollection.Enums
{
    public enum GeneralWriteOrReadEnum
    {
        localAuthSignHash, localAuthSignMessage, localAuthSignMessageResult, distributeNetPin,
        transProductionInstructions,
        WssOBleConfig //写配置
    }
}
