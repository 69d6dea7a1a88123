namespace ElleLin
{
    /// <summary>
    /// Base of the cloud requests; it has no member, so nothing extra is sent with a request.
    /// </summary>
    public class BaseRequest
    {
    }
}
