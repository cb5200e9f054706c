using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace Cyvelix.Core.File
{
    /// <summary>
    /// Access to .ini file formatted (Windows format)
    /// </summary>
    public class FileINI
    {
        /// <summary>
        /// Path to .ini file
        /// </summary>
        protected String path;

        [DllImport("kernel32")]
        protected static extern Int64 WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        protected static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Instanciate an object of Ini file access
        /// </summary>
        /// <param name="PathIni">Path to .ini file</param>
        public FileINI(String PathIni)
        {
            path = PathIni;
        }

        /// <summary>
        /// Write a new (Section, Key, Value) entry in .ini file
        /// </summary>
        /// <param name="Section">Section</param>
        /// <param name="Key">Value key</param>
        /// <param name="Value">The new value</param>
        public void IniWriteValue(String Section, String Key, String Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Read an Ini value
        /// </summary>
        /// <param name="Section">Section</param>
        /// <param name="Key">Value key</param>
        /// <returns>Returns the result value</returns>
        public String IniReadValue(String Section, String Key)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }
    }


    /// <summary>
    /// Represents a Win32 INI file and provides methods to manipulate it.
    /// </summary>
    public class IniFile : FileINI
    {
        /// <summary>
        /// Path of the file
        /// </summary>
        public string Path { get { return path; } }
        /// <summary>
        /// Initialize files path
        /// </summary>
        /// <param name="strPath">File name</param>
        public IniFile(string strPath) : base(strPath) { }

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, IntPtr retVal, int size, string filePath);
        /// <summary>
        /// Obtains all categories of the file
        /// </summary>
        /// <returns>All categories of the file</returns>
        public List<string> GetCategories()
        {
            IntPtr categories = Marshal.AllocHGlobal(65536);
            int length = GetPrivateProfileString(null, null, null, categories, 65536, path);
            List<string> result = new List<string>(Marshal.PtrToStringAnsi(categories, length).Split('\0'));
            Marshal.FreeHGlobal(categories);
            result.RemoveRange(result.Count - 1, 1);
            return result;
        }
        /// <summary>
        /// Returns all keys of the specified category
        /// </summary>
        /// <param name="category">Category</param>
        /// <returns>All keys of the specified category</returns>
        public List<string> GetKeys(string category)
        {
            IntPtr keys = Marshal.AllocHGlobal(32768);
            int length = GetPrivateProfileString(category, null, null, keys, 32768, path);
            List<string> result = new List<string>(Marshal.PtrToStringAnsi(keys, length).Split('\0'));
            Marshal.FreeHGlobal(keys);
            result.RemoveRange(result.Count - 1, 1);
            return result;
        }
        /// <summary>
        /// Returns a string (text) value
        /// </summary>
        /// <param name="category">Category</param>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">The default value to be returned if key or category doesn't exist</param>
        /// <returns>A string containing the value associated with the specified category and key</returns>
        public string GetStringValue(string category, string key, string defaultValue)
        {
            StringBuilder buffer = new StringBuilder(1024);
            GetPrivateProfileString(category, key, defaultValue, buffer, 1024, path);
            return buffer.ToString().Split('\0')[0];
        }
    }
}
