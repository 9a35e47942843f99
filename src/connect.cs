/*
 * Runs an external helper executable as a hidden child process and turns the lines it prints into
 * connection states and messages that are raised as events. Connect builds the helper's argument
 * string, and Run starts the process and begins asynchronous reads of its standard output and
 * standard error. Each output line is matched against keywords in a fixed order, and the first
 * match sets StateConnection, may update ConIP or reset ConTimer, and raises CtlStateChanged.
 * Error-stream lines raise CtlMessageReceived and are added to ConLog, and the Exited handler
 * reports a final state. Smaller helpers in the same file count elapsed connection time, read
 * recent entries from the Windows Application event log, and append lines to a text log under the
 * user's roaming AppData folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using System.Threading;

namespace zalbenix
{
    /// <summary>
    /// Wraps one run of the helper. The process's read callbacks and Exited handler raise this
    /// class's events, so subscribers may be called off the UI thread.
    /// </summary>
    public class ctlConnect : ovpnctl
    {
        public enum ovpnState : uint
        {
            Ocioso = 0,
            Conectando,
            Autenticando,
            Conectado,
            Erro,
            Parando,
            Carregando,
            Atribuindo,
            Adicionando,
            Reconnect,
            Desconectado
        };

        public event EventHandler<MessageEventArgs> CtlMessageReceived;
        public event EventHandler<StateEventArgs> CtlStateChanged;
        /// <summary>
        /// Created with each instance and already ticking, because nTimer's constructor enables it.
        /// It is reset on the Conectado, Desconectado and Adicionando branches, so Valor gives the
        /// time since the latest of those lines.
        /// </summary>
        public nTimer ConTimer = new nTimer();
        public string ConIP { get; set; }
        /// <summary>
        /// Connect sets this to 0, and the output handler disconnects once it is greater than 5.
        /// </summary>
        public int Retrys {get; set;}
        public ovpnState StateConnection { get; set; }

        /// <summary>
        /// Connect does not clear this, so it keeps growing across connections made with the same
        /// instance.
        /// </summary>
        public string ConLog { get; set; }

        /// <summary>
        /// The base constructor runs first and sets EnableRaisingEvents, which is what lets the
        /// Exited subscription fire.
        /// </summary>
        public ctlConnect()
        {
            this.Exited += new EventHandler(ctlConnect_Exited);
            this.OutputDataReceived += new DataReceivedEventHandler(ctlConnect_OutputDataReceived);
            this.ErrorDataReceived += new DataReceivedEventHandler(ctlConnect_ErrorDataReceived);
        }

        /// <summary>
        /// The event reports Ocioso for exit code 0 and Erro for anything else. StateConnection is
        /// set to Ocioso in both cases, and the description is always "Desconectado".
        /// </summary>
        private void ctlConnect_Exited(object sender, EventArgs e)
        {
            StateEventArgs sarg = new StateEventArgs();
            if (this.ExitCode == 0)
            {
                sarg.TipoEstado = ovpnState.Ocioso;
            }
            else
            {
                sarg.TipoEstado = ovpnState.Erro;
            }
            sarg.TimeReached = DateTime.Now;
            sarg.StateDescription = "Desconectado";
            StateConnection = ovpnState.Ocioso;
            OnCtlStateChanged(sarg);
        }

        /// <summary>
        /// The profile path is quoted, as ZipProcess quotes its paths, so a path containing
        /// spaces reaches the helper as one argument.
        /// </summary>
        public void Connect(string CertID, string ProfPath)
        {
            this.ProcessCmdArgs = CertID;
            // For CertID abc and ProfPath C:\My Profiles\x.ovpn, this gives abc "C:\My
            // Profiles\x.ovpn", and Run then puts "connect " in front of it.
            this.ProcessCmdArgs = this.ProcessCmdArgs + " \"" + ProfPath + "\"";
            // ConIP and Retrys are cleared before the new process starts, so values from an
            // earlier connection do not leak into this one.
            ConIP = "";
            Retrys = 0;
            this.ProcessCmd = "connect";
            // Run throws if the process cannot start, so the log line below is written only after
            // a successful start.
            this.Run();
            LogGui.AppendLog("[Nova Conexão] " + this.ProcessCmdArgs);
        }

        public void Desconectar()
        {
            // Stops the helper by sending it Ctrl+C rather than killing it, which lets it exit on
            // its own and raise Exited.
            this.sendCTRLC();
        }

        private void ctlConnect_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {

            // The reader passes null once the stream ends. Empty lines are skipped as well.
            if (!string.IsNullOrEmpty(e.Data))
            {
                // This check runs before any keyword matching, so once the limit is passed every
                // later line only adds another message and asks for a disconnect again.
                if (Retrys > 5)
                {
                    ConLog = ConLog + "Excedido o número de tentativas de conexão.";
                    ConLog = ConLog + Environment.NewLine;
                    LogGui.AppendLog("Excedido o número de tentativas de conexão.");
                    Desconectar();
                    return;
                }
                // Contains matches a keyword anywhere in the line, and only the first branch that
                // matches runs, so the order of these branches decides the state for a line that
                // holds more than one keyword.
                if (e.Data.Contains("Lendo"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Ocioso;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = ovpnState.Ocioso;
                    OnCtlStateChanged(arg);
                }
                else if (e.Data.Contains("Buscando"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Ocioso;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = ovpnState.Ocioso;
                    OnCtlStateChanged(arg);
                }
                else if (e.Data.Contains("Verificando"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Ocioso;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = ovpnState.Ocioso;
                    OnCtlStateChanged(arg);
                }

                else if (e.Data.Contains("Montando"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Ocioso;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = ovpnState.Ocioso;
                    OnCtlStateChanged(arg);
                }
                else if (e.Data.Contains("Aguardando"))
                {
                    // Lines with this keyword, and those with "Recebendo" and "Iniciando OpenVPN",
                    // all report Conectando.
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Conectando;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = ovpnState.Conectando;
                    OnCtlStateChanged(arg);
                }            
                else if (e.Data.Contains("Saindo"))
                {
                    
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Ocioso;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = ovpnState.Ocioso;
                    OnCtlStateChanged(arg);
                    
                }
                else if (e.Data.Contains("Atribuindo"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Atribuindo;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    // The address is taken from the third space-separated word, so this branch
                    // expects a line with at least three words. For a line reading A B C, ConIP
                    // becomes C.
                    string[] ipa = e.Data.Split(' ');
                    ConIP = ipa[2];
                    OnCtlStateChanged(arg);

                }
                else if (e.Data.Contains("Carregando"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Carregando;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    OnCtlStateChanged(arg);
                }
                else if (e.Data.Contains("Conectado"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Conectado;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    OnCtlStateChanged(arg);
                    // The timer is reset only after subscribers have been notified, so a handler
                    // that reads ConTimer during this event still sees the old count.
                    ConTimer.Zerar();
                    
                }
                else if (e.Data.Contains("Desconectado"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Desconectado;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = ovpnState.Desconectado;
                    OnCtlStateChanged(arg);
                    ConTimer.Zerar();

                }
                else if (e.Data.Contains("Adicionando"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Adicionando;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    OnCtlStateChanged(arg);
                    ConTimer.Zerar();
                }
                else if (e.Data.Contains("Recebendo"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Conectando;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    OnCtlStateChanged(arg);
                    
                }
                else if (e.Data.Contains("Iniciando OpenVPN"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Conectando;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    OnCtlStateChanged(arg);
                }
                else if (e.Data.Contains("Autenticando"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Autenticando;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    OnCtlStateChanged(arg);
                }
                else if ((e.Data.Contains("Error") && !e.Data.Contains("Error sourcing")) || e.Data.Contains("bloqueado"))
                {
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Erro;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    OnCtlStateChanged(arg);
                }
                else if (e.Data.Contains("canal fechado") || e.Data.Contains("Error sourcing"))
                {
                    // No state event is raised here. The state comes from Exited once the killed
                    // process ends.
                    fnMatarProcesso();
                }
                else
                {
                    // Any non-empty line that matches no keyword reports Autenticando.
                    StateEventArgs arg = new StateEventArgs();
                    arg.TipoEstado = ovpnState.Autenticando;
                    arg.TimeReached = DateTime.Now;
                    arg.StateDescription = e.Data;
                    StateConnection = arg.TipoEstado;
                    OnCtlStateChanged(arg);
                }
                
            }
           
        }

        /// <summary>
        /// Lines that contain "[" are not forwarded or logged, but they are still checked for the
        /// keywords that kill the process.
        /// </summary>
        private void ctlConnect_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {

            if (!string.IsNullOrEmpty(e.Data))
            {
                MessageEventArgs arg = new MessageEventArgs();
                arg.TimeReached = DateTime.Now;
                arg.StateDescription = e.Data;
                if (!e.Data.Contains("["))
                {
                    OnCtlMessageReceived(arg);
                    ConLog = ConLog + e.Data;
                    ConLog = ConLog + Environment.NewLine;
                    LogGui.AppendLog(e.Data);
                }

                if (e.Data.Contains("canal fechado") || e.Data.Contains("Error sourcing")) 
                {
                    fnMatarProcesso();
                }

            }
            
            
        }

        
        protected virtual void OnCtlMessageReceived(MessageEventArgs e)
        {
            // Copying the delegate to a local first means that a subscriber removed between the
            // null check and the call cannot cause a null invocation.
            EventHandler<MessageEventArgs> handler = CtlMessageReceived;
            
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnCtlStateChanged(StateEventArgs e)
        {
            EventHandler<StateEventArgs> handler = CtlStateChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Looks processes up by name across the whole machine, not only this instance's child, and
        /// calls Kill on each one that has not yet exited.
        /// </summary>
        public void fnMatarProcesso()
        {
            Process[] procs = Process.GetProcessesByName("ovpnctl");
            for (int p = 0; p < procs.Length; p++)
            {
                if (!procs[p].HasExited)
                {
                    procs[p].Kill();
                }
            }

        }
    }
}

namespace zalbenix //Nova Classe
{
    /// <summary>
    /// A Process subclass set up to run the helper hidden, with both output streams redirected.
    /// ProcessCmd must be set before Run is called.
    /// </summary>
    public class ovpnctl : Process
    {
        private delegate bool ConsoleCtrlDelegate(uint CtrlType);

        // Enumerated type for the control messages sent to the handler routine 
        internal const int CTRL_C_EVENT = 0;

        /// <summary>
        /// Detaches the calling process from the console it is attached to.
        /// </summary>
        [DllImport("kernel32.dll",
            SetLastError = true)]
        private static extern bool FreeConsole();

        /// <summary>
        /// With process group 0, the event goes to every process that shares the current console.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool
            GenerateConsoleCtrlEvent(uint dwCtrlEvent,
            uint dwProcessGroupId);

        /// <summary>
        /// Fails if the caller already has a console or if the target process has none.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool AttachConsole(
            uint dwProcessId);

        /// <summary>
        /// With a null routine and true, the calling process ignores Ctrl+C. With false, normal
        /// handling comes back.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleCtrlHandler(
            ConsoleCtrlDelegate HandlerRoutine, bool Add);

        public string ProcessCmd { get; set; }

        public string ProcessCmdArgs { get; set; }

        public ovpnctl()
        {
            // Set Initial Values
            this.StartInfo.FileName = zalbenix.AppInfo.ovpnPath() + @"\ovpnctl.exe";
            // Redirecting the streams requires UseShellExecute to be false.
            this.StartInfo.UseShellExecute = false;
            this.StartInfo.CreateNoWindow = true;
            // Without this, Exited is never raised.
            this.EnableRaisingEvents = true;
            this.StartInfo.RedirectStandardOutput = true;
            this.StartInfo.RedirectStandardInput = false;
            this.StartInfo.RedirectStandardError = true;
            // Standard output is decoded as Windows code page 1252. Standard error uses the
            // default encoding.
            this.StartInfo.StandardOutputEncoding = Encoding.GetEncoding(1252);
        }

        public void Run()
        {
            // This runs outside the try, so a null ProcessCmd throws NullReferenceException
            // instead of the wrapped exception below.
            this.StartInfo.Arguments = this.ProcessCmd.ToString();

            //Set the Arguments for the Process
            if (this.ProcessCmdArgs != null)
            {
                this.StartInfo.Arguments += " " + this.ProcessCmdArgs;
            }
            
            try
            {
                this.Start();
                // The asynchronous reads can only begin after Start. From then on, each line
                // arrives through the DataReceived events on a thread-pool thread.
                this.BeginOutputReadLine();
                this.BeginErrorReadLine();
                
            }
            catch (Exception)
            {
                // The original exception is not passed on as an inner exception, so its details
                // are lost to the caller.
                throw new System.InvalidOperationException("Erro ao executar " + this.StartInfo.FileName);
            }
        }

        

        public void sendCTRLC()
        {
            // If attaching fails, nothing is sent and the method returns without stopping the
            // process.
            if (AttachConsole((uint)this.Id))
            {
                // Disable Ctrl-C handling for our program
                SetConsoleCtrlHandler(null, true);
                try
                {
                    // On Windows, kill the child process with CTRL+C
                    if (GenerateConsoleCtrlEvent(CTRL_C_EVENT, 0) && 
                        !this.HasExited)
                        this.WaitForExit();
                    // Keeps Ctrl+C ignored for a short time after the child has exited, in case
                    // the event is still being delivered.
                    Thread.Sleep(100); // Give it some time to close before unhandling
                }
                finally
                {
                    // Runs in finally, so Ctrl+C handling is restored and the console is released
                    // even if waiting throws.
                    SetConsoleCtrlHandler(null, false);
                    FreeConsole();
                }
            }
        }
        

    }
}

namespace zalbenix
{
    /// <summary>
    /// A Windows Forms timer raises Tick on the UI thread's message loop. With a 1000 ms interval,
    /// each tick adds one second to the count.
    /// </summary>
    public class nTimer : System.Windows.Forms.Timer
    {
        public int Min { get; set; }
        public int Hor { get; set; }
        public int Seg { get; set; }

        public nTimer()
        {
            this.Interval = 1000;
            this.Zerar();
            this.Tick += new EventHandler(c_tick);
            this.Enabled = true;
        }

        private void c_tick(object sender, EventArgs e)
        {
            inc();
        }

        public void Zerar()
        {
            Min = 0;
            Seg = 0;
            Hor = 0;
        }

        /// <summary>
        /// For Hor 0, Min 2 and Seg 5 this returns "2 min e 5 s". For Hor 1 it returns "1 h, 0 min
        /// e 5 s", because minutes are always included once hours are shown.
        /// </summary>
        public string Valor()
        {
            if (Hor > 0)
            {
                return Hor.ToString() + " h, " + Min.ToString() + " min e " + Seg.ToString() + " s";
            }
            else
            {
                if (Min > 0)
                {
                    return Min.ToString() + " min e " + Seg.ToString() + " s";
                }
                else
                {
                    return Seg.ToString() + " s";
                }
            }
        }

        /// <summary>
        /// Seconds and minutes roll over at 59. At Seg 59 and Min 59 the next tick gives Hor plus
        /// 1, Min 0 and Seg 0. Hours have no upper limit.
        /// </summary>
        private void inc()
        {
            if (Seg == 59)
            {
                if (Min == 59)
                {
                    Hor = Hor + 1;
                    Min = 0;
                }
                else
                {
                    Min = Min + 1;
                }
            Seg = 0;
            }
            else
            {
            Seg = Seg + 1;
            }
        }
    }
    
}

namespace zalbenix
{
    public class EventLogWin
    {
        public static string GetOvpnLog()
        {
            string Filtro;
            // Filters on the provider name and keeps events from the last 30 days. Both bounds are
            // written in UTC using the round-trip "o" format that the XPath time comparison
            // expects.
            string[] PartesFiltro = { "*[System/Provider/@Name=\"OVPN Fenlebex\" and System/TimeCreated/@SystemTime >= '",DateTime.Now.AddDays(-30).ToUniversalTime().ToString("o"),"' and System/TimeCreated/@SystemTime <= '",DateTime.Now.ToUniversalTime().ToString("o"),"']" };

            Filtro = string.Concat(PartesFiltro);

            // Queries the Application log by its log name.
            EventLogQuery queryObj = new EventLogQuery("Application", PathType.LogName,Filtro);
            EventLogReader logReader = new EventLogReader(queryObj);

            string LogLeitura;
            LogLeitura = "";

            // Each record is formatted into one line and disposed before the next one is read. The
            // loop ends when ReadEvent returns null.
            EventRecord evento = logReader.ReadEvent();
            
            while (evento != null)
            {
                LogLeitura = LogLeitura + evento.TimeCreated.ToString() + " " + evento.FormatDescription() + Environment.NewLine;
                evento.Dispose();
                evento = logReader.ReadEvent();

            }
            // The reader is disposed only when the loop finishes normally.
            logReader.Dispose();
            
            // Returns an empty string when no events match.
            return LogLeitura;
        }
    }
}

namespace zalbenix
{
    /// <summary>
    /// Appends one timestamped line per call, opening and closing the file each time. Threads
    /// write one at a time, since the file cannot be opened twice for writing.
    /// </summary>
    public class LogGui
    {
        private static readonly object travaLog = new object();

        public static void AppendLog(string logEntry)
        {
            try
            {
                // The folder is under the roaming AppData path and is created on first use.
                var dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\OVPN Fenlebex\Logs";

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }


                lock (travaLog)
                {
                    // Opening with append set to true adds to the existing file, or creates it if
                    // it does not exist.
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(dir + @"\ovpnctl.log", true))
                    {
                        file.Write(DateTime.Now.ToString() + " " + logEntry + Environment.NewLine);
                    }
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
