/*
 * An empty MvvmLight view model with no state, properties or commands.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CYVORIAClient.Model;

namespace CYVORIAClient.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {            
        }
    }
}
