/*
 * Returns one pending row (Status "N") per Pedido, the one with the smallest Id; if a Pedido has
 * Ids 7 and 3, it returns row 3.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvteBex
{
    class IntelipostRepository : Context<IntelipostSendIntegration>

    {
        public List<IntelipostSendIntegration> GetAll() => Where(x => x.Status == "N")
                .GroupBy(x => x.Pedido)
                .Select(x => x.OrderBy(o => o.Id).FirstOrDefault())
                .ToList();
    }
}
