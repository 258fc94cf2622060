/*
 * Runs one eSocial send pass. It reads the pending batches, builds one spdESocial from the
 * distinct connection settings among them, sends each batch's TX2 content, and saves each send
 * result with the pending row's ID.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace EvteBex
{
	public class EnvioLotePendenteESocialController
    {
        private IService<EnvioLotePendente> UoWEnvioLotePendente;
        private IService<EnvioLoteRetorno> UoWEnvioLoteRetorno;

        public EnvioLotePendenteESocialController()
        {
            this.UoWEnvioLotePendente = new EnvioLotePendenteESocialRepository();
            this.UoWEnvioLoteRetorno = new EnvioLoteRetornoESocialRepository();
        }

        public void EnviarLotePendente()
        {
            // The repository returns a loaded list, so both loops below walk the same rows without
            // running the procedure a second time.
            IEnumerable<EnvioLotePendente> pendings = this.UoWEnvioLotePendente.GetAll();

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
            // The five fields are compared by value, so pending rows that share all of them, for
            // example two batches for one company and certificate, give a single Parameters entry.
            List<Parameters> parametesNoRepeat = parametesOriginal.GroupBy(p => new { p.Ambiente, p.Certificado, p.Empresa_Usuaria, p.Inscricao_Federal, p.Inscricao_Federal_Transmissor, })
                                                 .Select(g => g.First()).ToList();
            // With no pending rows, this is still built with an empty list and the send loop does
            // nothing.
            spdESocial = new spdESocial(parametesNoRepeat);


            // Each batch is sent and saved before the next one. An exception stops the loop,
            // leaving earlier results saved and later batches unsent.
            foreach (var pending in pendings)
            {
                EnvioLoteRetorno retorno = spdESocial.EnviarEvento(pending.TX2, pending.Empresa_Usuaria);
                // The result carries the pending row's ID so that Save passes it as
                // @ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO.
                retorno.ID = pending.ID;
                this.UoWEnvioLoteRetorno.Save(retorno);
            }
        }
    }
}
