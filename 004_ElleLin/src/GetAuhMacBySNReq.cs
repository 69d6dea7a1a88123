/*
 * Request sending a type and value pair, both as free-form strings.
 */
namespace ElleLin
{
    public class GetAuhMacBySNReq : BaseRequest
    {
        public string type { get; set; }
        public string value { get; set; }
    }

}
