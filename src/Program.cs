/*
 * Hosts ServiceCore as a Windows service through Topshelf. The host builds one ServiceCore and
 * routes start and stop to it. After startup it hands the service the host control and starts the
 * auto-update cycle. It also sets install-time behaviour, which starts the service right after
 * installation, and crash recovery. The created instance is kept in a static field so the
 * after-start callback can reach it.
 */
using DevExpress.Logify.Win;
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Topshelf;
using Topshelf.Runtime;
using NLog;
using EvteBex.Extensions;

namespace EvteBex
{
    public class Program
    {
        public static string ServiceName = "EvteBex";
        public static string ServiceDisplayName = "EvteBex";
        private static Logger logger = LogManager.GetLogger("CoreService");
        private static LogifyAlert client;
        /// <summary>
        /// Set by the ConstructUsing factory and read in the after-start callback; it stays null
        /// until Topshelf builds the service.
        /// </summary>
        public static ServiceCore CurrentWindowsServiceCore;
        [STAThread]
        private static void Main(string[] args)
        {
            HostFactory.Run(x =>
            {
                x.Service<ServiceCore>(s =>
                 {
                     s.ConstructUsing(settings => CurrentWindowsServiceCore = new ServiceCore(settings));
                     s.WhenStarted((cs, hostControl) => cs.Start(hostControl));
                     s.WhenStopped((cs, hostControl) => cs.Stop(hostControl));
                     // Runs only after Start returned true. This order matters because the
                     // ServiceHostControl setter throws if it is called twice, and
                     // InitializeAutoUpdate uses the scheduler that Start created.
                     s.AfterStartingService(host =>
                     {
                         CurrentWindowsServiceCore.ServiceHostControl = host;
                         CurrentWindowsServiceCore.AutoUpdate.ServicoTotalmenteCarregado();
                         CurrentWindowsServiceCore.InitializeAutoUpdate();
                     });
                 });

                x.StartAutomatically();
                x.RunAsLocalSystem();

                x.SetDescription(ServiceDisplayName);
                x.SetDisplayName(ServiceDisplayName);
                x.SetServiceName(ServiceName);

                x.DependsOnEventLog();
                x.BeforeInstall(installSettings =>
                {
                    logger.Info($"Serviço Windows sendo instalado.(Instancia:{installSettings.InstanceName})");
                });
                x.AfterInstall(settings =>
                {
                    logger.Info($"Serviço Instalado com Sucesso.");
                    logger.Info($"Serviço Sendo Iniciado.");

                    var newServiceController = new ServiceController(settings.ServiceName);

                    // Start is attempted only when the Instalado check passes; a failure is logged
                    // as a warning and does not undo the installation.
                    if (newServiceController.Instalado(settings.ServiceName))
                    {
                        try
                        {
                            newServiceController.Iniciar();
                            logger.Info("Serviço Iniciado com Sucesso.");
                        }
                        catch (Exception e)
                        {
                            logger.Warn($"Erro ao tentar iniciar o serviço do windows({settings.ServiceName}) logo após a isntalação.{Environment.NewLine}{e.Message}");
                        }
                    }
                });

                // Recovery applies only to crashes. The first and second failures each restart the
                // service after one minute, and the failure count resets after one day.
                x.EnableServiceRecovery(r =>
                {
                    r.OnCrashOnly();
                    r.RestartService(delayInMinutes: 1);
                    r.RestartService(delayInMinutes: 1);
                    r.SetResetPeriod(days: 1);
                });
                x.OnException(ex =>
                {
                    Console.WriteLine("Exceção não Tratada:" + Environment.NewLine + ex.Message);
                });
            });
        }

        /// <summary>
        /// Calls to this method are compiled only when the RELEASE symbol is defined; otherwise the
        /// compiler removes the call sites.
        /// </summary>
        [Conditional("RELEASE")]
        private static void InitiateLogify()
        {
            logger.Info("Sistema Logify Instanciado.");
            client = LogifyAlert.Instance;
        }
    }
}
