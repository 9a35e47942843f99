/*
 * The profile page: choosing a profile starts a connection and moves to the connection page.
 * Clicking an item or pressing Enter in the list stores the chosen profile's path and sets
 * IsConnecting. It then creates a ConWin, switches to it and calls fnConecta, which builds a new
 * connection, subscribes that ConWin's handlers and connects. The back button and Escape return to
 * the certificate page and hide the back button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;

namespace zalbenix
{
    /// <summary>
    /// Interaction logic for PerfWin.xaml
    /// </summary>
    public partial class PerfWin : UserControl, ISwitchable
    {

        #region Variáveis
        /// <summary>
        /// Holds the connection page created by the latest selection. fnConecta reads it, so it
        /// must be set before fnConecta is called.
        /// </summary>
        public ConWin conwin;

        #endregion
      
        public PerfWin()
        {

            // Clears any pending state left over from before this page was created.
            PageSwitcher.IsConnecting = false;
            InitializeComponent();
        }


        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(PageSwitcher.certwin);
            // Detaching keeps the certificate page's back button from triggering this handler
            // again.
            Switcher.pageSwitcher.BackButton.Click -= BackButton_Click;
            Switcher.pageSwitcher.BackButton.Visibility = Visibility.Hidden;
        }

        private void fnConecta()
        {
            try
            {
                // A new connection object is created for every attempt. Its handlers are attached
                // before Connect, so events raised during the connection already reach the new
                // ConWin.
                PageSwitcher.OVPNConnection = new ctlConnect();
                PageSwitcher.OVPNConnection.CtlStateChanged += conwin.update_conn;
                PageSwitcher.OVPNConnection.ErrorDataReceived += conwin.OVPNConnection_ErrorDataReceived;
                PageSwitcher.OVPNConnection.Exited += conwin.OVPNConnection_Exited;
                PageSwitcher.OVPNConnection.Connect(PageSwitcher.certThumb, PageSwitcher.perfPath);
            }
            catch (Exception erro)
            {
                // If creating the connection or connecting throws, the flags are cleared and the
                // error is logged. The message box and Shutdown end the whole application.
                PageSwitcher.IsConnected = false;
                PageSwitcher.IsConnecting = false;

                LogGui.AppendLog(erro.Message + erro.StackTrace);

                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    MessageBox.Show(erro.Message, "OVPN Fenlebex", MessageBoxButton.OK, MessageBoxImage.Error);
                    System.Windows.Application.Current.Shutdown();
                });

            }

        }

        public void UtilizeState(object state)
        {
        }


        private void loginTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void registerTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void ListPerf_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement finds the ListBoxItem that holds the clicked element. Clicks
            // outside any item give null and are ignored.
            var item = ItemsControl.ContainerFromElement(this.listPerf, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                //Se selecionou um item...
                if (listPerf.SelectedIndex >= 0)
                {
                    //seleciona o arquivo do profile a ser usado.
                    //em seguida muda o estado para Connecting e realiza o connect.
                    Switcher.pageSwitcher.BackButton.Click -= BackButton_Click;
                    // The list's selected index is used directly as an index into listaPerfs, so
                    // both must keep the same order.
                    PageSwitcher.perfPath = PageSwitcher.listaPerfs[listPerf.SelectedIndex].Caminho;
                    Switcher.pageSwitcher.BackButton.Visibility = Visibility.Visible;

                    // IsConnecting is set before ConWin is built. ConWin's constructor clears only
                    // IsConnected, so the pending state survives into the new page.
                    PageSwitcher.IsConnecting = true;

                    conwin = new ConWin();

                    Switcher.Switch(conwin);
                    fnConecta();
                }
            }
        }

        private void UserControl_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        { 
            if (e.Key == System.Windows.Input.Key.Return)
            {
                var item = ItemsControl.ContainerFromElement(this.listPerf, e.OriginalSource as DependencyObject) as ListBoxItem;
               
                if (item != null)
                {
                    // Moves keyboard focus to the list and then to the selected item's container,
                    // so arrow keys act on the list.
                    Keyboard.Focus(this.listPerf); //set focus
                    ((ListBoxItem)this.listPerf.ItemContainerGenerator.ContainerFromItem(this.listPerf.SelectedItem)).Focus();
                }
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            //inserido pra ele iniciar o listPerf focado nele mesmo
            if (Switcher.pageSwitcher.BackButton != null)
            {
                // The handler is attached every time the page loads, and removed when the page is
                // left.
                Switcher.pageSwitcher.BackButton.Click += BackButton_Click;
            }

            Keyboard.Focus(this.listPerf);
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Switcher.pageSwitcher.BackButton.Click -= BackButton_Click;
                Switcher.pageSwitcher.BackButton.Visibility = Visibility.Hidden;
                // Escape acts like the back button, without the prompt, because no connection
                // exists yet on this page.
                Switcher.Switch(PageSwitcher.certwin);
            }
            
        }

        private void ListPerf_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter with no selection (index -1) does nothing. Otherwise it follows the same
                // steps as a click.
                if (listPerf.SelectedIndex != -1)
                {

                    PageSwitcher.perfPath = PageSwitcher.listaPerfs[listPerf.SelectedIndex].Caminho;
                    Switcher.pageSwitcher.BackButton.Click -= BackButton_Click;
                    Switcher.pageSwitcher.BackButton.Visibility = Visibility.Visible;

                    PageSwitcher.IsConnecting = true;

                    conwin = new ConWin();

                    Switcher.Switch(conwin);

                    fnConecta();
                }
            }
        }

    }
}
