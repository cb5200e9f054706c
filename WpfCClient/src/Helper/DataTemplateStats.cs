/*
 * Picks the list template from each bound item's runtime type: Appointments and PatientLight items
 * get their own templates, Patient items get OTemplateListPatientNot, and every other item reuses
 * the appointment template.
 */
using System.Windows;
using System.Windows.Controls;
using JsonModel;


namespace WpfCClient.Helper
{
    public class DataTemplateStats : DataTemplateSelector
    {
        private DataTemplate _OTemplateListRDV;
        public DataTemplate OTemplateListRDV
        {
            get { return _OTemplateListRDV; }
            set { _OTemplateListRDV = value; }
        }

        private DataTemplate _OTemplateListPatient;
        public DataTemplate OTemplateListPatient
        {
            get { return _OTemplateListPatient; }
            set { _OTemplateListPatient = value; }
        }

        private DataTemplate _OTemplateListPatientNot;
        public DataTemplate OTemplateListPatientNot
        {
            get { return _OTemplateListPatientNot; }
            set { _OTemplateListPatientNot = value; }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The type tests run in this order, so an item that matches more than one type gets
            // the first template listed.
            if (item is Appointments)
            {
                return OTemplateListRDV;
            }
            else if (item is PatientLight)
            {
                return OTemplateListPatient;
            }
            else if (item is Patient)
            {
                return OTemplateListPatientNot;
            }
            else
            {
                // A null item fails every type test and lands here too.
                return OTemplateListRDV;
            }
        }
    }
}
