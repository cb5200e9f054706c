using System.Windows.Controls;

namespace WpfCClient
{
    /// <summary>
    /// Page navigation: shows a page in the main window.
    /// </summary>
    public static class Switcher
    {
        public static PageSwitcher pageSwitcher;

        public static void Switch(UserControl newPage)
        {
            pageSwitcher.Navigate(newPage);
        }
    }
}
