/*
 * Repository for RobosEtiquetasIntelipost rows, offering only members inherited from Context.
 */
namespace EvteBex
{
    class IntelipostRobosEtiquetasRepository : Context<RobosEtiquetasIntelipost>
    {
    }
}
