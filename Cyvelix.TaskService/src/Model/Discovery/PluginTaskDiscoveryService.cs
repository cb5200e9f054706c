/*
 * Finds task plug-ins. Refresh asks the file service to search a Tasks folder beside the running
 * assembly for DLLs. Each file it reports is loaded and scanned for concrete public types
 * implementing IBaseTask, and each such type is instantiated. The instance is added to Tasks
 * unless a task with the same Info.Id is already there. TaskFind is raised for each newly added
 * task. The constructor subscribes to the file service, so every search that service runs feeds
 * this list, whoever starts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Cyvelix.TaskService.Contract;

namespace Cyvelix.TaskService.Model.Discovery
{
    public class PluginTaskDiscoveryService : ITaskDiscoveryService
    {
        /// <summary>
        /// Stays null until the first task type is found, so Tasks returns null after refreshes
        /// that found none.
        /// </summary>
        private List<IBaseTask> _tasks;

        private readonly IFileDiscoveryService _fileServ;

        #region ITaskDiscoveryService Members

        public List<IBaseTask> Tasks { get { return _tasks; } }

        public event EventHandler<TaskEventArgs> TaskFind;

        public PluginTaskDiscoveryService(IFileDiscoveryService fileService)
        {
            _fileServ = fileService;
            _fileServ.FileEvent += new EventHandler<FileEventArgs>(_fileServ_FileEvent);
        }

        ~PluginTaskDiscoveryService()
        {
            if (Tasks != null)
            {
                for (int i = Tasks.Count - 1; i >= 0; i--)
                {
                    Tasks[i] = null;
                }
            }
        }

        public void Refresh()
        {
            string directory = Assembly.GetExecutingAssembly().Location;
            if (string.IsNullOrEmpty(directory))
            {
                return;
            }

            // The folder is built by concatenation: an assembly at C:\App\svc.dll gives
            // C:\App\Tasks\ searched with *.dll.
            _fileServ.Search(Path.GetDirectoryName(directory) + @"\Tasks\", "*.dll");
        }

        #endregion ITaskDiscoveryService Members

        private void _fileServ_FileEvent(object sender, FileEventArgs e)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(e.Info.FullName);

                if (assembly != null)
                {
                    foreach (Type t in assembly.GetExportedTypes())
                    {
                        // Interfaces and abstract types are skipped because Activator cannot
                        // create them. A concrete type that fails to construct throws, which ends
                        // the scan of the rest of that assembly.
                        if (!t.IsAbstract && typeof(IBaseTask).IsAssignableFrom(t))
                        {
                            if (_tasks == null)
                            {
                                _tasks = new List<IBaseTask>();
                            }
                            var task = (IBaseTask)Activator.CreateInstance(t);
                            // A repeat Id is dropped only after the instance is built, so
                            // searching the same folder again adds nothing new but still
                            // constructs each task type.
                            if (!_tasks.Exists(tsk => tsk.Info.Id == task.Info.Id))
                            {
                                _tasks.Add(task);
                                if (TaskFind != null)
                                {
                                    TaskFind(this, new TaskEventArgs() { Task = task });
                                }
                            }
                        } // if contract exist
                    } // for each
                } // if assembly found
            } // try load assembly
            catch (Exception ex)
            {
                // Any load or creation failure is written to the console and only this file is
                // skipped. The search goes on with the next file.
                Console.WriteLine("Load exception this probably not a shader:{0}", ex.Message);
            }
        }
    }
}
