/*
 * Supplies autocomplete suggestions by passing the typed text to
 * PatientManagerNot.GetClientByName. GetAllClient runs GetAllPatient on a thread-pool task, while
 * GetSuggestions calls the manager synchronously on the caller's thread.
 */
using System.Collections;
using System.Threading.Tasks;
using ManagerDAL.Manager;
using JsonModel;
using System.Collections.Generic;
using WpfControls.Editors;

namespace WpfCClient.Helper
{
    public class FilesystemSuggestionProvider : ISuggestionProvider
    {
        PatientManagerNot data;
        List<PatientLight> lst;
        public FilesystemSuggestionProvider()
        {
            
             data = new PatientManagerNot();

        }

        public async Task GetAllClient()
        {
            await Task.Run(() =>
            {
                data.GetAllPatient();
            });
        }

       

        public IEnumerable GetSuggestions(string filter)
        {
            string msg = "";
            if (string.IsNullOrEmpty(filter))
            {
                return null;
            }

            // Filters of one or two characters return null, so no lookup is made.
            if (filter.Length < 3)
            {
                return null;
            }
            lst = new List<PatientLight>();
           

            // The out message from GetClientByName is discarded, and a new list is built on each
            // call.
            lst.AddRange(data.GetClientByName(filter, out msg));

          return lst;
        }

       
    }
}
