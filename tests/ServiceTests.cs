/*
 * Starts ServiceCore with a Config.ini that holds only the Owin section. It checks that start
 * fills in the other sections, creates the IntelipostEtiquetas folder and serves a dashboard page
 * on the configured port that names the scheduled jobs, and that stop shuts the default Quartz
 * scheduler down. The assembly attribute turns off parallel test runs, as the tests share the
 * service directory, Config.ini, the database and the default scheduler.
 */
using System;
using System.IO;
using System.Net.Http;
using Quartz.Impl;
using Topshelf;
using Topshelf.Runtime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvteBex.Tests
{
    public class ServiceTests
    {
        private class RecordingHost : HostControl
        {
            public int Stops;
            public void Stop() { Stops++; }
        }

        [Fact]
        public void StartCreatesConfigSchedulesJobsAndPublishesDashboard()
        {
            var directory = ConfigHelper.ServiceDirectory();
            var port = TestSupport.FreePort();
            File.WriteAllText(Path.Combine(directory, "Config.ini"), $"[Owin]\nHost = localhost\nPort = {port}\n");
            // The folder is deleted first, so finding it afterwards shows that Start created it.
            if (Directory.Exists(Path.Combine(directory, "IntelipostEtiquetas"))) Directory.Delete(Path.Combine(directory, "IntelipostEtiquetas"), true);

            var core = new ServiceCore(new HostSettings { ServiceName = Program.ServiceName });
            Assert.True(core.Start(new RecordingHost()));
            var scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            try
            {
                var config = File.ReadAllText(Path.Combine(directory, "Config.ini"));
                Assert.Contains("[Banco]", config);
                Assert.Contains("[FullPoints]", config);
                Assert.Contains($"Port = {port}", config);
                Assert.True(Directory.Exists(Path.Combine(directory, "IntelipostEtiquetas")));

                var page = new HttpClient().GetStringAsync($"http://localhost:{port}/{ServiceCore.DashBoardUrlPath}").Result;
                foreach (var job in new[] { "job_send_reinf", "job_consult_reinf", "job_send_esocial", "job_consult_esocial", "job_intelipost" })
                {
                    Assert.Contains(job, page);
                }
            }
            finally
            {
                core.Stop(new RecordingHost());
            }
            Assert.True(scheduler.IsShutdown);
        }
    }
}
