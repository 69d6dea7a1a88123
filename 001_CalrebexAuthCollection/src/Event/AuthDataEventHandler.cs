
/*
 * Callback signature for handlers that receive authentication data through AuthDataEventArgs.
 */
namespace Calrebex.AuthCollection.Event
{
    public delegate void AuthDataEventHandler(object sender, AuthDataEventArgs e);
}
