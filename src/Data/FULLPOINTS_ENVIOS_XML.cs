/*
 * Entity for one row of outbound XML work. The composite key is REGISTRO, an identity the database
 * generates, together with NOME_CUSTOM_ACTION. SendPointsTransactions reads these rows, fills in
 * the body sent, the reply and any error, and moves ENVIADO through its one-letter states.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvteBex.Data
{
	public class FULLPOINTS_ENVIOS_XML
	{
		[Key]
		[Column(Order = 0, TypeName = "numeric")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public decimal REGISTRO { get; set; }

		[Column(TypeName = "numeric")]
		public decimal? REG_MASTER_ORIGEM { get; set; }

		[Column(TypeName = "numeric")]
		public decimal? TAB_MASTER_ORIGEM { get; set; }

		[Column(TypeName = "numeric")]
		public decimal? FORMULARIO_ORIGEM { get; set; }

		public string CONTEUDO_ENVIO { get; set; }

		public string CONTEUDO_RETORNO { get; set; }

		/// <summary>
		/// One-letter state. The pending query picks rows marked 'N' or 'E'; a row is set to 'X'
		/// before the post and then to 'S' or 'E'.
		/// </summary>
		[StringLength(1)]
		public string ENVIADO { get; set; }

		public DateTime? DATA_ENVIO { get; set; }

		public Guid? GUID { get; set; }

		public DateTime? DATA_HORA { get; set; }

		/// <summary>
		/// Second part of the composite key; Column Order 1 puts it after REGISTRO.
		/// </summary>
		[Key]
		[Column(Order = 1)]
		[StringLength(100)]
		public string NOME_CUSTOM_ACTION { get; set; }

		[StringLength(200)]
		public string PROCEDURE_POS_REQUEST { get; set; }

		public string ERRO { get; set; }

		public int? ResponseStatusCode { get; set; }

		public string TSQL_GERAR_CONTEUDO_ENVIO { get; set; }

		/// <summary>
		/// Rows that share this value form one group, and the pending query returns only the lowest
		/// pending REGISTRO of each group.
		/// </summary>
		[StringLength(37)]
		public string FULLPOINTS_TRANSACAO { get; set; }
	}
}
