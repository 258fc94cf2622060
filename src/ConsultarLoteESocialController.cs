/*
 * Runs one eSocial status query pass. It reads the pending batches, builds one spdESocial from the
 * distinct connection settings among them, queries each batch, and saves each result through the
 * return repository.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace EvteBex
{
	public class ConsultarLoteESocialController
    {
        private IService<ConsultaLote> UoWConsultaLote;
        private IService<ConsultaLoteRetorno> UoWConsultaRetorno;

        public ConsultarLoteESocialController()
        {
            this.UoWConsultaLote = new ConsultaLoteESocialRepository();
            this.UoWConsultaRetorno = new ConsultaLoteRetornoESocialRepository();
        }

        public void ConsultarLote()
        {
            // The repository returns a loaded list, so both loops below walk the same rows without
            // querying the database again.
            IEnumerable<ConsultaLote> pendings = this.UoWConsultaLote.GetAll();

            List<Parameters> parametesOriginal = new List<Parameters>();
            foreach (var pending in pendings)
            {
                parametesOriginal.Add(new Parameters()
                {
                    Ambiente = pending.Tipo_Ambiente,
                    Certificado = pending.Certificado,
                    Empresa_Usuaria = pending.Empresa_Usuaria,
                    Inscricao_Federal = pending.Inscricao_Federal_Certificado,
                    Inscricao_Federal_Transmissor = pending.Inscricao_Federal_Transmissor
                });
            }

            IspdESocial spdESocial;
            // GroupBy on an anonymous type compares all five fields by value, so three pending
            // batches with the same environment, certificate, company and IDs give a single
            // Parameters entry.
            List<Parameters> parametesNoRepeat = parametesOriginal.GroupBy(p => new { p.Ambiente, p.Certificado, p.Empresa_Usuaria, p.Inscricao_Federal, p.Inscricao_Federal_Transmissor })
                                                 .Select(g => g.First()).ToList();
            // With no pending batches, this is still built with an empty list and the loop below
            // does nothing.
            spdESocial = new spdESocial(parametesNoRepeat);

            // An exception from the query or the save stops the loop: results already saved stay
            // saved, and the remaining batches wait for a later run.
            foreach (var pending in pendings)
            {
                ConsultaLoteRetorno retorno = spdESocial.ConsultarLote(pending.Lote, pending.Empresa_Usuaria);
                // The pending row's ID is copied onto the result so that Save passes it to the
                // procedure as the queue key.
                retorno.ID = pending.ID;
                this.UoWConsultaRetorno.Save(retorno);
            }
        }
    }
}
