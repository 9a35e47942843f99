/*
 * Gives static access to one PageSwitcher so any page can navigate. pageSwitcher must be assigned
 * before Switch is called, or Navigate is called on null.
 */
using System.Windows.Controls;

namespace zalbenix
{
    public static class Switcher
    {
        public static PageSwitcher pageSwitcher;
        public static void Switch(UserControl newPage)
        {
            pageSwitcher.Navigate(newPage);
        }
        public static void Switch(UserControl newPage, object state)
        {
            pageSwitcher.Navigate(newPage,state);
        }
    }
}
