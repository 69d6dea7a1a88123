/*
 * Event payload reporting an integer progress value alongside a numeric code and message text.
 */
using System;

namespace Calrebex.AuthCollection.Event
{
    public class ProgressEventArgs : EventArgs
    {
        public int Progress { get; set; }
        public int Code { get; set; }

        public string Message{ get; set; }

    }
}
