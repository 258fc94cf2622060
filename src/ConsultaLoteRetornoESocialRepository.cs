/*
 * Saves one eSocial batch query result by passing its fields, plus its event list serialized to
 * XML, as parameters to the USP_ESOCIAL_CONSULTA_RETORNO procedure.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NLog;

namespace EvteBex
{
    public class ConsultaLoteRetornoESocialRepository : Context<ConsultaLoteRetorno>, IService<ConsultaLoteRetorno>
    {
        private static Logger logger = LogManager.GetLogger("ConsultaESocialService");
		public override int Save(ConsultaLoteRetorno AParam)
        {
			StringWriter writer = new StringWriter();
            SqlParameter[] parameters = new SqlParameter[6];
			parameters[0] = new SqlParameter("@ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO", AParam.ID);
			parameters[1] = new SqlParameter("@PROTOCOLO", AParam.Protocolo);
			parameters[2] = new SqlParameter("@MENSAGEM", AParam.Mensagem);
			parameters[3] = new SqlParameter("@STATUS", AParam.Status);
			parameters[4] = new SqlParameter("@MENSAGEM_ERRO", AParam.MensagemErro);
			// The serializer is built from the runtime type of Eventos, so a null Eventos throws
			// here before anything reaches the database.
			XmlSerializer serializer = new XmlSerializer(AParam.Eventos.GetType());
			serializer.Serialize(writer, AParam.Eventos);
			// The EXEC text is only written to the debug log for reading, with values quoted
			// inline; the real call at the end uses the parameter array.
			logger.Debug(Environment.NewLine + String.Format("EXEC USP_ESOCIAL_CONSULTA_RETORNO {0}, '{1}', '{2}', '{3}', '{4}', '{5}' ", AParam.ID, AParam.Protocolo, AParam.Mensagem, AParam.Status, AParam.MensagemErro, Util.RemoveXmlDefinition(writer.ToString())) + Environment.NewLine);
			parameters[5] = new SqlParameter("@EVENTOS", Util.RemoveXmlDefinition(writer.ToString()));

			// Count() forces the query to run and returns the number of rows the procedure sends
			// back, read as ConsultaLote.
			return this.Database.SqlQuery <ConsultaLote>("USP_ESOCIAL_CONSULTA_RETORNO @ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO, @PROTOCOLO, @MENSAGEM, @STATUS, @MENSAGEM_ERRO, @EVENTOS ", parameters).Count();
		}
	}
}
