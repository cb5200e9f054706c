/*
 * User control whose code-behind does nothing beyond loading its XAML content.
 */
using System.Windows.Controls;

namespace SchemaDentaireVectoriel.View
{
    public partial class SchemaDentaireView : UserControl
    {
        public SchemaDentaireView()
        {
            InitializeComponent();
        }
    }
}
