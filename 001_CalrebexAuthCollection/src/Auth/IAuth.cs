/*
 * Event contract through which auth implementations report progress, logs, messages and
 * authentication data.
 */
using Calrebex.AuthCollection.Event;

namespace Calrebex.AuthCollection.Auth
{
    public interface IAuth
    {
        event ProgressEventHandler AuthProgressEvent;
        event LogEventHandler AuthLogEvent;
        event MessageEventHandler AuthMessageEvent;
        event AuthDataEventHandler AuthDataEvent;
    }
}
