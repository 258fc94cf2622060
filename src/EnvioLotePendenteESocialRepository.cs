/*
 * Reads the pending eSocial send batches by running the USP_ENVIOS_LOTES_PENDENTES procedure and
 * returning the rows as a fully loaded list.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvteBex
{
    internal class EnvioLotePendenteESocialRepository : Context<EnvioLotePendente>, IService<EnvioLotePendente>
	{
		public override IEnumerable<EnvioLotePendente> GetAll()
        {
            return this.DbSet.SqlQuery("USP_ENVIOS_LOTES_PENDENTES").ToList();
        }
	}
}
