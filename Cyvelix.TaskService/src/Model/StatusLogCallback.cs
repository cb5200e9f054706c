/*
 * Receives progress reports from a sync service through the duplex callback and logs each one as
 * "Task name : done of total", for example "Task X : 40 of 100".
 */
using Online.Framework;
using System.Threading.Tasks;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;

namespace Cyvelix.TaskService.Model
{
    public class StatusLogCallback: ITaskStatusCallback
    {
        public void OnStatus(StatusArg arg)
        {
            OnlineLog.Info("TL_SYNC", string.Format("Task {0} :  {1} of {2}", arg.WorkName, arg.CompletedWork, arg.TotalWork));
        }
    }
}
