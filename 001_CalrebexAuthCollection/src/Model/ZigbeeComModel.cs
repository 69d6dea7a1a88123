/*
 * Declares an empty class in the model namespace, with no members.
 */
using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.ZigbeeCom;

namespace Calrebex.AuthCollection.Model
{
    public class ZigbeeComModel
    {
    }
}
