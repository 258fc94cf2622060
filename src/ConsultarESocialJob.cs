/*
 * Quartz job that runs one eSocial batch query pass through ConsultarLoteESocialController when
 * eSocial is enabled in configuration. Any failure is logged and rethrown as a
 * JobExecutionException.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Quartz;

namespace EvteBex
{
    internal class ConsultarESocialJob : IJob
    {
        private static Logger logger = LogManager.GetLogger("ConsultaESocialService");

        /// <summary>
        /// The method is async but awaits nothing, so it runs synchronously and any exception is
        /// carried by the returned Task.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                // The flag is read on every run, so disabling eSocial makes later runs return
                // without doing any work.
                if (ConfigHelper.GetConfigEnabledESocial())
                {
                    logger.Debug("inicio do processamento de consulta de lotes eSocial");
                    ConsultarLoteESocialController controller = new ConsultarLoteESocialController();
                    controller.ConsultarLote();
                }

            }
            catch (Exception ex)
            {
                logger.Error("Erro no processamento da Job de consulta de lotes eSocial" + ex.Message);
                throw new JobExecutionException("Erro no processamento da Job de consulta de lotes eSocial", ex);
            }
        }
    }
}
