// Stands in for the cloud server (see CloudStandIn.cs): the two calls made by the stand-ins for the maker's libraries
// (stubs/IndependentAuthorize, stubs/SdkUpgrade): an order's or a token's production detail, and the published SDK version.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Calrebex.Stubs.Cloud
{
    public partial class CloudStandIn
    {
        /// <summary>type orderCode|tokenId + value: the token info of the order (or the token) and its authorization total.</summary>
        private JToken GetProductionInfoDetail(JObject q, string v)
        {
            string type = (string)q["type"], value = (string)q["value"];
            JObject token = type == "orderCode" ? Token((string)Order(value)["tokenId"])
                : type == "tokenId" ? Token(value) : throw new Refusal("param_illegal");
            return new JObject
            {
                ["tokenInfo"] = GetTokenInfo(new JObject { ["tokenId"] = token["info"]["id"] }, v),
                ["amount"] = token["quota"]
            };
        }

        /// <summary>The published release of sftIdentify: version, file name, download URL and the file's MD5 (when the file is there).</summary>
        private JToken GetSdkVersion(JObject q, string v)
        {
            JObject release = Data["sdkReleases"]?.Children<JObject>().FirstOrDefault(r => (string)r["sftIdentify"] == (string)q["sftIdentify"])
                ?? throw new Refusal("sdk_not_exist");
            string file = (string)release["file"];
            return new JObject
            {
                ["version"] = release["version"],
                ["fileName"] = file,
                ["url"] = Url(file),
                ["md5"] = File.Exists(Path.Combine(filesDir, file)) ? Md5(file) : null
            };
        }
    }
}
