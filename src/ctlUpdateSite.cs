/*
 * Runs the ovpnctl base with the update command and passes its results on as events. Each
 * non-empty stdout line is raised through updateComplete as a MessageEventArgs, stderr lines go to
 * the log, and UpdateExited follows the end of the process. updateComplete fires once per line, so
 * only UpdateExited marks that the update is over.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace zalbenix
{
    public class ctlUpdateSite : ovpnctl 
        {

        /// <summary>
        /// Handlers are attached before Run so that no early line or exit is missed. Callers should
        /// subscribe to updateComplete and UpdateExited before calling this.
        /// </summary>
        internal void UpdateAll()
        {
            ProcessCmd = "update";
            OutputDataReceived += ctlUpdateSite_OutputDataReceived;
            ErrorDataReceived += ctlUpdateSite_ErrorDataReceived;
            Exited += update_Exited;
            Run();
        }

      

        // instance the event
        public event EventHandler<MessageEventArgs> updateComplete;

        public event EventHandler<System.EventArgs> UpdateExited;

        protected virtual void OnCtlMessageReceived(MessageEventArgs e)
        {
            EventHandler<MessageEventArgs> handler = updateComplete;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void ctlUpdateSite_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                LogGui.AppendLog("[Update Profiles]: " + e.Data);
            }
        }

        private void ctlUpdateSite_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                // StateDescription is left unset, so handlers get null there.
                MessageEventArgs t = new MessageEventArgs();
                t.message = e.Data;
                t.TimeReached = DateTime.Now;
                OnCtlMessageReceived(t);
            }
        }
        private void update_Exited(object sender, System.EventArgs e)
        {
           
            // Exited can be raised before the last output lines are handled; WaitForExit waits
            // for them, so every line has been read when the exit event goes out.
            WaitForExit();
            OnUpdateExited(e);
        }
        protected virtual void OnUpdateExited(System.EventArgs e)
        {
            EventHandler<System.EventArgs> handler = UpdateExited;

            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
