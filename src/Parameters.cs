/*
 * The per-company settings used to build one Reinf client: an environment code, a certificate name
 * and two federal registrations.
 */
namespace EvteBex
{
    public class Parameters
    {
        public decimal Empresa_Usuaria { get; set; }
        public decimal Ambiente { get; set; }
        public string Inscricao_Federal_Transmissor { get; set; }
        public string Inscricao_Federal { get; set; }
        public string Certificado { get; set; }
    }
}
