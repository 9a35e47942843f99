using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalbenix
{
    /// <summary>
    /// Interaction logic for CertWin.xaml. The first page: lists the certificates, and once one
    /// is chosen brings the profiles up to date and lists them on PerfWin.
    /// </summary>
    public partial class CertWin : UserControl, ISwitchable
    {
        public CertWin()
        {
            InitializeComponent();

            // PerfWin's back button and Escape come back to this page through certwin.
            PageSwitcher.certwin = this;
            PageSwitcher.listaCerts = new List<ovpnCertificate>();

            try
            {
                PageSwitcher.cList = new ctlListCert();
                PageSwitcher.cList.CertReceived += cList_CertReceived;
                PageSwitcher.cList.CertExited += cList_CertExited;
                PageSwitcher.cList.Run();
            }
            catch (Exception erro)
            {
                fnMostraErro(erro);
            }
        }

        public void UtilizeState(object state)
        {
        }

        private void cList_CertReceived(object sender, CertReceivedEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                // listaCerts and listCert keep the same order, so SelectedIndex indexes both.
                PageSwitcher.listaCerts.Add(e.cert);
                listCert.Items.Add(e.cert.CN + " - Expira em " + e.cert.Expira);
            });
        }

        private void cList_CertExited(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                if (PageSwitcher.listaCerts.Count > 0)
                    txtAcao.Text = "Escolha um certificado.";
                else
                    txtAcao.Text = "Nenhum certificado encontrado.";
            });
        }

        private void ListCert_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only clicks that land inside a ListBoxItem choose a certificate.
            var item = ItemsControl.ContainerFromElement(this.listCert, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null && listCert.SelectedIndex >= 0)
                fnEscolheCert();
        }

        private void ListCert_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && listCert.SelectedIndex != -1)
                fnEscolheCert();
        }

        private void fnEscolheCert()
        {
            PageSwitcher.certThumb = PageSwitcher.listaCerts[listCert.SelectedIndex].id;

            // One profile page for the whole run; ConWin's back button switches to it.
            if (PageSwitcher.perfwin == null)
                PageSwitcher.perfwin = new PerfWin();
            Switcher.Switch(PageSwitcher.perfwin);
            Switcher.pageSwitcher.BackButton.Visibility = Visibility.Visible;

            try
            {
                PageSwitcher.ctlUpdate = new ctlUpdateSite();
                PageSwitcher.ctlUpdate.updateComplete += ctlUpdate_updateComplete;
                PageSwitcher.ctlUpdate.UpdateExited += ctlUpdate_UpdateExited;
                PageSwitcher.ctlUpdate.UpdateAll();
            }
            catch (Exception erro)
            {
                fnMostraErro(erro);
            }
        }

        private void ctlUpdate_updateComplete(object sender, MessageEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                PageSwitcher.perfwin.txtAcao.Text = e.message;
            });
        }

        /// <summary>
        /// The profiles are listed once the update is over. listaPerfs and listPerf are filled in
        /// the same order, since PerfWin indexes listaPerfs with listPerf.SelectedIndex.
        /// </summary>
        private void ctlUpdate_UpdateExited(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                PageSwitcher.listaPerfs = new List<ovpnProfile>();
                PageSwitcher.perfwin.listPerf.Items.Clear();
                try
                {
                    PageSwitcher.cListProfile = new ctlListProfile();
                    PageSwitcher.cListProfile.ProfileReceived += cListProfile_ProfileReceived;
                    PageSwitcher.cListProfile.SiteExited += cListProfile_SiteExited;
                    PageSwitcher.cListProfile.Run();
                }
                catch (Exception erro)
                {
                    fnMostraErro(erro);
                }
            });
        }

        private void cListProfile_ProfileReceived(object sender, ProfileReceivedEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                PageSwitcher.listaPerfs.Add(e.Profile);
                PageSwitcher.perfwin.listPerf.Items.Add(e.Profile.Nome + " - " + e.Profile.Descricao);
            });
        }

        private void cListProfile_SiteExited(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                if (PageSwitcher.listaPerfs.Count > 0)
                    PageSwitcher.perfwin.txtAcao.Text = "Escolha um perfil.";
                else
                    PageSwitcher.perfwin.txtAcao.Text = "Nenhum perfil encontrado.";
            });
        }

        /// <summary>
        /// The helper could not be started: the error is logged and shown.
        /// </summary>
        private void fnMostraErro(Exception erro)
        {
            LogGui.AppendLog(erro.Message + erro.StackTrace);

            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                MessageBox.Show(erro.Message, "OVPN Fenlebex", MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }
    }
}
