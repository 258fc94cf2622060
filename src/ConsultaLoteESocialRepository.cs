/*
 * Reads the pending eSocial batch status queries by running the USP_ESOCIAL_CONSULTAS_PENDENTES
 * procedure and returning the rows as a fully loaded list.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvteBex
{
    public class ConsultaLoteESocialRepository : Context<ConsultaLote>, IService<ConsultaLote>
	{
		public override IEnumerable<ConsultaLote> GetAll()
        {
            return this.DbSet.SqlQuery("USP_ESOCIAL_CONSULTAS_PENDENTES").ToList();
        }
	}
}
