using System.Configuration;

namespace WpfCClient.Properties
{
    /// <summary>
    /// User settings: the colour chosen for the mini-site (index in the picker, -1 for none) and whether the
    /// site was saved once (Boot).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int Color
        {
            get { return (int)this["Color"]; }
            set { this["Color"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Boot
        {
            get { return (bool)this["Boot"]; }
            set { this["Boot"] = value; }
        }
    }
}
