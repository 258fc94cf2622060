/*
 * Checks the auto-update job through a recording host. A newer version offered through the
 * AUTOMATICUPDATER_SOURCE file must stop the service exactly once and set FechandoParaInstalar. A
 * missing source must only log the failed check and leave the service running.
 */
using System;
using System.IO;
using EvteBex.Jobs.AutoUpdate;
using Topshelf;
using Topshelf.Runtime;
using Xunit;

namespace EvteBex.Tests
{
    public class AutoUpdateTests
    {
        private class RecordingHost : HostControl
        {
            public int Stops;
            public void Stop() { Stops++; }
        }

        private static RecordingHost RunCheck(string offeredVersion)
        {
            var source = Path.GetTempFileName();
            File.WriteAllText(source, offeredVersion);
            // A null offered version clears the variable, so the job runs with no source at all,
            // even though a temp file was still created above.
            Environment.SetEnvironmentVariable("AUTOMATICUPDATER_SOURCE", offeredVersion == null ? null : source);
            var host = new RecordingHost();
            // As Program joins them: the core is built before start, and the host is handed over after it.
            Program.CurrentWindowsServiceCore = new ServiceCore(new HostSettings { ServiceName = Program.ServiceName });
            Program.CurrentWindowsServiceCore.ServiceHostControl = host;
            Program.CurrentWindowsServiceCore.AutoUpdate.ServicoTotalmenteCarregado();
            new AutoUpdateWindowsServiceJob().Execute(null).Wait();
            return host;
        }

        [Fact]
        public void NewerVersionStopsTheServiceThroughItsHost()
        {
            var host = RunCheck("9999.0.0.0");
            Assert.Equal(1, host.Stops);
            Assert.True(Program.CurrentWindowsServiceCore.AutoUpdate.FechandoParaInstalar);
        }

        [Fact]
        public void MissingSourceLogsTheFailedCheckAndLeavesTheServiceRunning()
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "AutoUpdate.log");
            // Only the log text written after this offset is searched, so a message left in
            // AutoUpdate.log by an earlier run cannot make the test pass.
            var logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            Assert.Equal(0, RunCheck(null).Stops);
            Assert.Contains("Falha ao verificar a existência de novas Versões", File.ReadAllText(log).Substring(logged));
        }
    }
}
