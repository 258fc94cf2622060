/*
 * Overrides GetAll to return the rows of the REINF_ENVIOS_LOTES_PENDENTES procedure, loaded as
 * tracked EnvioLotePendente entities.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvteBex
{
    class EnvioLotePendenteReinfRepository : Context<EnvioLotePendente>, IService<EnvioLotePendente>
    {
        public override IEnumerable<EnvioLotePendente> GetAll()
        {
            return DbSet.SqlQuery("REINF_ENVIOS_LOTES_PENDENTES").ToList();
        }

    }
}
