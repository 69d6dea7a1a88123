/*
 * Event payload carrying a message string and a separate detail string.
 */
using System;

namespace Calrebex.AuthCollection.Event
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }

        public string MessageDetail { get; set; }
    }

}
