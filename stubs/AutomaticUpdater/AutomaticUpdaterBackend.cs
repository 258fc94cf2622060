// Stand-in for AutomaticUpdater (wyDay.Controls, not served by NuGet) and its update server: it
// compares the running version (the entry assembly's) with the version that an update source on
// this machine offers. The source is a text file whose first line is a version, named by the
// environment variable AUTOMATICUPDATER_SOURCE.
using System;
using System.IO;
using System.Reflection;

namespace wyDay.Controls
{
    public enum UpdateType { Automatic, CheckAndDownload, OnlyCheck, DoNothing }

    public enum UpdateStepOn { Nothing, Checking, DownloadingUpdate, ExtractingUpdate, UpdateReadyToInstall, UpdateAvailable, UpdateDownloaded, UpdateExtracted }

    public class FailArgs : EventArgs
    {
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SuccessArgs : EventArgs
    {
        public string Version { get; set; }
    }

    public delegate void FailHandler(object sender, FailArgs e);
    public delegate void SuccessHandler(object sender, SuccessArgs e);

    public class AutomaticUpdaterBackend
    {
        public const string SourceVariable = "AUTOMATICUPDATER_SOURCE";

        public string GUID { get; set; }
        public UpdateType UpdateType { get; set; }
        public string ServiceName { get; set; }
        public UpdateStepOn UpdateStepOn { get; private set; } = UpdateStepOn.Nothing;
        public bool ClosingForInstall { get; private set; }

        public event EventHandler ReadyToBeInstalled, UpdateAvailable, CloseAppNow, ClosingAborted, Cancelled;
        public event SuccessHandler UpdateSuccessful, UpToDate;
        public event FailHandler CheckingFailed, DownloadingFailed, ExtractingFailed, UpdateFailed;

        private Version running;

        public void Initialize()
        {
            running = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
        }

        /// <summary>Tells the updater that the program finished loading; nothing is pending here.</summary>
        public void AppLoaded()
        {
        }

        public void ForceCheckForUpdate()
        {
            Version offered;
            UpdateStepOn = UpdateStepOn.Checking;
            try
            {
                var source = Environment.GetEnvironmentVariable(SourceVariable);
                if (string.IsNullOrEmpty(source))
                {
                    throw new InvalidOperationException($"No update source: {SourceVariable} is not set.");
                }
                offered = Version.Parse(File.ReadAllLines(source)[0].Trim());
            }
            catch (Exception e)
            {
                UpdateStepOn = UpdateStepOn.Nothing;
                CheckingFailed?.Invoke(this, new FailArgs { ErrorTitle = "Checking for updates failed", ErrorMessage = e.Message });
                return;
            }

            if (offered <= running)
            {
                UpdateStepOn = UpdateStepOn.Nothing;
                UpToDate?.Invoke(this, new SuccessArgs { Version = running.ToString() });
                return;
            }

            UpdateStepOn = UpdateStepOn.UpdateAvailable;
            UpdateAvailable?.Invoke(this, EventArgs.Empty);
            // Only Automatic goes further, and straight to UpdateReadyToInstall: nothing is
            // downloaded or extracted in this stub, unlike the real updater, which downloads and
            // extracts the update before it is ready to install.
            if (UpdateType == UpdateType.Automatic)
            {
                UpdateStepOn = UpdateStepOn.UpdateReadyToInstall;
                ReadyToBeInstalled?.Invoke(this, EventArgs.Empty);
            }
        }

        public void InstallNow()
        {
            // Nothing is installed here: the stub only sets ClosingForInstall and raises
            // CloseAppNow, whereas the real updater hands the update to its installer.
            ClosingForInstall = true;
            CloseAppNow?.Invoke(this, EventArgs.Empty);
        }
    }
}
