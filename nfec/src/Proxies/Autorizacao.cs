// Proxies do web service NFeAutorizacao4 da NF-e 4.00, um namespace por autorizador,
// com os nomes que ServiceNFe usa. Mensagens, contratos e clientes-base: Comum.cs.
// BA, CE e MS ficam nas pastas AutorizacaoBA, AutorizacaoCE e AutorizacaoMS.

using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Services;
using SoapBindingUse = System.Web.Services.Description.SoapBindingUse;
using System.Web.Services.Protocols;
using nfec.Proxies;

namespace nfec.AutorizacaoSVCAN {
    /// <summary>
    /// Each authorizer gets an empty contract type that inherits nfeAutorizacaoLote, so the per-UF
    /// names share one action and one message pair.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.Autorizacao)] public interface NFeAutorizacao4Soap : INFeAutorizacaoLote { }
    /// <summary>
    /// Only forwards the binding and address; the call is the inherited nfeAutorizacaoLote, which
    /// takes and returns an XmlNode.
    /// </summary>
    public class NFeAutorizacao4SoapClient : NFeAutorizacaoLoteClient<NFeAutorizacao4Soap> { public NFeAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.AutorizacaoSVCRS {
    [ServiceContract(Namespace = Wsdl.Autorizacao)] public interface NFeAutorizacao4Soap : INFeAutorizacaoLote { }
    public class NFeAutorizacao4SoapClient : NFeAutorizacaoLoteClient<NFeAutorizacao4Soap> { public NFeAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.AutorizacaoGO {
    [ServiceContract(Namespace = Wsdl.Autorizacao)] public interface NFeAutorizacao4Service : INFeAutorizacaoLote { }
    public class NFeAutorizacao4ServiceClient : NFeAutorizacaoLoteClient<NFeAutorizacao4Service> { public NFeAutorizacao4ServiceClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.AutorizacaoMT {
    /// <summary>
    /// The names here use "Nfe" with a lower-case f.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.Autorizacao)] public interface NfeAutorizacao4Soap : INFeAutorizacaoLote { }
    public class NfeAutorizacao4SoapClient : NFeAutorizacaoLoteClient<NfeAutorizacao4Soap> { public NfeAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.AutorizacaoPE {
    /// <summary>
    /// Soap12 is only in the name; the SOAP version comes from the binding given to the
    /// constructor.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.Autorizacao)] public interface NFeAutorizacao4Soap12 : INFeAutorizacaoLote { }
    public class NFeAutorizacao4Soap12Client : NFeAutorizacaoLoteClient<NFeAutorizacao4Soap12> { public NFeAutorizacao4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.AutorizacaoRS {
    [ServiceContract(Namespace = Wsdl.Autorizacao)] public interface NFeAutorizacao4Soap : INFeAutorizacaoLote { }
    public class NFeAutorizacao4SoapClient : NFeAutorizacaoLoteClient<NFeAutorizacao4Soap> { public NFeAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.AutorizacaoSVRS {
    [ServiceContract(Namespace = Wsdl.Autorizacao)] public interface NFeAutorizacao4Soap : INFeAutorizacaoLote { }
    public class NFeAutorizacao4SoapClient : NFeAutorizacaoLoteClient<NFeAutorizacao4Soap> { public NFeAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.AutorizacaoMG {
    [ServiceContract(Namespace = Wsdl.Autorizacao)] public interface NFeAutorizacao4Soap : INFeAutorizacaoLote { }
    public class NFeAutorizacao4SoapClient : NFeAutorizacaoLoteClient<NFeAutorizacao4Soap> {
        public NFeAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { }
        /// <summary>
        /// MG overload: Dados sends the wrapper's first node, where a document becomes its root
        /// element and a null or empty wrapper sends null. Retorno turns the reply into a one-item
        /// object array holding its attributes and non-whitespace children, or returns null when
        /// there is no reply.
        /// </summary>
        public object[] NFeAutorizacao4Lote(nfeDadosMsg nfeDadosMsg) { return NFeAnyMsg.Retorno(nfeAutorizacaoLote(NFeAnyMsg.Dados(nfeDadosMsg))); }
    }
    /// <summary>
    /// Request wrapper holding only the Any nodes.
    /// </summary>
    public class nfeDadosMsg : NFeAnyMsg { }
}

namespace nfec.NFeAutorizacao4 {
    /// <summary>
    /// ASMX counterpart with a plain XmlNode in and out, using SOAP 1.2 from NFeSoapClient.
    /// </summary>
    [WebServiceBinding(Name = "NFeAutorizacao4Soap12", Namespace = Wsdl.Autorizacao)]
    public class NFeAutorizacao4 : NFeSoapClient {
        [SoapDocumentMethod(Wsdl.Autorizacao + "/nfeAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.Autorizacao)]
        public XmlNode nfeAutorizacaoLote([XmlElement(Namespace = Wsdl.Autorizacao)] XmlNode nfeDadosMsg) {
            // The name passed to Chama must equal this method's name, because Invoke finds the
            // SOAP attributes by that name.
            return (XmlNode)Chama("nfeAutorizacaoLote", nfeDadosMsg);
        }
    }
}
