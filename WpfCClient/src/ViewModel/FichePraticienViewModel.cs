/*
 * Has no state or commands, and its constructor does nothing.
 */
using ManagerDAL;
using ManagerDAL.Manager;
using WpfControls.Editors;

namespace WpfCClient.ViewModel
{
    class FichePraticienViewModel
    {

        #region constructeur
        public FichePraticienViewModel()
        {

        }
        #endregion
    }
}
