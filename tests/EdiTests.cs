/*
 * Checks that the service keeps one Quartz job per row of EdiConfigurations in the "Edi Export and
 * Import Job Group". It starts ServiceCore with Edi enabled and expects jobs for the two rows. It
 * then changes the table, fires the one job in the Managers group by hand, and expects the group
 * to follow the new rows.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Topshelf.Runtime;
using Xunit;

namespace EvteBex.Tests
{
    public class EdiTests
    {
        /// <summary>
        /// Polls the group every 200 ms until its sorted job names equal the expected ones or 20
        /// seconds pass. It then returns the names it last saw, so a timeout shows up as a failed
        /// Assert.Equal that prints the real list.
        /// </summary>
        private static string[] EdiJobs(IScheduler scheduler, params string[] expected)
        {
            var watch = Stopwatch.StartNew();
            string[] names;
            while (!(names = scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("Edi Export and Import Job Group")).Result.Select(k => k.Name).OrderBy(n => n).ToArray()).SequenceEqual(expected) && watch.Elapsed.TotalSeconds < 20)
            {
                Thread.Sleep(200);
            }
            return names;
        }

        [Fact]
        public void ManagerKeepsOneJobPerConfiguration()
        {
            TestSupport.WriteConfig($"[Owin]\nHost = localhost\nPort = {TestSupport.FreePort()}\n[Service]\nEdi = True\n");
            TestSupport.Execute("DELETE FROM EdiConfigurations");
            TestSupport.Execute("INSERT INTO EdiConfigurations (EDI_CONFIGURACAO, NOME, TIPO_SAIDA) VALUES (7, 'EDI A', 1), (9, 'EDI B', 1)");

            var core = new ServiceCore(new HostSettings { ServiceName = Program.ServiceName });
            Assert.True(core.Start(null));
            try
            {
                var scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
                Assert.Equal(new[] { "EDI A", "EDI B" }, EdiJobs(scheduler, "EDI A", "EDI B"));
                // Each job's data map carries the EDI_CONFIGURACAO key of its row under
                // EdiConfigucaoId, which is 7 for EDI A.
                Assert.Equal(7, scheduler.GetJobDetail(new JobKey("EDI A", "Edi Export and Import Job Group")).Result.JobDataMap.GetInt("EdiConfigucaoId"));

                TestSupport.Execute("DELETE FROM EdiConfigurations WHERE EDI_CONFIGURACAO = 9");
                TestSupport.Execute("INSERT INTO EdiConfigurations (EDI_CONFIGURACAO, NOME, TIPO_SAIDA) VALUES (11, 'EDI C', 1)");
                // Single throws unless the Managers group holds exactly one job. After it runs,
                // row 9 is gone and row 11 is new, so EDI B should be removed and EDI C added.
                scheduler.TriggerJob(scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("Managers")).Result.Single()).Wait();

                Assert.Equal(new[] { "EDI A", "EDI C" }, EdiJobs(scheduler, "EDI A", "EDI C"));
            }
            finally
            {
                core.Stop(null);
            }
        }
    }
}
