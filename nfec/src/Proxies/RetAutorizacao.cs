// Proxies do web service NFeRetAutorizacao4 da NF-e 4.00, um namespace por autorizador,
// com os nomes que ServiceNFe usa. Mensagens, contratos e clientes-base: Comum.cs.

using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Services;
using SoapBindingUse = System.Web.Services.Description.SoapBindingUse;
using System.Web.Services.Protocols;
using nfec.Proxies;

namespace nfec.RetAutorizacaoSVCAN {
    /// <summary>
    /// Declares no members. All operations come from INFeRetAutorizacaoLote, and every namespace in
    /// this file that uses WCF closes NFeRetAutorizacaoLoteClient over a contract derived from it.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Soap : INFeRetAutorizacaoLote { }
    /// <summary>
    /// The caller chooses the binding and endpoint; the constructor only forwards them.
    /// </summary>
    public class NFeRetAutorizacao4SoapClient : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Soap> { public NFeRetAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoSVCRS {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Soap : INFeRetAutorizacaoLote { }
    public class NFeRetAutorizacao4SoapClient : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Soap> { public NFeRetAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoBA {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Soap : INFeRetAutorizacaoLote { }
    public class NFeRetAutorizacao4SoapClient : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Soap> { public NFeRetAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoCE {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacaoSoap : INFeRetAutorizacaoLote { }
    public class NFeRetAutorizacaoSoapClient : NFeRetAutorizacaoLoteClient<NFeRetAutorizacaoSoap> { public NFeRetAutorizacaoSoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoGO {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Service : INFeRetAutorizacaoLote { }
    public class NFeRetAutorizacao4ServiceClient : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Service> { public NFeRetAutorizacao4ServiceClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoMT {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NfeRetAutorizacao4Soap : INFeRetAutorizacaoLote { }
    public class NfeRetAutorizacao4SoapClient : NFeRetAutorizacaoLoteClient<NfeRetAutorizacao4Soap> { public NfeRetAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoPE {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Soap12 : INFeRetAutorizacaoLote { }
    /// <summary>
    /// PE and PR both declare types named NFeRetAutorizacao4Soap12. The names do not collide
    /// because each sits in its own namespace, but code that uses them must qualify the namespace.
    /// </summary>
    public class NFeRetAutorizacao4Soap12Client : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Soap12> { public NFeRetAutorizacao4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoPR {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Soap12 : INFeRetAutorizacaoLote { }
    public class NFeRetAutorizacao4Soap12Client : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Soap12> { public NFeRetAutorizacao4Soap12Client(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoRS {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Soap : INFeRetAutorizacaoLote { }
    public class NFeRetAutorizacao4SoapClient : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Soap> { public NFeRetAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoSVRS {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Soap : INFeRetAutorizacaoLote { }
    public class NFeRetAutorizacao4SoapClient : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Soap> { public NFeRetAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { } }
}

namespace nfec.RetAutorizacaoMG {
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)] public interface NFeRetAutorizacao4Soap : INFeRetAutorizacaoLote { }
    public class NFeRetAutorizacao4SoapClient : NFeRetAutorizacaoLoteClient<NFeRetAutorizacao4Soap> {
        public NFeRetAutorizacao4SoapClient(Binding b, EndpointAddress a) : base(b, a) { }
        /// <summary>
        /// Wraps the inherited nfeRetAutorizacaoLote. NFeAnyMsg.Dados adapts the nfeDadosMsg
        /// argument to that operation, and NFeAnyMsg.Retorno adapts its result to object[]. The
        /// wrapper has a different name, nfeRetAutorizacao4, so no overload with the inherited
        /// operation has to be resolved.
        /// </summary>
        public object[] nfeRetAutorizacao4(nfeDadosMsg nfeDadosMsg) { return NFeAnyMsg.Retorno(nfeRetAutorizacaoLote(NFeAnyMsg.Dados(nfeDadosMsg))); }
    }
    /// <summary>
    /// Adds no members to NFeAnyMsg; it is the wrapper's parameter type.
    /// </summary>
    public class nfeDadosMsg : NFeAnyMsg { }
}

namespace nfec.RetAutorizacaoMS {
    [WebServiceBinding(Name = "NFeRetAutorizacao4Soap12", Namespace = Wsdl.RetAutorizacao)]
    public class NFeRetAutorizacao4 : NFeSoapClient {
        /// <summary>
        /// ASMX-based client. The SOAP action is Wsdl.RetAutorizacao plus /nfeRetAutorizacaoLote,
        /// and the same operation name is given to Chama.
        /// </summary>
        [SoapDocumentMethod(Wsdl.RetAutorizacao + "/nfeRetAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.RetAutorizacao)]
        public nfeResultMsg nfeRetAutorizacaoLote([XmlElement("nfeDadosMsg", Namespace = Wsdl.RetAutorizacao)] nfeDadosMsg nfeDadosMsg) {
            // Unlike the other MS clients, the parameter type here is nfeDadosMsg and the return
            // type is nfeResultMsg, matching the element names. A null result stays null; any
            // other type makes the cast throw.
            return (nfeResultMsg)Chama("nfeRetAutorizacaoLote", nfeDadosMsg);
        }
    }
    /// <summary>
    /// Both classes add no members. The XmlElement attributes on the method set the element names
    /// and the namespace.
    /// </summary>
    public class nfeDadosMsg : NFeAnyMsg { }
    public class nfeResultMsg : NFeAnyMsg { }
}

namespace nfec.NFeRetAutorizacao4 {
    [WebServiceBinding(Name = "NFeRetAutorizacao4Soap12", Namespace = Wsdl.RetAutorizacao)]
    public class NFeRetAutorizacao4 : NFeSoapClient {
        /// <summary>
        /// Untyped variant. The request and response travel as XmlNode, and the request element is
        /// named after the parameter, nfeDadosMsg.
        /// </summary>
        [SoapDocumentMethod(Wsdl.RetAutorizacao + "/nfeRetAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.RetAutorizacao)]
        public XmlNode nfeRetAutorizacaoLote([XmlElement(Namespace = Wsdl.RetAutorizacao)] XmlNode nfeDadosMsg) {
            // The cast throws InvalidCastException if Chama returns anything other than an
            // XmlNode; a null result passes through as null.
            return (XmlNode)Chama("nfeRetAutorizacaoLote", nfeDadosMsg);
        }
    }
}
