/*
 * Defines the JaSettings keys and a Setting record that stores its type name and default value as
 * strings. Each read rebuilds a Type and a typed default through TypeDescriptor converters.
 */
using System;
using System.ComponentModel;

namespace TorleZa.JaModel
{
    public enum JaSettings
    {
        ShowFauteuils,
        HidePatientsName,
        HideDescriptions,
        LastView,
        SlotDuration,
        MissedAppointmentsWarningActive,   
        MissedAppointmentsWarningThreshold,       
        FollowClock,
        /// <summary>
        /// This second block aliases the first eight keys, so old and new names share the values 0
        /// to 7.
        /// </summary>
        fauteuilsAffiches = ShowFauteuils,
        afficherNomPatient = HidePatientsName,
        afficherObservation = HideDescriptions,
        vueDeClarage = LastView,
        slotDeTemps = SlotDuration,
        afficherRdvManque = MissedAppointmentsWarningActive,
        seuilRdvManqueAlert = MissedAppointmentsWarningThreshold,
        suiviSouris = FollowClock
    }

    public class Setting
    {
        public Setting()
        {
            Displayable = true;
        }
        public int SettingId { get; set; }
        public JaSettings Definition { get; set; }
        public string Description { get; set; }
        public bool Displayable { get; set; }
        public string DefaultValue { get; set; }
        public string SerializedType { get; set; }
        public int SettingsChapterId { get; set; }

        public virtual SettingsChapter Chapter { get; set; }

        public Type Type
        {
            get
            {
                // The setter stores FullName with no assembly name, so Type.GetType finds only
                // types in the calling assembly or the core library and returns null otherwise.
                // For example, typeof(int) round-trips as "System.Int32".
                return Type.GetType(this.SerializedType);
            }
            set
            {
                this.SerializedType = value.FullName.ToString();
            }
        }

        public object Value
        {
            get 
            {
                // Converts DefaultValue anew on every read, with no cache and no catch. A null
                // Type or bad text throws to the caller.
                return TypeDescriptor.GetConverter(Type).ConvertFrom(this.DefaultValue);
            }
        }
    }
}
