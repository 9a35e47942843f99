/*
 * Carries a ctlConnect.ovpnState value with its description and the time that state was reached.
 */
using System;

namespace zalbenix
{
    public class StateEventArgs : System.EventArgs
    {
        public ctlConnect.ovpnState TipoEstado { get; set; }
        public string StateDescription { get; set; }
        public DateTime TimeReached { get; set;}
   }
}
