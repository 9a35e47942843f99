/*
 * Shows a modal WPF message box with one OK button under the same caption. Info, Erro and Aviso
 * differ only in the icon: asterisk, hand and exclamation.
 */
using System.Windows;

namespace zalbenix
{
    public class CustomMsg
    {

        public static void Info(string Msg)
        {
            System.Windows.MessageBox.Show(Msg, "OVPN Fenlebex", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        public static void Erro(string Msg)
        {
            System.Windows.MessageBox.Show(Msg, "OVPN Fenlebex", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static void Aviso(string Msg)
        {
            System.Windows.MessageBox.Show(Msg, "OVPN Fenlebex", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
