/*
 * Carries one BasicFrame, held in frame_send, to handlers; this type does not derive from
 * EventArgs.
 */
using Calrebex.Model;

namespace Calrebex.AuthCollection.Event
{
    public class Linux4GEventArgs
    {
        public BasicFrame frame_send { get; set; }
    }
}
