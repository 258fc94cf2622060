/*
 * Persists a send result by executing the REINF_ENVIO_RETORNO stored procedure instead of
 * inserting through the entity set. Any failure is logged with the batch ID and rethrown.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace EvteBex
{
    class EnvioLoteRetornoReinfRepository : Context<EnvioLoteRetorno>, IService<EnvioLoteRetorno>
    {

        private static NLog.Logger logger = NLog.LogManager.GetLogger("EnvioReinfService");

        public override int Save(EnvioLoteRetorno AParam)
        {
            try
            {
                SqlParameter[] sqlParameter = 
                {
                    new SqlParameter("@REINF_CONTEUDO",AParam.ID),
                    new SqlParameter("@XML_TX2",AParam.Xml_Tx2),
                    new SqlParameter("@XML_ASSINADO",AParam.Xml_Assinado),
                    new SqlParameter("@LOTE",AParam.Lote.ToString()),
                    new SqlParameter("@MENSAGEM_ESOCIAL",AParam.Mensagem_Sefaz.ToString()),
                    new SqlParameter("@MENSAGEM_ERRO",AParam.Mensagem_Erro)
                    };

                // SqlQuery is lazy, and Count() enumerates it, which is what actually runs the
                // procedure. The return value is the number of rows the procedure yields, read
                // through the EnvioLotePendente mapping.
                return Database.SqlQuery<EnvioLotePendente>("REINF_ENVIO_RETORNO @REINF_CONTEUDO, @XML_TX2, @XML_ASSINADO, @LOTE, @MENSAGEM_ESOCIAL, @MENSAGEM_ERRO ", sqlParameter).Count();

            }
            catch (Exception ex)
            {
                logger.Error($"Erro ao salvar o lote do ID {AParam.ID} na procedure REINF_ENVIO_RETORNO com o seguinte erro {ex.Message}");
                throw;
            }
        }

    }
}
