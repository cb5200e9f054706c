using System.Windows;

namespace SchemaDentaireVectoriel
{
    public partial class App : Application
    {
    }
}
