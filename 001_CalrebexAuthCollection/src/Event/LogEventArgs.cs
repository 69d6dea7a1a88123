/*
 * Wraps one ComLogInfo record for handlers, without deriving from EventArgs.
 */
using Calrebex.Model;

namespace Calrebex.AuthCollection.Event
{
    public class LogEventArgs
    {
        public ComLogInfo LogData { get; set; }
    }
}
