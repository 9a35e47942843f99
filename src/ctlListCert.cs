/*
 * Lists certificates by running the ovpnctl base with the certificates command, and turns its text
 * output into ovpnCertificate objects. Each stdout line is checked for three labels. A subject
 * line starts a new certificate, an expiry line fills its Expira, and a fingerprint line sets id
 * and raises CertReceived. Certificates therefore come out one at a time, in output order. After
 * the process ends and its output is drained, CertExited tells the caller that the list is
 * complete.
 */
using System;
using System.Diagnostics;

namespace zalbenix
{
    public class ctlListCert : zalbenix.ovpnctl
    {
        /// <summary>
        /// Holds the certificate being built. It is replaced on each subject line and handed to
        /// CertReceived on the fingerprint line.
        /// </summary>
        ovpnCertificate cert;

        public ctlListCert()
        {
            ProcessCmd = "certificates";
            OutputDataReceived += octl_StdOutReceived;
            ErrorDataReceived += ctlListCert_ErrorDataReceived;
            Exited += octl_Exited;
            // Run is left to the caller, after it subscribes to CertReceived and CertExited.
        }

        private void ctlListCert_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
               // Stderr lines are only logged and do not affect the certificate being parsed.
               LogGui.AppendLog("[List Certs]: " + e.Data);
            }
        }

        private void octl_StdOutReceived(object sender, DataReceivedEventArgs e)
        {


            if (!String.IsNullOrEmpty(e.Data))
            {
                string[] sep = { }; string[] sep2 = { };
                

                if (e.Data.Contains("Requerente:"))
                {
                     // Starts a fresh object for each subject line, so each raised certificate is
                     // a separate instance that the handler may keep.
                     cert = new ovpnCertificate("","","","","","","","");
                    // Takes the text after the first colon and splits it on commas. The last piece
                    // is used as the common name, so "Requerente: O=Org, CN=host1" gives "host1".
                    sep = e.Data.Substring(e.Data.IndexOf(':') + 1).Split(',');
                    cert.CN = sep[sep.Length - 1].Replace("CN=","").Trim();
                }

                if(e.Data.Contains("Válido até:"))
                {
                  
                    // Everything after the first colon, so the colons inside a time stay in
                    // Expira.
                    string expira = e.Data.Substring(e.Data.IndexOf(':') + 1);
                    cert.Expira = expira.Trim();
                }

                if (e.Data.Contains("Impressão digital:"))
                {
                    sep2 = e.Data.Split(':');
                    // Takes only the text between the first and second colon.
                    cert.id = sep2[1].Trim();

                  
                    CertReceivedEventArgs t = new CertReceivedEventArgs();
                    t.cert = cert;
                    t.TimeReached = DateTime.Now;
                    OnCertReceived(t);
                }
               

            }

        }

        // instance the event
        public event EventHandler<CertReceivedEventArgs> CertReceived;

        public event EventHandler<System.EventArgs> CertExited;

        private void octl_Exited(object sender, System.EventArgs e)
        {
            // Exited can be raised before the last output lines are handled; WaitForExit waits
            // for them, so every line has been read when the exit event goes out.
            WaitForExit();
            OnCertExited(e);
        }

        protected virtual void OnCertReceived(CertReceivedEventArgs e)
        {
            EventHandler<CertReceivedEventArgs> handler = CertReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnCertExited(System.EventArgs e)
        {
            EventHandler<System.EventArgs> handler = CertExited;

            if (handler != null)
            {
                handler(this, e);
            }
        }

    }

}
