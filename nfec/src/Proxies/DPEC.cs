//------------------------------------------------------------------------------
// Proxies dos web services de contingência DPEC do ambiente nacional (ASMX, SOAP 1.2):
// SCERecepcaoRFB (registro) e SCEConsultaRFB (consulta), com o cabeçalho sceCabecMsg.
//------------------------------------------------------------------------------

using System.Xml;
using System.Xml.Serialization;
using System.Web.Services;
using SoapBindingUse = System.Web.Services.Description.SoapBindingUse;
using System.Web.Services.Protocols;
using nfec.Proxies;

namespace nfec.servicoDPEC {
    /// <summary>
    /// Header type for the DPEC registration service. XmlRoot and XmlType put the header element in
    /// the Wsdl.RecepcaoDPEC namespace, so the consultation service below needs its own class with
    /// the same name in its own namespace.
    /// </summary>
    [XmlType(Namespace = Wsdl.RecepcaoDPEC)]
    [XmlRoot(Namespace = Wsdl.RecepcaoDPEC, IsNullable = false)]
    public class sceCabecMsg : SoapHeader {
        public string versaoDados;
    }
    [WebServiceBinding(Name = "SCERecepcaoRFBSoap12", Namespace = Wsdl.RecepcaoDPEC)]
    public class SCERecepcaoRFB : NFeSoapClient {
        /// <summary>
        /// The SoapHeader attribute below binds to this field by its name. With InOut, the field is
        /// written into the request and refilled from the response header, so renaming the field
        /// breaks that binding.
        /// </summary>
        public sceCabecMsg sceCabecMsgValue;
        [SoapHeader("sceCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(Wsdl.RecepcaoDPEC + "/sceRecepcaoDPEC", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("sceRecepcaoDPECResult", Namespace = Wsdl.RecepcaoDPEC)]
        public XmlNode sceRecepcaoDPEC([XmlElement(Namespace = Wsdl.RecepcaoDPEC)] XmlNode sceDadosMsg) {
            // In Bare, literal style, sceDadosMsg is sent as the body element itself. The string
            // given to Chama is this method's own name. The cast throws InvalidCastException if
            // the returned object is not an XmlNode.
            return (XmlNode)Chama("sceRecepcaoDPEC", sceDadosMsg);
        }
    }
}

namespace nfec.servicoConsultaDPEC {
    /// <summary>
    /// Same shape as the registration header, but serialized in the Wsdl.ConsultaDPEC namespace.
    /// </summary>
    [XmlType(Namespace = Wsdl.ConsultaDPEC)]
    [XmlRoot(Namespace = Wsdl.ConsultaDPEC, IsNullable = false)]
    public class sceCabecMsg : SoapHeader {
        public string versaoDados;
    }
    [WebServiceBinding(Name = "SCEConsultaRFBSoap12", Namespace = Wsdl.ConsultaDPEC)]
    public class SCEConsultaRFB : NFeSoapClient {
        public sceCabecMsg sceCabecMsgValue;
        [SoapHeader("sceCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(Wsdl.ConsultaDPEC + "/sceConsultaDPEC", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("sceConsultaDPECResult", Namespace = Wsdl.ConsultaDPEC)]
        public XmlNode sceConsultaDPEC([XmlElement(Namespace = Wsdl.ConsultaDPEC)] XmlNode sceDadosMsg) {
            return (XmlNode)Chama("sceConsultaDPEC", sceDadosMsg);
        }
    }
}
