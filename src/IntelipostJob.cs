/*
 * Quartz job that runs one Intelipost sync pass through IntelipostController when Intelipost is
 * enabled in configuration. Any failure is logged and rethrown as a JobExecutionException.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Quartz;

namespace EvteBex
{
    internal class IntelipostJob : IJob
    {
        private static Logger logger = LogManager.GetLogger("IntelipostService");

        /// <summary>
        /// The method is async but awaits nothing, so it runs synchronously and any exception is
        /// carried by the returned Task.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                // The flag is checked on every run, so switching it off makes later runs return
                // without calling the API.
                if (ConfigHelper.GetConfigEnabledIntelipost())
                {
                    logger.Debug("inicio do processamento de Intelipost");
                    IntelipostController controller = new IntelipostController();
                    controller.EnvioDadosIntelipost();
                }

            }
            catch (Exception ex)
            {
                logger.Error("Erro no processamento da Job de envio de Intelipost" + ex.Message);
                throw new JobExecutionException("Erro no processamento da Job de envio de Intelipost", ex);
            }
        }
    }
}
