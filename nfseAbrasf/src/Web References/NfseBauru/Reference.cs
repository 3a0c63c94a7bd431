//------------------------------------------------------------------------------
// Proxy do web service de NFS-e de Bauru (ABRASF 2.3), no formato gerado por
// "Add Web Reference": os dados vão como texto e a resposta volta em outputXML.
//------------------------------------------------------------------------------

namespace nfseAbrasf.NfseBauru {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="Abrasf23SoapBinding", Namespace="http://nfse.abrasf.org.br")]
    public partial class Abrasf23 : SoapHttpClientProtocol {
        
        /// <summary>
        /// Each method makes one document-literal, wrapped SOAP call whose action is the namespace
        /// followed by the operation name. The XML message travels as the single text element
        /// nfseDadosMsg, escaped as a string rather than embedded as markup. The reply's outputXML
        /// element comes back as a plain string.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/gerarNfse", RequestNamespace="http://nfse.abrasf.org.br", ResponseNamespace="http://nfse.abrasf.org.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML")]
        public string gerarNfse(string nfseDadosMsg) {
            // Invoke returns the response parts in order, and index 0 is the only one here,
            // outputXML.
            return ((string)(this.Invoke("gerarNfse", new object[] { nfseDadosMsg })[0]));
        }
        
        /// <summary>
        /// Cancellation uses the same one-string message; only the SOAP action and the wrapper
        /// element name differ from gerarNfse.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/cancelarNfse", RequestNamespace="http://nfse.abrasf.org.br", ResponseNamespace="http://nfse.abrasf.org.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML")]
        public string cancelarNfse(string nfseDadosMsg) {
            return ((string)(this.Invoke("cancelarNfse", new object[] { nfseDadosMsg })[0]));
        }
        
        /// <summary>
        /// The operation names here start in lower case. The wrapper element and the action are
        /// built from them, so they must match the service's WSDL exactly.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/substituirNfse", RequestNamespace="http://nfse.abrasf.org.br", ResponseNamespace="http://nfse.abrasf.org.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML")]
        public string substituirNfse(string nfseDadosMsg) {
            return ((string)(this.Invoke("substituirNfse", new object[] { nfseDadosMsg })[0]));
        }
        
        /// <summary>
        /// A SOAP fault from the server surfaces from Invoke as a SoapException instead of a return
        /// value.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/consultarNfsePorRps", RequestNamespace="http://nfse.abrasf.org.br", ResponseNamespace="http://nfse.abrasf.org.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML")]
        public string consultarNfsePorRps(string nfseDadosMsg) {
            return ((string)(this.Invoke("consultarNfsePorRps", new object[] { nfseDadosMsg })[0]));
        }
    }
}
