/*
 * Holds the outcome of sending one Reinf batch. The constructor sets ID to zero and every string
 * to empty, so a result that fails early still carries empty strings rather than nulls.
 */
namespace EvteBex
{
    public class EnvioLoteRetorno
    {

        public EnvioLoteRetorno()
        {
            ID = decimal.Zero;
            Xml_Tx2 = "";
            Xml_Assinado = "";
            Lote = "";
            Mensagem_Sefaz = "";
            Mensagem_Erro = "";

        }
        public decimal ID { get; set; }
        public string Xml_Tx2 { get; set; }
        public string Xml_Assinado { get; set; }
        public string Lote { get; set; }
        public string Mensagem_Sefaz { get; set; }
        public string Mensagem_Erro { get; set; }
    }
}
