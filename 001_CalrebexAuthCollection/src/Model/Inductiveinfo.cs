/*
 * Holds four string properties whose JSON names match the property names as written.
 */
using Newtonsoft.Json;
using ElleLin;

namespace Calrebex.AuthCollection.Model
{
    public class Inductiveinfo
    {
        public string CXEI { get; set; }

        public string CXCC { get; set; }

        public string SN { get; set; }

        public string custModel { get; set; }
    }
}
