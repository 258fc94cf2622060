/*
 * Reads the pending Reinf batch status queries by running the REINF_CONSULTAS_PENDENTES procedure
 * and returning the rows as a fully loaded list.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvteBex
{
    class ConsultaLoteReinfRepository : Context<ConsultaLote>, IService<ConsultaLote>
    {
        public override IEnumerable<ConsultaLote> GetAll()
        {
            return this.DbSet.SqlQuery("REINF_CONSULTAS_PENDENTES").ToList();
        }
    }
}
