//------------------------------------------------------------------------------
// Proxy do web service de NFS-e da Fiorilli (Piratininga, ABRASF 2.x), no formato gerado
// por "Add Web Reference": pedidos e respostas vão como elementos tipados.
//------------------------------------------------------------------------------

namespace nfseAbrasf.NfsePiratininga {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    using System.Xml.Serialization;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="IssWebWSPortBinding", Namespace=IssWebWS.Ns)]
    public partial class IssWebWS : SoapHttpClientProtocol {
        /// <summary>
        /// Ns is the service's own namespace, used for the SOAP actions and the wrapper elements.
        /// Abrasf is the namespace of the message elements placed inside those wrappers, so the two
        /// must not be swapped.
        /// </summary>
        public const string Ns = "http://ws.issweb.fiorilli.com.br/";
        public const string Abrasf = "http://www.abrasf.org.br/nfse.xsd";
        
        /// <summary>
        /// The action is Ns followed by the operation name. The request wrapper, in Ns, holds the
        /// GerarNfseEnvio element in the Abrasf namespace, then username and password as plain
        /// elements. The reply's GerarNfseResposta element is read in the Abrasf namespace.
        /// </summary>
        [SoapDocumentMethod(Ns + "gerarNfse", RequestNamespace=Ns, ResponseNamespace=Ns, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("GerarNfseResposta", Namespace=Abrasf)]
        public GerarNfseResposta gerarNfse([XmlElement(Namespace=Abrasf)] GerarNfseEnvio GerarNfseEnvio, string username, string password) {
            // Invoke serializes the array by position, so the message must stay first, then
            // username, then password. Index 0 of the result is the typed response.
            return ((GerarNfseResposta)(this.Invoke("gerarNfse", new object[] { GerarNfseEnvio, username, password })[0]));
        }
        
        /// <summary>
        /// CancelarNfseResposta declares no typed members, so its whole content is reachable only
        /// through Conteudo and Atributos.
        /// </summary>
        [SoapDocumentMethod(Ns + "cancelarNfse", RequestNamespace=Ns, ResponseNamespace=Ns, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("CancelarNfseResposta", Namespace=Abrasf)]
        public CancelarNfseResposta cancelarNfse([XmlElement(Namespace=Abrasf)] CancelarNfseEnvio CancelarNfseEnvio, string username, string password) {
            return ((CancelarNfseResposta)(this.Invoke("cancelarNfse", new object[] { CancelarNfseEnvio, username, password })[0]));
        }
        
        [SoapDocumentMethod(Ns + "substituirNfse", RequestNamespace=Ns, ResponseNamespace=Ns, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("SubstituirNfseResposta", Namespace=Abrasf)]
        public SubstituirNfseResposta substituirNfse([XmlElement(Namespace=Abrasf)] SubstituirNfseEnvio SubstituirNfseEnvio, string username, string password) {
            return ((SubstituirNfseResposta)(this.Invoke("substituirNfse", new object[] { SubstituirNfseEnvio, username, password })[0]));
        }
        
        [SoapDocumentMethod(Ns + "consultarNfsePorRps", RequestNamespace=Ns, ResponseNamespace=Ns, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("ConsultarNfseRpsResposta", Namespace=Abrasf)]
        public ConsultarNfseRpsResposta consultarNfsePorRps([XmlElement(Namespace=Abrasf)] ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio, string username, string password) {
            return ((ConsultarNfseRpsResposta)(this.Invoke("consultarNfsePorRps", new object[] { ConsultarNfseRpsEnvio, username, password })[0]));
        }
    }
    
    /// <summary>
    /// Base das mensagens: o que não tem membro próprio (inclusive as assinaturas) é mantido como
    /// está, para ir e voltar sem alteração.
    /// </summary>
    public abstract class Mensagem {
        /// <summary>
        /// Collects every attribute that no typed member claims, so it is written back on
        /// serialization.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] Atributos;
        /// <summary>
        /// Holds every child element that has no typed member, signatures included, so they
        /// serialize back unchanged. For the Envio classes, which declare no fields, this array is
        /// the whole content.
        /// </summary>
        [XmlAnyElement] public XmlElement[] Conteudo;
    }
    
    /// <summary>
    /// XmlType and XmlRoot place these classes in the Abrasf namespace. A request's body lives
    /// entirely in the inherited Conteudo and Atributos.
    /// </summary>
    [XmlType(Namespace=IssWebWS.Abrasf), XmlRoot(Namespace=IssWebWS.Abrasf)] public class GerarNfseEnvio : Mensagem { }
    [XmlType(Namespace=IssWebWS.Abrasf), XmlRoot(Namespace=IssWebWS.Abrasf)] public class CancelarNfseEnvio : Mensagem { }
    [XmlType(Namespace=IssWebWS.Abrasf), XmlRoot(Namespace=IssWebWS.Abrasf)] public class SubstituirNfseEnvio : Mensagem { }
    [XmlType(Namespace=IssWebWS.Abrasf), XmlRoot(Namespace=IssWebWS.Abrasf)] public class ConsultarNfseRpsEnvio : Mensagem { }
    [XmlType(Namespace=IssWebWS.Abrasf), XmlRoot(Namespace=IssWebWS.Abrasf)] public class CancelarNfseResposta : Mensagem { }
    /// <summary>
    /// Responses declare only the path down to the note: ListaNfse, or RetSubstituicao then
    /// NfseSubstituidora, or CompNfse directly, and from there Nfse and InfNfse. Any other child
    /// stays in Conteudo.
    /// </summary>
    [XmlType(Namespace=IssWebWS.Abrasf), XmlRoot(Namespace=IssWebWS.Abrasf)] public class GerarNfseResposta : Mensagem { public ListaNfse ListaNfse; }
    [XmlType(Namespace=IssWebWS.Abrasf), XmlRoot(Namespace=IssWebWS.Abrasf)] public class SubstituirNfseResposta : Mensagem { public RetSubstituicao RetSubstituicao; }
    [XmlType(Namespace=IssWebWS.Abrasf), XmlRoot(Namespace=IssWebWS.Abrasf)] public class ConsultarNfseRpsResposta : Mensagem { public CompNfse CompNfse; }
    /// <summary>
    /// Nested types carry XmlType only; their element names come from their parents' field names.
    /// </summary>
    [XmlType(Namespace=IssWebWS.Abrasf)] public class ListaNfse : Mensagem { public CompNfse CompNfse; }
    [XmlType(Namespace=IssWebWS.Abrasf)] public class RetSubstituicao : Mensagem { public NfseSubstituidora NfseSubstituidora; }
    [XmlType(Namespace=IssWebWS.Abrasf)] public class NfseSubstituidora : Mensagem { public CompNfse CompNfse; }
    [XmlType(Namespace=IssWebWS.Abrasf)] public class CompNfse : Mensagem { public Nfse Nfse; }
    [XmlType(Namespace=IssWebWS.Abrasf)] public class Nfse : Mensagem { public InfNfse InfNfse; }
    [XmlType(Namespace=IssWebWS.Abrasf)] public class InfNfse : Mensagem {
        /// <summary>
        /// Id is read from the attribute of InfNfse, and Numero and CodigoVerificacao from child
        /// elements of the same names. They are kept as strings, so leading zeros survive and
        /// nothing is parsed.
        /// </summary>
        [XmlAttribute] public string Id;
        public string Numero;
        public string CodigoVerificacao;
    }
}
