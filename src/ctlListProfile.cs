using zalbenix;
using System;
using System.Diagnostics;
using System.Windows;

namespace zalbenix
{
    public class ctlListProfile : zalbenix.ovpnctl
    {
       ovpnProfile prof;

        public ctlListProfile()
        {
            ProcessCmd = "profiles";
            OutputDataReceived += ctlListProfile_OutputDataReceived;
            ErrorDataReceived += ctlListProfile_ErrorDataReceived;
            Exited += octl_Exited;
            // Run is left to the caller, after it subscribes to ProfileReceived and SiteExited, so
            // no profile is raised before anyone listens.
        }

        private void ctlListProfile_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                string strIn = e.Data;

                if (strIn.Contains("couldn't open socket"))
                {
                }

            }
        }

        private void ctlListProfile_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {


            if (!String.IsNullOrEmpty(e.Data))
            {

                // Each "Nome:" line starts a new profile; later lines fill the most recent one.
                if (e.Data.Contains("Nome:"))
                {
                     prof = new ovpnProfile("", "", "", "", "");
                    // Everything after the first colon, so a name containing a colon stays whole.
                    prof.Nome = e.Data.Substring(e.Data.IndexOf(':') + 1).Trim();
                }

                if (e.Data.Contains("Descrição:"))
                {
                    // Assumes a "Nome:" line came first; otherwise prof is null here.
                    prof.Descricao = e.Data.Substring(e.Data.IndexOf(':') + 1).Trim();
                }

                if (e.Data.Contains("Caminho:"))
                {
                    // Takes everything after the first colon, so paths like "C:\x" keep their
                    // drive colon.
                    string caminho = e.Data.Substring(e.Data.IndexOf(':') + 1);
                    prof.Caminho = caminho.Trim();

                    // "Caminho:" is treated as the last field of a profile, so the event fires
                    // here.
                    ProfileReceivedEventArgs t = new ProfileReceivedEventArgs();
                    t.Profile = prof;
                    t.Time = DateTime.Now;
                    // Raised on the process's output thread, not the UI thread.
                    OnSiteReceived(t);
                }
                

            }

        }

        // instance the event
        public event EventHandler<ProfileReceivedEventArgs> ProfileReceived;

     
        public event EventHandler<System.EventArgs> SiteExited;

        private void octl_Exited(object sender, System.EventArgs e)
        {
            // Exited can be raised before the last output lines are handled; WaitForExit waits
            // for them, so every line has been read when the exit event goes out.
            WaitForExit();
            OnSiteExited(e);
        }
        protected virtual void OnSiteReceived(ProfileReceivedEventArgs e)
        {
            EventHandler<ProfileReceivedEventArgs> handler = ProfileReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnSiteExited(System.EventArgs e)
        {
            EventHandler<System.EventArgs> handler = SiteExited;

            if (handler != null)
            {
                handler(this, e);
            }
        }

    }

}
