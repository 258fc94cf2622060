using NLog;
using ReinfClientX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvteBex
{
    /// <summary>
    /// Holds one configured Reinf client per Empresa_Usuaria and runs the convert, sign, send and
    /// query steps against the client for the given company.
    /// </summary>
    public class spdReinf : IspdReinf
    {

        private static NLog.Logger loggerConsulta = NLog.LogManager.GetLogger("ConsultaReinfService");

        private static NLog.Logger loggerEnvio = NLog.LogManager.GetLogger("EnvioReinfService");


        private IDictionary<decimal, spdReinfClientX> reinf;
        private string xml;
        private string xmlAssinado;

        public spdReinf(IEnumerable<Parameters> AParamReinf)
        {
            reinf = new Dictionary<decimal, spdReinfClientX>();

            foreach (var itemParams in AParamReinf)
            {
                // Dictionary.Add throws on a repeated Empresa_Usuaria, so callers must pass at
                // most one parameter set per company.
                reinf.Add(itemParams.Empresa_Usuaria, new spdReinfClientX());
                reinf[itemParams.Empresa_Usuaria].VersaoManual = VersaoManualKind.vm13;
                reinf[itemParams.Empresa_Usuaria].DiretorioEsquemas = ConfigHelper.GetDirectoryEsquemaReinf();
                reinf[itemParams.Empresa_Usuaria].DiretorioTemplates = ConfigHelper.GetDirectoryTemplateReinf();
                reinf[itemParams.Empresa_Usuaria].Ambiente = new ConvertDecimalToAmbienteReinf().Convert(itemParams.Ambiente);
                // Dots, slashes and dashes are stripped, so a formatted value like
                // 12.345.678/0001-90 becomes 12345678000190.
                reinf[itemParams.Empresa_Usuaria].CpfCnpjEmpregador = itemParams.Inscricao_Federal.Replace(".", "").Replace("/", "").Replace("-", "");
                reinf[itemParams.Empresa_Usuaria].NomeCertificado = itemParams.Certificado;
                // Every client gets the same software house identity from the config file,
                // whatever the company.
                reinf[itemParams.Empresa_Usuaria].ConfigurarSoftwareHouse(ConfigHelper.GetConfigCnpjSoftwareHouse(), ConfigHelper.GetConfigTokenSoftwareHouse());
            }
        }
        private string ConvertTx2toXml(string ATx2, decimal AEmpresaUsuaria)
        {
            // The generated XML is also kept in a field because Enviar later copies it into
            // Xml_Tx2; this makes an instance unsuitable for concurrent sends.
            this.xml = this.reinf[AEmpresaUsuaria].GerarXMLporTx2(ATx2);
            return this.xml;
        }
        private string Assinar(string AXml, decimal AEmpresaUsuaria)
        {
            this.xmlAssinado = string.Empty;
            // An empty XML skips signing and yields an empty signed XML, which in turn makes
            // Enviar skip the send.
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
            // With nothing to send, the return keeps its constructor defaults, all empty strings,
            // and no error message is set.
            if (AXmlAssinado != string.Empty)
            {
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
                    ret.Mensagem_Erro = ex.Message.ToString();
                }
            }
            return ret;
        }
        public EnvioLoteRetorno EnviarEvento(string ATx2, decimal AEmpresaUsuaria)
        {
            EnvioLoteRetorno envioLoteRetorno = new EnvioLoteRetorno();

            try
            {
                // An unknown Empresa_Usuaria or a failure in conversion or signing lands here; the
                // error text is returned, not thrown.
                envioLoteRetorno = Enviar(Assinar(ConvertTx2toXml(ATx2, AEmpresaUsuaria), AEmpresaUsuaria), AEmpresaUsuaria);
            }
            catch (Exception ex)
            {
                loggerEnvio.Error($"{ex.Message}");
                envioLoteRetorno.Mensagem_Erro = ex.Message.ToString();
            }
            return envioLoteRetorno;

        }
        public ConsultaLoteRetorno ConsultarLote(string ALote, decimal AEmpresaUsuaria)
        {
            ConsultaLoteRetorno consultaLoteRetorno = new ConsultaLoteRetorno();
            var consultarLote = this.reinf[AEmpresaUsuaria].ConsultarLoteEventos(ALote);
            loggerConsulta.Debug($"Consultando Reinf com o numero de protocolo {consultarLote.NumeroProtocolo}");
            // A null protocol is stored as an empty string.
            consultaLoteRetorno.Protocolo = consultarLote.NumeroProtocolo==null? "" : consultarLote.NumeroProtocolo;
            consultaLoteRetorno.Mensagem = consultarLote.Mensagem;
            loggerConsulta.Debug($"Consultando Reinf com a mensagem {consultarLote.Mensagem}");
            consultaLoteRetorno.Status = consultarLote.Status;
            loggerConsulta.Debug($"Consultando Reinf com o status {consultarLote.Status}");
            consultaLoteRetorno.Eventos = new List<ConsultaLoteRetornoEvento>();
            
            // Eventos[i] assumes every earlier entry was added; a null entry at a lower index
            // shifts the list and makes later indexing fail or hit the wrong event.
            for (int i = 0; i < consultarLote.Count(); i++)
            {
                if (consultarLote[i] != null)
                {
                    loggerConsulta.Debug($"Quantidade de eventos capturados {consultarLote[i].Count()}");
                    var ev = consultarLote[i];
                    consultaLoteRetorno.Eventos.Add(new ConsultaLoteRetornoEvento());
                    // Event and occurrence numbers are 1-based positions in the response, so index
                    // 0 becomes 1.
                    consultaLoteRetorno.Eventos[i].Evento = i + 1;
                    consultaLoteRetorno.Eventos[i].IdEvento = ev.IdEvento;
                    loggerConsulta.Debug($"IdEvento {ev.IdEvento}");
                    consultaLoteRetorno.Eventos[i].NumeroRecibo = ev.NumeroRecibo == null ? "" : ev.NumeroRecibo;
                    loggerConsulta.Debug($"NumeroRecibo {(ev.NumeroRecibo == null ? "" : ev.NumeroRecibo)}");
                    consultaLoteRetorno.Eventos[i].CodigoStatus = ev.cStat;
                    loggerConsulta.Debug($"CodigoStatus {ev.cStat}");
                    consultaLoteRetorno.Eventos[i].Status = ev.Status;
                    loggerConsulta.Debug($"Status {ev.Status}");
                    consultaLoteRetorno.Eventos[i].Ocorrencias = new List<ConsultaLoteRetornoOcorrencia>();
                    loggerConsulta.Debug($"Quantidade de ocorrencias capturados {ev.Count()}");
                    for (int j = 0; j < ev.Count(); j++)
                    {
                        // The same index rule applies to occurrences: a null before the last entry
                        // breaks Ocorrencias[j].
                        if (ev[j] != null)
                        {
                            var oc = ev[j];
                            consultaLoteRetorno.Eventos[i].Ocorrencias.Add(new ConsultaLoteRetornoOcorrencia());
                            consultaLoteRetorno.Eventos[i].Ocorrencias[j].Ocorrencia = j + 1;
                            consultaLoteRetorno.Eventos[i].Ocorrencias[j].Codigo = oc.Codigo;
                            loggerConsulta.Debug($"Codigo Ocorrencia {oc.Codigo}");
                            consultaLoteRetorno.Eventos[i].Ocorrencias[j].Descricao = oc.Descricao;
                            loggerConsulta.Debug($"Descricao Ocorrencia {oc.Descricao}");
                        }
                    }
                }
                
            }
            
            return consultaLoteRetorno;

        }

    }
}
