using WpfCClient.Helper;

namespace WpfCClient.ViewModel
{
    /// <summary>
    /// DataContext of the communication page (UCQRCode); the page fills its fields itself.
    /// </summary>
    public class ComViewModel : ViewModelBase
    {
    }
}
