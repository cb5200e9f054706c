/*
 * Registers a COM DLL with the .NET 4 RegAsm tool and echoes the tool's output to the console. It
 * takes the DLL's folder from the "Prg" value of a registry key under HKLM. Each missing
 * prerequisite throws, and the catch prints the message and waits for Enter.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;

namespace RegJCompoV3Com {
    class Program {
        static void Main(string[] args) {
            try {
                Console.WriteLine("Enregistrement du composant de communication avec les librairies dot.net.");
                string regAsmPath = Path.Combine(Environment.GetEnvironmentVariable("windir"), @"Microsoft.NET\Framework\v4.0.30319\RegAsm.exe");

                if (!File.Exists(regAsmPath)) {
                    throw new Exception("Fichier non trouvé." + Environment.NewLine + regAsmPath + Environment.NewLine + "Impossible d'enregistrer le composant de communication\nVeuillez installer le framework Dot.Net 4.");
                }
                var regKeyCyvelix = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Cyvelix\Cyvelix");
                if (regKeyCyvelix==null) {
                    throw new Exception("Cle de registre Cyvelix non trouvé");
                }
                // The "" default turns a missing value into an empty string, which the next check
                // rejects; a non-string value makes the cast throw into the catch.
                var prgPath = (string)regKeyCyvelix.GetValue("Prg","");
                if (string.IsNullOrEmpty(prgPath)) {
                    throw new Exception("Répertoir de Cyvelix non trouvé.");
                }
                var dllComPath = Path.Combine(prgPath, "JCompoV3COM.dll");
                if (!File.Exists(dllComPath)) {
                    throw new Exception("La dll communication avec les librairies Dot.Net non trouvée (JCompoV3COM.dll).");
                }


                var p = new Process();
                {
                    p.StartInfo.FileName = regAsmPath;
                    // Quoting keeps a folder path with spaces as one argument.
                    p.StartInfo.Arguments = "\"" + dllComPath + "\"";
                    // Output redirection requires UseShellExecute to be false.
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.ErrorDataReceived += (sender, e) => Console.WriteLine(e.Data);
                    p.OutputDataReceived += (sender, e) => Console.WriteLine(e.Data);
                    p.Start();
                    // Asynchronous reads must start after Start; each handler echoes one line, and
                    // the final null Data prints a blank line.
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    p.WaitForExit();
                }

            } catch (Exception e) {
                Console.WriteLine(e.Message);
                // Pauses so the error stays readable before "Done".
                Console.ReadLine();
            }
            Console.WriteLine("Done");
            // A first argument of "-stop", in any case, also pauses after a successful run.
            if (args.Count() > 0 && args[0].ToLower() == "-stop") {
                Console.ReadLine();
            }
        }

    }
}
