/*
 * Generic delegate that maps one argument to a covariant result type.
 */
namespace Calrebex.AuthCollection.Event
{
    public delegate BasicFrame Fun<Linux4GEventArgs, out BasicFrame>(Linux4GEventArgs e);
}
