namespace nfec.AutorizacaoCE {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class NFeAutorizacaoSoapClient : System.ServiceModel.ClientBase<NFeAutorizacaoSoap>, NFeAutorizacaoSoap {
        
        public NFeAutorizacaoSoapClient() {
        }
        
        public NFeAutorizacaoSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeAutorizacaoSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacaoSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacaoSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteResponse nfec.AutorizacaoCE.NFeAutorizacaoSoap.nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            nfeAutorizacaoLoteResponse retVal = ((NFeAutorizacaoSoap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> nfec.AutorizacaoCE.NFeAutorizacaoSoap.nfeAutorizacaoLoteAsync(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }
        
        public System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteZipResponse nfec.AutorizacaoCE.NFeAutorizacaoSoap.nfeAutorizacaoLoteZip(nfeAutorizacaoLoteZipRequest request) {
            return base.Channel.nfeAutorizacaoLoteZip(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLoteZip(string nfeDadosMsgZip) {
            nfeAutorizacaoLoteZipRequest inValue = new nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            nfeAutorizacaoLoteZipResponse retVal = ((NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteZip(inValue);
            return retVal.nfeAutorizacaoLoteZipResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteZipResponse> nfec.AutorizacaoCE.NFeAutorizacaoSoap.nfeAutorizacaoLoteZipAsync(nfeAutorizacaoLoteZipRequest request) {
            return base.Channel.nfeAutorizacaoLoteZipAsync(request);
        }
        
        public System.Threading.Tasks.Task<nfeAutorizacaoLoteZipResponse> nfeAutorizacaoLoteZipAsync(string nfeDadosMsgZip) {
            nfeAutorizacaoLoteZipRequest inValue = new nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteZipAsync(inValue);
        }
    }
}
