using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("EvteBex.Tests.StandInsFramework", "EvteBex.Tests")]

namespace EvteBex.Tests
{
    /// <summary>
    /// Starts the stand-ins under stubs/ once per test run (the SQL Server one on a free port with
    /// a fresh data file) and writes Config.ini beside the tests so that the service's code reaches them.
    /// </summary>
    internal static class TestSupport
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public static readonly List<Process> StandIns = new List<Process>();
        private static readonly Lazy<int> DatabasePort = new Lazy<int>(() => StartStandIn("SqlServer", Path.Combine(Path.GetTempPath(), $"evtebex-tests-{Guid.NewGuid():N}.db")));

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts stubs/NAME (a net10.0 program) with its arguments and a free port last; returns the port.</summary>
        public static int StartStandIn(string name, params string[] arguments)
        {
            var port = FreePort();
            var dll = Path.Combine(Root, "stubs", name, "bin", "Debug", "net10.0", name + ".dll");
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" \"{string.Join("\" \"", arguments)}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            StandIns.Add(process);
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return port;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>Config.ini with the database stand-in and the given sections, completed by the service's own code.</summary>
        public static void WriteConfig(string sections = "")
        {
            File.WriteAllText(Path.Combine(ConfigHelper.ServiceDirectory(), "Config.ini"),
                $"[Banco]\nHost = 127.0.0.1,{DatabasePort.Value}\nName = ERP\nUser = evtebex\nPass = evtebex\n{sections}\n");
            ConfigHelper.AtualizaArquivoConfig();
        }

        public static int Execute(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(Context<object>.getConnetionString()))
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static List<Dictionary<string, object>> Rows(string sql, params object[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var connection = new SqlConnection(Context<object>.getConnetionString()))
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (var i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>The values are bound as @p0, @p1, ...</summary>
        private static SqlCommand Command(SqlConnection connection, string sql, object[] values)
        {
            connection.Open();
            var command = new SqlCommand(sql, connection);
            for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        public static void Run(string command)
        {
            using (var process = Process.Start(new ProcessStartInfo("bash", $"-c \"{command}\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }
    }

    /// <summary>xunit's own end of the run: the stand-ins that the tests started end with it.</summary>
    public class StandInsFramework : XunitTestFramework, IDisposable
    {
        public StandInsFramework(IMessageSink messageSink) : base(messageSink) { }

        public new void Dispose()
        {
            TestSupport.StandIns.ForEach(process => process.Kill());
            base.Dispose();
        }
    }
}
