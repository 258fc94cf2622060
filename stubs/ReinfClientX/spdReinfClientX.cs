// Stand-in for the ReinfClientX COM component (see stubs/SpedClientX/SpedClient.cs): the coclasses that
// join the interfaces in src/ReinfClientX.
using System.Linq;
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
            return new spdRetEnviarLoteEventos { IdLote = Servico.Receber(xmlAssinado, CpfCnpjEmpregador), Mensagem = "Lote recebido com sucesso." };
        }

        public IspdRetConsultarLote ConsultarLoteEventos(string lote)
        {
            return new spdRetConsultarLote(Servico.Consultar(lote));
        }
    }

    public class spdRetEnviarLoteEventos : IspdRetEnviarLoteEventos
    {
        public string IdLote { get; set; }
        public string Mensagem { get; set; }
    }

    public class spdRetConsultarLote : IspdRetConsultarLote
    {
        private readonly SpedLoteResultado lote;
        public spdRetConsultarLote(SpedLoteResultado resultado) { lote = resultado; }
        public string NumeroProtocolo => lote.NumeroProtocolo;
        public string Mensagem => lote.Mensagem;
        public string Status => lote.Status;
        public int Count() => lote.Eventos.Count;
        public spdRetConsultarLoteItem this[int aIndex] => new spdRetConsultarLoteItem(lote.Eventos[aIndex]);
    }

    public class spdRetConsultarLoteItem : IspdRetConsultarLoteItem
    {
        private readonly SpedEventoResultado evento;
        public spdRetConsultarLoteItem(SpedEventoResultado resultado) { evento = resultado; }
        public string NumeroRecibo => evento.NumeroRecibo;
        public string IdEvento => evento.IdEvento;
        public string cStat => evento.cStat;
        public string Status => evento.Status;
        public int Count() => evento.Ocorrencias.Count;
        public spdRetConsultarLoteOcorrencia this[int aIndex] => new spdRetConsultarLoteOcorrencia { Codigo = evento.Ocorrencias[aIndex][0], Descricao = evento.Ocorrencias[aIndex][1] };
    }

    public class spdRetConsultarLoteOcorrencia : IspdRetConsultarLoteOcorrencia
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
    }
}
