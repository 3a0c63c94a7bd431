// Proxies do web service NFeStatusServico4 da NF-e 4.00, um namespace por autorizador,
// com os nomes que ServiceNFe usa. Mensagens, contratos e clientes-base: Comum.cs.

using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Services;
using SoapBindingUse = System.Web.Services.Description.SoapBindingUse;
using System.Web.Services.Protocols;
using nfec.Proxies;

namespace nfec.StatusServicoSVC {
    /// <summary>
    /// Declares no members. The status operation comes from INFeStatusServicoNF, which is shared by
    /// every WCF namespace in this file.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NFeStatusServico4Soap : INFeStatusServicoNF { }
    /// <summary>
    /// Forwards the caller's binding and endpoint address to NFeStatusServicoNFClient, which is
    /// generic over the contract above.
    /// </summary>
    public class NFeStatusServico4SoapClient : NFeStatusServicoNFClient<NFeStatusServico4Soap> { public NFeStatusServico4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoSVCRS {
    /// <summary>
    /// SVCRS, MT, RS and SVRS spell the interface NfeStatusServico4Soap, with a lowercase fe. C#
    /// names are case-sensitive, so code that names these types must match that spelling.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NfeStatusServico4Soap : INFeStatusServicoNF { }
    public class NfeStatusServico4SoapClient : NFeStatusServicoNFClient<NfeStatusServico4Soap> { public NfeStatusServico4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoBA {
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NFeStatusServico4Soap : INFeStatusServicoNF { }
    public class NFeStatusServico4SoapClient : NFeStatusServicoNFClient<NFeStatusServico4Soap> { public NFeStatusServico4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoCE {
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NFeStatusServicoSoap : INFeStatusServicoNF { }
    public class NFeStatusServicoSoapClient : NFeStatusServicoNFClient<NFeStatusServicoSoap> { public NFeStatusServicoSoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoGO {
    /// <summary>
    /// GO ends its interface and client names in Service rather than Soap.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NFeStatusServico4Service : INFeStatusServicoNF { }
    public class NFeStatusServico4ServiceClient : NFeStatusServicoNFClient<NFeStatusServico4Service> { public NFeStatusServico4ServiceClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoMT {
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NfeStatusServico4Soap : INFeStatusServicoNF { }
    public class NfeStatusServico4SoapClient : NFeStatusServicoNFClient<NfeStatusServico4Soap> { public NfeStatusServico4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoPE {
    /// <summary>
    /// PE and PR both declare types named NFeStatusServico4Soap12; the separate namespaces keep the
    /// identical names apart.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NFeStatusServico4Soap12 : INFeStatusServicoNF { }
    public class NFeStatusServico4Soap12Client : NFeStatusServicoNFClient<NFeStatusServico4Soap12> { public NFeStatusServico4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoPR {
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NFeStatusServico4Soap12 : INFeStatusServicoNF { }
    public class NFeStatusServico4Soap12Client : NFeStatusServicoNFClient<NFeStatusServico4Soap12> { public NFeStatusServico4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoRS {
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NfeStatusServico4Soap : INFeStatusServicoNF { }
    public class NfeStatusServico4SoapClient : NFeStatusServicoNFClient<NfeStatusServico4Soap> { public NfeStatusServico4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoSVRS {
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NfeStatusServico4Soap : INFeStatusServicoNF { }
    public class NfeStatusServico4SoapClient : NFeStatusServicoNFClient<NfeStatusServico4Soap> { public NfeStatusServico4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.StatusServicoMG {
    [ServiceContract(Namespace = Wsdl.StatusServico)] public interface NFeStatusServico4Soap : INFeStatusServicoNF { }
    public class NFeStatusServico4SoapClient : NFeStatusServicoNFClient<NFeStatusServico4Soap> {
        public NFeStatusServico4SoapClient(Binding b, EndpointAddress a) : base(b, a) { }
        /// <summary>
        /// Wrapper under a new name, nfeStatusServico4. NFeAnyMsg.Dados adapts the nfeDadosMsg to
        /// the inherited nfeStatusServicoNF, and NFeAnyMsg.Retorno turns that result into object[].
        /// </summary>
        public object[] nfeStatusServico4(nfeDadosMsg nfeDadosMsg) { return NFeAnyMsg.Retorno(nfeStatusServicoNF(NFeAnyMsg.Dados(nfeDadosMsg))); }
    }
    /// <summary>
    /// Adds no members to NFeAnyMsg; it is the wrapper's parameter type.
    /// </summary>
    public class nfeDadosMsg : NFeAnyMsg { }
}

namespace nfec.StatusServicoMS {
    [WebServiceBinding(Name = "NFeStatusServico4Soap12", Namespace = Wsdl.StatusServico)]
    public class NFeStatusServico4 : NFeSoapClient {
        /// <summary>
        /// ASMX client. The SOAP action is Wsdl.StatusServico plus /nfeStatusServicoNF, the same
        /// name passed to Chama.
        /// </summary>
        [SoapDocumentMethod(Wsdl.StatusServico + "/nfeStatusServicoNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.StatusServico)]
        public nfeResultMsg1 nfeStatusServicoNF([XmlElement("nfeDadosMsg", Namespace = Wsdl.StatusServico)] nfeResultMsg nfeDadosMsg) {
            // The parameter type is named nfeResultMsg, yet it is sent as the nfeDadosMsg element,
            // and the nfeResultMsg reply element is read as nfeResultMsg1. A null result comes
            // back as null; any other type makes the cast throw.
            return (nfeResultMsg1)Chama("nfeStatusServicoNF", nfeDadosMsg);
        }
    }
    /// <summary>
    /// Empty subclasses of NFeAnyMsg. Their names do not reach the wire; the attributes on the
    /// method decide the element names.
    /// </summary>
    public class nfeResultMsg : NFeAnyMsg { }
    public class nfeResultMsg1 : NFeAnyMsg { }
}

namespace nfec.NFeStatusServico4 {
    [WebServiceBinding(Name = "NFeStatusServico4Soap12", Namespace = Wsdl.StatusServico)]
    public class NFeStatusServico4 : NFeSoapClient {
        /// <summary>
        /// Untyped variant in a namespace named like its class. The body element is nfeDadosMsg in
        /// Wsdl.StatusServico, taken from the parameter name because XmlElement gives no name.
        /// </summary>
        [SoapDocumentMethod(Wsdl.StatusServico + "/nfeStatusServicoNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.StatusServico)]
        public XmlNode nfeStatusServicoNF([XmlElement(Namespace = Wsdl.StatusServico)] XmlNode nfeDadosMsg) {
            // Returns the nfeResultMsg content as an XmlNode; the cast throws if Chama returns
            // another type.
            return (XmlNode)Chama("nfeStatusServicoNF", nfeDadosMsg);
        }
    }
}
