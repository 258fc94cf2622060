/*
 * Sends and queries eSocial event batches through ESocialClientX, keeping one configured client
 * per user company keyed by Empresa_Usuaria. EnviarEvento chains TX2-to-XML conversion, signing
 * and batch sending, each step feeding the next. The generated and signed XML are also kept in
 * instance fields, and Enviar reads the XML field, so the steps must run in that order on one
 * instance at a time. ConsultarLote copies a batch query result into plain return objects,
 * numbering events and occurrences from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using ESocialClientX;

namespace EvteBex
{
    class spdESocial: IspdESocial
    {
        /// <summary>
        /// One client per company; a company absent from the parameters has no entry, so lookups
        /// for it throw KeyNotFoundException.
        /// </summary>
        private IDictionary<decimal,spdESocialClientX> eSocial;

        private string xml;
        private string xmlAssinado;
        private static Logger loggerConsulta = LogManager.GetLogger("ConsultaESocialService");
        private static Logger loggerEnvio = LogManager.GetLogger("EnvioESocialService");

        /// <summary>
        /// A repeated Empresa_Usuaria replaces the earlier client, so the last parameter set wins.
        /// Federal registration numbers lose every ".", "/" and "-", so "12.345.678/0001-90"
        /// becomes "12345678000190".
        /// </summary>
        public spdESocial(IEnumerable<Parameters> AParamESocial)
        {
            eSocial = new Dictionary<decimal, spdESocialClientX>();

            foreach (var p in AParamESocial)
            {
                eSocial[p.Empresa_Usuaria] = new spdESocialClientX();
                eSocial[p.Empresa_Usuaria].VersaoManual = VersaoManualKind.vm24;
                eSocial[p.Empresa_Usuaria].DiretorioEsquemas = ConfigHelper.GetDirectoryEsquemaESocial();
                eSocial[p.Empresa_Usuaria].DiretorioTemplates = ConfigHelper.GetDirectoryTemplateESocial();
                eSocial[p.Empresa_Usuaria].Ambiente = new ConvertDecimalToAmbienteESocial().Convert(p.Ambiente);
                eSocial[p.Empresa_Usuaria].CpfCnpjEmpregador = p.Inscricao_Federal.Replace(".", "").Replace("/", "").Replace("-", "");
                eSocial[p.Empresa_Usuaria].CpfCnpjTransmissor = p.Inscricao_Federal_Transmissor.Replace(".", "").Replace("/", "").Replace("-", "");
                eSocial[p.Empresa_Usuaria].NomeCertificado = p.Certificado;
                eSocial[p.Empresa_Usuaria].ConfigurarSoftwareHouse(ConfigHelper.GetConfigCnpjSoftwareHouse(), ConfigHelper.GetConfigTokenSoftwareHouse());
            }
        }

        /// <summary>
        /// Stores the generated XML in the xml field as well as returning it, so Enviar can record
        /// it.
        /// </summary>
        private string ConvertTx2toXml(string ATx2,decimal AEmpresaUsuaria)
        {
            xml = this.eSocial[AEmpresaUsuaria].GerarXMLporTx2(ATx2);
            return xml;
        }

        /// <summary>
        /// An empty XML skips signing and returns an empty string, which Enviar then treats as
        /// nothing to send.
        /// </summary>
        private string Assinar(string AXml, decimal AEmpresaUsuaria)
        {
            xmlAssinado = string.Empty;
            if (AXml != string.Empty)
            {
                xmlAssinado = this.eSocial[AEmpresaUsuaria].AssinarEvento(AXml);
            }
            return xmlAssinado;
        }

        /// <summary>
        /// With an empty signed XML, nothing is sent and a blank result with no error message is
        /// returned. Send errors are caught and stored in Mensagem_Erro instead of thrown. Xml_Tx2
        /// comes from the xml field set by ConvertTx2toXml.
        /// </summary>
        private EnvioLoteRetorno Enviar(string AXmlAssinado, decimal AEmpresaUsuaria)
        {
            IspdRetEnviarLoteEventos envioRetorno;
            EnvioLoteRetorno retorno = new EnvioLoteRetorno();

            if (AXmlAssinado != string.Empty)
            {
                try
                {
                    envioRetorno = this.eSocial[AEmpresaUsuaria].EnviarLoteEventos(AXmlAssinado, 1);
                    loggerEnvio.Debug($"Enviando Lote com o Id {envioRetorno.IdLote}");
                    retorno.Xml_Tx2 = xml;
                    loggerEnvio.Debug($"xmlTX2 {xml}");
                    retorno.Xml_Assinado = AXmlAssinado;
                    loggerEnvio.Debug($"Xml Assinado {AXmlAssinado}");
                    retorno.Lote = envioRetorno.IdLote;
                    loggerEnvio.Debug($"IdLote {envioRetorno.IdLote}");
                    retorno.Mensagem_Sefaz = envioRetorno.Mensagem;
                    loggerEnvio.Debug($"Mensagem {envioRetorno.Mensagem}");
                }
                catch (Exception e)
                {
                    loggerEnvio.Error($"{e.Message}");
                    retorno.Mensagem_Erro = e.Message;
                }
               
            }
            return retorno;
        }

        /// <summary>
        /// Errors from conversion or signing, including an unknown company, are caught here and
        /// returned in Mensagem_Erro, so callers always get a result object.
        /// </summary>
        public EnvioLoteRetorno EnviarEvento(string ATx2, decimal AEmpresaUsuaria)
        {
            EnvioLoteRetorno retorno = new EnvioLoteRetorno();
            try
            {
                retorno = this.Enviar(this.Assinar(this.ConvertTx2toXml(ATx2, AEmpresaUsuaria), AEmpresaUsuaria), AEmpresaUsuaria);
            }
            catch (Exception e)
            {
                loggerEnvio.Error($"{e.Message}");
                retorno.Mensagem_Erro = e.Message;
            }
            return retorno;
        }

        /// <summary>
        /// Unlike EnviarEvento, errors here, including an unknown company, reach the caller. Null
        /// protocol and receipt numbers become empty strings.
        /// </summary>
        public ConsultaLoteRetorno ConsultarLote(string ALote,decimal AEmpresaUsuaria)
        {
            ConsultaLoteRetorno retorno = new ConsultaLoteRetorno();
            
            var consultaRetorno = this.eSocial[AEmpresaUsuaria].ConsultarLoteEventos(ALote);
            retorno.Protocolo = consultaRetorno.NumeroProtocolo == null? "" : consultaRetorno.NumeroProtocolo;
            loggerConsulta.Debug($"Consultando Reinf com o numero de protocolo {consultaRetorno.NumeroProtocolo}");

            retorno.Mensagem = consultaRetorno.Mensagem;
            loggerConsulta.Debug($"Consultando Reinf com a mensagem {consultaRetorno.Mensagem}");

            retorno.Status = consultaRetorno.Status;
            loggerConsulta.Debug($"Consultando Reinf com o status {consultaRetorno.Status}");

            retorno.Eventos = new List<ConsultaLoteRetornoEvento>();
            // Events and occurrences are added in order and numbered from 1, so index i holds
            // event i+1. In a batch with two events, the second gets Evento 2, and its occurrences
            // are numbered 1, 2 and so on.
            for (int i = 0; i < consultaRetorno.Count(); i++)
            {
                var evento = consultaRetorno[i];
                loggerConsulta.Debug($"Quantidade de eventos capturados {consultaRetorno[i].Count()}");
                retorno.Eventos.Add(new ConsultaLoteRetornoEvento());
                retorno.Eventos[i].Evento = (i+1);             
                retorno.Eventos[i].IdEvento = evento.IdEvento;
                loggerConsulta.Debug($"IdEvento {evento.IdEvento}");
                retorno.Eventos[i].NumeroRecibo = evento.NumeroRecibo == null ? "" : evento.NumeroRecibo;
                loggerConsulta.Debug($"NumeroRecibo {(evento.NumeroRecibo == null ? "" : evento.NumeroRecibo)}");
                retorno.Eventos[i].CodigoStatus = evento.cStat;
                loggerConsulta.Debug($"CodigoStatus {evento.cStat}");
                retorno.Eventos[i].Status = evento.Status;
                loggerConsulta.Debug($"Status {evento.Status}");
                retorno.Eventos[i].Ocorrencias = new List<ConsultaLoteRetornoOcorrencia>();
                loggerConsulta.Debug($"Quantidade de ocorrencias capturados {evento.Count()}");

                for (int ii = 0; ii < evento.Count(); ii++)
                {                    
                    var ocorrencia = evento[ii];
                    retorno.Eventos[i].Ocorrencias.Add(new ConsultaLoteRetornoOcorrencia());
                    retorno.Eventos[i].Ocorrencias[ii].Ocorrencia = (ii+1);
                    retorno.Eventos[i].Ocorrencias[ii].Codigo = ocorrencia.Codigo;
                    loggerConsulta.Debug($"Codigo Ocorrencia {ocorrencia.Codigo}");
                    retorno.Eventos[i].Ocorrencias[ii].Descricao = ocorrencia.Descricao;
                    loggerConsulta.Debug($"Descricao Ocorrencia {ocorrencia.Descricao}");
                }
            }
            
            return retorno;
        }
    }
}
