/*
 * Event payload that carries one AuthDataRsp to handlers.
 */
using System;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Event
{
    public class AuthDataEventArgs : EventArgs
    {
        public AuthDataRsp AuthDataRsp { get; set; }
    }
}
