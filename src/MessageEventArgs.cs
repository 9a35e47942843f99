/*
 * Carries one line of process output with the time it was read; ctlUpdateSite fills only message
 * and TimeReached.
 */
using System;

namespace zalbenix
{
    public class MessageEventArgs : System.EventArgs
    {
       public string message { get; set; }
        public string StateDescription { get; set; }
        public DateTime TimeReached { get; set; }
    }
}
