/*
 * Quartz job that runs every 30 seconds when FullPoints account import is enabled; each run only
 * writes a fixed console message.
 */
using System;
using Quartz;
using Newtonsoft.Json;
using RestSharp;

namespace EvteBex.Jobs.FullPoints
{
    [DisallowConcurrentExecution]
    public class ImportNewAccountsJob : IJob
    {
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            await Console.Out.WriteLineAsync("Teste FullPoints Recebimento de Dados de novas Contas.");
        }
    }
}
