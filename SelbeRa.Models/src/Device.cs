/*
 * Holds one device record; only the availability flag notifies listeners when set, while the other
 * properties raise no event.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace SelbeRa.Models
{
    public class Device : INotifyPropertyChanged
    {
        private Boolean _available;
        public int RowID { get; set; }
        public string GUID { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Raises the event on every assignment, even when the new value equals the old one.
        /// </summary>
        public Boolean available { get { return _available; } set { _available = value; OnPropertyChanged("available"); } }
        public string img { get; set; }
        public string pairingPass { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string name)
        {
            // Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
            // the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Gives, for example, "Printer Libre" when available is true and "Printer Occupé"
        /// otherwise.
        /// </summary>
        public override string ToString() { return name + " " + (available ? "Libre" : "Occupé"); }
    }
}
