/*
 * Quartz job scheduled once per EDI configuration; Execute logs a debug line naming its
 * configuration id and wraps any failure in a JobExecutionException so Quartz records it.
 */
using Newtonsoft.Json;
using Quartz;
using System;
using System.Threading.Tasks;

namespace EvteBex
{
    /// <summary>
    /// Quartz never runs two instances of this job key at once, so each configuration's 15-second
    /// runs cannot overlap.
    /// </summary>
    [DisallowConcurrentExecution]
    public class EdiExportImportJob : IJob
    {
        /// <summary>
        /// The manager stores the configuration Id under this exact data key, which the
        /// property-setting job factory uses to fill this property.
        /// </summary>
        public int EdiConfigucaoId { get; set; }
        private static NLog.Logger logger = NLog.LogManager.GetLogger("EdiExportImportJob");
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.Debug($"inicio do processamento de Notificação da Empresa de código {EdiConfigucaoId}");
            }
            catch (Exception ex)
            {
                throw new JobExecutionException(String.Format("Erro ao efetuar processamento do Edi com Código {0}",
                    EdiConfigucaoId.ToString()), ex);
            }
        }
    }
}
