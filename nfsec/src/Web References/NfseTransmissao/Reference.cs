//------------------------------------------------------------------------------
// Proxy do serviço de transmissão de NFS-e da prefeitura (wsNotaFiscal), no formato
// gerado por "Add Web Reference". O endereço vem do registro (NFSeTransmissao).
//------------------------------------------------------------------------------

namespace nfsec.NfseTransmissao {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="wsNotaFiscalSoap", Namespace="http://tempuri.org/")]
    public partial class wsNotaFiscal : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// All three values are passed by ref, and after the call the proxy overwrites the caller's
        /// variables with the values the service returns.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GerarNotaFiscal", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GerarNotaFiscal(ref string inscricaoMunicipal, ref string hash, ref string xml) {
            // Invoke's results hold the return value at index 0, followed by the ref parameters in
            // declaration order. That is why indexes 1, 2 and 3 map to inscricaoMunicipal, hash
            // and xml.
            object[] results = this.Invoke("GerarNotaFiscal", new object[] {
                        inscricaoMunicipal,
                        hash,
                        xml});
            inscricaoMunicipal = ((string)(results[1]));
            hash = ((string)(results[2]));
            xml = ((string)(results[3]));
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Here the same three values are passed by value, so nothing the service returns besides
        /// the result string reaches the caller.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CancelarNotaFiscal", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CancelarNotaFiscal(string inscricaoMunicipal, string hash, string xml) {
            // The order inscricaoMunicipal, hash, xml must match the parameters, since Invoke
            // serializes them by position.
            object[] results = this.Invoke("CancelarNotaFiscal", new object[] {
                        inscricaoMunicipal,
                        hash,
                        xml});
            return ((string)(results[0]));
        }
    }
}
