// Stand-in for the ReinfClientX and ESocialClientX COM components (Windows only) and for the
// government web services that they talk to (not reachable here). The shared piece: it turns TX2
// into XML, signs it with a certificate from the current user's store, and sends and queries
// batches at SpedService, a stand-in service that keeps each batch in a folder.
//
// TX2 as read here: one or more events, each a block that opens with a line INCLUIR<event>,
// holds field=value lines and closes with SALVAR<event>. Blank lines are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace SpedClientX
{
    public abstract class SpedClient
    {
        public string DiretorioEsquemas { get; set; }
        public string DiretorioTemplates { get; set; }
        public string CpfCnpjEmpregador { get; set; }
        public string CpfCnpjTransmissor { get; set; }
        public string NomeCertificado { get; set; }
        public string SoftwareHouseCnpj { get; private set; }
        public string SoftwareHouseToken { get; private set; }

        /// <summary>The root element of the XML that this component makes (Reinf or eSocial).</summary>
        protected abstract string Root { get; }

        public void ConfigurarSoftwareHouse(string cnpj, string token)
        {
            SoftwareHouseCnpj = cnpj;
            SoftwareHouseToken = token;
        }

        /// <summary>
        /// DiretorioTemplates and DiretorioEsquemas are never read in this stub, so each field
        /// simply becomes one child element and no schema is checked, unlike the real components,
        /// which build the layout's XML.
        /// </summary>
        public string GerarXMLporTx2(string tx2)
        {
            var document = new XmlDocument();
            var root = document.AppendChild(document.CreateElement(Root));
            XmlElement evento = null;
            var numero = 0;
            var linhas = (tx2 ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            foreach (var linha in linhas)
            {
                if (evento == null && linha.StartsWith("INCLUIR", StringComparison.OrdinalIgnoreCase) && linha.Length > 7)
                {
                    evento = document.CreateElement("evt" + linha.Substring(7));
                    evento.SetAttribute("id", $"ID1{(CpfCnpjEmpregador ?? "").PadLeft(14, '0')}{DateTime.Now:yyyyMMddHHmmss}{++numero:00000}");
                }
                else if (evento != null && linha.Equals("SALVAR" + evento.Name.Substring(3), StringComparison.OrdinalIgnoreCase))
                {
                    root.AppendChild(evento);
                    evento = null;
                }
                else if (evento != null && linha.IndexOf('=') > 0)
                {
                    var campo = linha.Substring(0, linha.IndexOf('='));
                    evento.AppendChild(document.CreateElement(XmlConvert.EncodeLocalName(campo))).InnerText = linha.Substring(campo.Length + 1);
                }
                else
                {
                    throw new FormatException($"Conteúdo não é um TX2 válido: linha '{linha}' fora de um bloco INCLUIR/SALVAR.");
                }
            }
            if (evento != null)
            {
                throw new FormatException($"Conteúdo não é um TX2 válido: o evento {evento.Name.Substring(3)} não termina com SALVAR.");
            }
            if (numero == 0)
            {
                throw new FormatException("Conteúdo não é um TX2 válido: nenhum evento INCLUIR/SALVAR encontrado.");
            }
            return document.OuterXml;
        }

        /// <summary>An enveloped XML signature with the certificate whose subject holds NomeCertificado.</summary>
        public string AssinarEvento(string xml)
        {
            X509Certificate2 certificado;
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                certificado = store.Certificates.Cast<X509Certificate2>()
                    .FirstOrDefault(c => !string.IsNullOrEmpty(NomeCertificado) && c.Subject.IndexOf(NomeCertificado, StringComparison.OrdinalIgnoreCase) >= 0 && c.HasPrivateKey);
            }
            finally
            {
                store.Close();
            }
            if (certificado == null)
            {
                throw new InvalidOperationException($"Certificado '{NomeCertificado}' não encontrado no repositório do usuário.");
            }

            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            var signed = new SignedXml(document) { SigningKey = certificado.PrivateKey };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
            signed.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signed.GetXml(), true));
            return document.OuterXml;
        }

        protected SpedService Servico => new SpedService(Root);
    }

    /// <summary>What the service answered for one event; the coclasses of each component read it.</summary>
    public class SpedEventoResultado
    {
        public string IdEvento { get; set; }
        public string NumeroRecibo { get; set; }
        public string cStat { get; set; }
        public string Status { get; set; }
        public List<string[]> Ocorrencias = new List<string[]>();
        public int Count() => Ocorrencias.Count;
    }

    /// <summary>What the service answered for one batch.</summary>
    public class SpedLoteResultado
    {
        public string NumeroProtocolo { get; set; }
        public string Mensagem { get; set; }
        public string Status { get; set; }
        public List<SpedEventoResultado> Eventos = new List<SpedEventoResultado>();
        public int Count() => Eventos.Count;
    }

    public class SpedEnvioResultado
    {
        public string IdLote { get; set; }
        public string Mensagem { get; set; }
    }

    public class SpedOcorrencia
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
    }

    /// <summary>
    /// Stand-in for the government service: keeps each batch as a file in the folder named by the
    /// environment variable SPED_SERVICE_DIR (by default a folder under the temporary directory),
    /// so that a send and a later query may run in different processes.
    /// </summary>
    public class SpedService
    {
        private readonly string pasta;

        public SpedService(string servico)
        {
            var raiz = Environment.GetEnvironmentVariable("SPED_SERVICE_DIR");
            pasta = Path.Combine(string.IsNullOrEmpty(raiz) ? Path.Combine(Path.GetTempPath(), "sped-service") : raiz, servico);
            Directory.CreateDirectory(pasta);
        }

        public string Receber(string xmlAssinado, string cpfCnpjEmpregador)
        {
            var lote = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 8);
            File.WriteAllText(Path.Combine(pasta, lote + ".xml"), xmlAssinado);
            File.WriteAllText(Path.Combine(pasta, lote + ".empregador"), cpfCnpjEmpregador ?? "");
            return lote;
        }

        /// <summary>
        /// The only checks are the signature and the check digits of the employer's CPF/CNPJ, and
        /// every event of the batch gets the same verdict, while the real service checks each event
        /// against the layout's rules.
        /// </summary>
        public SpedLoteResultado Consultar(string lote)
        {
            var arquivo = Path.Combine(pasta, (lote ?? "") + ".xml");
            if (string.IsNullOrEmpty(lote) || lote.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(arquivo))
            {
                throw new InvalidOperationException($"Lote '{lote}' não encontrado.");
            }
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(arquivo);
            var empregador = File.ReadAllText(Path.Combine(pasta, lote + ".empregador"));

            var ocorrencias = new List<string[]>();
            if (!AssinaturaValida(document))
            {
                ocorrencias.Add(new[] { "101", "Assinatura do evento inválida." });
            }
            if (!CpfCnpjValido(empregador))
            {
                ocorrencias.Add(new[] { "102", $"CPF/CNPJ do empregador '{empregador}' inválido." });
            }

            var resultado = new SpedLoteResultado { NumeroProtocolo = "P" + lote, Mensagem = "Lote processado.", Status = "Processado" };
            var recibo = 0;
            foreach (XmlElement evento in document.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.HasAttribute("id")))
            {
                recibo++;
                resultado.Eventos.Add(ocorrencias.Count == 0
                    ? new SpedEventoResultado { IdEvento = evento.GetAttribute("id"), NumeroRecibo = $"{lote}.{recibo}", cStat = "201", Status = "Aceito" }
                    : new SpedEventoResultado { IdEvento = evento.GetAttribute("id"), cStat = "401", Status = "Rejeitado", Ocorrencias = ocorrencias });
            }
            return resultado;
        }

        private static bool AssinaturaValida(XmlDocument document)
        {
            var assinatura = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
            if (assinatura == null)
            {
                return false;
            }
            var signed = new SignedXml(document);
            signed.LoadXml(assinatura);
            return signed.CheckSignature();
        }

        /// <summary>Check digits of a CPF (11 digits) or a CNPJ (14 digits).</summary>
        public static bool CpfCnpjValido(string documento)
        {
            if (documento == null || !documento.All(char.IsDigit) || (documento.Length != 11 && documento.Length != 14) || documento.Distinct().Count() == 1)
            {
                return false;
            }
            var digitos = documento.Select(c => c - '0').ToArray();
            for (var posicao = digitos.Length - 2; posicao < digitos.Length; posicao++)
            {
                var soma = 0;
                for (var i = 0; i < posicao; i++)
                {
                    var peso = digitos.Length == 11 ? posicao + 1 - i : (posicao - i - 1) % 8 + 2;
                    soma += digitos[i] * peso;
                }
                var resto = soma % 11;
                if (digitos[posicao] != (resto < 2 ? 0 : 11 - resto))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
