/*
 * Runs 7z.exe from the install folder as a hidden child process that adds Files into the archive
 * at ZipPath. The caller attaches output, error or exit handlers and then calls Run, which starts
 * the process and its asynchronous reads.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Diagnostics;

namespace zalbenix
{
    public class ZipProcess : Process
    {
        public ZipProcess(string ZipPath, string Files)
        {
            StartInfo.FileName = AppInfo.ovpnPath() + "\\7z.exe";
            StartInfo.UseShellExecute = false;
            StartInfo.CreateNoWindow = true;
            EnableRaisingEvents = true;
            StartInfo.RedirectStandardOutput = true;
            StartInfo.RedirectStandardInput = false;
            StartInfo.RedirectStandardError = true;

            this.ZipPath = ZipPath;
            this.Files = Files;
            // Builds the arguments as the add command followed by the archive path and the files.
            // Both are quoted so paths with spaces stay single arguments. They are read only here,
            // so setting ZipPath or Files later leaves the command unchanged.
            StartInfo.Arguments = " a \"" + this.ZipPath + "\" \"" + this.Files + "\"";
        }

        public void Run()
        {
            try
            {
                Start();
                // The asynchronous reads may begin only after Start, and they rely on the
                // redirection set in the constructor. They deliver lines to the OutputDataReceived
                // and ErrorDataReceived handlers.
                BeginOutputReadLine();
                BeginErrorReadLine();
            }

            catch(Exception err)
            {
                throw new Exception("Error: " + err.Message);
            }
        }

             public string ZipPath { get; set; }
        public string Files { get; set; }


    }
}
