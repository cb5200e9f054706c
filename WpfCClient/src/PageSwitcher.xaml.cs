using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WpfCClient.Properties;
using WpfCClient.View;

namespace WpfCClient
{
    /// <summary>
    /// Main window: the header and the current page. Leaving the website page, or closing the window on it,
    /// quick-saves the site (SimplySave).
    /// </summary>
    public partial class PageSwitcher : Window
    {
        public static event SaveSite SimplySave;

        public PageSwitcher()
        {
            InitializeComponent();
            Switcher.pageSwitcher = this;
            // Until the site has been saved once, the website page comes first.
            Switcher.Switch(Settings.Default.Boot ? (UserControl)new UConfigPraticien() : new UCConfigWebSite());
        }

        public void Navigate(UserControl nextPage)
        {
            if (PageContent.Content is UCConfigWebSite)
                SimplySave?.Invoke();
            PageContent.Content = nextPage;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (PageContent.Content is UCConfigWebSite)
                SimplySave?.Invoke();
        }
    }
}
