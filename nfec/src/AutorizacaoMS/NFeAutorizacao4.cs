//------------------------------------------------------------------------------
// Proxy do web service NFeAutorizacao4 da SEFAZ-MS (ASMX, SOAP 1.2): a classe
// NFeAutorizacao4, seus invólucros e os argumentos dos eventos de Reference.cs.
//------------------------------------------------------------------------------

namespace nfec.AutorizacaoMS {
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using nfec.Proxies;

    /// <summary>
    /// ASMX client for the SOAP 1.2 binding. NFeSoapClient sets the SOAP version and performs the
    /// call; the endpoint comes from the Url property, which this class does not set.
    /// </summary>
    [WebServiceBinding(Name = "NFeAutorizacao4Soap12", Namespace = Wsdl.Autorizacao)]
    public class NFeAutorizacao4 : NFeSoapClient {
        /// <summary>
        /// Bare literal: the argument is written as the nfeDadosMsg body element, and the reply's
        /// nfeResultMsg element is read into the return value, both in the WSDL namespace.
        /// </summary>
        [SoapDocumentMethod(Wsdl.Autorizacao + "/nfeAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = Wsdl.Autorizacao)]
        public nfeResultMsg1 nfeAutorizacaoLote([XmlElement("nfeDadosMsg", Namespace = Wsdl.Autorizacao)] nfeResultMsg nfeDadosMsg) {
            // Chama returns the first result of Invoke, which is the deserialized reply.
            return (nfeResultMsg1)Chama("nfeAutorizacaoLote", nfeDadosMsg);
        }
    }

    /// <summary>
    /// Both wrappers hold only the xs:any nodes of NFeAnyMsg; nfeResultMsg serves as the request
    /// type.
    /// </summary>
    public class nfeResultMsg : NFeAnyMsg { }
    public class nfeResultMsg1 : NFeAnyMsg { }

    /// <summary>
    /// Carries only the error, the cancellation flag and the user state, with no result value.
    /// </summary>
    public class nfeAutorizacaoLoteCompletedEventArgs : AsyncCompletedEventArgs {
        internal nfeAutorizacaoLoteCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public class nfeAutorizacaoLoteZIPCompletedEventArgs : AsyncCompletedEventArgs {
        internal nfeAutorizacaoLoteZIPCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
}
