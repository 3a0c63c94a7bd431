// Proxies do web service NFeRecepcaoEvento4 da NF-e 4.00, um namespace por autorizador,
// com os nomes que ServiceNFe usa. Mensagens, contratos e clientes-base: Comum.cs.

using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Services;
using SoapBindingUse = System.Web.Services.Description.SoapBindingUse;
using System.Web.Services.Protocols;
using nfec.Proxies;

namespace nfec.RecepcaoEventoSVCAN {
    /// <summary>
    /// Declares no members; the event operations are inherited from INFeRecepcaoEvento, and the
    /// base client is generic over this interface.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap : INFeRecepcaoEvento { }
    /// <summary>
    /// The binding and endpoint address come from the caller and go unchanged to the base
    /// constructor.
    /// </summary>
    public class NFeRecepcaoEvento4SoapClient : NFeRecepcaoEventoClient<NFeRecepcaoEvento4Soap> { public NFeRecepcaoEvento4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoSVCRS {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap : INFeRecepcaoEvento { }
    public class NFeRecepcaoEvento4SoapClient : NFeRecepcaoEventoClient<NFeRecepcaoEvento4Soap> { public NFeRecepcaoEvento4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoGO {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Service : INFeRecepcaoEvento { }
    public class NFeRecepcaoEvento4ServiceClient : NFeRecepcaoEventoClient<NFeRecepcaoEvento4Service> { public NFeRecepcaoEvento4ServiceClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoMT {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface RecepcaoEvento4Soap : INFeRecepcaoEvento { }
    public class RecepcaoEvento4SoapClient : NFeRecepcaoEventoClient<RecepcaoEvento4Soap> { public RecepcaoEvento4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoPE {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap12 : INFeRecepcaoEvento { }
    public class NFeRecepcaoEvento4Soap12Client : NFeRecepcaoEventoClient<NFeRecepcaoEvento4Soap12> { public NFeRecepcaoEvento4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoRS {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap : INFeRecepcaoEvento { }
    public class NFeRecepcaoEvento4SoapClient : NFeRecepcaoEventoClient<NFeRecepcaoEvento4Soap> { public NFeRecepcaoEvento4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoSVRS {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap : INFeRecepcaoEvento { }
    public class NFeRecepcaoEvento4SoapClient : NFeRecepcaoEventoClient<NFeRecepcaoEvento4Soap> { public NFeRecepcaoEvento4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoBA {
    /// <summary>
    /// From here through RecepcaoEventoAN, the contract is INFeRecepcaoEventoNF and the base is
    /// NFeRecepcaoEventoNFClient. This is a different contract and base from the INFeRecepcaoEvento
    /// pair used by the namespaces above.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap : INFeRecepcaoEventoNF { }
    public class NFeRecepcaoEvento4SoapClient : NFeRecepcaoEventoNFClient<NFeRecepcaoEvento4Soap> { public NFeRecepcaoEvento4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoCE {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEventoSoap : INFeRecepcaoEventoNF { }
    public class NFeRecepcaoEventoSoapClient : NFeRecepcaoEventoNFClient<NFeRecepcaoEventoSoap> { public NFeRecepcaoEventoSoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoPR {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap12 : INFeRecepcaoEventoNF { }
    public class NFeRecepcaoEvento4Soap12Client : NFeRecepcaoEventoNFClient<NFeRecepcaoEvento4Soap12> { public NFeRecepcaoEvento4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoAN {
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap : INFeRecepcaoEventoNF { }
    public class NFeRecepcaoEvento4SoapClient : NFeRecepcaoEventoNFClient<NFeRecepcaoEvento4Soap> { public NFeRecepcaoEvento4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RecepcaoEventoMG {
    /// <summary>
    /// MG goes back to INFeRecepcaoEvento and NFeRecepcaoEventoClient, and the wrapper below calls
    /// the nfeRecepcaoEvento it inherits from them.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)] public interface NFeRecepcaoEvento4Soap : INFeRecepcaoEvento { }
    public class NFeRecepcaoEvento4SoapClient : NFeRecepcaoEventoClient<NFeRecepcaoEvento4Soap> {
        public NFeRecepcaoEvento4SoapClient(Binding b, EndpointAddress a) : base(b, a) { }
        /// <summary>
        /// This wrapper shares its name with the inherited operation and differs only in parameter
        /// type. The inner call therefore reaches the inherited nfeRecepcaoEvento only while
        /// NFeAnyMsg.Dados returns something other than nfeDadosMsg; otherwise the method would
        /// call itself. NFeAnyMsg.Retorno converts the result into the object[] returned.
        /// </summary>
        public object[] nfeRecepcaoEvento(nfeDadosMsg nfeDadosMsg) { return NFeAnyMsg.Retorno(nfeRecepcaoEvento(NFeAnyMsg.Dados(nfeDadosMsg))); }
    }
    /// <summary>
    /// Adds no members to NFeAnyMsg; it is the parameter type of the wrapper above.
    /// </summary>
    public class nfeDadosMsg : NFeAnyMsg { }
}

namespace nfec.RecepcaoEventoMS {
    [WebServiceBinding(Name = "NFeRecepcaoEvento4Soap12", Namespace = Wsdl.RecepcaoEvento)]
    public class NFeRecepcaoEvento4 : NFeSoapClient {
        /// <summary>
        /// ASMX client with typed messages. The SOAP action is Wsdl.RecepcaoEvento plus
        /// /nfeRecepcaoEvento, the same text given to Chama.
        /// </summary>
        [SoapDocumentMethod(Wsdl.RecepcaoEvento + "/nfeRecepcaoEvento", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.RecepcaoEvento)]
        public nfeResultMsg1 nfeRecepcaoEvento([XmlElement("nfeDadosMsg", Namespace = Wsdl.RecepcaoEvento)] nfeResultMsg nfeDadosMsg) {
            // The parameter type is named nfeResultMsg, but its XmlElement attribute sends it as
            // nfeDadosMsg. The nfeResultMsg element of the reply comes back as nfeResultMsg1. A
            // null result passes through as null, and any other type makes the cast throw.
            return (nfeResultMsg1)Chama("nfeRecepcaoEvento", nfeDadosMsg);
        }
    }
    /// <summary>
    /// Empty message classes; the element names come from the attributes on the method, not from
    /// these class names.
    /// </summary>
    public class nfeResultMsg : NFeAnyMsg { }
    public class nfeResultMsg1 : NFeAnyMsg { }
}

namespace nfec.NFeRecepcaoEvento4 {
    [WebServiceBinding(Name = "NFeRecepcaoEvento4Soap12", Namespace = Wsdl.RecepcaoEvento)]
    public class NFeRecepcaoEvento4 : NFeSoapClient {
        /// <summary>
        /// Here both the SOAP action and the name given to Chama end in nfeRecepcaoEventoNF, while
        /// RecepcaoEventoMS uses nfeRecepcaoEvento; the action and the Chama name are changed
        /// together.
        /// </summary>
        [SoapDocumentMethod(Wsdl.RecepcaoEvento + "/nfeRecepcaoEventoNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.RecepcaoEvento)]
        public XmlNode nfeRecepcaoEventoNF([XmlElement(Namespace = Wsdl.RecepcaoEvento)] XmlNode nfeDadosMsg) {
            // The request parameter is serialized under its own name, nfeDadosMsg, in the
            // Wsdl.RecepcaoEvento namespace. The cast throws if the result is not an XmlNode.
            return (XmlNode)Chama("nfeRecepcaoEventoNF", nfeDadosMsg);
        }
    }
}
