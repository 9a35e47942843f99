/*
 * Carries one parsed certificate and the local time it was read; ctlListCert raises it.
 */
using System;

namespace zalbenix
{
    public class CertReceivedEventArgs : System.EventArgs
    {
     
        public ovpnCertificate cert { get; set; }
        public DateTime TimeReached { get; set; }
    }
}
