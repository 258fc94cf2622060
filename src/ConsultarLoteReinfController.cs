using System.Collections.Generic;
using System.Linq;

namespace EvteBex
{
    /// <summary>
    /// Queries the processing status of every batch returned by the repository and stores one
    /// return record per batch.
    /// </summary>
    public class ConsultarLoteReinfController
    {

        private IService<ConsultaLote> UoWConsultaLote;
        private IService<ConsultaLoteRetorno> UoWConsultaRetorno;

        private static NLog.Logger logger = NLog.LogManager.GetLogger("ConsultaReinfService");

        public ConsultarLoteReinfController()
        {
            UoWConsultaLote = new ConsultaLoteReinfRepository();
            UoWConsultaRetorno = new ConsultaLoteRetornoReinfRepository();
            
        }
        public void ConsultarLote()
        {
            // para poder montar o objeto do spd eu preciso buscar primeiro todos os lotes 
            var listLotesConsulta = UoWConsultaLote.GetAll();
            // Every batch contributes its parameters here, duplicates included; they are collapsed
            // below before the client is built.
            List<Parameters> ParametrosReinf = new List<Parameters>();

            foreach (var itemConsulta in listLotesConsulta)
            {
                Parameters AParametros = new Parameters();
                AParametros.Ambiente = itemConsulta.Tipo_Ambiente;
                AParametros.Certificado = itemConsulta.Certificado;
                AParametros.Empresa_Usuaria = itemConsulta.Empresa_Usuaria;
                AParametros.Inscricao_Federal = itemConsulta.Inscricao_Federal_Certificado;
                AParametros.Inscricao_Federal_Transmissor = itemConsulta.Inscricao_Federal_Transmissor;
                ParametrosReinf.Add(AParametros);
            }

            // One client is built per distinct parameter set; the client dictionary is keyed only
            // by Empresa_Usuaria, so of two distinct sets for the same Empresa_Usuaria the last
            // one is used.
            IspdReinf srv = new spdReinf(ParametrosReinf.GroupBy(p=> new { p.Ambiente, p.Certificado, p.Empresa_Usuaria, p.Inscricao_Federal, p.Inscricao_Federal_Transmissor }).Select(g=>g.First()).ToList());

            // é necessário consultar o lote por lote
            foreach (var itemConsulta in listLotesConsulta)
            {
                // Any exception from the query or the save escapes this loop, so the batches after
                // the failing one are not queried in this run.
                var Retorno = srv.ConsultarLote(itemConsulta.Lote, itemConsulta.Empresa_Usuaria);
                // The result carries the ID of the batch row it came from, so the saved return can
                // be linked back to that row.
                Retorno.ID = itemConsulta.ID;
                UoWConsultaRetorno.Save(Retorno);
            }
        }
    }
}
