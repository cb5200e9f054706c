/*
 * Shows an XPS help manual in a document viewer, loading the update notes when the flag is true
 * and the user notice otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using System.IO;
using System.Windows.Xps;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Serialization;

namespace WpfCClient.View
{
    /// <summary>
    /// Logique d'interaction pour UCHelp.xaml
    /// </summary>
    public partial class UCHelp : Window
    {
        public UCHelp(bool IsUpdated)
        {
            InitializeComponent();
            // The path is built from the process's current working directory, so it depends on
            // where the application was started.
            String Filename = System.Environment.CurrentDirectory + "\\Manuels Utilisateurs\\Cyvelix_Rdv_notice.xps";
            if (IsUpdated)
            {
                Filename = System.Environment.CurrentDirectory + "\\Manuels Utilisateurs\\Cyvelix_Rdv_update.xps";
            }
            if (File.Exists(Filename))
            {
                XpsDocument doc = new XpsDocument(Filename, FileAccess.Read);
                documentViewer1.Document = doc.GetFixedDocumentSequence();
            }
            else
            {
                // A missing file makes the constructor throw, so the caller gets an exception and
                // no window.
                throw new FileNotFoundException("Le document d'aide n'a pas était trouvé" + Filename);
            }
        }
    }
}
