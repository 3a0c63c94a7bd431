// Proxies do web service NFeInutilizacao4 da NF-e 4.00, um namespace por autorizador,
// com os nomes que ServiceNFe usa. Mensagens, contratos e clientes-base: Comum.cs.

using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Services;
using SoapBindingUse = System.Web.Services.Description.SoapBindingUse;
using System.Web.Services.Protocols;
using nfec.Proxies;

namespace nfec.InutilizacaoBA {
    /// <summary>
    /// Declares no members. The operations are inherited from INFeInutilizacaoNF, and the
    /// ServiceContract attribute places the contract in the Wsdl.Inutilizacao namespace.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NFeInutilizacao4Soap : INFeInutilizacaoNF { }
    /// <summary>
    /// Passes the caller's binding and endpoint address unchanged to the generic base, which is
    /// closed over the contract above. Transport and address are therefore never decided here.
    /// </summary>
    public class NFeInutilizacao4SoapClient : NFeInutilizacaoNFClient<NFeInutilizacao4Soap> { public NFeInutilizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.InutilizacaoCE {
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NFeInutilizacaoSoap : INFeInutilizacaoNF { }
    public class NFeInutilizacaoSoapClient : NFeInutilizacaoNFClient<NFeInutilizacaoSoap> { public NFeInutilizacaoSoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.InutilizacaoGO {
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NFeInutilizacao4Service : INFeInutilizacaoNF { }
    public class NFeInutilizacao4ServiceClient : NFeInutilizacaoNFClient<NFeInutilizacao4Service> { public NFeInutilizacao4ServiceClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.InutilizacaoMT {
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NfeInutilizacao4Soap : INFeInutilizacaoNF { }
    public class NfeInutilizacao4SoapClient : NFeInutilizacaoNFClient<NfeInutilizacao4Soap> { public NfeInutilizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.InutilizacaoPE {
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NFeInutilizacao4Soap12 : INFeInutilizacaoNF { }
    public class NFeInutilizacao4Soap12Client : NFeInutilizacaoNFClient<NFeInutilizacao4Soap12> { public NFeInutilizacao4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.InutilizacaoPR {
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NFeInutilizacao4Soap12 : INFeInutilizacaoNF { }
    public class NFeInutilizacao4Soap12Client : NFeInutilizacaoNFClient<NFeInutilizacao4Soap12> { public NFeInutilizacao4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.InutilizacaoRS {
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NFeInutilizacao4Soap : INFeInutilizacaoNF { }
    public class NFeInutilizacao4SoapClient : NFeInutilizacaoNFClient<NFeInutilizacao4Soap> { public NFeInutilizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.InutilizacaoSVRS {
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NFeInutilizacao4Soap : INFeInutilizacaoNF { }
    public class NFeInutilizacao4SoapClient : NFeInutilizacaoNFClient<NFeInutilizacao4Soap> { public NFeInutilizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.InutilizacaoMG {
    [ServiceContract(Namespace = Wsdl.Inutilizacao)] public interface NFeInutilizacao4Soap : INFeInutilizacaoNF { }
    public class NFeInutilizacao4SoapClient : NFeInutilizacaoNFClient<NFeInutilizacao4Soap> {
        public NFeInutilizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { }
        /// <summary>
        /// Adds an entry point with a message type. NFeAnyMsg.Dados adapts the nfeDadosMsg argument
        /// to the inherited nfeInutilizacaoNF, and NFeAnyMsg.Retorno turns that call's result into
        /// the object[] returned.
        /// </summary>
        public object[] nfeInutilizacao4(nfeDadosMsg nfeDadosMsg) { return NFeAnyMsg.Retorno(nfeInutilizacaoNF(NFeAnyMsg.Dados(nfeDadosMsg))); }
    }
    /// <summary>
    /// Adds no members to NFeAnyMsg; it is the parameter type of the wrapper above.
    /// </summary>
    public class nfeDadosMsg : NFeAnyMsg { }
}

namespace nfec.InutilizacaoMS {
    /// <summary>
    /// Uses the ASMX-based NFeSoapClient rather than a WCF channel. The SOAP action is
    /// Wsdl.Inutilizacao plus /nfeInutilizacaoNF, the same name given to Chama.
    /// </summary>
    [WebServiceBinding(Name = "NFeInutilizacao4Soap12", Namespace = Wsdl.Inutilizacao)]
    public class NFeInutilizacao4 : NFeSoapClient {
        /// <summary>
        /// Despite its type name nfeResultMsg, the parameter is serialized as the nfeDadosMsg
        /// element. The nfeResultMsg response element is read into nfeResultMsg1. Bare style makes
        /// each message object the body element itself.
        /// </summary>
        [SoapDocumentMethod(Wsdl.Inutilizacao + "/nfeInutilizacaoNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.Inutilizacao)]
        public nfeResultMsg1 nfeInutilizacaoNF([XmlElement("nfeDadosMsg", Namespace = Wsdl.Inutilizacao)] nfeResultMsg nfeDadosMsg) {
            // A null result comes back as null; any other type makes the cast throw.
            return (nfeResultMsg1)Chama("nfeInutilizacaoNF", nfeDadosMsg);
        }
    }
    /// <summary>
    /// Both message classes are empty NFeAnyMsg subclasses. The XmlElement names on the method, not
    /// these class names, decide the element names on the wire.
    /// </summary>
    public class nfeResultMsg : NFeAnyMsg { }
    public class nfeResultMsg1 : NFeAnyMsg { }
}

namespace nfec.NFeInutilizacao4 {
    /// <summary>
    /// Untyped variant. The request and response travel as XmlNode, and the request element is
    /// named after the parameter, nfeDadosMsg, because XmlElement gives no name.
    /// </summary>
    [WebServiceBinding(Name = "NFeInutilizacao4Soap12", Namespace = Wsdl.Inutilizacao)]
    public class NFeInutilizacao4 : NFeSoapClient {
        [SoapDocumentMethod(Wsdl.Inutilizacao + "/nfeInutilizacaoNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.Inutilizacao)]
        public XmlNode nfeInutilizacaoNF([XmlElement(Namespace = Wsdl.Inutilizacao)] XmlNode nfeDadosMsg) {
            return (XmlNode)Chama("nfeInutilizacaoNF", nfeDadosMsg);
        }
    }
}
