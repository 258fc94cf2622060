/*
 * Wraps the ReinfClientX component, holding one spdReinfClientX per company keyed by
 * Empresa_Usuaria, each configured once in the constructor. Sending chains TX2 to XML to signed
 * XML to batch submission, and keeps the intermediate XML in instance fields so Enviar can report
 * it. Querying copies the client's response, event by event and occurrence by occurrence, into a
 * ConsultaLoteRetorno. Both public methods look the company up in the dictionary, so an unknown
 * company throws KeyNotFoundException. EnviarEvento catches that into Mensagem_Erro; ConsultarLote
 * lets it propagate.
 */
using NLog;
using ReinfClientX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvteBex
{
    public class spdReinf : IspdReinf
    {

        private static NLog.Logger loggerConsulta = NLog.LogManager.GetLogger("ConsultaReinfService");

        private static NLog.Logger loggerEnvio = NLog.LogManager.GetLogger("EnvioReinfService");


        /// <summary>
        /// Keyed by Empresa_Usuaria, so each company has exactly one client regardless of how many
        /// parameter sets named it.
        /// </summary>
        private IDictionary<decimal, spdReinfClientX> reinf;
        /// <summary>
        /// Holds the XML from the latest ConvertTx2toXml. Enviar copies it into Xml_Tx2, so it
        /// belongs to the send in progress.
        /// </summary>
        private string xml;
        /// <summary>
        /// Reset to empty at the start of each Assinar call.
        /// </summary>
        private string xmlAssinado;

        public spdReinf(IEnumerable<Parameters> AParamReinf)
        {
            reinf = new Dictionary<decimal, spdReinfClientX>();

            foreach (var itemParams in AParamReinf)
            {
                // A repeated Empresa_Usuaria replaces the client built before it, so each company
                // ends with the last parameter set given for it.
                reinf[itemParams.Empresa_Usuaria] = new spdReinfClientX();
                // vm13 is set on every client. The schema and template directories and the
                // software-house credentials are read from Config.ini again for each company.
                reinf[itemParams.Empresa_Usuaria].VersaoManual = VersaoManualKind.vm13;
                reinf[itemParams.Empresa_Usuaria].DiretorioEsquemas = ConfigHelper.GetDirectoryEsquemaReinf();
                reinf[itemParams.Empresa_Usuaria].DiretorioTemplates = ConfigHelper.GetDirectoryTemplateReinf();
                // ConvertDecimalToAmbienteReinf maps the stored decimal code to the client's
                // environment value.
                reinf[itemParams.Empresa_Usuaria].Ambiente = new ConvertDecimalToAmbienteReinf().Convert(itemParams.Ambiente);
                // Strips dots, slashes and hyphens from the registration, so 11.222.333/0001-44
                // becomes 11222333000144.
                reinf[itemParams.Empresa_Usuaria].CpfCnpjEmpregador = itemParams.Inscricao_Federal.Replace(".", "").Replace("/", "").Replace("-", "");
                reinf[itemParams.Empresa_Usuaria].NomeCertificado = itemParams.Certificado;
                reinf[itemParams.Empresa_Usuaria].ConfigurarSoftwareHouse(ConfigHelper.GetConfigCnpjSoftwareHouse(), ConfigHelper.GetConfigTokenSoftwareHouse());
            }
        }
        private string ConvertTx2toXml(string ATx2, decimal AEmpresaUsuaria)
        {
            // Also stores the result in this.xml, which Enviar later reads.
            this.xml = this.reinf[AEmpresaUsuaria].GerarXMLporTx2(ATx2);
            return this.xml;
        }
        private string Assinar(string AXml, decimal AEmpresaUsuaria)
        {
            this.xmlAssinado = string.Empty;
            // An empty XML skips signing and yields an empty signed string, which Enviar then
            // treats as nothing to send.
            if (AXml != string.Empty)
            {
                this.xmlAssinado = this.reinf[AEmpresaUsuaria].AssinarEvento(AXml);
            }
            return this.xmlAssinado;
        }

        private EnvioLoteRetorno Enviar(string AXmlAssinado, decimal AEmpresaUsuaria)
        {

            IspdRetEnviarLoteEventos envioLoteRetorno;
            EnvioLoteRetorno ret = new EnvioLoteRetorno();
            // With no signed XML, the result returned has all fields empty and no error message.
            if (AXmlAssinado != string.Empty)
            {
                // A failure inside the submission is caught here and put into Mensagem_Erro, so
                // the result still reaches the repository. Fields assigned before the failing line
                // keep their values.
                try
                {
                    envioLoteRetorno = this.reinf[AEmpresaUsuaria].EnviarLoteEventos(AXmlAssinado);
                    loggerEnvio.Debug($"Enviando Lote com o Id {envioLoteRetorno.IdLote}");
                    ret.Xml_Tx2 = this.xml;
                    loggerEnvio.Debug($"xmlTX2 {this.xml}");
                    ret.Xml_Assinado = AXmlAssinado;
                    loggerEnvio.Debug($"Xml Assinado {AXmlAssinado}");
                    ret.Lote = envioLoteRetorno.IdLote;
                    loggerEnvio.Debug($"IdLote {envioLoteRetorno.IdLote}");
                    ret.Mensagem_Sefaz = envioLoteRetorno.Mensagem;
                    loggerEnvio.Debug($"Mensagem {envioLoteRetorno.Mensagem}");
                }
                catch (Exception ex)
                {
                    loggerEnvio.Error($"{ex.Message}");
                    ret.Mensagem_Erro = ex.Message;
                }
            }
            return ret;
        }
        public EnvioLoteRetorno EnviarEvento(string ATx2, decimal AEmpresaUsuaria)
        {
            EnvioLoteRetorno envioLoteRetorno = new EnvioLoteRetorno();

            try
            {
                // The outer catch covers conversion, signing and an unknown company; in those
                // cases only Mensagem_Erro is filled.
                envioLoteRetorno = Enviar(Assinar(ConvertTx2toXml(ATx2, AEmpresaUsuaria), AEmpresaUsuaria), AEmpresaUsuaria);
            }
            catch (Exception ex)
            {
                loggerEnvio.Error($"{ex.Message}");
                envioLoteRetorno.Mensagem_Erro = ex.Message;
            }
            return envioLoteRetorno;

        }
        public ConsultaLoteRetorno ConsultarLote(string ALote, decimal AEmpresaUsuaria)
        {
            ConsultaLoteRetorno consultaLoteRetorno = new ConsultaLoteRetorno();
            // No try here: any client error or unknown company propagates to the caller.
            var consultarLote = this.reinf[AEmpresaUsuaria].ConsultarLoteEventos(ALote);
            loggerConsulta.Debug($"Consultando Reinf com o numero de protocolo {consultarLote.NumeroProtocolo}");
            // A null protocol number is stored as an empty string.
            consultaLoteRetorno.Protocolo = consultarLote.NumeroProtocolo==null? "" : consultarLote.NumeroProtocolo;
            consultaLoteRetorno.Mensagem = consultarLote.Mensagem;
            loggerConsulta.Debug($"Consultando Reinf com a mensagem {consultarLote.Mensagem}");
            consultaLoteRetorno.Status = consultarLote.Status;
            loggerConsulta.Debug($"Consultando Reinf com o status {consultarLote.Status}");
            consultaLoteRetorno.Eventos = new List<ConsultaLoteRetornoEvento>();
            
            // A null entry is skipped; each event is filled through the entry just added to the
            // list, while its number keeps its position in the response.
            for (int i = 0; i < consultarLote.Count(); i++)
            {
                if (consultarLote[i] != null)
                {
                    loggerConsulta.Debug($"Quantidade de eventos capturados {consultarLote[i].Count()}");
                    var ev = consultarLote[i];
                    consultaLoteRetorno.Eventos.Add(new ConsultaLoteRetornoEvento());
                    // For a response holding entries A, null, B, two events are added, numbered 1
                    // and 3.
                    consultaLoteRetorno.Eventos.Last().Evento = i + 1;
                    consultaLoteRetorno.Eventos.Last().IdEvento = ev.IdEvento;
                    loggerConsulta.Debug($"IdEvento {ev.IdEvento}");
                    // A null receipt number becomes an empty string, both in the result and in the
                    // log line below.
                    consultaLoteRetorno.Eventos.Last().NumeroRecibo = ev.NumeroRecibo == null ? "" : ev.NumeroRecibo;
                    loggerConsulta.Debug($"NumeroRecibo {(ev.NumeroRecibo == null ? "" : ev.NumeroRecibo)}");
                    consultaLoteRetorno.Eventos.Last().CodigoStatus = ev.cStat;
                    loggerConsulta.Debug($"CodigoStatus {ev.cStat}");
                    consultaLoteRetorno.Eventos.Last().Status = ev.Status;
                    loggerConsulta.Debug($"Status {ev.Status}");
                    consultaLoteRetorno.Eventos.Last().Ocorrencias = new List<ConsultaLoteRetornoOcorrencia>();
                    loggerConsulta.Debug($"Quantidade de ocorrencias capturados {ev.Count()}");
                    for (int j = 0; j < ev.Count(); j++)
                    {
                        // Occurrences follow the same rule as events.
                        if (ev[j] != null)
                        {
                            var oc = ev[j];
                            consultaLoteRetorno.Eventos.Last().Ocorrencias.Add(new ConsultaLoteRetornoOcorrencia());
                            // Numbered from 1 by index in the same way, so a skipped null leaves a
                            // gap in the numbering.
                            consultaLoteRetorno.Eventos.Last().Ocorrencias.Last().Ocorrencia = j + 1;
                            consultaLoteRetorno.Eventos.Last().Ocorrencias.Last().Codigo = oc.Codigo;
                            loggerConsulta.Debug($"Codigo Ocorrencia {oc.Codigo}");
                            consultaLoteRetorno.Eventos.Last().Ocorrencias.Last().Descricao = oc.Descricao;
                            loggerConsulta.Debug($"Descricao Ocorrencia {oc.Descricao}");
                        }
                    }
                }
                
            }
            
            // The Eventos list is always set, and is empty when the response holds no non-null
            // events.
            return consultaLoteRetorno;

        }

    }
}
