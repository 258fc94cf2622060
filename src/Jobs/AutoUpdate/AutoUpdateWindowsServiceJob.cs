/*
 * Quartz job that logs a line and then asks the running service core to check for application
 * updates. DisallowConcurrentExecution keeps two checks from overlapping.
 */
using System.Threading.Tasks;
using Nini.Config;
using Quartz;

namespace EvteBex.Jobs.AutoUpdate
{
    [DisallowConcurrentExecution]
    public class AutoUpdateWindowsServiceJob : IJob
    {
        private static NLog.Logger logger = NLog.LogManager.GetLogger("AutoUpdate");

        public async Task Execute(IJobExecutionContext context)
        {
            logger.Info("Timer para Verificação da Existência de nova versão do Aplicativo.");
            Program.CurrentWindowsServiceCore.AutoUpdate.CheckUpdates();
        }
    }
}
