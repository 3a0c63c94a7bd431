using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace servidor
{
    /// <summary>
    /// Opens the SOAP 1.1 or 1.2 envelope, hands the body's first element to the operation named
    /// by its local name (or, failing that, by its namespace) and wraps the answer in an envelope
    /// of the request's SOAP version; anything else is answered with a SOAP fault.
    /// </summary>
    static class Soap
    {
        static readonly XNamespace Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Soap12 = "http://www.w3.org/2003/05/soap-envelope";

        public static byte[] Responder(byte[] pedido, Dictionary<string, Func<XElement, XElement>> operacoes, string tipoPedido, ref string tipo, ref int status)
        {
            XNamespace env = tipoPedido.Contains("soap+xml") ? Soap12 : Soap11;
            XElement resposta;
            try
            {
                XElement envelope = XElement.Parse(Encoding.UTF8.GetString(pedido));
                env = envelope.Name.Namespace;
                XElement operacao = null;
                foreach (XElement e in envelope.Element(env + "Body").Elements()) { operacao = e; break; }
                if (operacao == null) throw new InvalidOperationException("Body vazio");
                if (!operacoes.TryGetValue(operacao.Name.LocalName, out Func<XElement, XElement> tratar) &&
                    !operacoes.TryGetValue(operacao.Name.NamespaceName, out tratar))
                    throw new InvalidOperationException("Operação desconhecida: " + operacao.Name);
                resposta = tratar(operacao);
            }
            catch (Exception ex)
            {
                status = 500;
                resposta = env == Soap12
                    ? new XElement(env + "Fault", new XElement(env + "Code", new XElement(env + "Value", "soap:Receiver")),
                        new XElement(env + "Reason", new XElement(env + "Text", new XAttribute(XNamespace.Xml + "lang", "pt"), ex.Message)))
                    : new XElement(env + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message));
            }
            tipo = (env == Soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", env), new XElement(env + "Body", resposta)));
            return Encoding.UTF8.GetBytes(doc.Declaration + doc.ToString(SaveOptions.DisableFormatting));
        }
    }
}
