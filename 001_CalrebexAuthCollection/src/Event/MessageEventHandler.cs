/*
 * Callback signature for handlers that receive messages through MessageEventArgs.
 */
namespace Calrebex.AuthCollection.Event
{
    public delegate void MessageEventHandler(object sender, MessageEventArgs e);
}
