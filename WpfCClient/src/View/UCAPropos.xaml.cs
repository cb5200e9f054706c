using System.Windows;
using ManagerDAL;

namespace WpfCClient.View
{
    /// <summary>
    /// About box: the product and the running version.
    /// </summary>
    public partial class UCAPropos : Window
    {
        public UCAPropos()
        {
            InitializeComponent();
            TxtVersion.Text = "Version " + UpdateManager.VersionCurrent;
        }
    }
}
