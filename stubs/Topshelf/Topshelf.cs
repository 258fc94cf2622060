// Stand-in for Topshelf (not served by NuGet; no Windows service manager here): a console host
// that runs the service until Ctrl+C and runs the install hooks. Only the members EvteBex calls.
using System;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;
using Topshelf.Runtime;

namespace Topshelf.Runtime
{
    public class HostSettings
    {
        public string ServiceName { get; set; }
        public string InstanceName { get; set; }
    }

    public class InstallHostSettings : HostSettings { }
}

namespace Topshelf
{
    public interface HostControl
    {
        void Stop();
    }

    public interface ServiceControl
    {
        bool Start(HostControl hostControl);
        bool Stop(HostControl hostControl);
    }

    public interface ServiceRecoveryConfigurator
    {
        void OnCrashOnly();
        void RestartService(int delayInMinutes);
        void SetResetPeriod(int days);
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal Func<HostSettings, T> Factory;
        internal Func<T, HostControl, bool> Started;
        internal Func<T, HostControl, bool> Stopped;
        internal Action<HostControl> AfterStarted;

        public void ConstructUsing(Func<HostSettings, T> factory) { Factory = factory; }
        public void WhenStarted(Func<T, HostControl, bool> start) { Started = start; }
        public void WhenStopped(Func<T, HostControl, bool> stop) { Stopped = stop; }
        public void AfterStartingService(Action<HostControl> callback) { AfterStarted = callback; }
    }

    public class HostConfigurator : ServiceRecoveryConfigurator
    {
        internal readonly HostSettings Settings = new HostSettings();
        internal Func<HostControl, int> RunService;
        internal Action<InstallHostSettings> Before, After;
        internal Action<Exception> ExceptionHandler = e => Console.Error.WriteLine(e);

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var configurator = new ServiceConfigurator<T>();
            configure(configurator);
            RunService = host => ((ConsoleHost)host).Run(configurator, Settings);
        }

        /// <summary>
        /// These settings and the recovery options below are accepted and dropped, whereas Topshelf
        /// keeps them for the service it installs.
        /// </summary>
        public void StartAutomatically() { }
        public void RunAsLocalSystem() { }
        public void DependsOnEventLog() { }
        public void SetDescription(string description) { }
        public void SetDisplayName(string name) { }
        public void SetServiceName(string name) { Settings.ServiceName = name; }
        public void BeforeInstall(Action<InstallHostSettings> callback) { Before = callback; }
        public void AfterInstall(Action<InstallHostSettings> callback) { After = callback; }
        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) { configure(this); }
        public void OnCrashOnly() { }
        public void RestartService(int delayInMinutes) { }
        public void SetResetPeriod(int days) { }
        public void OnException(Action<Exception> handler) { ExceptionHandler = handler; }
    }

    /// <summary>Runs the service in the console until Ctrl+C (SIGINT or SIGTERM) or HostControl.Stop().</summary>
    public class ConsoleHost : HostControl
    {
        private readonly ManualResetEvent stopRequested = new ManualResetEvent(false);

        public void Stop() { stopRequested.Set(); }

        internal int Run<T>(ServiceConfigurator<T> service, HostSettings settings) where T : class
        {
            var instance = service.Factory(settings);
            if (!service.Started(instance, this))
            {
                return 1067;
            }
            service.AfterStarted?.Invoke(this);
            var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            new Thread(() => { UnixSignal.WaitAny(signals); Stop(); }) { IsBackground = true }.Start();
            stopRequested.WaitOne();
            service.Stopped(instance, this);
            // The process ends here, as a service's does once it has stopped; Mono would otherwise
            // wait for ever on a job that is still in an HTTP call.
            Environment.Exit(0);
            return 0;
        }
    }

    public static class HostFactory
    {
        /// <summary>
        /// Returns a plain int, where Topshelf returns its TopshelfExitCode enum.
        /// </summary>
        public static int Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            var args = Environment.GetCommandLineArgs();
            var command = args.Length > 1 ? args[1].ToLowerInvariant() : "run";
            var install = new InstallHostSettings { ServiceName = configurator.Settings.ServiceName, InstanceName = configurator.Settings.InstanceName };
            try
            {
                switch (command)
                {
                    // "install" only calls the two hooks in turn and never registers a service,
                    // unlike Topshelf. Every other command, including uninstall and start, runs
                    // the service in the console.
                    case "install":
                        configurator.Before?.Invoke(install);
                        configurator.After?.Invoke(install);
                        return 0;
                    default:
                        return configurator.RunService(new ConsoleHost());
                }
            }
            catch (Exception e)
            {
                configurator.ExceptionHandler(e);
                return 1064;
            }
        }
    }
}
