/*
 * Saves one eSocial send result, including the TX2 XML, the signed XML, the batch and the returned
 * message, through the USP_ESOCIAL_ENVIO_RETORNO procedure, and logs the equivalent EXEC text at
 * debug level.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using NLog;

namespace EvteBex
{
    public class EnvioLoteRetornoESocialRepository : Context<EnvioLoteRetorno>, IService<EnvioLoteRetorno>
    {
        private static Logger logger = LogManager.GetLogger("EnvioESocialService");
		public override int Save(EnvioLoteRetorno AParam)
        {
            SqlParameter[] parameters = new SqlParameter[6];
			parameters[0] = new SqlParameter("@ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO", AParam.ID);
			parameters[1] = new SqlParameter("@XML_TX2", AParam.Xml_Tx2);
			parameters[2] = new SqlParameter("@XML_ASSINADO", AParam.Xml_Assinado);
			// Lote and Mensagem_Sefaz go through ToString, so a null in either throws here, before
			// the log line and the call. The other fields are passed unchanged.
			parameters[3] = new SqlParameter("@LOTE", AParam.Lote.ToString());
			parameters[4] = new SqlParameter("@MENSAGEM_SEFAZ", AParam.Mensagem_Sefaz.ToString());
			parameters[5] = new SqlParameter("@MENSAGEM_ERRO", AParam.Mensagem_Erro);
			// The logged text quotes the values inline for reading only; the procedure receives
			// them through the parameter array.
			logger.Debug(Environment.NewLine + String.Format("EXEC USP_ESOCIAL_ENVIO_RETORNO {0}, '{1}', '{2}', '{3}', '{4}', '{5}' ", AParam.ID, AParam.Xml_Tx2, AParam.Xml_Assinado, AParam.Lote, AParam.Mensagem_Sefaz, AParam.Mensagem_Erro) + Environment.NewLine);

			// Count() runs the query and returns the number of rows the procedure sends back, read
			// as EnvioLotePendente.
			return this.Database.SqlQuery <EnvioLotePendente>("USP_ESOCIAL_ENVIO_RETORNO @ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO, @XML_TX2, @XML_ASSINADO, @LOTE, @MENSAGEM_SEFAZ, @MENSAGEM_ERRO ", parameters).Count();
		}
	}
}
