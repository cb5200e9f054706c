using GalaSoft.MvvmLight.Ioc;

using CommonServiceLocator;

namespace SchemaDentaireVectoriel.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// <para>
    /// Use the <strong>mvvmlocatorproperty</strong> snippet to add ViewModel properties to this
    /// class and quickly wire them up to XAML.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm/getstarted
    /// </para>
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // This must run before any GetInstance call, because ServiceLocator.Current resolves
            // through this provider.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // SimpleIoc hands back one shared instance per registered type, so every read of Main
            // returns the same view model.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<SchemaDentaireViewModel>();
        }
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }
        public SchemaDentaireViewModel SchemaDentaire
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SchemaDentaireViewModel>();
            }
        }
        public static void Cleanup()
        {
        }
    }
}
