/*
 * Syncs pending shipment rows with the Intelipost REST API. Each row's TipoOperacao picks the
 * action: 1 sends a ready-for-shipment event, 2 sends a shipped event, and 3 fetches a label URL,
 * downloads the PDF and queues it in ROBOS_ETIQUETAS for printing. save() writes every answer back
 * to the row. An OK status marks the row integrated, and any other status stores the first message
 * as its error. The API helpers return null when they throw, and a null answer leaves the row
 * unchanged.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvteBex
{
	public class IntelipostController
    {
        private static NLog.Logger logger = NLog.LogManager.GetLogger("IntelipostService");

        /// <summary>
        /// A new header set is built for every request. Only api-key comes from configuration; the
        /// other four values are fixed.
        /// </summary>
        private Dictionary<string, string> prepareHeaderIntelipost()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("api-key", ConfigHelper.GetConfigChaveIntelipost());
            headers.Add("platform", "intelipost-docs");
            headers.Add("platform-version", "v1.0.0");
            headers.Add("plugin", "intelipost-plugin");
            headers.Add("plugin-version", "v2.0.0");

            return headers;
        }

        /// <summary>
        /// Both branches stamp DataIntegracao. Only status OK sets Status to S. Any other status
        /// leaves Status as it was and stores messages[0].text, so an error answer with a null or
        /// empty messages array throws here.
        /// </summary>
        private void save(IntelipostSendIntegration pending, IntelipostResponse retorno, IntelipostRepository repository)
        {
            if (retorno.status == "OK")
            {
                pending.DataIntegracao = DateTime.Now;
                pending.Status = "S";
                repository.Update(pending);
                return;

            }

            pending.DataIntegracao = DateTime.Now;
            pending.Erro = retorno.messages[0].text;
            repository.Update(pending);
        }

        private IntelipostResponse getRetornoApi(IntelipostSendIntegration order, string methodApi)
        {
            try
            {
                // An empty DataHoraEvento throws on .Value and is caught below like any other failure.
                IntelipostRequest request = new IntelipostRequest() { order_number = order.Pedido, event_date = order.DataHoraEvento.Value.ToString("yyyy-MM-ddTHH:mm:ss") };
                var json = JsonConvert.SerializeObject(request);
                logger.Trace("JSON a enviar = [" + json + "]");

                // The single order is wrapped in brackets and sent as a one-element JSON array.
                // event_date is local time with no time zone offset.
                return Util.sendJson<IntelipostResponse>(ConfigHelper.GetConfigUrlIntelipost(), methodApi, Method.POST, "[ " + json + " ]", prepareHeaderIntelipost());
            }
            catch (Exception ex)
            {
                logger.Error("Erro ao enviar os dados " + ex.Message);
                // Returning null, instead of throwing, lets EnvioDadosIntelipost skip the row and
                // keep processing the rest of the list.
                return null;
            }
        }

        public IntelipostResponse getUrlEtiquetaIntelipost(string OrderId, string NumeroVolume)
        {
            try
            {
                // OrderId and NumeroVolume are put into the path as they are, and the GET request
                // has no body.
                return Util.sendJson<IntelipostResponse>(ConfigHelper.GetConfigUrlIntelipost(), "/shipment_order/get_label/" + OrderId + "/" + NumeroVolume, Method.GET, null, prepareHeaderIntelipost());
            }
            catch (Exception ex)
            {
                logger.Error("Erro ao capturar a url da etiqueta " + ex.Message);
                return null;
            }
        }

        public string getNamePrinter(IntelipostSendIntegration order)
        {
           try
            {
                // When no attribute is named IMPRESSORA, FirstOrDefault returns null and reading
                // ValorAtributo throws. The catch turns that into a null printer name, which the
                // label step checks.
                return order.IntelipostAtributos.ToList().Where(x => x.NomeAtributo == "IMPRESSORA").FirstOrDefault().ValorAtributo;

            }
            catch (Exception)
            {
                return null;
            }
        }

		public void EnvioDadosIntelipost()
        {
            IntelipostRepository UoWIntelipostSendIntegration = new IntelipostRepository();
            List<IntelipostSendIntegration> pendings = UoWIntelipostSendIntegration.GetAll();

            logger.Debug("Integrando (" + pendings.Count + ")");
            foreach (IntelipostSendIntegration item in pendings)
            {
                logger.Debug("Integrando o Pedido = " + item.Pedido);
                // A TipoOperacao other than 1, 2 or 3 matches no case, so the row is skipped and
                // not updated.
                switch (item.TipoOperacao)
                {
                    case 1:
                        IntelipostResponse retornoReadyForShipment = getRetornoApi(item, "/shipment_order/multi/ready_for_shipment/with_date");
                        if(retornoReadyForShipment != null)
                        {
                            save(item, retornoReadyForShipment, UoWIntelipostSendIntegration);
                        }
                        break;
                    case 2:
                        IntelipostResponse retornoDelivered = getRetornoApi(item, "/shipment_order/multi/shipped/with_date");
                        if (retornoDelivered != null)
                        {
                            save(item, retornoDelivered, UoWIntelipostSendIntegration);
                        }
                        break;
                    case 3:
                        logger.Debug(String.Format("Capturando a url do Pedido - {0}", item.Pedido));
                        IntelipostResponse retornoUrlEtiqueta = getUrlEtiquetaIntelipost(item.Pedido, item.NumeroVolume);
                        // A null answer means the label request threw. The row is left as it is,
                        // with no save.
                        if (retornoUrlEtiqueta == null)
                        {
                            break;
                        }
                        // A status other than ERROR, even one that is not OK, still queues the
                        // label. save() then records messages[0] as an error on the row.
                        if(retornoUrlEtiqueta.status != "ERROR")
                        {
                            try
                            {
                                RobosEtiquetasIntelipost robosEtiquetas = new RobosEtiquetasIntelipost();
                                robosEtiquetas.Impressa = "N";
                                robosEtiquetas.Impressora = getNamePrinter(item);
                                robosEtiquetas.Relatorio = "WMS_ETIQUETAS_VOLUMES_ROBO";
                                robosEtiquetas.Terminal = 1;
                                // The PDF is downloaded into memory before the printer check, so a
                                // missing IMPRESSORA attribute is only reported after the
                                // download.
                                robosEtiquetas.ConteudoArquivo = Util.downloadFileByUrlLoadInMemory(retornoUrlEtiqueta.content.label_url);
                                robosEtiquetas.NomeArquivo = item.Pedido + ".pdf";

                                if(robosEtiquetas.Impressora == null)
                                {
                                    throw new InvalidOperationException("Não foi possivel encontrar o campo IMPRESSORA na tabela INTELIPOST_ATRIBUTOS");
                                }

                                IntelipostRobosEtiquetasRepository UoWRobosEtiquetas = new IntelipostRobosEtiquetasRepository();
                                UoWRobosEtiquetas.Save(robosEtiquetas);

                            }
                            catch (Exception ex)
                            {
                                // Turns a local failure into an API-style error so save() records
                                // the text on the row.
                                retornoUrlEtiqueta.status = "ERROR";
                                retornoUrlEtiqueta.messages = new[] { new MessageIntelipostResponse() };
                                retornoUrlEtiqueta.messages[0].text = String.Format("Erro ao inserir etiqueta na tabela ROBOS_ETIQUETAS do pedido  {0} Message:{1}", item.Pedido, ex.Message);
                                logger.Error(ex.Message);
                            }
                        }
                        // This runs both for API ERROR answers and for local failures rewritten
                        // above, so in either case the message ends up in Erro.
                        save(item, retornoUrlEtiqueta, UoWIntelipostSendIntegration);
                        break;
                }
            }
        }
    }
}
