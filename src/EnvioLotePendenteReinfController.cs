using System.Collections.Generic;
using System.Linq;

namespace EvteBex
{
    /// <summary>
    /// Sends every pending batch to Reinf and saves one return record per batch, including failed
    /// sends.
    /// </summary>
    public class EnvioLotePendenteReinfController
    {

        private IService<EnvioLotePendente> UoWEnvioLotePendente;
        private IService<EnvioLoteRetorno> UoWEnvioLoteRetorno;

        private static NLog.Logger logger = NLog.LogManager.GetLogger("EnvioReinfService");

        public EnvioLotePendenteReinfController()
        {
            UoWEnvioLotePendente = new EnvioLotePendenteReinfRepository();
            UoWEnvioLoteRetorno = new EnvioLoteRetornoReinfRepository();
        }
        public void EnviarLotePendente()
        {
            // para poder montar o objeto do spd eu preciso buscar primeiro todos os lotes pendentes
            var listLotePendente = UoWEnvioLotePendente.GetAll();
            List<Parameters> ParametrosReinf = new List<Parameters>();

            foreach (var itemLote in listLotePendente)
            {
                Parameters AParametros = new Parameters();
                AParametros.Ambiente = itemLote.Tipo_Ambiente;
                AParametros.Certificado = itemLote.Certificado;
                AParametros.Empresa_Usuaria = itemLote.Empresa_Usuaria;
                AParametros.Inscricao_Federal = itemLote.Inscricao_Federal_Certificado;
                AParametros.Inscricao_Federal_Transmissor = itemLote.Inscricao_Federal_Transmissor;
                ParametrosReinf.Add(AParametros);
            }

            // Parameter sets are deduplicated here, but a company appearing with two different
            // certificates or environments still gives two sets with the same Empresa_Usuaria,
            // of which spdReinf keeps the last.
            IspdReinf srv = new spdReinf(ParametrosReinf.GroupBy(p => new { p.Ambiente, p.Certificado, p.Empresa_Usuaria, p.Inscricao_Federal, p.Inscricao_Federal_Transmissor }).Select(g => g.First()).ToList());

            // é necessário enviar o lote por lote
            foreach (var itemLote in listLotePendente)
            {


                logger.Debug($"Enviado o lote com ID {itemLote.ID}");
                // The full TX2 content is written to the debug log.
                logger.Debug($"TX2 {itemLote.TX2}");
                logger.Debug($"Empresa usuaria {itemLote.Empresa_Usuaria}");

                // EnviarEvento reports failures in Mensagem_Erro instead of throwing, so every
                // batch gets a return record.
                var Retorno = srv.EnviarEvento(itemLote.TX2, itemLote.Empresa_Usuaria);
                // The ID is set after the send because EnviarEvento returns an object that does
                // not know the batch row.
                Retorno.ID = itemLote.ID;
                UoWEnvioLoteRetorno.Save(Retorno);
            }

        }

    }
}
