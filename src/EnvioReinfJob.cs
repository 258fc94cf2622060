/*
 * A Quartz job that, on each run, sends all pending Reinf batches if the Reinf switch in
 * Config.ini is on, and otherwise does nothing. Any exception is logged and rethrown wrapped in
 * JobExecutionException, so Quartz records the run as failed.
 */
using NLog;
using Quartz;
using System;
using System.Threading.Tasks;

namespace EvteBex
{
    class EnvioReinfJob : IJob
    {
        private static NLog.Logger logger = NLog.LogManager.GetLogger("EnvioReinfService");
                
        public async Task Execute(IJobExecutionContext context)
        {

            try
            {
                if (ConfigHelper.GetConfigEnabledReinf())
                {
                    logger.Debug("inicio do processamento de envio de lotes Reinf");
                    EnvioLotePendenteReinfController enviarReinfcontroller = new EnvioLotePendenteReinfController();
                    enviarReinfcontroller.EnviarLotePendente();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Erro no processamento da Job de envio de lotes Reinf" + ex.Message);
                throw new JobExecutionException("Erro no processamento da Job de envio de lotes Reinf", ex);
            }

        }
    }
}
