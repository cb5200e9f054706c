/*
 * Backs the patient screen. It holds a list of patients read from PatientManagerNot, and the view
 * adds, deletes and updates entries, each change written through PatientManagerNot. The
 * constructor starts a background fetch of all patients, loads the current list and reads the
 * new-patient option with id 0; the checkNewPatient setter saves that option on change. The
 * getPatient command instead replaces the list with every patient from PatientManager.
 */
using Cyvelix.Core.Diagnostic;
using JsonModel;
using ManagerDAL;
using ManagerDAL.Manager;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WpfCClient.Helper;
using WpfControls.Editors;
using System.Threading.Tasks;

namespace WpfCClient.ViewModel
{
    public class PatientViewModel : ViewModelBase
    {
        private Patient _selectedPath;
        private Patient _selectedItem;
        public bool _checkNewPatient;
        public ObservableCollection<Patient> _Listpatient;
        private DateTime someDateTime = DateTime.Parse("01/01/1900");

        public PatientViewModel()
        {
            // Started without being awaited, so the list below loads while the fetch runs.
            GetPatientAsync();
            Listpatient = new ObservableCollection<Patient>(PatientManagerNot.GetPatientNot());
            // Set through the property, so a stored true differs from the default false and
            // setOptions saves the same value back.
            checkNewPatient = OptionsManager.GetOptions(0).IsNewPatient;
        }

        private async void GetPatientAsync()
        {
            var patient = new PatientManagerNot();
            // The fetched patients are awaited on the thread pool but not kept here.
            await Task.Run(async () =>
            {
                return await patient.GetAllPatient();
            });

        }

        public bool checkNewPatient
        {
            get
            {
                return _checkNewPatient;
            }

            set
            {
                // Only a real change is saved and notified, so assigning the same value again
                // writes nothing.
                if (value != _checkNewPatient)
                {
                    _checkNewPatient = value;
                    setOptions(value);
                    PropertyChangedBase("checkNewPatient");
                }
            }
        }
        public ObservableCollection<Patient> Listpatient
        {
            get
            {
                return _Listpatient;
            }

            set
            {

                _Listpatient = value;
                PropertyChangedBase("Listpatient");
            }
        }


        public DateTime SomeDateTime { get; set; }

        public Patient SelectedPath
        {
            get
            {
                return _selectedPath;
            }
            set
            {
                if (value == _selectedPath) return;
                _selectedPath = value;
                PropertyChangedBase("SelectedPath");
                
                
            }
        }

        public Patient selectItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {

                _selectedItem = value;
                PropertyChangedBase("selectItem");
            }
        }

        void setOptions(bool value)
        {
            // Written with IdPraticien "0", matching the 0 that the constructor passes to
            // GetOptions.
            OptionsManager.SaveOptions(new OptionsRdv() { IdPraticien = "0", IsNewPatient = value });
        }

        #region GetPatient
        public ICommand getPatient
        {
            get
            {
                return new RelayCommand(GetPatientExecute, CanExecuteGetPatient);
            }
        }
        bool CanExecuteGetPatient()
        {
            return true;
        }
        void GetPatientExecute()
        {
            Listpatient = new ObservableCollection<Patient>(PatientManager.GetAllPatient());
        }
        #endregion

        #region AddNoPatient
        public ICommand AddPatientNo
        {
            get
            {
                return new RelayCommand<object>(AddPatientNoExecute, CanAddPatientNo);
            }
        }

        /// <summary>
        /// Allowed only with a selected patient and a parameter, and only when no patient in
        /// PatientManagerNot.ListpatientNot has the same FullName. A patient whose FullName is
        /// already stored is refused. With a null ListpatientNot the check is skipped and adding is
        /// allowed. A parameter that is not a Patient throws on the cast, is logged and returns
        /// false.
        /// </summary>
        bool CanAddPatientNo(object param)
        {
            if (SelectedPath == null || param == null)
            { return false; }
            try
            {
                if (PatientManagerNot.ListpatientNot?.Find(x => x.FullName == ((Patient)param)?.FullName) != null)
                {
                    return false;
                }

            }
            catch(Exception e)
            {
                CyvelixLog.Error("Plantage lors de la récupération", e);
                return false;
            }
            return true;
        }

        void AddPatientNoExecute(object param)
        {
            // The list gets a copy of the parameter, while the stored entry is a copy of
            // SelectedPath.
            Listpatient.Add(new Patient((Patient)param));
            PatientManagerNot.SetPatientNot(new Patient(_selectedPath));
        }
        #endregion

        #region DeletePatient
        public ICommand DeletePatientNo
        {
            get
            {
                return new RelayCommand<object>(DeletePatientExecute, CanDeletePatienttExecute);
            }
        }

        bool CanDeletePatienttExecute(object param)
        {
            if (param == null)
                return false;
            return true;
        }

        void DeletePatientExecute(object param)
        {
            var remaining = Listpatient.ToList();
            // Removes only this patient. The list is rebuilt so the view gets a single change
            // notification.
            remaining.Remove((Patient)param);
            Listpatient = new ObservableCollection<Patient>(remaining);
            // The deletion is persisted after the view list is rebuilt.
            PatientManagerNot.DeletePatientNot((Patient)param);
        }
        #endregion

        #region UpdatePatientNo
        public ICommand UpdatePatientNo
        {
            get
            {
                return new RelayCommand<object>(UpdatePatientNoExecute, CanUpdatePatientNoExecute);
            }
        }

        bool CanUpdatePatientNoExecute(object param)
        {
            if (param == null)
                return false;
            return true;
        }

        void UpdatePatientNoExecute(object param)
        {
            // The parameter is passed on as it is; the view list is not changed here.
            PatientManagerNot.UpdatePatientNot((Patient)param);
        }
        #endregion
    }
}
