/*
 * Reads section names, key names and single string values from one INI file path through the
 * kernel32 profile functions. Each read passes a space-filled string as the output buffer, then
 * splits the text the API writes into it on null characters.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Business.Data.Helpers
{
    public class IniFile
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW",
        CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(
        string lpAppName,
        string lpKeyName,
        string lpDefault,
        string lpReturnString,
        int nSize,
        string lpFilename);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", 
            CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int WritePrivateProfileString(
          string lpAppName,
          string lpKeyName,
          string lpString,
          string lpFilename);

        public IniFile(string strPath) { _strIniPath = strPath; }

        //
        // Get-Set functions
        //
        public List<string> GetCategories()
        {
            // With a null section, the API writes each section name followed by a null and ends
            // the list with an extra null. So "a\0b\0\0" plus leftover spaces splits into "a",
            // "b", "" and the space tail, and RemoveRange drops those last two entries.
            const int SIZE = 1024 * 64;

            var categories = new string(' ', SIZE);

            GetPrivateProfileString(null, null, null, categories, SIZE, _strIniPath);

            var categoriesList = new List<string>(categories.Split('\0'));
            categoriesList.RemoveRange(categoriesList.Count - 2, 2);

            return categoriesList;
        }

        /// <summary>
        /// Uses the same layout as GetCategories, but lists the key names of one section in a
        /// 32K-character buffer.
        /// </summary>
        public List<string> GetKeys(string category)
        {
            const int SIZE = 1024 * 32;

            var keys = new string(' ', SIZE);

            GetPrivateProfileString(category, null, null, keys, SIZE, _strIniPath);

            var keysList = new List<string>(keys.Split('\0'));
            keysList.RemoveRange(keysList.Count - 2, 2);

            return keysList;
        }

        public string GetStringValue(string category, string key, string defaultValue)
        {
            const int SIZE = 1024;
            var value = new string (' ', SIZE);

            GetPrivateProfileString(category, key, defaultValue, value, SIZE, _strIniPath);

            // The value ends at the first null character, and the rest of the buffer is spaces.
            // When the key is missing, the API copies defaultValue instead.
            string[] tests =  value.Split('\0'); 
            return tests[0];
        }


        private string _strIniPath = null;
    }
}
