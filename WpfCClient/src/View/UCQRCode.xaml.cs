/*
 * Shows a QR code for the URL passed to the constructor and mirrors that URL in UrlWeb. It also
 * asks the server for a short URL built from the cabinet name and puts the result in UrlWebShort.
 * Buttons print the QR control, copy it to the clipboard or save it to the desktop as a JPEG, copy
 * the URL or an iframe snippet for the widget URL, and open the URL with the shell. The remaining
 * handlers switch to other views through Switcher. The constructor order matters: qrControl needs
 * InitializeComponent, and GenereUrl copies qrControl.Text, so that text has to be set first.
 */
using System;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfCClient.ViewModel;
using JsonModel;
using ManagerDAL;

namespace WpfCClient.View
{
    /// <summary>
    /// Interaction logic for UCCommunication.xaml
    /// </summary>
    /// 
    public partial class UCQRCode : UserControl
    {
        private ComViewModel ViewModel;
        OptionsRdv options;
        public UCQRCode(string text)
        {
            // The view model becomes DataContext before InitializeComponent, so bindings find it
            // as soon as the XAML is built.
            ViewModel = new ComViewModel();
            this.DataContext = ViewModel;
            InitializeComponent();
            // GenereUrl copies qrControl.Text into UrlWeb, so the code and the displayed link show
            // the same address.
            qrControl.Text = text;
            GenereUrl();
            this.options = ManagerDAL.Manager.OptionsManager.GetOptions(0);
            CreationNouvelleUrl();
        }

        private void CreationNouvelleUrl()
        {
            {
                // A null cabinet name becomes "", which skips the short-URL request and leaves
                // UrlWebShort as the XAML defines it.
                string name = ManagerDAL.Manager.CabinetManager.GetInfoCabinetinJson().name ?? "";
                if (name != "")
                {
                   
                     // The organization id is taken through ?., so it is null when
                     // getStructureJSON returns null; the cabinet id and name go in unchanged.
                     string frenchName =  ManagerDAL.RequestHelper.AddMiniUrl(ManagerDAL.Manager.StructureManager.getStructureJSON()?.organizationId, ManagerDAL.Manager.RootManager.GetIDCabinet(), name);
                    this.UrlWebShort.Text = frenchName;
                    // When the displayed short URL is null, the code warns if no city data is
                    // present and then makes one more identical request.
                    if (this.UrlWebShort.Text == null)
                    {
                        if (ManagerDAL.Helpers.ConstHelper.GetVilleData() == null)
                        {
                            MessageBox.Show("Veuillez saisir votre ville dans la fiche du cabinet de cyvelix").ToString();
                        }
                        this.UrlWebShort.Text = ManagerDAL.RequestHelper.AddMiniUrl(ManagerDAL.Manager.StructureManager.getStructureJSON()?.organizationId, ManagerDAL.Manager.RootManager.GetIDCabinet(), name);

                    }
                }
            }
        }
        private void button_Fermer(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(new UCConfigWebSite());
        }

        private void button_Imprimer(object sender, RoutedEventArgs e)
        {
            {
                try
                {
                    PrintDialog printDialog = new PrintDialog();
                    // The dialog starts on "all pages" but also lets the user enter a page range.
                    printDialog.PageRangeSelection = PageRangeSelection.AllPages;
                    printDialog.UserPageRangeEnabled = true;
                    bool? dialogResult = printDialog.ShowDialog();

                    if (dialogResult == true)
                    {
                        // The capabilities of the chosen printer and ticket provide the printable
                        // area of the page.
                        PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
                        double scale = Math.Min(capabilities.PageImageableArea.ExtentWidth / qrControl.ActualWidth,
                                                capabilities.PageImageableArea.ExtentHeight / qrControl.ActualHeight);
                        System.Windows.Media.Transform currentTransform = qrControl.LayoutTransform;
                        Size originalSize = new Size(qrControl.ActualWidth, qrControl.ActualHeight);
                        Point originalOffset = qrControl.TransformToAncestor((Visual)qrControl.Parent).Transform(new Point(0, 0));
                        Size sizeOfPrintableArea = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                        // Prints qrControl as it is currently laid out on screen.
                        printDialog.PrintVisual(qrControl, "Printing active panel...");
                        // The transform, the measure and the arrange are applied again with the
                        // values saved before printing, relative to qrControl's parent. This puts
                        // the control back at its earlier size and position.
                        qrControl.LayoutTransform = currentTransform;
                        qrControl.Measure(originalSize);
                        qrControl.Arrange(new Rect(originalOffset, originalSize));                   
                    }
                }
                catch (NotSupportedException)
                {
                }
            }
        }

        private void button_Copier(object sender, RoutedEventArgs e)
        {

            // The matrix is rendered with 2-pixel modules and a two-module quiet zone, black on
            // white at 96 DPI. button_Sauvegarde uses the same settings.
            System.Windows.Clipboard.SetImage(new Gma.QrCodeNet.Encoding.Windows.Render.DrawingBrushRenderer(new Gma.QrCodeNet.Encoding.Windows.Render.FixedModuleSize(2, Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules.Two), System.Windows.Media.Brushes.Black, System.Windows.Media.Brushes.White).WriteToBitmapSource(qrControl.GetQrMatrix(), new System.Windows.Point(96, 96)));
        }

        private void GenereUrl()
        {

            // UrlWeb holds the text encoded in the QR code, which the copy-URL and open-site
            // handlers read back.
            this.UrlWeb.Text = qrControl.Text;
        }

        private void button_Sauvegarde(object sender, RoutedEventArgs e)
        {
            try
            {
                BitmapSource bitmap = new Gma.QrCodeNet.Encoding.Windows.Render.DrawingBrushRenderer(new Gma.QrCodeNet.Encoding.Windows.Render.FixedModuleSize(2, Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules.Two), System.Windows.Media.Brushes.Black, System.Windows.Media.Brushes.White).WriteToBitmapSource(qrControl.GetQrMatrix(), new System.Windows.Point(96, 96));
                // Writes QrCode.jpg to the user's desktop; FileMode.Create overwrites an existing
                // file with that name.
                using (System.IO.FileStream stream = new System.IO.FileStream(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + "QrCode" + ".jpg", System.IO.FileMode.Create))
                {
                    BitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder.Save(stream);
                }
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la sauvegarde du QrCode", ex);
            }
        }

        private void Label_WebSite(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(new UCConfigWebSite());
        }

        private void Label_Horaire(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(new UConfigPraticien());
        }

        private void Label_Communiquer(object sender, RoutedEventArgs e)
        {
           
            try
            {
                // Builds a new instance of this view with a freshly read miniSiteUrl, which also
                // repeats the short-URL request.
                Switcher.Switch(new UCQRCode(ManagerDAL.Manager.StructureManager.getStructureJSON().miniSiteUrl));
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la récupération de l'url", ex);
            }
        }

        private void button_CopierUrl(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.SetText(UrlWeb.Text);
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la copie dans le clipboard", ex);
            }
        }


        private void button_CopierIfra(object sender, RoutedEventArgs e)
        {
            try
            {
                // The iframe points at the structure's widgetUrl, not at the address shown in
                // UrlWeb.
                System.Windows.Clipboard.SetText(String.Format("<iframe width='auto' height='auto' src='{0}' frameborder='0' allowfullscreen></iframe>", ManagerDAL.Manager.StructureManager.getStructureJSON().widgetUrl));
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la copie dans le clipboard", ex);
            }
        }


        private void UrlWeb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Process.Start hands the URL to the shell's default handler; a start failure,
                // such as an empty text, is logged.
                System.Diagnostics.Process.Start(UrlWeb.Text);
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors du lancement du site", ex);
            }
        }

        private void Historique(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception raised while building the appointment view is logged, and the QR
                // view stays displayed.
                Switcher.Switch(new UcRDV());
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la récupération de l'url", ex);
            }
        }


        private void BlackList(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds a new blacklist view with its own PatientViewModel; if that throws, the
                // error is logged.
                Switcher.Switch(new UCBlackList());
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la récupération de l'url", ex);
            }
        }

    }
}
