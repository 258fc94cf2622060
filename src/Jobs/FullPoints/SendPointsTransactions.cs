/*
 * Quartz job that sends pending outbound XML rows to an HTTP API and records each outcome. Execute
 * reads up to ThreadCount pending rows at a time, taking only the lowest pending REGISTRO of each
 * FULLPOINTS_TRANSACAO group, and handles them one after another. For each row, SendOneTransaction
 * runs the row's own T-SQL to build the body, marks the row 'X' and saves it. It then posts the
 * body to the row's custom action and runs the row's post-request stored procedure, whose return
 * value decides between 'S' and 'E'. UrlBase and Token must be set before Execute runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Nini.Config;
using EvteBex.Data;
using EvteBex.Extensions;
using Quartz;
using RestSharp;

namespace EvteBex.Jobs.FullPoints
{
	[DisallowConcurrentExecution]
	public class SendPointsTransactions : IJob
	{
		/// <summary>
		/// Batch size for each read, passed to the query as TOP. Despite the name, rows are sent
		/// one after another on a single thread.
		/// </summary>
		public int ThreadCount { get; set; } = 100;

		public string UrlBase { get; set; }
		public string Token { get; set; }

		private static NLog.Logger logger = NLog.LogManager.GetLogger("FullPoints");

		public async Task Execute(IJobExecutionContext context)
		{
			var Terminou = false;

			// This context is used only to read pending rows; each row gets its own context in
			// SendOneTransaction.
			using (PBSModel dbcontext = PBSModel.Create())
			{
				while (!Terminou)
				{
					List<FULLPOINTS_ENVIOS_XML> LinhasXmlPendentes;
					// Cancellation is checked before each read and before each row, so a stop
					// request takes effect between rows and never inside one.
					if (context.CancellationToken.IsCancellationRequested)
					{
						return;
					}

					try
					{
						// A failed read ends this run with no retry.
						LinhasXmlPendentes = GetXmlPendentes(ThreadCount, dbcontext);
					}
					catch (Exception ex)
					{
						logger.Error(ex, $"Erro ao obter lista de transações pendentes.({ex.Message})");
						return;
					}
					

					foreach (var LinhaXmlPendente in LinhasXmlPendentes)
					{
						if (context.CancellationToken.IsCancellationRequested)
						{
							return;
						}
						SendOneTransaction(LinhaXmlPendente);
					}

					// A full batch may mean more rows are waiting, so another pass is made; a
					// short or empty batch means none remain. A row that failed would be read again
					// at once, so a failure ends the run and the next trigger retries it.
					if (LinhasXmlPendentes.Count < ThreadCount || LinhasXmlPendentes.Any(l => l.ENVIADO == "E"))
					{
						Terminou = true;
					}
				}
			}

		}

		private void SendOneTransaction(FULLPOINTS_ENVIOS_XML FullPointsTransaction)
		{
			string ConteudoEnviar = null;
			using (PBSModel dbcontext = PBSModel.Create())
			{
				try
				{
					// Rows returned by SqlQuery are not tracked, so the row is attached to this
					// fresh context as Modified. Every column is then written on each save.
					dbcontext.Entry(FullPointsTransaction).State = EntityState.Modified;

					ConteudoEnviar = GetXmlForSend(FullPointsTransaction, dbcontext);

					FullPointsTransaction.CONTEUDO_ENVIO = ConteudoEnviar;
					// The first save stores the built body and the 'X' state before the HTTP call.
					// If the process ends during the call, the row stays 'X', and the pending
					// query, which looks for 'N' or 'E', does not pick it up again.
					FullPointsTransaction.ENVIADO = "X";
					FullPointsTransaction.DATA_ENVIO = DateTime.Now;

					dbcontext.SaveChanges();

					// The reply body is set on the row before the post-request procedure runs,
					// because that procedure receives it as BodyResponse.
					FullPointsTransaction.CONTEUDO_RETORNO = ExecuteCustomAction(FullPointsTransaction.NOME_CUSTOM_ACTION, ConteudoEnviar);

					ExecuteProcedurePosCustomAction(FullPointsTransaction, dbcontext);
				}
				catch (Exception ex)
				{
					// Any exception from building the body, saving, posting or running the
					// procedure marks the row 'E' and stores the message. A reply that was already
					// read stays on the row.
					FullPointsTransaction.ENVIADO = "E";
					FullPointsTransaction.ERRO = ex.Message;
				}
				finally
				{
					// Runs on success and on failure, so the final state, the reply and any error
					// are written; a save that fails again is logged and the run goes on.
					try
					{
						dbcontext.SaveChanges();
					}
					catch (Exception ex)
					{
						logger.Error(ex, $"Erro ao gravar a transação {FullPointsTransaction.REGISTRO}.({ex.Message})");
					}
				}
			}
		}

		private string GetXmlForSend(FULLPOINTS_ENVIOS_XML PendingRow, PBSModel dbcontext)
		{
			// Uses the context's own connection and opens it if it is not already open. The
			// command text is the row's TSQL_GERAR_CONTEUDO_ENVIO, which must set an output
			// parameter named CONTEUDO_ENVIO.
			var sqlConnection = (dbcontext.Database.Connection as SqlConnection);

			if (sqlConnection.State != ConnectionState.Open)
			{
				sqlConnection.Open();
			}

			using (SqlCommand cmd = sqlConnection.CreateCommand())
			{
				cmd.CommandText = PendingRow.TSQL_GERAR_CONTEUDO_ENVIO;
				SqlParameter param = cmd.CreateParameter();
				param.ParameterName = "CONTEUDO_ENVIO";
				param.SqlDbType = SqlDbType.NVarChar;
				// A size of -1 makes the parameter nvarchar(max), so a long body is not cut off.
				param.Size = -1;
				param.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(param);

				cmd.ExecuteNonQuery();

				// A null or DBNull output gives null, which then becomes CONTEUDO_ENVIO.
				if (param.Value == null || param.Value == DBNull.Value)
				{
					return null;
				}
				else
				{
					return param.Value.ToString();
				}
			}
		}

		private string ExecuteCustomAction(string NomeCustomAction, string Body)
		{
			// Each call posts to UrlBase/{custom action} with api-version=1.0 and the bearer token;
			// the status code is not checked here, only the body is returned.
			var restClient = new RestClient($"{UrlBase}/{NomeCustomAction}?api-version=1.0");
			var request = new RestRequest(Method.POST);
			request.RequestFormat = DataFormat.Xml;
			request.AddHeader("Authorization", $"Bearer {Token}");
			request.AddParameter("application/xml", Body, ParameterType.RequestBody);

			return restClient.Execute(request).Content.ToString();
		}

		private int ExecuteProcedurePosCustomAction(FULLPOINTS_ENVIOS_XML PendingRow, PBSModel dbcontext)
		{
			// Calls the stored procedure named in PROCEDURE_POS_REQUEST, passing the reply as
			// BodyResponse and the row's REGISTRO, on the same connection used to build the body.
			var sqlConnection = (dbcontext.Database.Connection as SqlConnection);

			if (sqlConnection.State != ConnectionState.Open)
			{
				sqlConnection.Open();
			}

			using (SqlCommand cmd = sqlConnection.CreateCommand())
			{
				cmd.CommandText = PendingRow.PROCEDURE_POS_REQUEST;
				cmd.CommandType = CommandType.StoredProcedure;

				var returnParameter = cmd.Parameters.Add("@PROCEDURE_POS_REQUEST_RESULT", SqlDbType.Int);
				returnParameter.Direction = ParameterDirection.ReturnValue;
				cmd.Parameters.Add("BodyResponse", SqlDbType.NVarChar, -1).Value = PendingRow.CONTEUDO_RETORNO;
				cmd.Parameters.AddWithValue("REGISTRO", PendingRow.REGISTRO);

				var messageValue = cmd.Parameters.Add("PROCEDURE_POS_REQUEST_ERROR_MESSAGE", SqlDbType.NVarChar, -1);
				messageValue.Direction = ParameterDirection.Output;

				cmd.ExecuteNonQuery();

				// An error message from the procedure is kept on the row even when the result is
				// 1.
				if (messageValue.Value != DBNull.Value)
				{
					PendingRow.ERRO = messageValue.Value.ToString();
				}

				// A return value of 1 sets 'S'. Any other value, such as 0 or -1, sets 'E'. The
				// save in the caller's finally block writes that state.
				var result = (int)returnParameter.Value;

				if (result == 1)
				{
					PendingRow.ENVIADO = "S";
				}
				else
				{
					PendingRow.ENVIADO = "E";
				}


				return result;
			}
		}

		private List<FULLPOINTS_ENVIOS_XML> GetXmlPendentes(int Top, PBSModel DbContext)
		{
			// The inner query finds, for each FULLPOINTS_TRANSACAO, the smallest REGISTRO whose
			// state is still 'N' or 'E'. Joining on it returns one row per group, so the later
			// rows of a group wait until the earlier ones leave 'N' or 'E'. For example, rows 10
			// 'S', 11 'E' and 12 'N' in one group give only row 11. TOP has no ORDER BY, so the
			// server chooses which groups fill the batch.
			var GetPendenteSql = @"
			SELECT  TOP(@TOP)
	 A.REGISTRO
	,A.REG_MASTER_ORIGEM
	,A.TAB_MASTER_ORIGEM
	,A.FORMULARIO_ORIGEM
	,A.CONTEUDO_ENVIO
	,A.CONTEUDO_RETORNO
	,A.ENVIADO
	,A.DATA_ENVIO
	,A.GUID
	,A.DATA_HORA
	,A.NOME_CUSTOM_ACTION
	,A.PROCEDURE_POS_REQUEST
	,A.ERRO
	,A.ResponseStatusCode
	,A.TSQL_GERAR_CONTEUDO_ENVIO
	,A.FULLPOINTS_TRANSACAO
FROM
	FULLPOINTS_ENVIOS_XML A
	JOIN
	(
		SELECT
			MIN(A.REGISTRO) AS MENOR_REGISTRO_PENDENTE
		FROM
			FULLPOINTS_ENVIOS_XML A
		WHERE 1 = 1
			AND A.ENVIADO IN ('N', 'E')
		GROUP BY
			A.FULLPOINTS_TRANSACAO
	) B 
	ON A.REGISTRO = B.MENOR_REGISTRO_PENDENTE
";

			// The selected column names match the entity's properties, which SqlQuery needs in
			// order to map them.
			return DbContext.Database.SqlQuery<FULLPOINTS_ENVIOS_XML>(GetPendenteSql, new SqlParameter("@TOP", Top)).ToList();
		}

	}
}
