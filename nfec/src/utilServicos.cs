/*
 * Builds or loads NF-e request XML, sends it and returns the reply as a string. Each public method
 * either assembles a message from its arguments with Mensagem or loads a prepared file with
 * Arquivo. It then takes one of two routes: Enviar, which resolves UF, ambiente and tipo de
 * emissão and calls ServiceNFe.WsMetodo, or EnviarSoap, which posts a hand-built SOAP 1.2 envelope
 * with HttpWebRequest. Some replies are also written to nfe\retornos under PathPrincipal().
 * EnviarSoap changes the process-wide TLS setting on every call.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace nfec
{
    /// <summary>
    /// Acesso aos web services da SEFAZ: cada método monta a mensagem (ou lê o arquivo que o
    /// chamador gravou), envia pelo ServiceNFe.WsMetodo, ou ao endereço informado quando o serviço
    /// não está no ServiceNFe, e devolve o XML da resposta.
    /// </summary>
    public partial class util
    {
        /// <summary>
        /// Default namespace of every message built here, and the namespace searched when picking
        /// result elements out of replies.
        /// </summary>
        const string NFe = "http://www.portalfiscal.inf.br/nfe";
        /// <summary>
        /// Prefix that EnviarSoap joins with a service name. For example, "NFeConsultaDest" gives a
        /// namespace ending in /wsdl/NFeConsultaDest, which is used for the header, the body and
        /// the SOAP action.
        /// </summary>
        const string Wsdl = "http://www.portalfiscal.inf.br/nfe/wsdl/";

        public string NfeStatusServico(string cUF, string tpAmb, string serie, string url, bool trace)
        {
            // tpAmb and cUF are pasted in as raw text, so they must contain no XML markup
            // characters, or LoadXml throws. cUF is the numeric code that SiglaUF converts below.
            XmlDocument msg = Mensagem("<consStatServ versao=\"4.00\" xmlns=\"" + NFe + "\"><tpAmb>" + tpAmb + "</tpAmb><cUF>" + cUF +
                "</cUF><xServ>STATUS</xServ></consStatServ>");
            return Enviar(ServiceNFe.servico.StatusServico, msg, SiglaUF(cUF), tpAmb, serie, trace).OuterXml;
        }

        public string NfeCadastro(string uf, string cnpj, string serie, bool trace)
        {
            // The uf argument reaches Enviar as given, without SiglaUF. Because this message has
            // no tpAmb, the ambiente comes from ParametroConfig with "2" as its default argument.
            XmlDocument msg = Mensagem("<ConsCad versao=\"2.00\" xmlns=\"" + NFe + "\"><infCons><xServ>CONS-CAD</xServ><UF>" + uf + "</UF><CNPJ>" +
                LimpaTexto(cnpj) + "</CNPJ></infCons></ConsCad>");
            return Enviar(ServiceNFe.servico.ConsultaCadastro, msg, uf, ParametroConfig("Ambiente", "2", "nfe"), serie, trace).OuterXml;
        }

        /// <summary>Consulta a NF-e pela chave e grava a situação em retornos\&lt;chave&gt;-sit.xml.</summary>
        public string NfeConsulta(string tpAmb, string serie, string url, string chNFe, bool trace)
        {
            XmlDocument msg = Mensagem("<consSitNFe versao=\"4.00\" xmlns=\"" + NFe + "\"><tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" +
                chNFe + "</chNFe></consSitNFe>");
            // The first two digits of the access key are the UF code. A key shorter than two
            // characters makes Substring throw, and non-digits make Convert.ToInt32 in SiglaUF
            // throw.
            XmlNode ret = Enviar(ServiceNFe.servico.ConsultaProtocolo, msg, SiglaUF(chNFe.Substring(0, 2)), tpAmb, serie, trace);
            // File.WriteAllText replaces any earlier file for the same key. Nothing is written
            // when the reply has no retConsSitNFe.
            Gravar(ret, "retConsSitNFe", chNFe + "-sit.xml");
            return ret.OuterXml;
        }

        public string NfeRetAutorizacao(string tpAmb, string serie, string url, string nRec, bool trace)
        {
            XmlDocument msg = Mensagem("<consReciNFe versao=\"4.00\" xmlns=\"" + NFe + "\"><tpAmb>" + tpAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>");
            // consReciNFe carries no cUF, so the UF comes from the UnidadeFederada setting rather
            // than from the message.
            return Enviar(ServiceNFe.servico.NFeRetAutorizacao, msg, ParametroConfig("UnidadeFederada", "", "nfe"), tpAmb, serie, trace).OuterXml;
        }

        public string NfeAutorizacao(string serie, string url, string pathLote, bool trace)
        {
            // The four-argument Enviar reads UF, tpAmb and tpEmis from the first matching elements
            // anywhere in the batch, so with several NF-e the first one decides for all of them.
            return Enviar(ServiceNFe.servico.Autorizacao, Arquivo(pathLote), serie, trace).OuterXml;
        }

        /// <summary>Recepção de lote no leiaute anterior (NfeRecepcao2), no endereço informado.</summary>
        public string NfeRecepcao(string serie, string url, string pathLote, bool trace)
        {
            return EnviarSoap(url, "NfeRecepcao2", "nfeRecepcaoLote2", Arquivo(pathLote), serie, trace);
        }

        public string NfeInutilizacao(string serie, string url, string pathInut, bool trace)
        {
            return Enviar(ServiceNFe.servico.Inutilizacao, Arquivo(pathInut), serie, trace).OuterXml;
        }

        /// <summary>Cancelamento no leiaute anterior (cancNFe, NfeCancelamento2), no endereço informado.</summary>
        public string NfeCancelamento(string tpAmb, string serie, string url, string pathCanc, bool trace)
        {
            return EnviarSoap(url, "NfeCancelamento2", "nfeCancelamentoNF2", Arquivo(pathCanc), serie, trace);
        }

        /// <summary>
        /// Envia o lote de eventos (carta de correção ou cancelamento) e grava a resposta em
        /// retornos\ret-ped-can.xml (cancelamento) ou retornos\ret-CCe.xml.
        /// </summary>
        public string CCeRecepcao(string serie, string url, string pathLote, bool trace)
        {
            XmlNode ret = Enviar(ServiceNFe.servico.RecepcaoEvento, Arquivo(pathLote), serie, trace);
            // Contains is case-sensitive and checks the whole path, directories included. For
            // example, C:\lotes\123-ped-can.xml writes ret-ped-can.xml and any other path writes
            // ret-CCe.xml; each write overwrites the previous reply.
            Gravar(ret, "retEnvEvento", pathLote.Contains("ped-can") ? "ret-ped-can.xml" : "ret-CCe.xml");
            return ret.OuterXml;
        }

        public string ManifestacaoRecepcao(string serie, string url, string pathLote, bool trace)
        {
            return Enviar(ServiceNFe.servico.ManifestacaoDestinatario, Arquivo(pathLote), serie, trace).OuterXml;
        }

        public string NFEDistribuicaoDFe(string serie, string url, string path, bool trace)
        {
            // This is the only operation whose body wraps nfeDadosMsg inside an
            // nfeDistDFeInteresse element. EnviarSoap chooses that shape by comparing the
            // operation string exactly.
            return EnviarSoap(url, "NFeDistribuicaoDFe", "nfeDistDFeInteresse", Arquivo(path), serie, trace);
        }

        public string NFeConsultaDest(string serie, string url, string path, bool trace)
        {
            return EnviarSoap(url, "NFeConsultaDest", "nfeConsultaNFDest", Arquivo(path), serie, trace);
        }

        /// <summary>Grava a resposta do download em retornos\&lt;chave&gt;-down.xml e devolve esse caminho.</summary>
        public string NFeDownloadNF(string serie, string url, string path, bool trace)
        {
            XmlDocument msg = Arquivo(path);
            string ret = EnviarSoap(url, "NfeDownloadNF", "nfeDownloadNF", msg, serie, trace);
            // An empty string means the reply had no element in the NF-e namespace. In that case
            // nothing is written, and an empty string is returned instead of a path.
            if (ret == string.Empty)
                return string.Empty;
            // The request must contain a chNFe element. With none, the indexer yields null and
            // InnerText throws. The retornos folder must already exist.
            string destino = PathPrincipal() + @"\nfe\retornos\" + msg.GetElementsByTagName("chNFe")[0].InnerText + "-down.xml";
            File.WriteAllText(destino, ret);
            return destino;
        }

        static XmlDocument Mensagem(string xml)
        {
            XmlDocument msg = new XmlDocument();
            msg.LoadXml(xml);
            return msg;
        }

        static XmlDocument Arquivo(string path)
        {
            XmlDocument msg = new XmlDocument();
            msg.Load(path);
            return msg;
        }

        static string SiglaUF(string codigo)
        {
            // CodigosUF and UFs are read at the same index, so the two arrays must stay aligned.
            // Convert.ToInt32 reads "035" as 35 but throws on "SP", and a null code becomes 0.
            int i = Array.IndexOf(CodigosUF, Convert.ToInt32(codigo));
            return i < 0 ? codigo : UFs[i];
        }

        /// <summary>
        /// Envia um arquivo já montado: a UF vem do cUF (ou cOrgao) da mensagem, o ambiente do
        /// tpAmb e o tipo de emissão do tpEmis da NF-e, quando a mensagem os traz.
        /// </summary>
        XmlNode Enviar(ServiceNFe.servico servico, XmlDocument msg, string serie, bool trace)
        {
            // The search runs over the whole document in order, so the first cUF wins, and cOrgao
            // is used only when the message has no cUF at all.
            XmlNode uf = msg.GetElementsByTagName("cUF")[0] ?? msg.GetElementsByTagName("cOrgao")[0];
            XmlNode tpAmb = msg.GetElementsByTagName("tpAmb")[0];
            return Enviar(servico, msg, uf == null ? ParametroConfig("UnidadeFederada", "", "nfe") : SiglaUF(uf.InnerText),
                tpAmb == null ? ParametroConfig("Ambiente", "2", "nfe") : tpAmb.InnerText, serie, trace);
        }

        XmlNode Enviar(ServiceNFe.servico servico, XmlDocument msg, string uf, string tpAmb, string serie, bool trace)
        {
            XmlNode tpEmis = msg.GetElementsByTagName("tpEmis")[0];
            Dados dados = new Dados();
            dados.UF = uf;
            dados.TipoAmbiente = tpAmb;
            // A missing tpEmis means 1; a non-numeric value makes Convert.ToInt32 throw before
            // anything is sent.
            dados.TipoEmissao = tpEmis == null ? 1 : Convert.ToInt32(tpEmis.InnerText);
            dados.SerieCertificado = serie;
            dados.Trace = trace;
            return ServiceNFe.WsMetodo(dados, servico, msg.DocumentElement, new Certificado());
        }

        /// <summary>Grava em retornos o elemento da resposta com o nome dado, quando ela o traz.</summary>
        static void Gravar(XmlNode ret, string nome, string arquivo)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ret.OuterXml);
            // The root is accepted by its local name alone, in any namespace. Any other match must
            // be in the NF-e namespace, and the first one in document order wins.
            XmlNode elemento = doc.DocumentElement.LocalName == nome ? doc.DocumentElement : doc.GetElementsByTagName(nome, NFe)[0];
            // Nothing is written when no element matches. The declared UTF-8 agrees with the
            // default encoding of File.WriteAllText.
            if (elemento != null)
                File.WriteAllText(PathPrincipal() + @"\nfe\retornos\" + arquivo, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + elemento.OuterXml);
        }

        /// <summary>
        /// Serviços fora do ServiceNFe: SOAP 1.2 ao endereço informado, com o certificado e o
        /// cabeçalho nfeCabecMsg; devolve o primeiro elemento da NF-e no corpo da resposta.
        /// </summary>
        string EnviarSoap(string url, string servico, string operacao, XmlDocument msg, string serie, bool trace)
        {
            XmlNode uf = msg.GetElementsByTagName("cUF")[0];
            string cUF = uf == null ? CodUFIBGE(ParametroConfig("UnidadeFederada", "", "nfe")).ToString() : uf.InnerText;
            string ns = Wsdl + servico;
            // versaoDados is the root's versao attribute, which is empty when the attribute is
            // absent. The request root is inserted through OuterXml, keeping its own xmlns inside
            // nfeDadosMsg.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">" +
                "<soap12:Header><nfeCabecMsg xmlns=\"" + ns + "\"><cUF>" + cUF + "</cUF><versaoDados>" + msg.DocumentElement.GetAttribute("versao") +
                "</versaoDados></nfeCabecMsg></soap12:Header><soap12:Body>" +
                (operacao == "nfeDistDFeInteresse" ? "<nfeDistDFeInteresse xmlns=\"" + ns + "\"><nfeDadosMsg>" + msg.DocumentElement.OuterXml + "</nfeDadosMsg></nfeDistDFeInteresse>"
                                                   : "<nfeDadosMsg xmlns=\"" + ns + "\">" + msg.DocumentElement.OuterXml + "</nfeDadosMsg>") +
                "</soap12:Body></soap12:Envelope>";
            if (trace)
                MostrarMensagem(url + "\r\n" + envelope, "Serviço '" + servico + "'");

            // The assignment replaces the protocol setting for the whole process, not just this
            // request, and allows only TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest requisicao = (HttpWebRequest)WebRequest.Create(url.Trim());
            requisicao.Method = "POST";
            // SOAP 1.2 carries the action in the Content-Type. For example, NFeConsultaDest gives
            // an action ending in /NFeConsultaDest/nfeConsultaNFDest.
            requisicao.ContentType = "application/soap+xml; charset=utf-8; action=\"" + ns + "/" + operacao + "\"";
            requisicao.ClientCertificates.Add(new Certificado().BuscaNroSerie(serie, false, trace));
            byte[] corpo = Encoding.UTF8.GetBytes(envelope);
            using (Stream envio = requisicao.GetRequestStream())
                envio.Write(corpo, 0, corpo.Length);

            XmlDocument resposta = new XmlDocument();
            // GetResponse throws WebException on an error HTTP status, so SOAP faults reach the
            // caller as exceptions rather than as an empty result.
            using (WebResponse retorno = requisicao.GetResponse())
                resposta.Load(retorno.GetResponseStream());
            // "*" with the NF-e namespace lists every element in that namespace in document order.
            // The envelope elements lie outside it, so the first hit is the outermost NF-e
            // element, returned together with its descendants.
            XmlNode resultado = resposta.GetElementsByTagName("*", NFe)[0];
            // An empty string, not null, marks a reply with no such element; NFeDownloadNF checks
            // for exactly this.
            return resultado == null ? string.Empty : resultado.OuterXml;
        }
    }
}
