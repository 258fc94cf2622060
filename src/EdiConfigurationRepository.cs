/*
 * Reads every EDI configuration row through the inherited DbSet, with change tracking turned off.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EvteBex
{
    public class EdiConfigurationRepository : Context<EdiConfigurations>
    {
        public List<EdiConfigurations> GetAll() => DbSet.AsNoTracking().ToList();
    }
}
