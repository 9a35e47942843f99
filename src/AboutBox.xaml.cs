/*
 * Shows the program's version from AppInfo.Version in a window kept with its owner window, which
 * the OK button closes.
 */
using System.Windows;

namespace zalbenix
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            txtVersao.Text = AppInfo.Version;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
