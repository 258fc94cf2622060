/*
 * Contract to send an event text and query a batch, each for a numeric company.
 */
namespace EvteBex
{public interface IspdESocial
{
EnvioLoteRetorno EnviarEvento(string ATx2, decimal AEmpresaUsuaria);
ConsultaLoteRetorno ConsultarLote(string ALote, decimal AEmpresaUsuaria);
}}
