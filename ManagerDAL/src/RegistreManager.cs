/*
 * Writes and reads string values under the 32-bit software key, opening the 64-bit view so that
 * the WOW6432Node path is named directly. The getter falls back to "1.1" when the key or the value
 * is missing or the read fails.
 */
using System;
using Cyvelix.Core.Diagnostic;
using Microsoft.Win32;

namespace ManagerDAL
{
    class RegistreManager
    {
        public static string SetValueInRegedit(string nameKey, string Value)
        {
            var valeur = "";
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey rk = baseKey.OpenSubKey("Software\\WOW6432Node\\Cyvelix\\Cyvelix", true);
                // A missing key is not created; the write is skipped.
                if (rk == null) return "";

                rk.SetValue(nameKey, Value);
                rk.Close();

                // Still the empty string set above, so every path returns "".
                return valeur;
            }
            catch (Exception)
            {
                CyvelixLog.Error("Impossible de récupérer la valeur Version dans le regedit");
                return "";
            }
        }

        public static string GetValueInRegedit(string nameKey)
        {
            var valeur = "1.1";
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry64);
                RegistryKey rk = baseKey.OpenSubKey("Software\\WOW6432Node\\Cyvelix\\Cyvelix");
                if (rk == null) return valeur;

                  // A non-string value throws on this cast and is caught, so "1.1" is still
                  // returned.
                  valeur  = (string)rk.GetValue(nameKey);
                rk.Close();

                return valeur ?? "1.1";
            }
            catch (Exception)
            {
                CyvelixLog.Error("Impossible de récupérer la valeur Version dans le regedit");
                return valeur;
            }
        }
    }
}
