using Microsoft.Win32;
using System;

namespace Cyvelix.Core
{
    /// <summary>
    /// Access to general Cyvelix informations
    /// </summary>
    public static class Juliew
    {
        //-- Private statics
        private static Registries _configuration = null;
        private static Version _version = null;

        /// <summary>
        /// Accès au configuration Cyvelix
        /// </summary>
        public static Registries Configuration { get { Registries _conf = _configuration ?? new Registries(); _configuration = _conf; return _conf; } }
        /// <summary>
        /// Version de Cyvelix
        /// </summary>
        public static Version Version { get { Version _ver = _version ?? JwVer.GetVersion(Configuration); _version = _ver; return _ver; } }

        /// <summary>
        /// Paramètres d'accès au registre Windows de la base Cyvelix
        /// </summary>
        public class Registries
        {
            /// <summary>
            /// Clé de base de la Registry pour les informations sur la version Cyvelix
            /// </summary>
            public static string KRoot { get { return @"SOFTWARE\" + (Environment.Is64BitOperatingSystem == true ? @"Wow6432Node\" : "") + @"Cyvelix\Cyvelix"; } }
            /// <summary>
            /// Clé correspondant aux données
            /// </summary>
            public static string VDatas { get { return @"datas"; } }
            /// <summary>
            /// Clé correspondant aux données locales
            /// </summary>
            public static string VDatasLocal { get { return @"localdatas"; } }
            /// <summary>
            /// Clé correspondant à prg
            /// </summary>
            public static string VPrg { get { return @"prg"; } }
            /// <summary>
            /// Lecture du répertoire des données
            /// </summary>
            /// <param name="dataPath">Chemin vers le répertoire des données</param>
            /// <returns>true si le chemin des données existe dans la Registry, false sinon</returns>
            public bool ReadDatasPath(out string dataPath)
            {
                dataPath = null;
                try
                {
                    dataPath = (string)Registry.LocalMachine.OpenSubKey(KRoot).GetValue(VDatas);
                    return (dataPath != null);
                }
                catch
                {
                    return false;
                }
            }
            /// <summary>
            /// Lecture du répertoire des données
            /// </summary>
            /// <param name="localDataPath">Chemin vers le répertoire des données locales</param>
            /// <returns>true si le chemin des données locales existe dans la Registry, false sinon</returns>
            public bool ReadLocalDatasPath(out string localDataPath)
            {
                localDataPath = null;
                try
                {
                    localDataPath = (string)Registry.LocalMachine.OpenSubKey(KRoot).GetValue(VDatasLocal);
                    return (localDataPath != null);
                }
                catch
                {
                    return false;
                }
            }
            /// <summary>
            /// Lecture du répertoire prg
            /// </summary>
            /// <param name="prgPath">Chemin vers le répertoire prg</param>
            /// <returns>true si le chemin de prg existe dans la Registry, false sinon</returns>
            public bool ReadPrgPath(out string prgPath)
            {
                prgPath = null;
                try
                {
                    prgPath = (string)Registry.LocalMachine.OpenSubKey(KRoot).GetValue(VPrg);
                    return (prgPath != null);
                }
                catch
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Méthode permettant de récupérer le numéro de version de Cyvelix via son exe JWVer.dll
        /// </summary>
        public class JwVer
        {
            /// <summary>
            /// Retourne le numéro de version présent dans dans le JWVer.dll de l'installation Cyvelix en cours
            /// </summary>
            public static Version Get
            {
                get { return GetVersion(new Registries()); }
            }
            /// <summary>
            /// Retourne le numéro de version de Cyvelix présent dans le répertoire PRG
            /// </summary>
            /// <param name="config">Objet de configuration cyvelix</param>
            /// <returns>Objet Version ou <b>null</b> en cas d'erreur</returns>
            public static Version GetVersion(Registries config)
            {
                try
                {
                    string prgPath;
                    if (config.ReadPrgPath(out prgPath))
                    {
                        return new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(prgPath, "JWVer.dll")).ProductVersion);
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
