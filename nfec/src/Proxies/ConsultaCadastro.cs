// Proxies do web service CadConsultaCadastro4 (e CadConsultaCadastro2) da NF-e 4.00, um namespace por autorizador,
// com os nomes que ServiceNFe usa. Mensagens, contratos e clientes-base: Comum.cs.

using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Services;
using SoapBindingUse = System.Web.Services.Description.SoapBindingUse;
using System.Web.Services.Protocols;
using nfec.Proxies;

namespace nfec.ConsultaCadastroBA {
    /// <summary>
    /// Every UF contract here only renames ICadConsultaCadastro, so all of them send the
    /// consultaCadastro action with the shared message pair.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaCadastro)] public interface CadConsultaCadastro4Soap : ICadConsultaCadastro { }
    /// <summary>
    /// Forwards the binding and address; the call is the inherited consultaCadastro, with an
    /// XmlNode in and out.
    /// </summary>
    public class CadConsultaCadastro4SoapClient : CadConsultaCadastroClient<CadConsultaCadastro4Soap> { public CadConsultaCadastro4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaCadastroCE {
    /// <summary>
    /// Soap12 is in the name only; the SOAP version follows the binding passed in.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaCadastro)] public interface CadConsultaCadastroSoap12 : ICadConsultaCadastro { }
    public class CadConsultaCadastroSoap12Client : CadConsultaCadastroClient<CadConsultaCadastroSoap12> { public CadConsultaCadastroSoap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaCadastroGO {
    [ServiceContract(Namespace = Wsdl.ConsultaCadastro)] public interface CadConsultaCadastro4Service : ICadConsultaCadastro { }
    public class CadConsultaCadastro4ServiceClient : CadConsultaCadastroClient<CadConsultaCadastro4Service> { public CadConsultaCadastro4ServiceClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaCadastroMT {
    /// <summary>
    /// MT drops the 4 from its type names.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaCadastro)] public interface CadConsultaCadastroSoap : ICadConsultaCadastro { }
    public class CadConsultaCadastroSoapClient : CadConsultaCadastroClient<CadConsultaCadastroSoap> { public CadConsultaCadastroSoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaCadastroPR {
    [ServiceContract(Namespace = Wsdl.ConsultaCadastro)] public interface CadConsultaCadastro4Soap12 : ICadConsultaCadastro { }
    public class CadConsultaCadastro4Soap12Client : CadConsultaCadastroClient<CadConsultaCadastro4Soap12> { public CadConsultaCadastro4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaCadastroSVRS {
    [ServiceContract(Namespace = Wsdl.ConsultaCadastro)] public interface CadConsultaCadastro4Soap : ICadConsultaCadastro { }
    public class CadConsultaCadastro4SoapClient : CadConsultaCadastroClient<CadConsultaCadastro4Soap> { public CadConsultaCadastro4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.CadConsultaCadastro4 {
    /// <summary>
    /// ASMX form of the same operation, using SOAP 1.2 through NFeSoapClient.
    /// </summary>
    [WebServiceBinding(Name = "CadConsultaCadastro4Soap12", Namespace = Wsdl.ConsultaCadastro)]
    public class CadConsultaCadastro4 : NFeSoapClient {
        [SoapDocumentMethod(Wsdl.ConsultaCadastro + "/consultaCadastro", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.ConsultaCadastro)]
        public XmlNode consultaCadastro([XmlElement(Namespace = Wsdl.ConsultaCadastro)] XmlNode nfeDadosMsg) {
            // The name passed to Chama must match this method's name for Invoke to find its
            // attributes.
            return (XmlNode)Chama("consultaCadastro", nfeDadosMsg);
        }
    }
}

namespace nfec.ConsultaCadastroMS {
    /// <summary>
    /// MS reuses the ASMX client unchanged: consultaCadastro and its SOAP attributes are inherited,
    /// and only the namespace differs.
    /// </summary>
    public class CadConsultaCadastro4 : nfec.CadConsultaCadastro4.CadConsultaCadastro4 { }
}

namespace nfec.NFeCadastro2 {
    /// <summary>
    /// Header element nfeCabecMsg in the Cadastro2 namespace; its public fields are written as
    /// child elements.
    /// </summary>
    [XmlType(Namespace = Wsdl.Cadastro2)]
    [XmlRoot(Namespace = Wsdl.Cadastro2, IsNullable = false)]
    public class nfeCabecMsg : SoapHeader {
        public string cUF;
        public string versaoDados;
    }
    [WebServiceBinding(Name = "CadConsultaCadastro2Soap12", Namespace = Wsdl.Cadastro2)]
    public class CadConsultaCadastro2 : NFeSoapClient {
        /// <summary>
        /// The header sent with each call is whatever this field holds when consultaCadastro2 runs,
        /// so it has to be set first.
        /// </summary>
        public nfeCabecMsg nfeCabecMsgValue;
        /// <summary>
        /// InOut: the header goes out with the request, and the reply's header is read back into
        /// this field.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(Wsdl.Cadastro2 + "/consultaCadastro2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("consultaCadastro2Result", Namespace = Wsdl.Cadastro2)]
        public XmlNode consultaCadastro2([XmlElement(Namespace = Wsdl.Cadastro2)] XmlNode nfeDadosMsg) {
            // The reply is read from consultaCadastro2Result, not from nfeResultMsg as in the 4.00
            // services.
            return (XmlNode)Chama("consultaCadastro2", nfeDadosMsg);
        }
    }
}
