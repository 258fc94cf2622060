/*
 * Runs the FullPoints jobs against the FULLPOINTS_ENVIOS_XML table and a local FullPoints server
 * started through TestSupport.StartStandIn. Start writes a Config.ini that points UrlBase at that
 * server and turns each job on or off, then starts ServiceCore. WaitForState polls one row's
 * ENVIADO column until it reaches a given state. The tests cover rows that are sent or marked with
 * an error, a run that ends once a whole batch fails, and account import writing its message to
 * the console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Topshelf.Runtime;
using Xunit;

namespace EvteBex.Tests
{
    /// <summary>The FullPoints jobs, as ServiceCore schedules them from Config.ini.</summary>
    public class FullPointsTests
    {
        /// <summary>
        /// The server, which expects the token TOKEN-FP, is started on first use only, so every
        /// test in the class shares one port.
        /// </summary>
        private static readonly Lazy<int> Portal = new Lazy<int>(() => TestSupport.StartStandIn("FullPoints", "TOKEN-FP"));
        private static string UrlBase => $"http://127.0.0.1:{Portal.Value}/api/ExecuteCustomAction/ExecuteAction";
        private const string InsertRow = "INSERT INTO FULLPOINTS_ENVIOS_XML (REGISTRO, ENVIADO, NOME_CUSTOM_ACTION, PROCEDURE_POS_REQUEST, TSQL_GERAR_CONTEUDO_ENVIO, FULLPOINTS_TRANSACAO) VALUES (@p0, 'N', 'EnviarPontos', 'FULLPOINTS_POS_REQUEST', @p1, @p2)";

        private static ServiceCore Start(bool sendPoints, bool importAccounts)
        {
            TestSupport.WriteConfig($"[Owin]\nHost = localhost\nPort = {TestSupport.FreePort()}\n[Service]\nFullPoints = True\n" +
                $"[FullPoints]\nUrlBase = {UrlBase}\nToken = TOKEN-FP\n" +
                $"SendPointsTransactions = {sendPoints}\nImportNewAccounts = {importAccounts}\n");
            var core = new ServiceCore(new HostSettings { ServiceName = Program.ServiceName });
            Assert.True(core.Start(null));
            return core;
        }

        private static string WaitForState(int registro, string state)
        {
            var watch = Stopwatch.StartNew();
            string current;
            // Single throws if the row is missing. On a 20-second timeout the last value read is
            // returned, so the caller's Assert.Equal reports it.
            while ((current = (string)TestSupport.Rows("SELECT ENVIADO FROM FULLPOINTS_ENVIOS_XML WHERE REGISTRO = @p0", registro).Single()["ENVIADO"]) != state && watch.Elapsed.TotalSeconds < 20)
            {
                Thread.Sleep(200);
            }
            return current;
        }

        [Fact]
        public void SendPointsTransactionsPostsOneRowPerTransactionAndRunsItsProcedure()
        {
            TestSupport.WriteConfig();
            TestSupport.Execute("DELETE FROM FULLPOINTS_ENVIOS_XML");
            const string content = "SET @CONTEUDO_ENVIO = (SELECT '<Pontos><Registro>' || REGISTRO || '</Registro></Pontos>' FROM FULLPOINTS_ENVIOS_XML WHERE REGISTRO = {0})";
            // Rows 1 and 2 share transaction T1 and each builds its XML from its own REGISTRO. Row
            // 3, alone in T2, sets content that is not XML. The asserts below expect row 1 to be
            // sent (S) with its content, response and date stored, row 2 to stay N, and row 3 to
            // be marked E with its error.
            foreach (var row in new[] { new object[] { 1, string.Format(content, 1), "T1" }, new object[] { 2, string.Format(content, 2), "T1" }, new object[] { 3, "SET @CONTEUDO_ENVIO = 'não é XML'", "T2" } })
            {
                TestSupport.Execute(InsertRow, row);
            }

            var core = Start(true, false);
            try
            {
                Assert.Equal("S", WaitForState(1, "S"));
                Assert.Equal("E", WaitForState(3, "E"));
            }
            finally
            {
                core.Stop(null);
            }
            var rows = TestSupport.Rows("SELECT * FROM FULLPOINTS_ENVIOS_XML ORDER BY REGISTRO");
            Assert.Equal("<Pontos><Registro>1</Registro></Pontos>", rows[0]["CONTEUDO_ENVIO"]);
            Assert.Contains("<Acao>EnviarPontos</Acao>", (string)rows[0]["CONTEUDO_RETORNO"]);
            Assert.NotNull(rows[0]["DATA_ENVIO"]);
            Assert.Equal("N", rows[1]["ENVIADO"]);
            Assert.StartsWith("O conteúdo não é XML", (string)rows[2]["ERRO"]);
        }

        [Fact]
        public void SendPointsTransactionsEndsTheRunWhenAFullBatchFails()
        {
            TestSupport.WriteConfig();
            TestSupport.Execute("DELETE FROM FULLPOINTS_ENVIOS_XML");
            foreach (var row in new[] { 1, 2 })
            {
                TestSupport.Execute(InsertRow, row, "SET @CONTEUDO_ENVIO = 'não é XML'", "T" + row);
            }

            // Both rows fill a batch of two and both fail.
            var scheduler = Quartz.Impl.StdSchedulerFactory.GetDefaultScheduler().Result;
            scheduler.Start().Wait();
            // The job is scheduled directly with a ThreadCount of 2, so the two failing rows make
            // up one batch. The test then waits up to 10 seconds for no job to be executing, so a
            // run that kept going fails at Assert.Empty.
            var job = Quartz.JobBuilder.Create<Jobs.FullPoints.SendPointsTransactions>().UsingJobData("ThreadCount", 2).UsingJobData("Token", "TOKEN-FP").UsingJobData("UrlBase", UrlBase).Build();
            scheduler.ScheduleJob(job, Quartz.TriggerBuilder.Create().StartNow().Build()).Wait();
            try
            {
                Assert.Equal("E", WaitForState(2, "E"));
                var watch = Stopwatch.StartNew();
                while (scheduler.GetCurrentlyExecutingJobs().Result.Count > 0 && watch.Elapsed.TotalSeconds < 10) Thread.Sleep(200);
                Assert.Empty(scheduler.GetCurrentlyExecutingJobs().Result);
            }
            finally
            {
                scheduler.Shutdown().Wait();
            }
        }

        [Fact]
        public void ImportNewAccountsRunsWhenEnabled()
        {
            var console = Console.Out;
            var output = new StringWriter();
            // Console output goes to a synchronized StringWriter, so writes from scheduler threads
            // can be read here. The original writer is put back in finally.
            Console.SetOut(TextWriter.Synchronized(output));
            var core = Start(false, true);
            try
            {
                var watch = Stopwatch.StartNew();
                while (!output.ToString().Contains("Teste FullPoints Recebimento de Dados de novas Contas.") && watch.Elapsed.TotalSeconds < 10) Thread.Sleep(100);
            }
            finally
            {
                core.Stop(null);
                Console.SetOut(console);
            }
            Assert.Contains("Teste FullPoints Recebimento de Dados de novas Contas.", output.ToString());
        }
    }
}
