using System.Text;
using System.Runtime.InteropServices;

namespace Ini
{
    public class IniFile
    {
        public string path;

        /// <summary>
        /// The INI file is read and written through the Win32 profile API, and the path is taken as
        /// given.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        /// <PARAM name="INIPath">path of the INI file</PARAM>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section">Section name</PARAM>
        /// <PARAM name="Key">Key Name</PARAM>
        /// <PARAM name="Value">Value to write</PARAM>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // A null Value deletes the key, and a null Key deletes the whole section, per the
            // Win32 profile API.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <PARAM name="Section">Section name</PARAM>
        /// <PARAM name="Key">Key Name</PARAM>
        /// <returns>the value read</returns>
        public string IniReadValue(string Section, string Key)
        {
            // The buffer holds 255 chars, so longer values come back cut to 254 characters plus
            // the terminator; a missing key or section returns an empty string.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();

        }
    }
}
