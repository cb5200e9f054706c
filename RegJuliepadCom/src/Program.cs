/*
 * Registers a COM DLL by running the .NET 4 RegAsm tool on it, after finding the DLL's folder
 * through the registry. Each prerequisite is checked in turn, and any failure throws to the catch,
 * which prints the message and waits for Enter.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;

namespace RegJuliepadCom
{
    class Program
    {
        static void Main(string[] args)
        {

            try
            {
                Console.WriteLine("Enregistrement du composant de communication avec le CyvelixTab.");
                // The path is fixed to the 32-bit Framework v4.0.30319 folder under the Windows
                // directory.
                string regasmexe = Path.Combine(Environment.GetEnvironmentVariable("windir"), @"Microsoft.NET\Framework\v4.0.30319\RegAsm.exe");
                if (!File.Exists(regasmexe))
                {
                    throw new Exception("Fichier non trouvé." + Environment.NewLine + regasmexe + Environment.NewLine +
                        "Impossible d'enregistrer de communication avec le CyvelixTab le composant\nVeuillez installer le framework Dot.Net 4.");
                }
                RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Cyvelix\Cyvelix");
                if (Key == null) { throw new Exception("Cle de registre Cyvelix non trouvé"); }
                // The default "" means a missing value and an empty one are both rejected by the
                // next check.
                string DirCyvelix = (string)Key.GetValue("Prg", "");
                if (string.IsNullOrEmpty(DirCyvelix)) { throw new Exception("Répertoir de Cyvelix non trouvé."); }
                string DllCyvelixPad = Path.Combine(DirCyvelix, "CyvelixPadCOM.dll");
                if (!File.Exists(DllCyvelixPad)) { throw new Exception(@"La dll communication avec CyvelixTab non trouvée (CyvelixPadCOM.dll)."); }
                ProcessStartInfo ProcessInfo = new ProcessStartInfo();
                ProcessInfo.FileName = regasmexe;
                // Quoting keeps an install path with spaces as a single argument.
                ProcessInfo.Arguments = "\"" + DllCyvelixPad + "\"";
                ProcessInfo.UseShellExecute = false;
                ProcessInfo.RedirectStandardOutput = true;
                ProcessInfo.RedirectStandardError = true;
                // Waits for RegAsm and shows its messages before "Done" is printed.
                using (Process RegAsm = Process.Start(ProcessInfo))
                {
                    // Stderr is read asynchronously while stdout is read synchronously, so neither
                    // pipe can fill and block RegAsm.
                    RegAsm.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
                    RegAsm.BeginErrorReadLine();
                    Console.WriteLine(RegAsm.StandardOutput.ReadToEnd());
                    RegAsm.WaitForExit();
                }
               
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Pauses so the error stays visible before the console closes.
                Console.ReadLine();
            }
            // Printed after both success and failure.
            Console.WriteLine("Done");
        }
    }
}
