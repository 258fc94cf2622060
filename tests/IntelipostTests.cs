/*
 * Runs IntelipostJob twice against a local server keyed CHAVE-TESTE. It checks how each
 * INTELISPOST_SEND_INTEGRATION row ends up: posted, failed with an error, or left pending. It also
 * checks the label row written to ROBOS_ETIQUETAS for the one row that gets a label.
 */
using System.Linq;
using Xunit;

namespace EvteBex.Tests
{
    public class IntelipostTests
    {
        [Fact]
        public void JobPostsEventsDownloadsLabelsAndRecordsErrors()
        {
            var port = TestSupport.StartStandIn("Intelipost", "CHAVE-TESTE");
            TestSupport.WriteConfig($"[Service]\nIntelipost = True\n[Intelipost]\nUrl = http://127.0.0.1:{port}/api/v1/\nChave = CHAVE-TESTE\n");
            TestSupport.Execute("DELETE FROM INTELISPOST_SEND_INTEGRATION; DELETE FROM INTELIPOST_ATRIBUTOS; DELETE FROM ROBOS_ETIQUETAS");
            // The columns are ID, PEDIDO, TIPO_OPERACAO and NUMERO_VOLUME. Row 3 has an empty
            // order. Rows 4 and 5 are of operation 3 with a volume. Row 6 is a second row for
            // order P100.
            var rows = new[]
            {
                new object[] { 1, "P100", 1, null }, new object[] { 2, "P200", 2, null }, new object[] { 3, "", 1, null },
                new object[] { 4, "P300", 3, "1" }, new object[] { 5, "P400", 3, "1" }, new object[] { 6, "P100", 2, null },
            };
            foreach (var row in rows)
            {
                TestSupport.Execute("INSERT INTO INTELISPOST_SEND_INTEGRATION (ID, PEDIDO, TIPO_OPERACAO, STATUS, DATA_HORA_EVENTO, NUMERO_VOLUME) VALUES (@p0, @p1, @p2, 'N', '2026-12-10 10:00:00', @p3)", row);
            }
            // A row with no event date stays pending and does not stop the rows after it.
            TestSupport.Execute("INSERT INTO INTELISPOST_SEND_INTEGRATION (ID, PEDIDO, TIPO_OPERACAO, STATUS) VALUES (0, 'P050', 1, 'N')");
            TestSupport.Execute("INSERT INTO INTELIPOST_ATRIBUTOS (REGISTRO, NOME, VALOR) VALUES (4, 'IMPRESSORA', 'ZEBRA-01'), (5, 'OUTRO', 'x')");

            new IntelipostJob().Execute(null).Wait();

            var sent = TestSupport.Rows("SELECT * FROM INTELISPOST_SEND_INTEGRATION ORDER BY ID");
            // In ID order 0 to 6: row 0 has no event date and stays N; rows 1 and 2 are sent; row
            // 3 fails on its empty order; row 4 is sent and gets a label; row 5 fails because its
            // only attribute is not IMPRESSORA; and row 6 waits behind row 1 of the same order.
            Assert.Equal(new[] { "N", "S", "S", "N", "S", "N", "N" }, sent.Select(r => (string)r["STATUS"]));
            Assert.NotNull(sent[1]["DATA_INTEGRACAO"]);
            Assert.Equal("order_number é obrigatório.", sent[3]["ERRO"]);
            Assert.Contains("IMPRESSORA", (string)sent[5]["ERRO"]);
            Assert.Null(sent[6]["DATA_INTEGRACAO"]);
            var label = TestSupport.Rows("SELECT * FROM ROBOS_ETIQUETAS").Single();
            Assert.Equal("P300.pdf", label["NOME_ARQUIVO"]);
            Assert.Equal("ZEBRA-01", label["IMPRESSORA"]);
            Assert.Equal("N", label["IMPRESSA"]);
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString((byte[])label["CONTEUDO_ARQUIVO"]));

            // The second row of order P100 goes in the next run, once the first is done.
            new IntelipostJob().Execute(null).Wait();
            Assert.Equal("S", TestSupport.Rows("SELECT STATUS FROM INTELISPOST_SEND_INTEGRATION WHERE ID = 6").Single()["STATUS"]);
        }
    }
}
