//------------------------------------------------------------------------------
// Proxy do web service de NFS-e de Indaiatuba (ABRASF 2.x), no formato gerado por
// "Add Web Reference": cabeçalho e dados vão como texto e a resposta volta em outputXML.
//------------------------------------------------------------------------------

namespace nfseAbrasf.NfseIndaiatuba {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="NfseWebServiceServiceSoapBinding", Namespace="http://nfse.abrasf.org.br")]
    public partial class NfseWebServiceService : SoapHttpClientProtocol {
        
        /// <summary>
        /// Every operation here takes two text parts, in this order: nfseCabecMsg, the header
        /// message, then nfseDadosMsg, the data message. Both are sent as escaped strings inside
        /// the wrapper, and the reply is read from outputXML.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/GerarNfse", RequestNamespace="http://nfse.abrasf.org.br", ResponseNamespace="http://nfse.abrasf.org.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML")]
        public string GerarNfse(string nfseCabecMsg, string nfseDadosMsg) {
            // The array order must follow the parameter order, since Invoke serializes the parts
            // by position against the method's signature; swapping them would send the header as
            // data.
            return ((string)(this.Invoke("GerarNfse", new object[] { nfseCabecMsg, nfseDadosMsg })[0]));
        }
        
        /// <summary>
        /// Operation names here start with a capital letter. The SOAP action and the wrapper
        /// element are built from them, so their case must match the service's WSDL.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/CancelarNfse", RequestNamespace="http://nfse.abrasf.org.br", ResponseNamespace="http://nfse.abrasf.org.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML")]
        public string CancelarNfse(string nfseCabecMsg, string nfseDadosMsg) {
            return ((string)(this.Invoke("CancelarNfse", new object[] { nfseCabecMsg, nfseDadosMsg })[0]));
        }
        
        /// <summary>
        /// Same two-part shape as GerarNfse; only the action and the wrapper name change.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/SubstituirNfse", RequestNamespace="http://nfse.abrasf.org.br", ResponseNamespace="http://nfse.abrasf.org.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML")]
        public string SubstituirNfse(string nfseCabecMsg, string nfseDadosMsg) {
            return ((string)(this.Invoke("SubstituirNfse", new object[] { nfseCabecMsg, nfseDadosMsg })[0]));
        }
        
        /// <summary>
        /// Index 0 of the results is the outputXML string, and a SOAP fault is raised from Invoke
        /// as a SoapException instead.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/ConsultarNfsePorRps", RequestNamespace="http://nfse.abrasf.org.br", ResponseNamespace="http://nfse.abrasf.org.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML")]
        public string ConsultarNfsePorRps(string nfseCabecMsg, string nfseDadosMsg) {
            return ((string)(this.Invoke("ConsultarNfsePorRps", new object[] { nfseCabecMsg, nfseDadosMsg })[0]));
        }
    }
}
