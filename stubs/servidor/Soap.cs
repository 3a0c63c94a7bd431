using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace servidor
{
    /// <summary>
    /// Opens the SOAP 1.1 or 1.2 envelope, hands the body's first element to the operation named
    /// by its local name (or, failing that, by its namespace, or else the first element inside it
    /// whose local name is an operation) and wraps the answer in an envelope of the request's SOAP
    /// version; anything else is answered with a SOAP fault. A request with WS-Addressing headers
    /// gets Action and RelatesTo back.
    /// </summary>
    static class Soap
    {
        static readonly XNamespace Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";

        /// <summary>What an operation may want besides its element: the SOAP action, the request's
        /// envelope, and headers to send back. Kept as an annotation on the envelope.</summary>
        public class Contexto
        {
            public string Acao = "";
            public XElement Envelope;
            public readonly List<XElement> Cabecalhos = new List<XElement>();

            public static Contexto De(XElement e)
            {
                return e.AncestorsAndSelf().Last().Annotation<Contexto>();
            }
        }

        public static byte[] Responder(byte[] pedido, Dictionary<string, Func<XElement, XElement>> operacoes, string tipoPedido, string acao, ref string tipo, ref int status)
        {
            XNamespace env = tipoPedido.Contains("soap+xml") ? Soap12 : Soap11;
            var ctx = new Contexto { Acao = Acao(tipoPedido, acao) };
            XElement resposta;
            try
            {
                XElement envelope = XElement.Parse(Encoding.UTF8.GetString(pedido).TrimStart('\uFEFF'), LoadOptions.PreserveWhitespace);
                envelope.AddAnnotation(ctx);
                ctx.Envelope = envelope;
                env = envelope.Name.Namespace;
                XElement cabecalho = envelope.Element(env + "Header");
                if (ctx.Acao == "") ctx.Acao = (string)cabecalho?.Element(Wsa + "Action") ?? "";
                XElement operacao = envelope.Element(env + "Body")?.Elements().FirstOrDefault();
                if (operacao == null) throw new InvalidOperationException("Body vazio");
                if (!operacoes.TryGetValue(operacao.Name.LocalName, out Func<XElement, XElement> tratar) &&
                    !operacoes.TryGetValue(operacao.Name.NamespaceName, out tratar))
                {
                    XElement dentro = operacao.Descendants().FirstOrDefault(e => operacoes.ContainsKey(e.Name.LocalName));
                    if (dentro == null) throw new InvalidOperationException("Operação desconhecida: " + operacao.Name);
                    tratar = operacoes[(operacao = dentro).Name.LocalName];
                }
                resposta = tratar(operacao);
                if (cabecalho?.Element(Wsa + "Action") != null)
                {
                    ctx.Cabecalhos.Add(new XElement(Wsa + "Action", ctx.Acao + "Response"));
                    string id = (string)cabecalho.Element(Wsa + "MessageID");
                    if (id != null) ctx.Cabecalhos.Add(new XElement(Wsa + "RelatesTo", id));
                }
            }
            catch (Exception ex)
            {
                status = 500;
                ctx.Cabecalhos.Clear();
                resposta = env == Soap12
                    ? new XElement(env + "Fault", new XElement(env + "Code", new XElement(env + "Value", "soap:Receiver")),
                        new XElement(env + "Reason", new XElement(env + "Text", new XAttribute(XNamespace.Xml + "lang", "pt"), ex.Message)))
                    : new XElement(env + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message));
            }
            tipo = (env == Soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", env),
                    ctx.Cabecalhos.Count > 0 ? new XElement(env + "Header", ctx.Cabecalhos) : null, new XElement(env + "Body", resposta)));
            return Encoding.UTF8.GetBytes(doc.Declaration + doc.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>The SOAPAction header (1.1) or the action parameter of the Content-Type (1.2).</summary>
        static string Acao(string tipoPedido, string acao)
        {
            if (string.IsNullOrEmpty(acao))
                acao = tipoPedido.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("action=", StringComparison.OrdinalIgnoreCase))?.Substring(7) ?? "";
            return acao.Trim().Trim('"');
        }
    }
}
