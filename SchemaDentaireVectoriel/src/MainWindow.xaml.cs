/*
 * Main window code-behind: the constructor only loads its XAML-defined content.
 */
using System.Windows;

namespace SchemaDentaireVectoriel
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
