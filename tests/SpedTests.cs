/*
 * Runs the Reinf and eSocial send and query jobs against a seeded table and checks what each job
 * writes back to its rows. Seed creates the certificate, clears the table and inserts six rows:
 * four that should go through and two that should fail before sending. SendAndQuery runs the send
 * job, checks the results, then runs the query job and checks the stored protocols, statuses and
 * events. Each test writes its config before seeding, since the jobs run right after.
 */
using System.Linq;
using Quartz;
using Xunit;

namespace EvteBex.Tests
{
    /// <summary>Send and query of Reinf and eSocial batches, through the jobs, on the SQL Server stand-in.</summary>
    public class SpedTests
    {
        private const string Tx2 = "INCLUIRR1000\ntpAmb_4=2\nnrInsc_8=11222333\nSALVARR1000\n";

        private static void Seed(string table)
        {
            // Makes the certificate named in the good rows, so only row 4's certificate name is
            // absent.
            TestSupport.Run($"'{TestSupport.Root}/stubs/SpedClientX/make-certificate.sh' 'EMPRESA TESTE LTDA'");
            TestSupport.Execute($"DELETE FROM {table}");
            var rows = new[]
            {
                new object[] { 1, 10, "11.222.333/0001-81", "EMPRESA TESTE LTDA", Tx2 },
                new object[] { 2, 20, "11.444.777/0001-61", "EMPRESA TESTE LTDA", Tx2 },
                new object[] { 3, 30, "11.222.333/0001-81", "EMPRESA TESTE LTDA", "isto não é TX2" },
                new object[] { 4, 40, "11.222.333/0001-81", "CERTIFICADO QUE NAO EXISTE", Tx2 },
                new object[] { 5, 50, "11.222.333/0001-80", "EMPRESA TESTE LTDA", Tx2 },
                // The first row's company again, with its registration written another way.
                new object[] { 6, 10, "11222333000181", "EMPRESA TESTE LTDA", Tx2 },
            };
            foreach (var row in rows)
            {
                // The @p0 to @p4 parameters take the five row values in order, while environment
                // type 3 and the transmitter registration are the same for every row.
                TestSupport.Execute($"INSERT INTO {table} (ID, Empresa_Usuaria, Tipo_Ambiente, Inscricao_Federal_Transmissor, Inscricao_Federal_Certificado, Certificado, TX2) VALUES (@p0, @p1, 3, '11222333000181', @p2, @p3, @p4)", row);
            }
        }

        private static void SendAndQuery(string table, IJob send, IJob query)
        {
            // Passes no job context and waits on the task, so the table is read only after the job
            // has finished.
            send.Execute(null).Wait();

            var sent = TestSupport.Rows($"SELECT * FROM {table} ORDER BY ID");
            // Because of ORDER BY ID, indexes 0, 1, 4 and 5 are IDs 1, 2, 5 and 6.
            foreach (var good in new[] { sent[0], sent[1], sent[4], sent[5] })
            {
                Assert.StartsWith("<", (string)good["XML_TX2"]);
                Assert.Contains("<Signature", (string)good["XML_ASSINADO"]);
                Assert.NotNull(good["LOTE"]);
                Assert.Null(good["MENSAGEM_ERRO"]);
            }
            Assert.Contains("TX2", (string)sent[2]["MENSAGEM_ERRO"]);
            Assert.Contains("CERTIFICADO QUE NAO EXISTE", (string)sent[3]["MENSAGEM_ERRO"]);
            Assert.Null(sent[2]["LOTE"]);

            query.Execute(null).Wait();

            var queried = TestSupport.Rows($"SELECT * FROM {table} ORDER BY ID");
            foreach (var row in new[] { queried[0], queried[1], queried[4], queried[5] })
            {
                // The protocol is the batch number with a P in front, so batch 7 gives P7.
                Assert.Equal("P" + row["LOTE"], row["PROTOCOLO"]);
                Assert.Equal("Processado", row["STATUS"]);
                Assert.Equal("N", row["CONSULTA_PENDENTE"]);
            }
            // The first event's receipt is the batch number followed by ".1".
            Assert.Contains($"<NumeroRecibo>{queried[0]["LOTE"]}.1</NumeroRecibo>", (string)queried[0]["EVENTOS"]);
            // Row ID 5 is sent, but its event comes back rejected and quotes the registration
            // without punctuation.
            Assert.Contains("<Status>Rejeitado</Status>", (string)queried[4]["EVENTOS"]);
            Assert.Contains("11222333000180", (string)queried[4]["EVENTOS"]);
            Assert.Null(queried[2]["PROTOCOLO"]);
        }

        [Fact]
        public void ReinfBatchesAreSentThenQueried()
        {
            TestSupport.WriteConfig("[Service]\nReinf = True\n");
            Seed("REINF_CONTEUDO");
            SendAndQuery("REINF_CONTEUDO", new EnvioReinfJob(), new ConsultaReinfJob());
            Assert.Equal("Lote recebido com sucesso.", TestSupport.Rows("SELECT MENSAGEM_ENVIO FROM REINF_CONTEUDO WHERE ID = 1").Single()["MENSAGEM_ENVIO"]);
        }

        [Fact]
        public void ESocialBatchesAreSentThenQueried()
        {
            TestSupport.WriteConfig("[Service]\neSocial = True\n");
            Seed("ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO");
            SendAndQuery("ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO", new EnvioESocialJob(), new ConsultarESocialJob());
            Assert.Equal("Lote recebido com sucesso.", TestSupport.Rows("SELECT MENSAGEM_SEFAZ FROM ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO WHERE ID = 1").Single()["MENSAGEM_SEFAZ"]);
        }
    }
}
