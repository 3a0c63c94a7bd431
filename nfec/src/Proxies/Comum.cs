//------------------------------------------------------------------------------
// Proxies dos web services da NF-e 4.00 (SEFAZ de cada UF, SVC e ambiente nacional):
// a parte comum. Namespaces WSDL, mensagens (document/literal, bare: corpo nfeDadosMsg,
// resposta nfeResultMsg, ambos no namespace WSDL do serviço), um contrato por operação
// (ação SOAP "<namespace WSDL>/<operação>") e os clientes-base WCF e ASMX. Os arquivos de
// cada serviço declaram, por autorizador, só a classe e o contrato que ServiceNFe usa.
// Versão SOAP: a do binding nos clientes WCF (BasicHttpBinding 1.1, WSHttpBinding 1.2
// com WS-Addressing); 1.2 nos clientes ASMX (NFeSoapClient).
//------------------------------------------------------------------------------

namespace nfec.Proxies {
    using System.Xml;
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Web.Services.Protocols;

    /// <summary>
    /// WSDL namespaces of the services. Each value is both the prefix of the SOAP actions and the
    /// namespace of the body elements, so it must match the server's WSDL exactly.
    /// </summary>
    public static class Wsdl {
        /// <summary>
        /// The entries are constants built by concatenation, which is what lets them appear inside
        /// attribute arguments.
        /// </summary>
        public const string Base = "http://www.portalfiscal.inf.br/nfe/wsdl/";
        public const string StatusServico = Base + "NFeStatusServico4";
        public const string Autorizacao = Base + "NFeAutorizacao4";
        public const string RetAutorizacao = Base + "NFeRetAutorizacao4";
        public const string RecepcaoEvento = Base + "NFeRecepcaoEvento4";
        public const string ConsultaProtocolo = Base + "NFeConsultaProtocolo4";
        public const string ConsultaCadastro = Base + "CadConsultaCadastro4";
        public const string Inutilizacao = Base + "NFeInutilizacao4";
        /// <summary>
        /// Cadastro2 is the namespace of CadConsultaCadastro2, which has its own header and its own
        /// result element name.
        /// </summary>
        public const string Cadastro2 = Base + "CadConsultaCadastro2";
        public const string RecepcaoDPEC = Base + "SCERecepcaoRFB";
        public const string ConsultaDPEC = Base + "SCEConsultaRFB";
    }

    // ---- Mensagens (uma requisição e uma resposta por namespace WSDL) ----
    // O XmlElement repete o namespace do MessageBodyMember: o WCF do Mono só o usa
    // (sem ele, nfeDadosMsg sai sem namespace e nfeResultMsg não é lido).

    [MessageContract(IsWrapped = false)]
    public class StatusServicoRequest { [MessageBodyMember(Namespace = Wsdl.StatusServico, Order = 0), XmlElement(Namespace = Wsdl.StatusServico)] public XmlNode nfeDadosMsg; }
    /// <summary>
    /// The reply body element must be named nfeResultMsg in the service's namespace; the field name
    /// and the XmlElement namespace together decide what is matched.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class StatusServicoResponse { [MessageBodyMember(Namespace = Wsdl.StatusServico, Order = 0), XmlElement(Namespace = Wsdl.StatusServico)] public XmlNode nfeResultMsg; }

    /// <summary>
    /// Shared by every per-UF authorization contract.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class AutorizacaoRequest { [MessageBodyMember(Namespace = Wsdl.Autorizacao, Order = 0), XmlElement(Namespace = Wsdl.Autorizacao)] public XmlNode nfeDadosMsg; }
    [MessageContract(IsWrapped = false)]
    public class AutorizacaoResponse { [MessageBodyMember(Namespace = Wsdl.Autorizacao, Order = 0), XmlElement(Namespace = Wsdl.Autorizacao)] public XmlNode nfeResultMsg; }

    /// <summary>
    /// Same shape as every pair here: one XmlNode body in each direction, differing only by
    /// namespace.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class RetAutorizacaoRequest { [MessageBodyMember(Namespace = Wsdl.RetAutorizacao, Order = 0), XmlElement(Namespace = Wsdl.RetAutorizacao)] public XmlNode nfeDadosMsg; }
    [MessageContract(IsWrapped = false)]
    public class RetAutorizacaoResponse { [MessageBodyMember(Namespace = Wsdl.RetAutorizacao, Order = 0), XmlElement(Namespace = Wsdl.RetAutorizacao)] public XmlNode nfeResultMsg; }

    /// <summary>
    /// The event pair serves both nfeRecepcaoEvento and nfeRecepcaoEventoNF, which share this
    /// namespace.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class RecepcaoEventoRequest { [MessageBodyMember(Namespace = Wsdl.RecepcaoEvento, Order = 0), XmlElement(Namespace = Wsdl.RecepcaoEvento)] public XmlNode nfeDadosMsg; }
    [MessageContract(IsWrapped = false)]
    public class RecepcaoEventoResponse { [MessageBodyMember(Namespace = Wsdl.RecepcaoEvento, Order = 0), XmlElement(Namespace = Wsdl.RecepcaoEvento)] public XmlNode nfeResultMsg; }

    /// <summary>
    /// The MG protocol client also sends through this request type, via its overload.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class ConsultaProtocoloRequest { [MessageBodyMember(Namespace = Wsdl.ConsultaProtocolo, Order = 0), XmlElement(Namespace = Wsdl.ConsultaProtocolo)] public XmlNode nfeDadosMsg; }
    [MessageContract(IsWrapped = false)]
    public class ConsultaProtocoloResponse { [MessageBodyMember(Namespace = Wsdl.ConsultaProtocolo, Order = 0), XmlElement(Namespace = Wsdl.ConsultaProtocolo)] public XmlNode nfeResultMsg; }

    /// <summary>
    /// Cadastro query pair, shared by every per-UF cadastro contract.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class ConsultaCadastroRequest { [MessageBodyMember(Namespace = Wsdl.ConsultaCadastro, Order = 0), XmlElement(Namespace = Wsdl.ConsultaCadastro)] public XmlNode nfeDadosMsg; }
    [MessageContract(IsWrapped = false)]
    public class ConsultaCadastroResponse { [MessageBodyMember(Namespace = Wsdl.ConsultaCadastro, Order = 0), XmlElement(Namespace = Wsdl.ConsultaCadastro)] public XmlNode nfeResultMsg; }

    [MessageContract(IsWrapped = false)]
    public class InutilizacaoRequest { [MessageBodyMember(Namespace = Wsdl.Inutilizacao, Order = 0), XmlElement(Namespace = Wsdl.Inutilizacao)] public XmlNode nfeDadosMsg; }
    [MessageContract(IsWrapped = false)]
    public class InutilizacaoResponse { [MessageBodyMember(Namespace = Wsdl.Inutilizacao, Order = 0), XmlElement(Namespace = Wsdl.Inutilizacao)] public XmlNode nfeResultMsg; }

    // ---- Contratos por operação (a ação SOAP é "<namespace WSDL>/<operação>") ----
    // Cada UF declara o seu contrato (com [ServiceContract] próprio) herdando um destes.

    [ServiceContract(Namespace = Wsdl.StatusServico)]
    public interface INFeStatusServicoNF {
        /// <summary>
        /// ReplyAction "*" accepts a reply under any action, and SupportFaults makes SOAP faults be
        /// read with the XmlSerializer too.
        /// </summary>
        [OperationContract(Action = Wsdl.StatusServico + "/nfeStatusServicoNF", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        StatusServicoResponse nfeStatusServicoNF(StatusServicoRequest request);
    }
    /// <summary>
    /// Per-UF contracts inherit this interface under their own names; the operation, action and
    /// messages stay the ones declared here.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.Autorizacao)]
    public interface INFeAutorizacaoLote {
        [OperationContract(Action = Wsdl.Autorizacao + "/nfeAutorizacaoLote", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        AutorizacaoResponse nfeAutorizacaoLote(AutorizacaoRequest request);
    }
    [ServiceContract(Namespace = Wsdl.RetAutorizacao)]
    public interface INFeRetAutorizacaoLote {
        [OperationContract(Action = Wsdl.RetAutorizacao + "/nfeRetAutorizacaoLote", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        RetAutorizacaoResponse nfeRetAutorizacaoLote(RetAutorizacaoRequest request);
    }
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)]
    public interface INFeRecepcaoEvento {
        [OperationContract(Action = Wsdl.RecepcaoEvento + "/nfeRecepcaoEvento", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        RecepcaoEventoResponse nfeRecepcaoEvento(RecepcaoEventoRequest request);
    }
    /// <summary>
    /// Same namespace and messages as INFeRecepcaoEvento, but the operation name, and therefore the
    /// action, differs.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.RecepcaoEvento)]
    public interface INFeRecepcaoEventoNF {
        [OperationContract(Action = Wsdl.RecepcaoEvento + "/nfeRecepcaoEventoNF", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        RecepcaoEventoResponse nfeRecepcaoEventoNF(RecepcaoEventoRequest request);
    }
    [ServiceContract(Namespace = Wsdl.ConsultaProtocolo)]
    public interface INFeConsultaNF {
        [OperationContract(Action = Wsdl.ConsultaProtocolo + "/nfeConsultaNF", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ConsultaProtocoloResponse nfeConsultaNF(ConsultaProtocoloRequest request);
    }
    /// <summary>
    /// The operation is consultaCadastro, with no nfe prefix, so its action ends in
    /// /consultaCadastro.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.ConsultaCadastro)]
    public interface ICadConsultaCadastro {
        [OperationContract(Action = Wsdl.ConsultaCadastro + "/consultaCadastro", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ConsultaCadastroResponse consultaCadastro(ConsultaCadastroRequest request);
    }
    [ServiceContract(Namespace = Wsdl.Inutilizacao)]
    public interface INFeInutilizacaoNF {
        [OperationContract(Action = Wsdl.Inutilizacao + "/nfeInutilizacaoNF", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        InutilizacaoResponse nfeInutilizacaoNF(InutilizacaoRequest request);
    }

    // ---- Clientes-base WCF: XmlNode de entrada e de saída ----

    public class NFeStatusServicoNFClient<TChannel> : ClientBase<TChannel> where TChannel : class, INFeStatusServicoNF {
        /// <summary>
        /// The binding and address come from the caller, so no endpoint configuration section is
        /// read.
        /// </summary>
        public NFeStatusServicoNFClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        /// <summary>
        /// Wraps the node in the request message, calls through the channel and returns the reply's
        /// body node; the response wrapper itself is dropped.
        /// </summary>
        public XmlNode nfeStatusServicoNF(XmlNode nfeDadosMsg) { return base.Channel.nfeStatusServicoNF(new StatusServicoRequest { nfeDadosMsg = nfeDadosMsg }).nfeResultMsg; }
    }
    /// <summary>
    /// Generic over the per-UF contract type, so one implementation serves every authorizer.
    /// </summary>
    public class NFeAutorizacaoLoteClient<TChannel> : ClientBase<TChannel> where TChannel : class, INFeAutorizacaoLote {
        public NFeAutorizacaoLoteClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        /// <summary>
        /// A null nfeDadosMsg is placed into the request as it is.
        /// </summary>
        public XmlNode nfeAutorizacaoLote(XmlNode nfeDadosMsg) { return base.Channel.nfeAutorizacaoLote(new AutorizacaoRequest { nfeDadosMsg = nfeDadosMsg }).nfeResultMsg; }
    }
    /// <summary>
    /// Same shape as the status client: the request is built, the channel is called and
    /// nfeResultMsg is returned.
    /// </summary>
    public class NFeRetAutorizacaoLoteClient<TChannel> : ClientBase<TChannel> where TChannel : class, INFeRetAutorizacaoLote {
        public NFeRetAutorizacaoLoteClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        public XmlNode nfeRetAutorizacaoLote(XmlNode nfeDadosMsg) { return base.Channel.nfeRetAutorizacaoLote(new RetAutorizacaoRequest { nfeDadosMsg = nfeDadosMsg }).nfeResultMsg; }
    }
    public class NFeRecepcaoEventoClient<TChannel> : ClientBase<TChannel> where TChannel : class, INFeRecepcaoEvento {
        public NFeRecepcaoEventoClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        public XmlNode nfeRecepcaoEvento(XmlNode nfeDadosMsg) { return base.Channel.nfeRecepcaoEvento(new RecepcaoEventoRequest { nfeDadosMsg = nfeDadosMsg }).nfeResultMsg; }
    }
    public class NFeRecepcaoEventoNFClient<TChannel> : ClientBase<TChannel> where TChannel : class, INFeRecepcaoEventoNF {
        public NFeRecepcaoEventoNFClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        /// <summary>
        /// The two event clients build the same request type; only the operation called differs.
        /// </summary>
        public XmlNode nfeRecepcaoEventoNF(XmlNode nfeDadosMsg) { return base.Channel.nfeRecepcaoEventoNF(new RecepcaoEventoRequest { nfeDadosMsg = nfeDadosMsg }).nfeResultMsg; }
    }
    /// <summary>
    /// The MG protocol client adds an overload on top of this one that takes the xs:any wrapper.
    /// </summary>
    public class NFeConsultaNFClient<TChannel> : ClientBase<TChannel> where TChannel : class, INFeConsultaNF {
        public NFeConsultaNFClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        /// <summary>
        /// A fault from the server reaches the caller as a WCF exception; nothing here catches it.
        /// </summary>
        public XmlNode nfeConsultaNF(XmlNode nfeDadosMsg) { return base.Channel.nfeConsultaNF(new ConsultaProtocoloRequest { nfeDadosMsg = nfeDadosMsg }).nfeResultMsg; }
    }
    public class CadConsultaCadastroClient<TChannel> : ClientBase<TChannel> where TChannel : class, ICadConsultaCadastro {
        public CadConsultaCadastroClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        /// <summary>
        /// The parameter is named nfeDadosMsg here too, because the cadastro request uses the same
        /// element name.
        /// </summary>
        public XmlNode consultaCadastro(XmlNode nfeDadosMsg) { return base.Channel.consultaCadastro(new ConsultaCadastroRequest { nfeDadosMsg = nfeDadosMsg }).nfeResultMsg; }
    }
    public class NFeInutilizacaoNFClient<TChannel> : ClientBase<TChannel> where TChannel : class, INFeInutilizacaoNF {
        public NFeInutilizacaoNFClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        public XmlNode nfeInutilizacaoNF(XmlNode nfeDadosMsg) { return base.Channel.nfeInutilizacaoNF(new InutilizacaoRequest { nfeDadosMsg = nfeDadosMsg }).nfeResultMsg; }
    }

    /// <summary>
    /// Invólucro de conteúdo livre (xs:any) de MG e MS: nfeDadosMsg, nfeResultMsg e nfeResultMsg1
    /// de cada namespace derivam dele. Os clientes de MG enviam Any[0] (um XmlDocument vale pelo
    /// seu elemento raiz) pela operação padrão do serviço e devolvem a resposta como object[]:
    /// o item [0] é o elemento de retorno lido como xs:anyType, um XmlNode[] com seus atributos
    /// (versao, xmlns...) e depois seus nós filhos, como o XmlSerializer o entrega.
    /// </summary>
    public class NFeAnyMsg {
        /// <summary>
        /// On reading, XmlAnyElement collects every child element of the wrapper into Any. On
        /// writing, the nodes in Any are emitted as its children.
        /// </summary>
        [XmlAnyElement] public XmlNode[] Any { get; set; }

        /// <summary>
        /// Examples: Any holding an XmlDocument with root &lt;ret&gt; gives that root element, and
        /// Any holding an element gives the element. A null wrapper, a null Any or an empty Any
        /// gives null.
        /// </summary>
        internal static XmlNode Dados(NFeAnyMsg msg) {
            // Only the first node is taken; any further nodes in Any are not sent.
            XmlNode node = msg == null || msg.Any == null || msg.Any.Length == 0 ? null : msg.Any[0];
            XmlDocument doc = node as XmlDocument;
            // Callers may therefore fill Any with either a loaded document or an element.
            return doc != null ? doc.DocumentElement : node;
        }

        /// <summary>
        /// Example: the reply &lt;ret
        /// versao="4.00"&gt;&lt;a&gt;1&lt;/a&gt;&lt;b&gt;2&lt;/b&gt;&lt;/ret&gt; becomes new
        /// object[] { XmlNode[] { versao attribute, a element, b element } }.
        /// </summary>
        internal static object[] Retorno(XmlNode ret) {
            // No reply gives null, not an empty array.
            if (ret == null) return null;
            var nodes = new System.Collections.Generic.List<XmlNode>();
            // Attributes go first. Namespace declarations are attributes in the DOM, so they
            // appear here too.
            if (ret.Attributes != null) foreach (XmlNode a in ret.Attributes) nodes.Add(a);
            foreach (XmlNode n in ret.ChildNodes)
                if (n.NodeType != XmlNodeType.Whitespace && n.NodeType != XmlNodeType.SignificantWhitespace) nodes.Add(n);
            // The single item is the node array itself, so callers read result[0] and cast it to
            // XmlNode[].
            return new object[] { nodes.ToArray() };
        }
    }

    // ---- Cliente-base ASMX (SoapHttpClientProtocol), SOAP 1.2 ----

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class NFeSoapClient : SoapHttpClientProtocol {
        /// <summary>
        /// Every ASMX client here sends SOAP 1.2 envelopes. The endpoint comes from the Url
        /// property, which this class does not set.
        /// </summary>
        public NFeSoapClient() {
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }
        /// <summary>
        /// Invoke looks the method up by name on the client's type and takes the SOAP attributes
        /// from it, so metodo must be the calling method's exact name. Item 0 of the returned array
        /// is that method's return value.
        /// </summary>
        protected object Chama(string metodo, object parametro) {
            return this.Invoke(metodo, new object[] { parametro })[0];
        }
    }
}
