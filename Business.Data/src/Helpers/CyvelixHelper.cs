/*
 * Reads the version resource of JWVer.dll in the folder returned by
 * ApplicationHelper.CyvelixPrgPath. One overload returns the product version string, the other the
 * four numeric file version parts. A blank folder path gives null or false. A missing JWVer.dll
 * makes GetVersionInfo throw, and nothing here catches it.
 */
using System.Diagnostics;
using System.IO;
using Online.Framework;

namespace Business.Data.Helpers
{
    public class CyvelixHelper
    {
        /// <summary>
        /// Return Cyvelix version installed.
        /// </summary>
        public static string GetCyvelixVersion()
        {
            string strComPath = ApplicationHelper.CyvelixPrgPath();

            if (!string.IsNullOrWhiteSpace(strComPath ))
            {
                string strJwVerPath = Path.Combine(strComPath, "JWVer.dll");
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(strJwVerPath);

                return myFileVersionInfo.ProductVersion;
            }

            return null;
        }

        /// <summary>
        /// When this returns false, the four ref values stay as the caller passed them.
        /// </summary>
        public static bool GetCyvelixVersion(ref int verMajor, ref int verMin, ref int verBuild, ref int verPrivate)
        {
            string strComPath = ApplicationHelper.CyvelixPrgPath();

            if (!string.IsNullOrWhiteSpace(strComPath ))
            {
                string strJwVerPath = Path.Combine(strComPath, "JWVer.dll");
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(strJwVerPath);

                verMajor = myFileVersionInfo.FileMajorPart;
                verMin = myFileVersionInfo.FileMinorPart;
                verBuild = myFileVersionInfo.FileBuildPart;
                verPrivate = myFileVersionInfo.FilePrivatePart;
                return true;
            }

            return false;
        }
    }
}
