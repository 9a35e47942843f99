/*
 * The application's main window, plus the static state that its pages share. Its Content is
 * swapped between pages, and the shared flags, selected certificate and profile path, cached pages
 * and lists are read and written by those pages directly. The custom template supplies the back,
 * minimize and close buttons. The window wires minimize and close itself; pages attach to the back
 * button. On load it adds two items to the system menu and hooks the message loop to handle them.
 * Closing asks for confirmation while a connection is live or pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace zalbenix
{
    /// <summary>
    /// Interaction logic for PageSwitcher.xaml
    /// </summary>
    public partial class PageSwitcher : Window
    {
        #region Variáveis
        /// <summary>
        /// Set at the start of Window_Closing and reset only if the user cancels the close.
        /// </summary>
        public static bool IsClosing = false;
        /// <summary>
        /// IsConnected and IsConnecting are the shared connection state. ConWin and PerfWin set
        /// them, and the prompts here and in ConWin read them. When both are false, every exit path
        /// leaves without asking.
        /// </summary>
        public static bool IsConnected = false;
        public static bool IsConnecting = false;
        /// <summary>
        /// certThumb and perfPath are the two arguments PerfWin passes to Connect. perfPath comes
        /// from listaPerfs at the index selected in the profile list.
        /// </summary>
        public static string certThumb = "";
        public static string perfPath = "";
        public static ctlUpdateSite ctlUpdate = null;
        public static ctlListProfile cListProfile = null;
        public static ctlListCert cList = null;
        /// <summary>
        /// The current connection. PerfWin replaces it each time a connection starts, and close and
        /// leave paths call into it when it is not null.
        /// </summary>
        public static ctlConnect OVPNConnection = null;
        /// <summary>
        /// The cached pages that the back and Escape handlers return to.
        /// </summary>
        public static CertWin certwin = null;
        public static PerfWin perfwin = null;
        public static List<ovpnCertificate> listaCerts;
        public static List<ovpnProfile> listaPerfs;
        /// <summary>
        /// Instance-level, unlike the fields above. Pages reach it through Switcher.pageSwitcher,
        /// and ConWin subscribes its status refresh to Tick.
        /// </summary>
        public nTimer timerConexao = new nTimer();
        #endregion

        #region Métodos para auto update do OVPN e Client Fenlebex
        /// <summary>
        /// WM_SYSCOMMAND is the Win32 message sent when a system-menu command is chosen. WndProc
        /// compares its wParam with the item IDs below.
        /// </summary>
        public const Int32 WM_SYSCOMMAND = 0x112;
        //constants for menu operations
        public const Int32 MF_SEPARATOR = 0x800;
        //menu operation flags
        public const Int32 MF_BYPOSITION = 0x400;
        /// <summary>
        /// A zero flag value, so the InsertMenu calls without MF_STRING still insert string items.
        /// </summary>
        public const Int32 MF_STRING = 0x0;
        // Some constants to add new menu items
	    public const int _ExportSysMenuID = 1000;
	    /// <summary>
	    /// Must match the case labels in WndProc. Any other command ID falls through unhandled.
	    /// </summary>
	    public const int _AboutSysMenuID = 1001;   
        

        /// <summary>
        /// Get system menu windows handler
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="bRevert"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        /// <summary>
        /// Add new menu item
        /// </summary>
        /// <param name="hMenu"></param>
        /// <param name="wPosition"></param>
        /// <param name="wFlags"></param>
        /// <param name="wIDNewItem"></param>
        /// <param name="lpNewItem"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIDNewItem, string lpNewItem);

        /// <summary>
        /// Get main dialog handles
        /// </summary>
        public IntPtr Handle
        {
            // Builds a new WindowInteropHelper on each call. The handle is zero until the native
            // window exists, so it is read only from Window_Loaded.
            get
            {
                return new WindowInteropHelper(this).Handle;
            }
        }

        #endregion

        #region Custom Window Style Buttons
        public Button BackButton { get; private set; }
        public Button CloseButton { get; private set; }
        public Button MinimizeButton { get; private set; }

        public Image MinimizeImg { get; private set; }
        public Image CloseImg { get; private set; }
        public Image VoltarImg { get; private set; }

        // Summary:
        //     Returns the child template element that is specified in the template part
        //     attributes.
        //
        // Parameters:
        //   childName:
        //     The template part name.
        public T GetRequiredTemplateChild<T>(string childName) where T : DependencyObject
        {
            // GetTemplateChild returns null when the name is absent, and the cast passes that null
            // through, which is why callers null-check. An element of another type makes the cast
            // throw.
            return (T)GetTemplateChild(childName);
        }

        //this method will aplly template on new button
        public override void OnApplyTemplate()
        {
            // The back button gets no handler here; each page attaches and detaches its own.
            BackButton = GetRequiredTemplateChild<Button>("BackButton");

            CloseButton = GetRequiredTemplateChild<Button>("CloseButton");
            if (CloseButton != null)
                CloseButton.Click += CloseButton_Click;
            MinimizeButton = GetRequiredTemplateChild<Button>("MinimizeButton");
            if (MinimizeButton != null)
                MinimizeButton.Click += MinimizeButton_Click;

            // Runs after the template parts are found.
            base.OnApplyTemplate();
        }

        /// <summary>
        /// The sender must be an Image, or the cast throws. estado is true when the window is
        /// active and false when it is not.
        /// </summary>
        private void PickRightScaledImage(object sender, bool estado, EventArgs e)
        {
            Image image = (Image)(sender);
            UpdateImageSourceForDpi(image, estado);
        }

        private void Image_DpiChanged(object sender, RoutedEventArgs e)
        {
        }

        private void UpdateImageSourceForDpi(Image image, bool estado)
        {
            // ImageDpiHelper chooses the image URL from the image and the active flag, then
            // applies it.
            string imgUrl = ImageDpiHelper.GetDesiredImageUrlForDpi(image, estado);
            ImageDpiHelper.UpdateImageSource(image, imgUrl);
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        #endregion

        #region Métodos para o funcionamento co do PageSwitcher na MainWindow
        public PageSwitcher()
        {
            // Dictionary.xaml is merged into the application resources before InitializeComponent,
            // so the window's XAML can resolve what it defines.
            ResourceDictionary rd_data_template = new ResourceDictionary();
            rd_data_template.Source = new Uri("Dictionary.xaml", UriKind.Relative);
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(rd_data_template);

            InitializeComponent();
           
            // Registering the instance here lets every page reach BackButton and timerConexao
            // through Switcher.pageSwitcher. It is done before the first page is created.
            Switcher.pageSwitcher = this;

            LogGui.AppendLog("Inicializando OVPN Fenlebex");

            Switcher.Switch(new CertWin());
        }

        public void Navigate(UserControl nextPage)
        {
            this.Content = nextPage;

        }

        /// <summary>
        /// Content is assigned before the ISwitchable check. When the check fails, the page is
        /// already shown when ArgumentException is thrown.
        /// </summary>
        public void Navigate(UserControl nextPage, object state)
        {
            this.Content = nextPage;

            ISwitchable s = nextPage as ISwitchable;
            if (s != null)
                s.UtilizeState(state);
            else
                throw new ArgumentException("NextPage is not ISwitchable! " + nextPage.Name.ToString());
        }

        /// <summary>
        /// Reloads the three title-bar images with the active variant. IsActive is checked as well,
        /// so nothing changes unless the window really is active.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            VoltarImg = GetRequiredTemplateChild<Image>("VoltarImg");
            if (VoltarImg != null && this.IsActive)
                PickRightScaledImage(VoltarImg, true, e);
            MinimizeImg = GetRequiredTemplateChild<Image>("MinimizeImg");
            if (MinimizeImg != null && this.IsActive)
                PickRightScaledImage(MinimizeImg, true, e);
            CloseImg = GetRequiredTemplateChild<Image>("CloseImg");
            if (CloseImg != null && this.IsActive)
                PickRightScaledImage(CloseImg, true, e);
        }
        private void TriggerClose(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The three items go in at zero-based positions 5, 6 and 7 because MF_BYPOSITION is set.
        /// The separator comes first so it sits above the two new commands.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Get System Menu windows handle
            IntPtr hMenu = GetSystemMenu(this.Handle, false);

            // Add a separate
            InsertMenu(hMenu, 5, MF_SEPARATOR | MF_BYPOSITION, 0, string.Empty);

            // Add the export menu item
            InsertMenu(hMenu, 6, MF_BYPOSITION, _ExportSysMenuID, "Exportar logs");

            // Add the about menu item
            InsertMenu(hMenu, 7, MF_BYPOSITION, _AboutSysMenuID, "Sobre");

            // Attach our WndProc handler to this Window
            HwndSource source = HwndSource.FromHwnd(this.Handle);
            // The hook must be added after the native handle exists, which is the case by the time
            // Loaded runs.
            source.AddHook(WndProc);
        }


        /// <summary>
        /// Listener para a barra de menu do exe da aplicação
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Check if a System Command has been executed
            if (msg == WM_SYSCOMMAND)
            {
                // Execute the appropriate code for the System Menu item that was clicked
                switch (wParam.ToInt32())
                {
                    // Log export is refused while a connection is live or pending. The message is
                    // marked handled in every branch.
                    case _ExportSysMenuID:
                        //bloquear aqui qdo estiver conectado ou conectando
                        if (PageSwitcher.IsConnected == true)
                        {
                            CustomMsg.Info("Há uma conexão ativa. Por favor desconectar antes de exportar as logs.");
                        }
                        else if (PageSwitcher.IsConnecting == true)
                        {
                            CustomMsg.Info("Há uma conexão em andamento. Por favor desconectar antes de exportar as logs.");
                        }
                        else
                        {
                            formUtils.ExportLog();
                        }
                        handled = true;
                        break;

                    case _AboutSysMenuID:
                        // The About box is shown modally, owned by the registered main window.
                        AboutBox fSobre = new AboutBox(Switcher.pageSwitcher);
                        fSobre.ShowDialog();
                        handled = true;
                       
                        break;
                }
            }

            // Returns zero for every message. Messages not marked handled go on to default
            // processing.
            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Only a live or pending connection triggers the prompt; otherwise the window closes
        /// directly.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //Fecha o programa por completo
            IsClosing = true;

            if ((IsConnected == true) || (IsConnecting == true))
            {
                string msg = "";

                if (IsConnected == true)
                    msg = "Há uma conexão ativa. Deseja encerrá-la?";
                else if (IsConnecting == true)
                    msg = "Há uma conexão em andamento. Deseja encerrá-la?";

                if (MessageBox.Show(msg, "Encerrar conexão", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    try
                    {
                        if (OVPNConnection != null)
                        {
                            // Calls fnMatarProcesso rather than Desconectar. Any exception is
                            // logged and the close still goes ahead.
                            OVPNConnection.fnMatarProcesso();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogGui.AppendLog(ex.Message + ex.StackTrace);
                    }
                }
                else
                {
                    IsClosing = false;
                    // Cancelling the event keeps the window open, and IsClosing is reset to match.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Mirrors Window_Activated with the inactive images, but without the IsActive check.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            VoltarImg = GetRequiredTemplateChild<Image>("VoltarImg");
            if (VoltarImg != null)
                PickRightScaledImage(VoltarImg, false, e);
            MinimizeImg = GetRequiredTemplateChild<Image>("MinimizeImg");
            if (MinimizeImg != null)
                PickRightScaledImage(MinimizeImg, false, e);
            CloseImg = GetRequiredTemplateChild<Image>("CloseImg");
            if (CloseImg != null)
                PickRightScaledImage(CloseImg, false, e);
        }
    }
}
