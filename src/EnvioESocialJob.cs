/*
 * Quartz job that runs one eSocial batch send pass through EnvioLotePendenteESocialController when
 * eSocial is enabled in configuration. Any failure is logged and rethrown as a
 * JobExecutionException.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Quartz;

namespace EvteBex
{
    internal class EnvioESocialJob : IJob
    {
        private static Logger logger = LogManager.GetLogger("EnvioESocialService");

        /// <summary>
        /// The method is async but awaits nothing, so it runs synchronously and any exception is
        /// carried by the returned Task.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                // This uses the same eSocial flag as ConsultarESocialJob, so a single setting
                // turns both sending and querying on or off.
                if (ConfigHelper.GetConfigEnabledESocial())
                {
                    logger.Debug("inicio do processamento de envio de lotes eSocial");
                    EnvioLotePendenteESocialController controller = new EnvioLotePendenteESocialController();
                    controller.EnviarLotePendente();
                }

            }
            catch (Exception ex)
            {
                logger.Error("Erro no processamento da Job de envio de lotes eSocial" + ex.Message);
                throw new JobExecutionException("Erro no processamento da Job de envio de lotes eSocial", ex);
            }
        }
    }
}
