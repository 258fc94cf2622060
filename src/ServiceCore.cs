/*
 * Starts and stops the service's work. Start regenerates and reads the configuration, registers
 * Quartz jobs on the default scheduler and publishes a dashboard over OWIN. Only then does it
 * start the scheduler, so no trigger fires before every job is registered. Values read in Start,
 * such as the job interval and the dashboard host and port, are kept in fields that later steps
 * rely on, so Start must run first. Stop shuts down the scheduler and disposes the dashboard. The
 * host control and the auto-update job are added from outside after start, through the
 * ServiceHostControl setter and InitializeAutoUpdate.
 */
using System;
using System.Collections.Generic;
using Topshelf;
using Quartz;
using Quartz.Impl;
using NLog;
using System.Threading;
using Topshelf.Runtime;
using EvteBex.Utils;

namespace EvteBex
{
    public class ServiceCore : ServiceControl
    {
        public static CancellationTokenSource StopServiceTokenSouce = new CancellationTokenSource();
        private static Logger logger = LogManager.GetLogger("CoreService");
        public static string DashBoardUrlPath = "DashServices";
        /// <summary>
        /// Built in the constructor before any host control exists, so it receives null there; the
        /// ServiceHostControl setter supplies the real value later.
        /// </summary>
        public readonly AutoUpdateTopShelfWindowsService AutoUpdate;
        private const string ServiceGUID = "06A13B48-D365-401B-95CA-7D8E59F9ECFF";
        private const string EdiExportImportJobManagerName = "Gerencia Jobs de Exportação e Importação EDI";

        /// <summary>
        /// Static, so one dashboard server is shared; it stays null when the dashboard failed to
        /// start, and Stop tolerates that.
        /// </summary>
        protected static IDisposable WebDashBoard;
        private string DashBoardUrlPort;
        private string DashBoardUrlHost;
        private IScheduler scheduler;
        private int IntervalInMinute;
        public readonly HostSettings HostSettings;
        private HostControl serviceHostControl;
        /// <summary>
        /// Builds a job of the given type and a trigger that repeats forever every IntervalInMinute
        /// minutes, both keyed "{type name}Job#" within the given group. For example, EnvioReinfJob
        /// with "job_send_reinf" gives the key "EnvioReinfJobJob#" in group "job_send_reinf".
        /// IntervalInMinute is only set by Start, so call this after the configuration is loaded.
        /// </summary>
        public Tuple<IJobDetail, ITrigger> CreateJobObject(Type type, string name)
        {
            IJobDetail job = JobBuilder.Create(type).WithIdentity($"{type.Name}Job#", name).Build();
            ITrigger trigger = TriggerBuilder.Create().WithIdentity($"{type.Name}Job#", name).WithSimpleSchedule(a =>
            {
                a.WithIntervalInMinutes(IntervalInMinute)
                    .RepeatForever();
            }).Build();
            return Tuple.Create(job, trigger);
        }
        public ServiceCore(HostSettings hostSettings)
        {
            HostSettings = hostSettings;
            AutoUpdate = new AutoUpdateTopShelfWindowsService(ServiceHostControl, HostSettings, ServiceGUID);
        }

        public HostControl ServiceHostControl
        {
            get { return serviceHostControl; }
            // The host control may be assigned only once; a second assignment throws. Each
            // assignment is forwarded to AutoUpdate so its close-for-install handler can stop the
            // service.
            set
            {
                if (serviceHostControl != null)
                {
                    throw new InvalidOperationException("Host do Windows Service já Inicializado");
                }

                serviceHostControl = value;
                AutoUpdate.ServiceHostControl = value;
            }
        }

        /// <summary>
        /// Returning false tells Topshelf the start failed. That happens when the configuration
        /// file cannot be generated or read, or when the label folder cannot be ensured.
        /// </summary>
        public bool Start(HostControl hostControl)
        {
            logger.Info("Serviço Windows sendo iniciado.");
            try
            {
                ConfigHelper.AtualizaArquivoConfig();
            }
            catch (Exception e)
            {
                logger.Error($"Erro ao gerar Arquivo de Configurações, o serviço não será iniciado.{e.Message}");
                return false;
            }
            try
            {
                IntervalInMinute = ConfigHelper.GetConfigIntervalInMinute();
                DashBoardUrlHost = ConfigHelper.GetConfigUrlOwin();
                DashBoardUrlPort = ConfigHelper.GetConfigPortOwin();
            }
            catch (Exception e)
            {
                logger.Error($"Erro ao ler Arquivo de Configurações, o serviço não será iniciado.{e.Message}");
                return false;
            }
            DashBoardUrlPort = ConfigHelper.GetConfigPortOwin();
            DashBoardUrlHost = ConfigHelper.GetConfigUrlOwin();
            scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            // Maps each job type that is always registered to the group used in its job and
            // trigger keys.
            var _listaJobsNormais = new Dictionary<Type, string>
            {
                {typeof(EnvioReinfJob),"job_send_reinf"},
                {typeof(ConsultaReinfJob),"job_consult_reinf"},
                {typeof(EnvioESocialJob),"job_send_esocial"},
                {typeof(ConsultarESocialJob),"job_consult_esocial"},
                {typeof(IntelipostJob),"job_intelipost" }
            };

            // FullPoints jobs are added here, before the scheduler starts, each one under its own
            // configuration switch.
            if (ConfigHelper.GetConfigEnabledFullPoints())
            {
                AddFullPointsJobs();
            }

            if (!Util.checkFolder("IntelipostEtiquetas"))
            {
                logger.Error($"Falha ao verificar a existência ou criar o Diretório 'IntelipostEtiquetas' dentro do Diretório Raiz do Serviço.");
                return false;
            }
            // When EDI is enabled, the EDI manager job runs every 15 minutes in group "Managers".
            if (ConfigHelper.GetConfigEnabledEdi())
            {
                IJobDetail job = JobBuilder.Create<EdiExportImportJobManager>().WithIdentity(EdiExportImportJobManagerName, "Managers").Build();
                ITrigger trigger = TriggerBuilder.Create()
                    .WithIdentity($"O Dia Inteiro, a cada 15 minutos")
                    .WithSimpleSchedule(a =>
                    {
                        a.WithIntervalInMinutes(15)
                            .RepeatForever();
                    }).Build();
                scheduler.ScheduleJob(job, trigger);
            }

            Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>> _jobsTriggers = new Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>>();
            foreach (var item in _listaJobsNormais)
            {
                var jobTrigger = CreateJobObject(item.Key, item.Value);
                _jobsTriggers.Add(jobTrigger.Item1, new List<ITrigger> { jobTrigger.Item2 });
            }

            // Passing true replaces any stored jobs and triggers that have the same keys instead
            // of failing on duplicates; Wait blocks until registration completes.
            scheduler.ScheduleJobs(_jobsTriggers, true).Wait();


            var dashBoardUri = $"http://{DashBoardUrlHost}:{DashBoardUrlPort}";
            // A dashboard failure only logs a warning; the service still starts without the
            // dashboard.
            try
            {
                WebDashBoard = Microsoft.Owin.Hosting.WebApp.Start<StartupDashBoard>(dashBoardUri);
                logger.Info($"DashBoard Publicado com Sucesso no Endereço '{dashBoardUri}'");
            }
            catch (Exception e)
            {
                logger.Warn($"Erro ao Iniciar Dashboard na URL {dashBoardUri}, o serviço será iniciado, porém o DashBoard não estará disponível.Message:{e.Message}");
            }

            scheduler.Start();
            logger.Info("Serviço do Windows Iniciado com Sucesso!.");
            return true;
        }

        /// <summary>
        /// Waits for the scheduler to shut down before disposing the dashboard. The scheduler is
        /// only assigned once Start gets past configuration loading.
        /// </summary>
        public bool Stop(HostControl hostControl)
        {
            logger.Info("Serviço do Windows '{0}' está sendo Parado.", Program.ServiceDisplayName);
            scheduler.Shutdown().Wait();
            WebDashBoard?.Dispose();
            logger.Info("Serviço do Windows '{0}' está Parado com Sucesso!.", Program.ServiceDisplayName);
            return true;
        }
        /// <summary>
        /// Schedules the auto-update job in group "Utils", repeating every minute. It is called
        /// after start because it uses the scheduler created in Start.
        /// </summary>
        public void InitializeAutoUpdate()
        {
            IJobDetail job = JobBuilder.Create<Jobs.AutoUpdate.AutoUpdateWindowsServiceJob>().WithIdentity("AutoUpdate", "Utils").Build();
            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity("De uma em uma Hora")
                .WithSimpleSchedule(a =>
                {
                    a.WithIntervalInMinutes(1)
                        .RepeatForever();
                }).Build();
            scheduler.ScheduleJob(job, trigger);
        }

        /// <summary>
        /// Both FullPoints jobs repeat every 30 seconds in group "FullPoints". The send job
        /// receives the base URL and token from configuration as the job data keys "UrlBase" and
        /// "Token".
        /// </summary>
        private void AddFullPointsJobs()
        {
            if (ConfigHelper.GetConfigEnabledFullPointsSendPointsTransactions())
            {
                IJobDetail job = JobBuilder.Create<Jobs.FullPoints.SendPointsTransactions>().WithIdentity("SendPointsTransactions", "FullPoints")
                    .UsingJobData("UrlBase", ConfigHelper.GetConfigUrlBaseFullPoints())
                    .UsingJobData("Token", ConfigHelper.GetConfigTokenFullPoints()).Build();
                ITrigger trigger = TriggerBuilder.Create()
                    .WithIdentity("A cada 30 Segundos - SendPointsTransactions")
                    .WithSimpleSchedule(a =>
                    {
                        a.WithIntervalInSeconds(30)
                            .RepeatForever();
                    }).Build();
                scheduler.ScheduleJob(job, trigger);
            }
            if (ConfigHelper.GetConfigEnabledFullPointsImportNewAccounts())
            {
                IJobDetail job = JobBuilder.Create<Jobs.FullPoints.ImportNewAccountsJob>().WithIdentity("ImportNewAccounts", "FullPoints").Build();
                ITrigger trigger = TriggerBuilder.Create()
                    .WithIdentity("A cada 30 Segundos - ImportNewAccounts")
                    .WithSimpleSchedule(a =>
                    {
                        a.WithIntervalInSeconds(30)
                            .RepeatForever();
                    }).Build();
                scheduler.ScheduleJob(job, trigger);
            }

        }
    }
}
