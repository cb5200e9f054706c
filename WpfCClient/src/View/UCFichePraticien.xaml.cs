/*
 * Creates a FichePraticienViewModel once the XAML has loaded and makes it the DataContext, so
 * every binding in the view reads from it.
 */
using System.Windows;
using System.Windows.Controls;
using WpfCClient.ViewModel;

namespace WpfCClient.View
{
    /// <summary>
    /// Logique d'interaction pour UCFichePraticien.xaml
    /// </summary>
    public partial class UCFichePraticien : UserControl
    {
        public UCFichePraticien()
        {
            InitializeComponent();
            viewModel = new FichePraticienViewModel();
            this.DataContext = viewModel;
        }

        FichePraticienViewModel viewModel;
    }
}
