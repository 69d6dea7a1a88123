using Calrebex.AuthCollection.API;
using Calrebex.AuthCollection.Config.ViewModelClass;
using Calrebex.AuthCollection.Enums;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Extend;
using Calrebex.AuthCollection.Code;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// Carries a code along with its extConfig string. The property names stay lowercase so they
    /// match the JSON field names.
    /// </summary>
    public class GeneralTransInstructionsModel
    {
        public string code { get; set; }
        public string extConfig { get; set; }
    }
}
