/*
 * Starts and stops the native Btrieve driver through InteropBtrieve, logging each step. Any
 * exception is caught and turned into a return value of -1, so callers always get a status number
 * rather than an exception.
 */
using System;
using System.Runtime.InteropServices;
using BtrNetLib.Interop;
using BtrNetLib.Logging;

namespace BtrNetLib.Btrieve
{
    /// <summary>
    /// Classe base d'ouverture et fermeture du driver Btrieve
    /// </summary>
    internal static class BtrCore
    {
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        internal static short InitBtrieve(string op)
        {
            Logger.Info("##### InitBtrieve #####");
            try
            {
                // The option string is copied into unmanaged memory as ANSI text, and its pointer
                // is passed to the native init call, whose status is returned unchanged.
                return (InteropBtrieve.btrInit(Marshal.StringToHGlobalAnsi(op)));
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur InitBtrieve", ex);
                // -1 marks an exception caught here, not a status from the driver.
                return -1;
            }
        }

        internal static short StopBtrieve()
        {
            Logger.Info("##### StopBtrieve #####");
            try
            {
                return (InteropBtrieve.btrStop());
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur StopBtrieve", ex);
                return -1;
            }
        }
    }
}
