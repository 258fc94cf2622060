/*
 * Keeps the Quartz scheduler in step with the EDI configuration table. It loads all
 * configurations, then schedules an EdiExportImportJob for each configuration name that has no job
 * yet, repeating every 15 seconds forever. Finally it deletes any job in the EDI group whose name
 * matches no configuration. It checks cancellation before loading and before each job it adds or
 * removes, so a cancelled run can leave the sync half done until the next run.
 */
using NLog;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvteBex
{
    /// <summary>
    /// Stops a slow sync from overlapping the next firing of this manager job.
    /// </summary>
    [DisallowConcurrentExecution]
    class EdiExportImportJobManager : IJob
    {
        private IScheduler scheduler;
        /// <summary>
        /// This name is used both to create jobs and, through the GroupContains matcher, to find
        /// them again for removal.
        /// </summary>
        private const string EdiExportImportJobGroupName = "Edi Export and Import Job Group";
        private static NLog.Logger logger = NLog.LogManager.GetLogger("EdiExportImportJobManager");

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                // The scheduler is fetched again on every run; the field only carries it between
                // the steps of one run.
                scheduler = await StdSchedulerFactory.GetDefaultScheduler();

                if (context.CancellationToken.IsCancellationRequested)
                {
                    return;
                }

                List<EdiConfigurations> ediConfigurations;
                try
                {
                    ediConfigurations = new EdiConfigurationRepository().GetAll();
                }
                catch (Exception e)
                {
                    string mensagemErro = "Erro ao Buscar dados de Configurações dos EDIs.";
                    logger.Error(e, mensagemErro);
                    // Returning here, instead of continuing with an empty list, keeps the removal
                    // pass below from deleting every scheduled EDI job.
                    return;
                }

                foreach (var ediConfiguration in ediConfigurations)
                {
                    if (context.CancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // The configuration name is the job key, so two configurations with the same
                    // Nome share one job and only the first one reached gets its Id.
                    var JobName = ediConfiguration.Nome;
                    if (!await scheduler.CheckExists(new JobKey(JobName, EdiExportImportJobGroupName)))
                    {
                        var job = JobBuilder.Create<EdiExportImportJob>()
                                .WithIdentity(JobName, EdiExportImportJobGroupName)
                                .UsingJobData("EdiConfigucaoId", ediConfiguration.Id)
                                .Build();

                        // The trigger name embeds Nome to stay unique per job; for example, Nome
                        // "X" gives "O Dia Inteiro, a cada 15 segundos - X".
                        var trigger = TriggerBuilder.Create()
                                .WithIdentity($"O Dia Inteiro, a cada 15 segundos - {ediConfiguration.Nome}")
                                .WithSimpleSchedule((a) => a.WithIntervalInSeconds(15).RepeatForever())
                                .Build();

                        await scheduler.ScheduleJob(job, trigger);
                    }
                }

                var ediJobsGroupMatcher = GroupMatcher<JobKey>.GroupContains(EdiExportImportJobGroupName);
                var jobKeys = await scheduler.GetJobKeys(ediJobsGroupMatcher);
                foreach (var jobKey in jobKeys)
                {
                    if (context.CancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // Names are compared with exact, case-sensitive equality, so renaming a
                    // configuration removes the old job here and adds a new one under the new
                    // name.
                    if (ediConfigurations.FirstOrDefault(c => c.Nome == jobKey.Name) == null)
                    {
                        // DeleteJob also unschedules the job's triggers.
                        await scheduler.DeleteJob(jobKey);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new JobExecutionException("Erro no processamento da Job de Gerenciamento do Cadastro de Empresas", ex);
            }
        }
    }
}
