/*
 * Wraps the wyDay AutomaticUpdaterBackend for this Windows service. The constructor sets it to
 * update the named service automatically, wires every updater event to a handler and initializes
 * it. ServiceCore later supplies the host control, Program calls ServicoTotalmenteCarregado once
 * the service runs, and CheckUpdates forces checks. A ready update is installed at once, and when
 * the updater asks the app to close, the service is stopped through the host control.
 */
using System;
using Topshelf;
using wyDay.Controls;
using EvteBex.Extensions;
using Topshelf.Runtime;
using NLog;

namespace EvteBex.Utils
{
    public class AutoUpdateTopShelfWindowsService
    {
        public string ServiceGUID;
        private static Logger logger = LogManager.GetLogger("AutoUpdate");
        /// <summary>
        /// Null when ServiceCore's constructor builds this object; it is assigned through
        /// ServiceCore's ServiceHostControl setter, and the close handler needs it.
        /// </summary>
        public HostControl ServiceHostControl;
        private readonly HostSettings ServiceHostSettings;
        private wyDay.Controls.AutomaticUpdaterBackend AutoUpdate;
        /// <summary>
        /// Line break that separates the title and message in logged failures.
        /// </summary>
        private String Enter = Environment.NewLine;

        /// <summary>
        /// hostService may be null here, but hostSettings must not be, because its ServiceName is
        /// read. The handlers are attached before Initialize is called.
        /// </summary>
        public AutoUpdateTopShelfWindowsService(HostControl hostService, HostSettings hostSettings, string GUID)
        {
            ServiceGUID = GUID;
            ServiceHostControl = hostService;
            ServiceHostSettings = hostSettings;
            AutoUpdate = new AutomaticUpdaterBackend()
            {
                GUID = ServiceGUID,
                UpdateType = UpdateType.Automatic,
                ServiceName = ServiceHostSettings.ServiceName
            };

            // Each backend event maps to one handler below; only ReadyToBeInstalled and
            // CloseAppNow take action, and the rest only log.
            AutoUpdate.ReadyToBeInstalled += AutoUpdate_ReadyToBeInstalled;
            AutoUpdate.UpdateSuccessful += AutoUpdate_UpdateSuccessful;
            AutoUpdate.CheckingFailed += AutoUpdate_CheckingFailed;
            AutoUpdate.DownloadingFailed += AutoUpdate_DownloadingFailed;
            AutoUpdate.ExtractingFailed += AutoUpdate_ExtractingFailed;
            AutoUpdate.UpdateAvailable += AutoUpdate_UpdateAvailable;
            AutoUpdate.UpToDate += AutoUpdate_UpToDate;
            AutoUpdate.UpdateFailed += AutoUpdate_UpdateFailed;
            AutoUpdate.CloseAppNow += AutoUpdate_CloseAppNow;
            AutoUpdate.ClosingAborted += AutoUpdate_ClosingAborted;
            AutoUpdate.Cancelled += AutoUpdate_Cancelled;

            AutoUpdate.Initialize();
        }

        /// <summary>
        /// Caso a verificação de existência de novas versões esteja inativa,
        /// efetua uma nova checagem imediatamente,
        /// caso contrario desconsidera a solicitação.
        /// </summary>
        public void CheckUpdates()
        {
            logger.Info("Buscando Atualizações Online.");
            if (!AutoUpdate.ClosingForInstall && AutoUpdate.UpdateStepOn == UpdateStepOn.Nothing)
            {
                AutoUpdate.ForceCheckForUpdate();
            }
            else
            {
                logger.Warn($"Verificação de Existência de Nova Versão para o serviço {ServiceHostSettings.ServiceName} abandonada devido ao atualizador já estar em execução.");
            }
        }

        /// <summary>
        /// Evento execudado sempre que ocorrer uma falha na
        /// verificação de existencia de novas versões.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_CheckingFailed(object sender, FailArgs e)
        {
            // Failure handlers log ErrorTitle and ErrorMessage on separate lines. Check and update
            // failures use Error level, while download and extraction failures use Warn.
            logger.Error("Falha ao verificar a existência de novas Versões:" + Enter + e.ErrorTitle + Enter + e.ErrorMessage);
        }

        /// <summary>
        /// Evento efecutado sempre que o sistema verificar que não existe
        /// novas versões disponiveis.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_UpToDate(object sender, SuccessArgs e)
        {
            // Version() is an extension from EvteBex.Extensions applied to the entry assembly.
            logger.Info("Não ha novas Atualizações para o Aplicativo."
                + Enter + "A versão corrente é a última disponível."
                + Enter + "Versão:" + System.Reflection.Assembly.GetEntryAssembly().Version());
        }

        /// <summary>
        /// Evento executado caso exista novas versões disponiveis para atualizar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_UpdateAvailable(object sender, EventArgs e)
        {
            logger.Info("Novas Atualizações Encontradas para o Aplicativo.");
        }

        /// <summary>
        /// Evento executado caso uma nova versão já esteja pronta para instalar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_ReadyToBeInstalled(object sender, EventArgs e)
        {
            // Installs only when the backend reports the update as ready to install, so the event
            // alone does not start an install.
            if (AutoUpdate.UpdateStepOn == UpdateStepOn.UpdateReadyToInstall)
            {
                logger.Info("Inicio do Processo de Atualização do Aplicativo.");
                AutoUpdate.InstallNow();
            }
        }

        /// <summary>
        /// Evento executado caso ocorra alguma falha durante o donwload dos arquivos.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_DownloadingFailed(object sender, FailArgs e)
        {
            logger.Warn("Falha ao baixar Atualizações:" + Enter + e.ErrorTitle + Enter + e.ErrorMessage);
        }

        /// <summary>
        /// Evento executado durante um erro na extração dos arquivos para atualização.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_ExtractingFailed(object sender, FailArgs e)
        {
            logger.Warn("Falha ao extrair Atualizações:" + Enter + e.ErrorTitle + Enter + e.ErrorMessage);
        }

        /// <summary>
        /// Evento executado para encerrar o aplicativo
        /// para que a Atualização possa ser efetuada.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_CloseAppNow(object sender, EventArgs e)
        {
            logger.Info("Encerrando Serviço do Aplicativo para Atualização.");
            // Stopping through the Topshelf host runs ServiceCore.Stop, which shuts down the
            // scheduler and dashboard. This throws if the host control was never assigned.
            ServiceHostControl.Stop();
        }

        /// <summary>
        /// Evento executado sempre que o fechamento da aplicação
        /// para que a atualiazação possa ser efetuada é abortado.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_ClosingAborted(object sender, EventArgs e)
        {
            logger.Warn("Fechamento da Aplicação para Atualização Abortado.");
        }

        /// <summary>
        /// Evento executado sempre que há uma falha na atualização
        /// do antigo arquivo para o novo.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_UpdateFailed(object sender, FailArgs e)
        {
            logger.Error("Falha ao Atualizar Aplicativo:" + Enter + e.ErrorTitle + Enter + e.ErrorMessage);
        }

        /// <summary>
        /// Evento executado se a atualização for cancelada de alguma forma.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_Cancelled(object sender, EventArgs e)
        {
            logger.Warn("Atualização do Aplicativo Cancelada.");
        }

        /// <summary>
        /// Evento execudado caso efetuado uma atualização com sucesso.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdate_UpdateSuccessful(object sender, SuccessArgs e)
        {
            logger.Warn($"Atualização do Aplicativo efetuada com sucesso(Nova Versão:{e.Version})");
        }

        /// <summary>
        /// Called from Program after the service has started, to tell the updater the service
        /// finished loading.
        /// </summary>
        public void ServicoTotalmenteCarregado()
        {
            AutoUpdate.AppLoaded();
        }

        /// <summary>
        /// True while the updater is closing the service to install an update.
        /// </summary>
        public bool FechandoParaInstalar
        {
            get { return AutoUpdate.ClosingForInstall; }
        }
    }
}
