/*
 * Carries one parsed profile and the local time it was read; ctlListProfile raises it.
 */
using System;

namespace zalbenix
{
    public class ProfileReceivedEventArgs : System.EventArgs
    {
     
        public ovpnProfile Profile { get; set; }
        public DateTime Time { get; set; }
    }
}
