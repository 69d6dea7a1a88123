/*
 * Callback signature for handlers that receive log entries through LogEventArgs.
 */
namespace Calrebex.AuthCollection.Event
{
    public delegate void LogEventHandler(object sender, LogEventArgs e);
}
