using System;
using System.Diagnostics;
using System.IO;

namespace Online.Framework
{
    /// <summary>
    /// Gestion des tâches planifiées d'un programme
    /// </summary>
    public class SchedulerTaskManager
    {
        /// <summary>
        /// Chemin complet du programme
        /// </summary>
        public string ProgramFullPath { get; private set; }

        /// <summary>
        /// Nom de la tâche planifiée
        /// </summary>
        public string TaskName { get; private set; }

        /// <summary>
        /// Fréquence d'activation en minutes
        /// </summary>
        public int Every { get; internal set; }


        /// <summary>
        /// Checks that schtasks.exe exists in the system folder and throws
        /// InvalidOperationException if not, so an instance can only be built where the Windows
        /// scheduler tool is present.
        /// </summary>
        public SchedulerTaskManager(string programFullPath, int period_min, string taskName)
        {
            ProgramFullPath = programFullPath;
            // The period is clamped to at least one minute, so 0 or -5 becomes 1 and schtasks
            // never receives a zero or negative /mo value.
            Every = Math.Max(period_min, 1);
            TaskName = taskName;
            #region Test de présence du programme de Scheduler de Windows
            var schtasksname = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\schtasks.exe";
            if (!File.Exists(schtasksname))
            {
                throw new InvalidOperationException("schtasks n'est pas présent sur cette distribution");
            }
            #endregion
        }

        /// <summary>
        /// Crée la tâche planifiée
        /// Si la tâche planifiée existe déjà : 
        ///     - Si erase : elle est d'abord supprimée, puis re-crée
        ///     - Sinon, rien ne se passe
        /// </summary>
        /// <param name="erase">TRUE si la tâche doit être écrasée, FALSE autrement</param>
        /// <returns>TRUE si la création a réussi, FALSE autrement</returns>
        public bool CreateTask(bool erase)
        {
            bool bRetVal = false;
            // The result of DeleteTask is ignored: if the task does not exist, the delete fails
            // harmlessly and the create still runs.
            if (erase)
            {
                DeleteTask();
            }

            // Without erase, schtasks /create is still called; the outcome for an existing task is
            // whatever schtasks returns, reported as FALSE when the exit code is not 0.
            bRetVal = CreateTask();

            return bRetVal;
        }

        private bool CreateTask()
        {
            try
            {
                // Quotes are removed from the path because the path is wrapped in escaped quotes
                // inside the /tr value, and an embedded quote would break the command line.
                string exe = (ProgramFullPath ?? string.Empty).Replace("\"", string.Empty);
                Process pr = new Process();
                string args = String.Format(
                    "/create /tn {0} /sc MINUTE /mo {1} /tr \\\"\"{2}\\\"\" /RU {3}",
                    QuoteArgument(TaskName),
                    Every,
                    exe,
                    Environment.UserDomainName + "\\" + Environment.UserName);

                pr.StartInfo = new ProcessStartInfo("schtasks", args);

                OnlineLog.Info("Script de création : " + args);

                bool bRetVal = false;
                if (pr.Start())
                {
                    // The wait is capped at 15 seconds. Reading ExitCode on a process that has not
                    // exited throws, and the catch then returns false.
                    pr.WaitForExit(15000);
                    OnlineLog.Info("schtasks /create a terminé avec le code : " + pr.ExitCode);
                    bRetVal = (pr.ExitCode == 0);
                }

                return bRetVal;
            }
            catch (Exception ex)
            {
                OnlineLog.Error("Erreur non gérée lors de la suppression de la tâche planifiée.", ex);
                return false;
            }
        }


        /// <summary>
        /// Supprime la tache planifiée
        /// </summary>
        /// <returns>TRUE si la suppression a réussie, FALSE autrement</returns>
        public bool DeleteTask()
        {
            try
            {
                Process pr = new Process();
                // /f removes the task without asking for confirmation, so the call never blocks on
                // console input.
                pr.StartInfo = new ProcessStartInfo("schtasks", String.Format("/delete /tn {0} /f", QuoteArgument(TaskName)));

                bool bRetVal = false;
                if (pr.Start())
                {
                    pr.WaitForExit(15000);
                    OnlineLog.Info("schtasks /delete a terminé avec le code : " + pr.ExitCode);
                    bRetVal = (pr.ExitCode == 0);
                }

                return bRetVal;
            }
            catch (Exception ex)
            {
                OnlineLog.Error("Erreur non gérée lors de la suppression de la tâche planifiée.", ex);
                return false;
            }

        }

        /// <summary>
        /// Encadre une valeur de guillemets pour la ligne de commande, en retirant les guillemets qu'elle contient
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Example: ab"c becomes "abc". A null value gives "", an empty quoted argument.
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

    }

}
