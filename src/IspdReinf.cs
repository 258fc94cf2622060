/*
 * Same send and query contract as IspdESocial, declared as a separate interface.
 */
namespace EvteBex
{
    public interface IspdReinf
    {
        EnvioLoteRetorno EnviarEvento(string ATx2, decimal AEmpresaUsuaria);
        ConsultaLoteRetorno ConsultarLote(string ALote, decimal AEmpresaUsuaria);
    }}
