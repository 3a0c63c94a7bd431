// Proxies do web service NFeConsultaProtocolo4 da NF-e 4.00, um namespace por autorizador,
// com os nomes que ServiceNFe usa. Mensagens, contratos e clientes-base: Comum.cs.

using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Services;
using SoapBindingUse = System.Web.Services.Description.SoapBindingUse;
using System.Web.Services.Protocols;
using nfec.Proxies;

namespace nfec.ConsultaSVCAN {
    /// <summary>
    /// Each authorizer's contract only renames INFeConsultaNF, so all of them share the
    /// nfeConsultaNF action and the ConsultaProtocolo message pair.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Soap : INFeConsultaNF { }
    /// <summary>
    /// Forwards the binding and address; the call is the inherited nfeConsultaNF, which takes and
    /// returns an XmlNode.
    /// </summary>
    public class NFeConsultaProtocolo4SoapClient : NFeConsultaNFClient<NFeConsultaProtocolo4Soap> { public NFeConsultaProtocolo4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaSVCRS {
    /// <summary>
    /// Declares the same contract and client names as the SVCAN namespace, each in its own
    /// namespace.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Soap : INFeConsultaNF { }
    public class NFeConsultaProtocolo4SoapClient : NFeConsultaNFClient<NFeConsultaProtocolo4Soap> { public NFeConsultaProtocolo4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaBA {
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Soap : INFeConsultaNF { }
    public class NFeConsultaProtocolo4SoapClient : NFeConsultaNFClient<NFeConsultaProtocolo4Soap> { public NFeConsultaProtocolo4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaCE {
    /// <summary>
    /// The CE names omit the 4.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocoloSoap : INFeConsultaNF { }
    public class NFeConsultaProtocoloSoapClient : NFeConsultaNFClient<NFeConsultaProtocoloSoap> { public NFeConsultaProtocoloSoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaGO {
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Service : INFeConsultaNF { }
    public class NFeConsultaProtocolo4ServiceClient : NFeConsultaNFClient<NFeConsultaProtocolo4Service> { public NFeConsultaProtocolo4ServiceClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaMT {
    /// <summary>
    /// The MT names use NfeConsulta4 as they stand.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NfeConsulta4Soap : INFeConsultaNF { }
    public class NfeConsulta4SoapClient : NFeConsultaNFClient<NfeConsulta4Soap> { public NfeConsulta4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaPE {
    /// <summary>
    /// Soap12 is only in the name; the SOAP version comes from the binding.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Soap12 : INFeConsultaNF { }
    public class NFeConsultaProtocolo4Soap12Client : NFeConsultaNFClient<NFeConsultaProtocolo4Soap12> { public NFeConsultaProtocolo4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaPR {
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Soap12 : INFeConsultaNF { }
    public class NFeConsultaProtocolo4Soap12Client : NFeConsultaNFClient<NFeConsultaProtocolo4Soap12> { public NFeConsultaProtocolo4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaRS {
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Soap : INFeConsultaNF { }
    public class NFeConsultaProtocolo4SoapClient : NFeConsultaNFClient<NFeConsultaProtocolo4Soap> { public NFeConsultaProtocolo4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaSVRS {
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Soap : INFeConsultaNF { }
    public class NFeConsultaProtocolo4SoapClient : NFeConsultaNFClient<NFeConsultaProtocolo4Soap> { public NFeConsultaProtocolo4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.ConsultaMG {
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)] public interface NFeConsultaProtocolo4Soap : INFeConsultaNF { }
    public class NFeConsultaProtocolo4SoapClient : NFeConsultaNFClient<NFeConsultaProtocolo4Soap> {
        public NFeConsultaProtocolo4SoapClient(Binding b, EndpointAddress a) : base(b, a) { }
        /// <summary>
        /// Overload on the xs:any wrapper. Dados passes its first node to the inherited XmlNode
        /// method, as the root element if it is a document and as null when the wrapper is empty.
        /// Retorno returns the reply as a one-item object array of attributes and non-whitespace
        /// children, or null. Passing an XmlNode instead picks the inherited overload, which
        /// returns the node.
        /// </summary>
        public object[] nfeConsultaNF(nfeDadosMsg nfeDadosMsg) { return NFeAnyMsg.Retorno(nfeConsultaNF(NFeAnyMsg.Dados(nfeDadosMsg))); }
    }
    /// <summary>
    /// Request wrapper whose type selects the overload above.
    /// </summary>
    public class nfeDadosMsg : NFeAnyMsg { }
}

namespace nfec.ConsultaMS {
    /// <summary>
    /// MS ASMX client that uses xs:any wrappers instead of XmlNode, with SOAP 1.2 through
    /// NFeSoapClient.
    /// </summary>
    [WebServiceBinding(Name = "NFeConsultaProtocolo4Soap12", Namespace = Wsdl.ConsultaProtocolo)]
    public class NFeConsultaProtocolo4 : NFeSoapClient {
        /// <summary>
        /// The argument of type nfeResultMsg is written as the nfeDadosMsg body element. The
        /// nfeResultMsg reply element is read into nfeResultMsg1, whose Any receives its children.
        /// </summary>
        [SoapDocumentMethod(Wsdl.ConsultaProtocolo + "/nfeConsultaNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.ConsultaProtocolo)]
        public nfeResultMsg1 nfeConsultaNF([XmlElement("nfeDadosMsg", Namespace = Wsdl.ConsultaProtocolo)] nfeResultMsg nfeDadosMsg) {
            // The method name passed must equal this method's name, because Invoke finds the SOAP
            // attributes by that name.
            return (nfeResultMsg1)Chama("nfeConsultaNF", nfeDadosMsg);
        }
    }
    /// <summary>
    /// Both hold only Any; here nfeResultMsg is the request type and nfeResultMsg1 is the reply
    /// type.
    /// </summary>
    public class nfeResultMsg : NFeAnyMsg { }
    public class nfeResultMsg1 : NFeAnyMsg { }
}

namespace nfec.NFeConsultaProtocolo4 {
    /// <summary>
    /// Generic ASMX client with an XmlNode in and out, under the same binding name as the MS one.
    /// </summary>
    [WebServiceBinding(Name = "NFeConsultaProtocolo4Soap12", Namespace = Wsdl.ConsultaProtocolo)]
    public class NFeConsultaProtocolo4 : NFeSoapClient {
        [SoapDocumentMethod(Wsdl.ConsultaProtocolo + "/nfeConsultaNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.ConsultaProtocolo)]
        public XmlNode nfeConsultaNF([XmlElement(Namespace = Wsdl.ConsultaProtocolo)] XmlNode nfeDadosMsg) {
            // Returns the first result of Invoke, which is the nfeResultMsg element in the
            // ConsultaProtocolo namespace.
            return (XmlNode)Chama("nfeConsultaNF", nfeDadosMsg);
        }
    }
}
