/*
 * Per-user value for a Setting. It is stored as a string and converted lazily to the Setting's
 * Type on first read.
 */
using System;
using System.ComponentModel;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class Preference : BaseModel
    {
        private object _value;
        public int PreferenceId { get; set; }
        public int UserId { get; set; }
        public virtual User User { get; set; }
        public int SettingId { get; set; }
        public virtual Setting Setting { get; set; }
        public string SerializedValue { get; set; }
        public object Value 
        { 
            get
            {
                // Converts only while the cache is null, so a failed or null result is recomputed
                // on every read.
                if (_value == null)
                {
                    try
                    {
                        // Needs Setting to be loaded. A null Setting, a null Type or unconvertible
                        // text throws here and is caught, giving null.
                        _value = TypeDescriptor.GetConverter(this.Setting.Type).ConvertFrom(SerializedValue);
                    }
                    catch (Exception)
                    {
                        _value = null;
                    }
                }
                return _value;
            }
            set
            {
                // Clears SerializedValue, so afterwards only the cached object holds the value.
                this.SerializedValue = null;
                _value = value;
            }
        }
    }


}
