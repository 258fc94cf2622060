/*
 * Saves one Reinf batch query result through the REINF_CONSULTA_RETORNO procedure, sending the
 * XML-serialized event list as @EVENTOS, and logs the equivalent EXEC text at debug level.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NLog;

namespace EvteBex
{
    /// <summary>
    /// Stores a Reinf status query result. Unlike the eSocial version, it logs failures before
    /// throwing them on.
    /// </summary>
    public class ConsultaLoteRetornoReinfRepository : Context<ConsultaLoteRetorno>, IService<ConsultaLoteRetorno>
    {
        /// <summary>
        /// Uses the same logger name as ConsultaReinfJob, so save errors and job messages go to the
        /// same log target.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("ConsultaReinfService");
        public override int Save(ConsultaLoteRetorno AParam)
        {
            try
            {
                StringWriter writer = new StringWriter();
                // Serialization happens inside the try block, so a null Eventos is logged too.
                XmlSerializer serializer = new XmlSerializer(AParam.Eventos.GetType());
                serializer.Serialize(writer, AParam.Eventos);

                SqlParameter[] parameters = new SqlParameter[6];
                // The result ID is passed as @REINF_CONTEUDO, while the eSocial repository passes
                // it as @ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO.
                parameters[0] = new SqlParameter("@REINF_CONTEUDO", AParam.ID);
                parameters[1] = new SqlParameter("@PROTOCOLO", AParam.Protocolo);
                parameters[2] = new SqlParameter("@MENSAGEM", AParam.Mensagem);
                parameters[3] = new SqlParameter("@STATUS", AParam.Status);
                parameters[4] = new SqlParameter("@MENSAGEM_ERRO", AParam.MensagemErro);

                logger.Debug(Environment.NewLine + String.Format("EXEC REINF_CONSULTA_RETORNO {0}, '{1}', '{2}', '{3}', '{4}', '{5}' ", AParam.ID, AParam.Protocolo, AParam.Mensagem, AParam.Status, AParam.MensagemErro, Util.RemoveXmlDefinition(writer.ToString())) + Environment.NewLine);

                // The same XML text that was logged above is sent to the procedure, after
                // Util.RemoveXmlDefinition.
                parameters[5] = new SqlParameter("@EVENTOS", Util.RemoveXmlDefinition(writer.ToString()));

                // Count() runs the query, and the method returns the number of rows the procedure
                // sends back, read as ConsultaLote.
                return this.Database.SqlQuery<ConsultaLote>("REINF_CONSULTA_RETORNO @REINF_CONTEUDO, @PROTOCOLO, @MENSAGEM, @STATUS, @MENSAGEM_ERRO, @EVENTOS ", parameters).Count();
            }
            catch (Exception ex)
            {
                logger.Error(String.Format("Erro ao salvar o lote do ID {0} na procedure REINF_CONSULTA_RETORNO com o seguinte erro {1}", AParam.ID, ex.Message));
                // A bare throw rethrows the original exception with its stack trace, after the ID
                // and message have been logged.
                throw;
            }
        }
    }
}
