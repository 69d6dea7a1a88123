
/*
 * Callback signature for handlers that receive progress updates through ProgressEventArgs.
 */
namespace Calrebex.AuthCollection.Event
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
