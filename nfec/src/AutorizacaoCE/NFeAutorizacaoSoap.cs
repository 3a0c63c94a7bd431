//------------------------------------------------------------------------------
// Proxy do web service NFeAutorizacao4 da SEFAZ-CE: o contrato e as mensagens do
// cliente NFeAutorizacaoSoapClient (document/literal, bare, no namespace WSDL).
//------------------------------------------------------------------------------

namespace nfec.AutorizacaoCE {
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Serialization;
    using nfec.Proxies;

    /// <summary>
    /// A WCF client config section can select this contract by its ConfigurationName. Actions are
    /// the WSDL namespace plus the operation name, and ReplyAction "*" takes a reply under any
    /// action.
    /// </summary>
    [ServiceContract(Namespace = Wsdl.Autorizacao, ConfigurationName = "AutorizacaoCE.NFeAutorizacaoSoap")]
    public interface NFeAutorizacaoSoap {
        /// <summary>
        /// The XmlSerializer is used, so the XmlElement namespaces on the message fields decide the
        /// body element names.
        /// </summary>
        [OperationContract(Action = Wsdl.Autorizacao + "/nfeAutorizacaoLote", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        nfeAutorizacaoLoteResponse nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request);

        /// <summary>
        /// Task counterpart of nfeAutorizacaoLote, with the same action.
        /// </summary>
        [OperationContract(Action = Wsdl.Autorizacao + "/nfeAutorizacaoLote", ReplyAction = "*")]
        Task<nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(nfeAutorizacaoLoteRequest request);

        /// <summary>
        /// Zip variant: the batch goes as a string, not an XmlNode, under the nfeAutorizacaoLoteZip
        /// action.
        /// </summary>
        [OperationContract(Action = Wsdl.Autorizacao + "/nfeAutorizacaoLoteZip", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        nfeAutorizacaoLoteZipResponse nfeAutorizacaoLoteZip(nfeAutorizacaoLoteZipRequest request);

        [OperationContract(Action = Wsdl.Autorizacao + "/nfeAutorizacaoLoteZip", ReplyAction = "*")]
        Task<nfeAutorizacaoLoteZipResponse> nfeAutorizacaoLoteZipAsync(nfeAutorizacaoLoteZipRequest request);
    }

    /// <summary>
    /// Unwrapped message: the single Order 0 field becomes the body element, named nfeDadosMsg.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class nfeAutorizacaoLoteRequest { [MessageBodyMember(Namespace = Wsdl.Autorizacao, Order = 0), XmlElement(Namespace = Wsdl.Autorizacao)] public XmlNode nfeDadosMsg; }
    [MessageContract(IsWrapped = false)]
    public class nfeAutorizacaoLoteResponse { [MessageBodyMember(Namespace = Wsdl.Autorizacao, Order = 0), XmlElement(Namespace = Wsdl.Autorizacao)] public XmlNode nfeResultMsg; }
    [MessageContract(IsWrapped = false)]
    public class nfeAutorizacaoLoteZipRequest { [MessageBodyMember(Namespace = Wsdl.Autorizacao, Order = 0), XmlElement(Namespace = Wsdl.Autorizacao)] public string nfeDadosMsgZip; }
    /// <summary>
    /// The reply field here is named nfeAutorizacaoLoteZipResult, so the body element read for the
    /// Zip reply carries that name rather than nfeResultMsg.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class nfeAutorizacaoLoteZipResponse { [MessageBodyMember(Namespace = Wsdl.Autorizacao, Order = 0), XmlElement(Namespace = Wsdl.Autorizacao)] public XmlNode nfeAutorizacaoLoteZipResult; }
}
