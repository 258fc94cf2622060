/*
 * Entity Framework context for the FULLPOINTS_ENVIOS_XML table. The constructor is private, so a
 * context can only be built through Create, which reads the connection string from Util.
 * OnModelCreating sets the numeric columns to precision 15 and scale 0, and maps the text columns
 * as non-Unicode (varchar).
 */
using System.Data.Entity;

namespace EvteBex.Data
{
	public class PBSModel : DbContext
	{

		private PBSModel(string ConnectionString)
			: base(ConnectionString)
		{
		}

		/// <summary>
		/// Each call returns a new context, which the caller owns and must dispose.
		/// SendPointsTransactions opens one for each run and one for each row.
		/// </summary>
		public static PBSModel Create()
		{
			return new PBSModel(Util.GetConfigConnectionString());
		}

		public virtual DbSet<FULLPOINTS_ENVIOS_XML> FULLPOINTS_ENVIOS_XMLS { get; set; }

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.REGISTRO)
				.HasPrecision(15, 0);

			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.REG_MASTER_ORIGEM)
				.HasPrecision(15, 0);

			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.TAB_MASTER_ORIGEM)
				.HasPrecision(15, 0);

			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.FORMULARIO_ORIGEM)
				.HasPrecision(15, 0);

			// IsUnicode(false) maps these columns as varchar rather than nvarchar.
			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.CONTEUDO_ENVIO)
				.IsUnicode(false);

			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.CONTEUDO_RETORNO)
				.IsUnicode(false);

			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.ENVIADO)
				.IsUnicode(false);

			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.NOME_CUSTOM_ACTION)
				.IsUnicode(false);

			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.PROCEDURE_POS_REQUEST)
				.IsUnicode(false);

			modelBuilder.Entity<FULLPOINTS_ENVIOS_XML>()
				.Property(e => e.FULLPOINTS_TRANSACAO)
				.IsUnicode(false);
		}
	}
}
