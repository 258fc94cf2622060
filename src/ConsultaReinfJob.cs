/*
 * Quartz job that runs one Reinf batch query pass through ConsultarLoteReinfController when Reinf
 * is enabled in configuration. Any failure is logged and rethrown as a JobExecutionException.
 */
using NLog;
using Quartz;
using System;
using System.Threading.Tasks;

namespace EvteBex
{
    class ConsultaReinfJob : IJob
    {
        private static Logger logger = LogManager.GetLogger("ConsultaReinfService");

        /// <summary>
        /// The method is async but awaits nothing, so it runs synchronously and any exception is
        /// carried by the returned Task.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                // Configuration is checked on every run, so turning it off skips later runs
                // without unscheduling the job.
                if (ConfigHelper.GetConfigEnabledReinf())
                {
                    logger.Debug("inicio do processamento de consulta de lotes Reinf");
                    ConsultarLoteReinfController controller = new ConsultarLoteReinfController();
                    controller.ConsultarLote();
                }

            }
            catch (Exception ex)
            {
                logger.Error("Erro no processamento da Job de consulta de lotes Reinf" + ex.Message);
                throw new JobExecutionException("Erro no processamento da Job de consulta de lotes Reinf", ex);
            }
        }
    }
}
