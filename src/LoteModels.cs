/*
 * Data holders for batch sending and batch queries, the nested result of a query (batch, then
 * events, then occurrences), and two converters that turn a numeric environment code into the
 * Reinf or ESocial client enum. The result classes set their strings to "" and their lists to
 * empty in the constructor, so code that fills or reads them needs no null checks.
 */
using Nini.Ini;
using Quartz;
using ReinfClientX;
using System;
using System.Collections.Generic;

namespace EvteBex
{
    /// <summary>
    /// A batch waiting to be sent, with its environment code, the registrations of the sender and
    /// of the certificate holder, the certificate and the TX2 payload.
    /// </summary>
    public class EnvioLotePendente
    {
        public decimal ID { get; set; }

        public decimal Empresa_Usuaria { get; set; }

        public decimal Tipo_Ambiente { get; set; }

        public string Inscricao_Federal_Transmissor { get; set; }

        public string Inscricao_Federal_Certificado { get; set; }

        public string Certificado { get; set; }

        public string TX2 { get; set; }
    }

    /// <summary>
    /// Result of a batch query; Eventos holds one entry per event reported back.
    /// </summary>
    public class ConsultaLoteRetorno
    {
        /// <summary>
        /// Defaults keep every string non-null and the event list ready for Add.
        /// </summary>
        public ConsultaLoteRetorno()
        {
            ID = 0;
            Protocolo = "";
            Mensagem = "";
            Status = "";
            MensagemErro = "";
            Eventos = new List<ConsultaLoteRetornoEvento>();
        }

        public decimal ID { get; set; }

        public string Protocolo { get; set; }

        public string Mensagem { get; set; }

        public string Status { get; set; }

        public string MensagemErro { get; set; }

        public List<ConsultaLoteRetornoEvento> Eventos { get; set; }
    }

    public class ConsultaLoteRetornoEvento
    {
        /// <summary>
        /// A public field, not a property, created empty in the constructor.
        /// </summary>
        public List<ConsultaLoteRetornoOcorrencia> Ocorrencias;

        public ConsultaLoteRetornoEvento()
        {
            Evento = 0;
            IdEvento = "";
            NumeroRecibo = "";
            CodigoStatus = "";
            Status = "";
            Mensagem = "";
            Ocorrencias = new List<ConsultaLoteRetornoOcorrencia>();
        }

        public int ID { get; set; }
        public int Evento { get; set; }
        public string IdEvento { get; set; }
        public string NumeroRecibo { get; set; }
        public string CodigoStatus { get; set; }
        public string Status { get; set; }
        public string Mensagem { get; set; }
    }

    /// <summary>
    /// One occurrence reported for an event, a code with its description.
    /// </summary>
    public class ConsultaLoteRetornoOcorrencia
    {
        public int ID { get; set; }
        public int Ocorrencia { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
    }

    public class ConvertDecimalToAmbienteReinf
    {
        /// <summary>
        /// The cast to int drops the fraction, so 2.9 becomes 2 and maps to akPreProducaoReais. Any
        /// other code, such as 0, 4 or a negative value, falls back to akHomologacao. Values
        /// outside the int range throw OverflowException.
        /// </summary>
        public AmbienteKind Convert(decimal ANroAmbiente)
        {
            switch ((int)ANroAmbiente)
            {
                case 1: // TAMBIENTE.PRODUCAO
                    return AmbienteKind.akProducao;
                case 2: // TAMBIENTE.PRODUCAO_RESTRITO
                    return AmbienteKind.akPreProducaoReais;
                case 3: // TAMBIENTE.HOMOLOGACAO
                    return AmbienteKind.akHomologacao;
                default:
                    return AmbienteKind.akHomologacao;
            }
        }
    }

    /// <summary>
    /// Query request for one batch; it carries the Lote identifier where EnvioLotePendente carries
    /// TX2.
    /// </summary>
    public class ConsultaLote
    {
        public decimal ID { get; set; }
        public string Lote { get; set; }
        public decimal Empresa_Usuaria { get; set; }
        public decimal Tipo_Ambiente { get; set; }
        public string Inscricao_Federal_Transmissor { get; set; }
        public string Certificado { get; set; }
        public string Inscricao_Federal_Certificado { get; set; }
    }

    public class ConvertDecimalToAmbienteESocial
    {
        /// <summary>
        /// Applies the same code mapping and homologation fallback as the Reinf converter, but
        /// returns the ESocial client's enum.
        /// </summary>
        public ESocialClientX.AmbienteKind Convert(decimal ANroAmbiente)
        {
            switch ((int)ANroAmbiente)
            {
                case 1: // TAMBIENTE.PRODUCAO
                    return ESocialClientX.AmbienteKind.akProducao;
                case 2: // TAMBIENTE.PRODUCAO_RESTRITO
                    return ESocialClientX.AmbienteKind.akPreProducaoReais;
                case 3: // TAMBIENTE.HOMOLOGACAO
                    return ESocialClientX.AmbienteKind.akHomologacao;
                default:
                    return ESocialClientX.AmbienteKind.akHomologacao;
            }
        }
    }
}
