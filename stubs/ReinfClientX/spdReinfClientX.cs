// Stand-in for the ReinfClientX COM component (see stubs/SpedClientX/SpedClient.cs): the coclasses that
// join the interfaces in src/ReinfClientX.
using SpedClientX;

namespace ReinfClientX
{
    public class spdReinfClientX : SpedClient
    {
        public VersaoManualKind VersaoManual { get; set; }
        public AmbienteKind Ambiente { get; set; }
        protected override string Root => "Reinf";

        public IspdRetEnviarLoteEventos EnviarLoteEventos(string xmlAssinado)
        {
            // The batch is only written to a folder by SpedService and a fixed message comes back;
            // unlike the real component, nothing reaches the Reinf web service.
            return new spdRetEnviarLoteEventos { IdLote = Servico.Receber(xmlAssinado, CpfCnpjEmpregador), Mensagem = "Lote recebido com sucesso." };
        }

        public IspdRetConsultarLote ConsultarLoteEventos(string lote)
        {
            var resultado = Servico.Consultar(lote);
            return new spdRetConsultarLote { NumeroProtocolo = resultado.NumeroProtocolo, Mensagem = resultado.Mensagem, Status = resultado.Status, Eventos = resultado.Eventos };
        }
    }

    public class spdRetEnviarLoteEventos : SpedEnvioResultado, IspdRetEnviarLoteEventos { }

    public class spdRetConsultarLote : SpedLoteResultado, IspdRetConsultarLote
    {
        public spdRetConsultarLoteItem this[int aIndex] => new spdRetConsultarLoteItem(Eventos[aIndex]);
    }

    public class spdRetConsultarLoteItem : SpedEventoResultado, IspdRetConsultarLoteItem
    {
        public spdRetConsultarLoteItem(SpedEventoResultado evento)
        {
            (IdEvento, NumeroRecibo, cStat, Status, Ocorrencias) = (evento.IdEvento, evento.NumeroRecibo, evento.cStat, evento.Status, evento.Ocorrencias);
        }

        public spdRetConsultarLoteOcorrencia this[int aIndex] => new spdRetConsultarLoteOcorrencia { Codigo = Ocorrencias[aIndex][0], Descricao = Ocorrencias[aIndex][1] };
    }

    public class spdRetConsultarLoteOcorrencia : SpedOcorrencia, IspdRetConsultarLoteOcorrencia { }
}
