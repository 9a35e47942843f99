/*
 * Static helpers for the tray-driven UI: restoring a WinForms window, exporting the service log as
 * a zip, opening a URL and stopping processes named ovpnctl. Log export takes text from
 * EventLogWin, writes it into the application-data Logs folder, then zips that whole folder to the
 * path the user picked, and reports the outcome through LogGui and CustomMsg. Opening a link tries
 * Internet Explorer first and uses the default handler only if the user agrees. The two
 * DataReceived handlers forward non-empty process output lines to LogGui.
 */
using Microsoft.Win32;
using System;
using System.Security.Principal;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Forms;
using System.Timers;
using System.Diagnostics;
using System.Net.Sockets;
using System.Resources;

namespace zalbenix
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Forms;

    //Classe auxiliar para abrir janela a partir do tray icon
    public class formUtils
    {
        /// <summary>
        /// Each step undoes a different way the form may be hidden: not shown, invisible, absent
        /// from the taskbar, minimized or disabled.
        /// </summary>
        internal static void showForm(System.Windows.Forms.Form Myform)
        {
            Myform.Show();
            Myform.Visible = true;
            Myform.ShowInTaskbar = true;
            Myform.WindowState = FormWindowState.Normal;
            Myform.Enabled = true;
        }

        internal static void ExportLog()
        {
            string logData = EventLogWin.GetOvpnLog();
            string strLogFolder = Environment.GetFolderPath
                         (Environment.SpecialFolder.ApplicationData) + @"\OVPN Fenlebex\Logs\";
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Arquivo Compactado (*.zip)|*.zip";
            // Default name uses the 24-hour "HH", so 14:05 gives, for example,
            // log_ovpn_03-04-24-14-05.
            sfd.FileName = "log_ovpn_" + DateTime.Now.ToString("dd-MM-yy-HH-mm");

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Overwrites OvpnService.log in the Logs folder (append is false) so the zip
                    // holds the current log text; if the folder does not exist this throws, and
                    // the catch reports it.
                    using (StreamWriter outputFile = new StreamWriter(strLogFolder + @"OvpnService.log", false))
                    {
                        outputFile.Write(logData);
                    }
                    LogGui.AppendLog("[Log Export] " + sfd.FileName);

                    // CreateFromDirectory throws when the destination file already exists, so any
                    // earlier file with that name is deleted first.
                    if (File.Exists(sfd.FileName))
                    {
                        File.Delete(sfd.FileName);
                    }                    

                    // Zips every file in the Logs folder, not only the log written above.
                    System.IO.Compression.ZipFile.CreateFromDirectory(strLogFolder, sfd.FileName);

                    CustomMsg.Info("Arquivo de log exportado com sucesso. " + sfd.FileName);
                }
                catch (Exception e)
                {
                    LogGui.AppendLog("[Log Export] " + e.Message + e.StackTrace);
                    CustomMsg.Erro("Erro ao exportar o log. " + e.Message);
                }
            }


        }

        static void zip_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
                LogGui.AppendLog("[Log Export] " + e.Data);
        }
        static void zip_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
                LogGui.AppendLog("[Log Export] " + e.Data);
        }

        internal static void AbrirLinkIE(string url)
        {
            try
            {
                // Any exception from launching iexplore leads to the fallback prompt.
                System.Diagnostics.Process.Start("iexplore", url);
            }
            catch (Exception)
            {
                if (System.Windows.Forms.MessageBox.Show("Não foi possível abrir no internet explorer, deseja tentar com o navegador padrão?", " ", System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                    try
                    {
                        // Passing only the URL lets the shell open it with the default handler;
                        // failures here are only logged.
                        System.Diagnostics.Process.Start(url);
                    }
                    catch (Exception x)
                    {
                        LogGui.AppendLog(x.Message + x.StackTrace);
                    }
            }
        }
        internal static void KillOVPNProcess()
        {
            foreach (var item in System.Diagnostics.Process.GetProcessesByName("ovpnctl"))
            {
                // Kill is called only on processes that have not already exited.
                if (!item.HasExited) item.Kill();
            }
        }
    }

}
