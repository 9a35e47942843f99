/*
 * Shows the live state of one connection attempt and lets the user leave it. PerfWin creates this
 * page, switches to it and subscribes update_conn, OVPNConnection_ErrorDataReceived and
 * OVPNConnection_Exited to the new connection's events. Those handlers run their UI work through
 * the dispatcher, set the shared PageSwitcher.IsConnected and IsConnecting flags, and add a row to
 * listConn for each message. The constructor hooks the window's shared back button and
 * timerConexao. Every way out through the back button or Escape unhooks both before switching to
 * PageSwitcher.perfwin, so a discarded page stops reacting to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;

namespace zalbenix
{
    /// <summary>
    /// Interaction logic for ConWin.xaml
    /// </summary>
    public partial class ConWin : UserControl, ISwitchable
    {
        
        /// <summary>
        /// Runs on every new connection page. It clears IsConnected before any state event arrives.
        /// It then attaches to the window-wide back button, if the template supplied one, and to
        /// the shared timer; both are detached again when the page is left.
        /// </summary>
        public ConWin()
        {
            InitializeComponent();

            PageSwitcher.IsConnected = false;

            if (Switcher.pageSwitcher.BackButton != null)
            {
                Switcher.pageSwitcher.BackButton.Click += BackButtonCon_Click;
            }
            Switcher.pageSwitcher.timerConexao.Tick += new EventHandler(timer1_Tick);

        }
       private void BackButtonCon_Click(object sender, RoutedEventArgs e)
        {
             // Marks the click handled so it goes no further along the route.
             e.Handled = true;

            // With a live or pending connection the user must confirm before leaving. Otherwise
            // the else branch leaves at once with no prompt.
            if ((PageSwitcher.IsConnected == true) || (PageSwitcher.IsConnecting == true))
            {
                string msg = "";

                // If both flags are true, the active-connection text wins over the in-progress
                // one.
                if (PageSwitcher.IsConnected == true)
                {
                    msg = "Há uma conexão ativa. Deseja encerrá-la?";
                }
                else if (PageSwitcher.IsConnecting == true)
                {
                    msg = "Há uma conexão em andamento. Deseja encerrá-la?";
                }

                // On Cancel nothing changes and the page stays.
                if (MessageBox.Show(msg, "Encerrar conexão", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    // If Desconectar or any later step throws, the error is only logged. The page
                    // stays, and any handlers not yet removed stay attached.
                    try
                    {
                        if (PageSwitcher.OVPNConnection != null)
                        {
                            PageSwitcher.OVPNConnection.Desconectar();
                        }

                        // Both flags are cleared here, not left to the connection's state events,
                        // so the other pages see a disconnected state straight away.
                        PageSwitcher.IsConnecting = false;
                        PageSwitcher.IsConnected = false;
                        // The handlers detach themselves before leaving so this page no longer
                        // reacts to the shared back button or timer.
                        Switcher.pageSwitcher.BackButton.Click -= BackButtonCon_Click;
                        Switcher.pageSwitcher.timerConexao.Tick -= timer1_Tick;
                        Switcher.Switch(PageSwitcher.perfwin);
                        // The back button is made visible again for the profile page, which hides
                        // it only when it returns to the certificate page.
                        Switcher.pageSwitcher.BackButton.Visibility = System.Windows.Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        LogGui.AppendLog(ex.Message + ex.StackTrace);
                    }
                }
            }
            else
            {

                Switcher.pageSwitcher.BackButton.Click -= BackButtonCon_Click;
                Switcher.pageSwitcher.timerConexao.Tick -= timer1_Tick;
                Switcher.Switch(PageSwitcher.perfwin);
                Switcher.pageSwitcher.BackButton.Visibility = System.Windows.Visibility.Visible;
            }
        }

       /// <summary>
       /// Dispatcher.Invoke runs the update on the UI thread, which owns txtStatus. The
       /// Application.Current check skips the update once no application object exists.
       /// </summary>
       public void OVPNConnection_Exited(object sender, EventArgs e)
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {

                    PageSwitcher.IsConnecting = false;
                    PageSwitcher.IsConnected = false;
                    txtStatus.Text = "Desconectado";

                });
            }
        }

        /// <summary>
        /// Null or empty lines are dropped, so only real text becomes a row. Unlike update_conn, it
        /// neither selects nor scrolls to the new row.
        /// </summary>
        public void OVPNConnection_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
           if (!string.IsNullOrEmpty(e.Data))
           {
               System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
               {
                   #region Nova Lista
                   StackPanel stp = new StackPanel() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(1) };

                   TextBlock txtbl = new TextBlock()
                   {
                       HorizontalAlignment = HorizontalAlignment.Left,
                   };

                   Run run = new Run()
                   {
                       FontSize = 13,
                       Text = e.Data
                   };

                   txtbl.Inlines.Add(run);

                   stp.Children.Add(txtbl);

                   listConn.Items.Add(stp);

                listConn.UpdateLayout();

                   #endregion
               });
           }
        }


       /// <summary>
       /// Adiciona a mensagem na lista e faz o scroll dela.
       /// Atualiza as variáveis de estado da aplicação.
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        public void update_conn(object sender, StateEventArgs e)
        {
            // Every state update and list change runs synchronously on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                //update status
                if (e.TipoEstado == ctlConnect.ovpnState.Conectado)
                {
                    // On Conectado the status text is left alone; timer1_Tick writes the elapsed
                    // time while IsConnected is true.
                    PageSwitcher.IsConnected = true;
                    PageSwitcher.IsConnecting = false;
                }
                else if (e.TipoEstado == ctlConnect.ovpnState.Desconectado)
                {
                    PageSwitcher.IsConnected = false;
                    PageSwitcher.IsConnecting = false;
                    txtStatus.Text = "Desconectado";
                }
                else
                {
                    // Any state other than Conectado or Desconectado is treated as still
                    // connecting.
                    PageSwitcher.IsConnected = false;
                    PageSwitcher.IsConnecting = true;
                    txtStatus.Text = "Conectando";
                }

                #region Nova Lista
                StackPanel stp = new StackPanel() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(1) };

                TextBlock txtbl = new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                };

                Run run = new Run() 
                {
                    FontSize = 13,
                    Text = e.StateDescription
                };

                txtbl.Inlines.Add(run);

                stp.Children.Add(txtbl);

                listConn.Items.Add(stp);
                // Selecting the last index and scrolling to it keeps the newest message in view.
                // For example, with three rows already present, the fourth is added and
                // SelectedIndex becomes 3.
                listConn.SelectedIndex = listConn.Items.Count - 1;
                listConn.UpdateLayout();
                listConn.ScrollIntoView(listConn.SelectedItem);

                #endregion

            });
        }

        /// <summary>
        /// Does nothing; it exists only to satisfy ISwitchable.
        /// </summary>
        public void UtilizeState(object state)
        {
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Every key except Alt+F4 is marked handled, so only Alt+F4 can go on to close the
            // window.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == System.Windows.Input.Key.F4)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }

            // Escape follows the same confirm-and-leave path as the back button.
            if (e.Key == System.Windows.Input.Key.Escape)
            {

                    if ((PageSwitcher.IsConnected == true) || (PageSwitcher.IsConnecting == true))
                    {
                        string msg = "";

                        if (PageSwitcher.IsConnected == true)
                        {
                            msg = "Há uma conexão ativa. Deseja encerrá-la?";
                        }
                        else if (PageSwitcher.IsConnecting == true)
                        {
                            msg = "Há uma conexão em andamento. Deseja encerrá-la?";
                        }

                        if (MessageBox.Show(msg, "Encerrar conexão", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                        {
                            try
                            {
                                if (PageSwitcher.OVPNConnection != null)
                                {
                                    PageSwitcher.OVPNConnection.Desconectar();
                                }

                                PageSwitcher.IsConnecting = false;
                                PageSwitcher.IsConnected = false;
                                Switcher.pageSwitcher.BackButton.Click -= BackButtonCon_Click;
                                Switcher.pageSwitcher.timerConexao.Tick -= timer1_Tick;
                                Switcher.Switch(PageSwitcher.perfwin);
                                Switcher.pageSwitcher.BackButton.Visibility = System.Windows.Visibility.Visible;
                            }
                            catch (Exception ex)
                            {
                                LogGui.AppendLog(ex.Message + ex.StackTrace);
                            }
                        }
                    }
                    else
                    {

                        Switcher.pageSwitcher.BackButton.Click -= BackButtonCon_Click;
                        Switcher.pageSwitcher.timerConexao.Tick -= timer1_Tick;
                        Switcher.Switch(PageSwitcher.perfwin);
                        Switcher.pageSwitcher.BackButton.Visibility = System.Windows.Visibility.Visible;
                    }
                
            }


        }




        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing the control on load lets UserControl_KeyDown receive Escape without a click
            // first.
            this.Focus(); //set focus on the whole page
        }


        private void timer1_Tick(object sender, EventArgs e)
        {
            // Any exception while building the text, for example when OVPNConnection is null, is
            // swallowed, so a tick never stops on an error.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    if (PageSwitcher.IsConnected == true)
                    {
                        txtStatus.Text = "Conectado há " + PageSwitcher.OVPNConnection.ConTimer.Valor(); 
                    }
                }
                catch
                {
                }

            });

        }

    }
}
