/*
 * Routes one XML message to a SOAP endpoint chosen from its arguments and returns the reply as an
 * XmlNode; two helpers turn objects into XML. WsMetodo chooses in layers. The servico value picks
 * a switch case, and a TipoEmissao other than 1 sends most cases to one of two contingency groups.
 * The exact UF text then picks a generated client, and TipoAmbiente "1" picks one of two URLs.
 * Along the way it rewrites WsTimeOut on dados, builds a header document for the Trace boxes,
 * changes process-wide ServicePointManager settings and attaches the certificate from
 * cert.BuscaNroSerie. Exceptions inside a case come back as an element named after the servico
 * value.
 */
using System;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using System.Net;

namespace nfec
{
    /// <summary>
    /// Carries no instance state beyond the Dados property. WsMetodo and both serialisers are
    /// static, so callers reach them through the type name without creating an object. Being
    /// internal, the class can be used only from code in the same assembly.
    /// </summary>
    internal class ServiceNFe
    {
        /// <summary>
        /// There is no setter, and the constructor does not assign it, so this property is always
        /// null.
        /// </summary>
        public string Dados { get; }

        /// <summary>
        /// The constructor assigns nothing, so every new instance is identical and creating one has
        /// no side effects. None of the static methods needs an instance, and none reads or writes
        /// anything an instance holds.
        /// </summary>
        public ServiceNFe()
        {
        }

        /// <summary>
        /// Sends one message to the web service chosen by tipo, then by UF, TipoEmissao and
        /// TipoAmbiente. It returns the service reply node. When a case fails, it returns an
        /// element named after tipo whose text holds the error. Exceptions inside a case are caught
        /// and never reach the caller.
        /// </summary>
        public static XmlNode WsMetodo(Dados dados, servico tipo, XmlElement msg, Certificado cert)
        {
            // url is the one value carried from the chosen branch to the code that runs after it.
            // Each branch that contacts a service assigns it exactly once, before the trace box
            // and the call. Branches that only show a message box leave it empty, so the fallback
            // elements built after them end with an empty suffix. The catch blocks never read it,
            // and no branch reads a value left by an earlier call, because url is a local that
            // starts empty each time.
            string url = string.Empty;
            // WsTimeOut is in minutes. Zero or a negative value becomes 2 minutes, and that value
            // is written back into dados, so the caller sees the change.
            if (dados.WsTimeOut <= 0)
            {
                // For example, a WsTimeOut of 0 or -3 becomes 2, so each WCF binding below gets a
                // ReceiveTimeout of 00:02:00, while 5 passes through and gives 00:05:00. The check
                // runs once before the switch, so every case and branch in this call sees the same
                // value. The ASMX branches never read WsTimeOut at all, so for them this rewrite
                // matters only to the caller.
                dados.WsTimeOut = 2;
            }
            // xmlDocument is local to this call and owns every error or fallback element the
            // method returns. Those nodes therefore belong to a fresh document, not to msg's
            // document. A caller that wants to insert one into its own document must import it
            // first, for example with ImportNode, or the insert throws because the owners differ.
            XmlDocument xmlDocument = new XmlDocument();
            // The values are put into the attributes as they are. A quote or '<' in any of them
            // makes LoadXml throw here, before the switch and outside every try. This node is only
            // used for the Trace message boxes.
            xmlDocument.LoadXml("<ServiceNFe UF='" + dados.UF + "' Ambiente='" + dados.TipoAmbiente + "' TipoEmissao='" + dados.TipoEmissao + "' Certificado='" + dados.SerieCertificado + "'></ServiceNFe>");
            // documentElement first points at the header root. With UF "SP", TipoAmbiente "2",
            // TipoEmissao 1 and serial "ABC", its OuterXml is <ServiceNFe UF="SP" Ambiente="2"
            // TipoEmissao="1" Certificado="ABC"></ServiceNFe>, and the trace boxes print that
            // text. The same variable is later reassigned to the element a failing path returns,
            // so after that point it no longer means the header.
            XmlNode documentElement = xmlDocument.DocumentElement;
            // One case exists for each of the eight servico members, plus a default. Each case has
            // its own try, so an exception from a client, a cast or the certificate lookup becomes
            // an element named after tipo instead of reaching the caller. Only the Inutilizacao
            // contingency path leaves the switch normally. Every other path returns inside it, and
            // the break statements after the catch blocks are never reached.
            switch (tipo)
            {
                // In StatusServico, the MG client calls nfeStatusServico4 with a wrapped document
                // and rebuilds the reply. Every other client calls nfeStatusServicoNF; MS passes
                // an nfeResultMsg wrapper, and the rest pass msg as given. Which client a UF
                // reaches depends only on the exact UF text and on whether TipoEmissao is 1.
                case servico.StatusServico:
                    // The try begins before the binding is built. A failure in building the
                    // binding, resolving the certificate, parsing the address or calling the
                    // service therefore reaches the catch below and comes back as an element, not
                    // as an exception.
                    try
                    {
                        // Any TipoEmissao other than 1 goes to a contingency server. The first UF
                        // list uses one server and the second list uses another. A UF in neither
                        // list only gets a message box.
                        if (dados.TipoEmissao != 1)
                        {
                            // Matching is exact and case-sensitive, so "sp" or "SP " is in neither
                            // list and ends at the message box below. The first list holds sixteen
                            // codes and the second eleven, with no code in both. The order of the
                            // two tests therefore does not change which server a UF gets.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                // Transport security means HTTPS. The Certificate credential type
                                // makes WCF present the certificate later set on ClientCredentials
                                // during the TLS handshake. Setting MaxReceivedMessageSize to
                                // int.MaxValue lifts the 65536-byte default, so a large reply is
                                // not rejected for its size before it reaches the caller.
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                // SecurityProtocol is process-wide, so this setting also applies
                                // to every other HTTPS connection the process opens afterwards.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // TipoAmbiente is compared as text, so only exactly "1" selects
                                // the first URL. "2", "", null or " 1" all take the else URL
                                // without any error, and the trace box title still shows the raw
                                // value as given.
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://www.svc.fazenda.gov.br/NFeStatusServico4/NFeStatusServico4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://hom.svc.fazenda.gov.br/NFeStatusServico4/NFeStatusServico4.asmx?WSDL";
                                }
                                // With Trace on, a modal box shows the URL and the header node.
                                // The call waits until the user closes it.
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                // Trim strips surrounding whitespace before WCF builds the
                                // address. A string that is not an absolute URI makes the
                                // EndpointAddress constructor throw UriFormatException, which the
                                // catch below turns into an error element. The ?WSDL query stays
                                // part of the address the request is posted to.
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // The object initializer attaches the certificate before
                                // nfeStatusServicoNF runs. WCF makes client credentials read-only
                                // once the channel opens on that first call, so the assignment has
                                // to come before it. The reply node is handed back exactly as the
                                // generated client returns it.
                                return new StatusServicoSVC.NFeStatusServico4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeStatusServicoNF(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                // The second contingency group builds the same binding as the
                                // first; only the URLs and the generated client type differ. Every
                                // branch of every case builds its own binding. A change to
                                // timeout, size or security settings therefore has to be made
                                // branch by branch to take effect everywhere.
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                // Assigning SecurityProtocol replaces the whole flag set rather
                                // than adding to it. If other code had set Tls11 | Tls12, only
                                // Tls12 remains after this line, both for this call and for every
                                // later connection in the process.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://nfe.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // StatusServicoSVCRS.NfeStatusServico4SoapClient is a different
                                // generated type from the one in the first contingency group. The
                                // call name nfeStatusServicoNF and the binding are the same, and
                                // the reply is returned unchanged.
                                return new StatusServicoSVCRS.NfeStatusServico4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeStatusServicoNF(msg);
                            }
                            else
                            {
                                // Nothing is returned here, so control falls through to the
                                // element built after the if chain.
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetStatusServico - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA")
                        {
                            // With TipoEmissao 1, the UF tests below run in order and the first
                            // match wins. In this case MA and PA have separate branches, while the
                            // later cases give them one shared branch.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            // Each branch sets Tls12 again just before its own call, so the
                            // protocol in force does not depend on which branch ran earlier in the
                            // process. This holds only where a branch includes the assignment.
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://www.sefazvirtual.fazenda.gov.br/NFeStatusServico4/NFeStatusServico4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://hom.sefazvirtual.fazenda.gov.br/NFeStatusServico4/NFeStatusServico4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // This is an ASMX client, so the WCF binding settings above, such as
                            // ReceiveTimeout and MaxReceivedMessageSize, do not apply to it. It
                            // uses its own Url and certificate collection.
                            return new NFeStatusServico4.NFeStatusServico4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "PA")
                        {
                            // PA's URLs carry no ?WSDL query, unlike MA's, so the Url property of
                            // the ASMX client is the bare service path. Otherwise the two branches
                            // are built the same way and use the same generated type.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // The collection initializer on ClientCertificates calls Add once.
                            // This newly created client therefore holds exactly one certificate,
                            // the one BuscaNroSerie returned for dados.SerieCertificado, and
                            // nothing from earlier calls.
                            return new NFeStatusServico4.NFeStatusServico4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            // BA goes to its own StatusServicoBA client over BasicHttpBinding. Its
                            // TipoAmbiente test and trace box come in the same order as in the
                            // contingency branches.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ba.gov.br/webservices/NFeStatusServico4/NFeStatusServico4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.sefaz.ba.gov.br/webservices/NFeStatusServico4/NFeStatusServico4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // Binding, address and certificate are all fixed before
                            // nfeStatusServicoNF runs, and that call is the first point at which
                            // the network is used. An unreachable host, a refused certificate or a
                            // service fault throws from this call into the catch.
                            return new StatusServicoBA.NFeStatusServico4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ce.gov.br/nfe4/services/NFeStatusServico4?WSDL";
                            }
                            else
                            {
                                url = "https://nfeh.sefaz.ce.gov.br/nfe4/services/NFeStatusServico4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // CE's generated type is NFeStatusServicoSoapClient, without the 4
                            // that most other clients carry in their type names. The method called
                            // on it is still nfeStatusServicoNF, and msg is passed as given.
                            return new StatusServicoCE.NFeStatusServicoSoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            // GO uses WSHttpBinding instead of BasicHttpBinding. Changing the
                            // binding type changes the SOAP envelope the service receives.
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeStatusServico4?WSDL";
                            }
                            else
                            {
                                url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeStatusServico4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // GO's client is a ServiceClient type. It accepts the WSHttpBinding
                            // through the same (binding, address) constructor that the SoapClient
                            // types use, so only the binding class sets this branch apart from
                            // BasicHttpBinding branches such as BA and CE.
                            return new StatusServicoGO.NFeStatusServico4ServiceClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            // MG builds a BasicHttpBinding like the other WCF branches. Its
                            // request and reply, however, go through a wrapper and a flattening
                            // loop, so the node the caller receives is built here rather than
                            // being the service's own reply node.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            // Expect100Continue is process-wide and stays true for later calls to
                            // every other state.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeStatusServico4";
                            }
                            else
                            {
                                url = "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeStatusServico4";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MG creates the client in one statement and sets the certificate in
                            // the next, before the request wrapper is filled in. The credential is
                            // still set before the first call, which is what WCF needs before it
                            // opens the channel.
                            StatusServicoMG.NFeStatusServico4SoapClient nFeStatusServico4SoapClient = new StatusServicoMG.NFeStatusServico4SoapClient(binding, remoteAddress);
                            nFeStatusServico4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            // nfeDadosMsg's Any array carries raw XML nodes into the SOAP body.
                            // This is what lets the whole owner document be sent instead of just
                            // the msg element.
                            StatusServicoMG.nfeDadosMsg nfeDadosMsg = new StatusServicoMG.nfeDadosMsg();
                            // This works on msg's owner document, so the XML declaration is
                            // removed from the caller's document too.
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            // Only XmlDeclaration children are removed; the root element and any
                            // comment or processing instruction at document level stay. For
                            // example, a document loaded from <?xml version="1.0"?><root/> keeps
                            // only <root/>. A document without a declaration passes through
                            // unchanged.
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            // The whole owner document is sent as the body, not just the msg
                            // element. Any is set twice to the same node.
                            nfeDadosMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeDadosMsg.Any[0] = ownerDocument;
                            // The reply is read as a node array; the first element of the returned
                            // object array holds it.
                            XmlNode[] resposta = (XmlNode[])nFeStatusServico4SoapClient.nfeStatusServico4(nfeDadosMsg)[0];
                            // The "ret" element is created in msg's document but is never attached
                            // to it.
                            XmlNode ret = ownerDocument.CreateNode("element", "ret", "");
                            // The first two reply nodes are skipped. A node whose content already
                            // contains a closing tag is copied as inner XML. Otherwise it is
                            // wrapped in a tag of its own name: a node cStat with text 107 becomes
                            // <cStat>107</cStat>. The portalfiscal namespace declaration is
                            // removed, so the children come out unqualified.
                            for (int i = 2; i < resposta.Length; i++)
                            {
                                // For example, InnerXml "<a>2</a>" contains "</" at index 4, so it
                                // is appended as it is. InnerXml "2" gives -1 and is wrapped. An
                                // element with no content also gives -1 and becomes <name></name>.
                                if (resposta[i].InnerXml.IndexOf("</") > 0)
                                {
                                    // InnerXml is parsed again on each pass, so the text gathered
                                    // so far must stay well-formed at every step.
                                    ret.InnerXml += resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
                                }
                                else
                                {
                                    // The wrapper uses resposta[i].Name, which includes any
                                    // prefix, so a node named ns:x gives <ns:x>…</ns:x>. Setting
                                    // InnerXml with a prefix that is not declared in scope throws
                                    // XmlException, and the catch reports that as an error
                                    // element.
                                    ret.InnerXml = ret.InnerXml + "<" + resposta[i].Name + ">" + resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty) + "</" + resposta[i].Name + ">";
                                }
                            }
                            // If the reply array has two or fewer nodes, the loop body never runs
                            // and the caller gets an empty <ret />. The element is always named
                            // ret in no namespace, whatever root name the service used.
                            return ret;
                        }
                        else if (dados.UF == "MS")
                        {
                            // MS uses an ASMX client with no WCF binding, so no ReceiveTimeout is
                            // applied. The client's own timeout applies.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ms.gov.br/ws/NFeStatusServico4?WSDL";
                            }
                            else
                            {
                                url = "https://hom.nfe.sefaz.ms.gov.br/ws/NFeStatusServico4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // The MS client is an ASMX class created with no binding. Its Url is
                            // set from url directly, and the certificate is added to
                            // ClientCertificates next; both happen before any network call.
                            StatusServicoMS.NFeStatusServico4 nFeStatusServico = new StatusServicoMS.NFeStatusServico4();
                            nFeStatusServico.Url = url;
                            nFeStatusServico.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            // The document is wrapped in nfeResultMsg, and the first node of the
                            // reply's Any array is returned.
                            StatusServicoMS.nfeResultMsg nfeResultMsg = new StatusServicoMS.nfeResultMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeResultMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeResultMsg.Any[0] = ownerDocument;
                            // The result's Any array is read at index 0 and cast to XmlNode. An
                            // empty array throws IndexOutOfRangeException and a null Any throws
                            // NullReferenceException, and the catch turns both into error
                            // elements. Any nodes after the first are not returned.
                            return (XmlNode)nFeStatusServico.nfeStatusServicoNF(nfeResultMsg).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeStatusServico4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeStatusServico4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MT's generated type is NfeStatusServico4SoapClient, spelled "Nfe"
                            // rather than "NFe". It is a separate class from the similarly named
                            // ones in other branches and is called through nfeStatusServicoNF with
                            // msg unchanged.
                            return new StatusServicoMT.NfeStatusServico4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeStatusServico4?WSDL";
                            }
                            else
                            {
                                url = "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeStatusServico4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // PE uses the generated NFeStatusServico4Soap12Client type, given the
                            // binding and address like the other WCF branches. The reply of
                            // nfeStatusServicoNF is returned as is.
                            return new StatusServicoPE.NFeStatusServico4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            // PR builds a WSHttpBinding with the same transport, certificate,
                            // timeout and size settings as GO. Keeping the two alike means editing
                            // both branches, because neither shares code with the other.
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefa.pr.gov.br/nfe/NFeStatusServico4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeStatusServico4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // The PR client is a Soap12Client type given the WSHttpBinding. The
                            // reply of nfeStatusServicoNF goes back unchanged.
                            return new StatusServicoPR.NFeStatusServico4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            // RS with TipoEmissao 1 gets its own StatusServicoRS client, not the
                            // SVRS client that the final else uses, although both are reached over
                            // BasicHttpBinding.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // The reply is returned directly. A fault raised by the service
                            // surfaces as an exception, which the catch below reports through its
                            // message.
                            return new StatusServicoRS.NfeStatusServico4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.sp.gov.br/ws/nfestatusservico4.asmx";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfestatusservico4.asmx";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // SP's URLs have no ?WSDL query. The shared NFeStatusServico4 ASMX
                            // type is pointed at them through Url; MA, PA and AM use the same type
                            // with other URLs.
                            return new NFeStatusServico4.NFeStatusServico4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "AM")
                        {
                            // The certificate is attached before Url is set. Url is assigned only
                            // after the trace box is shown.
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.am.gov.br/services2/services/NfeStatusServico4";
                            }
                            else
                            {
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/NfeStatusServico4";
                            }
                            // The client is created with only the certificate, and Url is assigned
                            // after the trace box. The box can therefore appear before the address
                            // is on the client, but the address used for the call is still url.
                            NFeStatusServico4.NFeStatusServico4 nFeStatusServico = new NFeStatusServico4.NFeStatusServico4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeStatusServico4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeStatusServico.Url = url;
                            // The ASMX call is synchronous, and the reply node comes straight
                            // back. A SOAP fault throws SoapException, which the catch reports.
                            return nFeStatusServico.nfeStatusServicoNF(msg);
                        }
                        else
                        {
                            // Any UF not named in the branches above reaches this else when
                            // TipoEmissao is 1, including an unknown or empty code, and is sent to
                            // the SVRS client. Unlike the contingency path, no message box flags
                            // an unrecognised code.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // StatusServicoSVRS is a different generated type from
                            // StatusServicoSVCRS, although the URL strings chosen here are the
                            // same as in the second contingency group.
                            return new StatusServicoSVRS.NfeStatusServico4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        // This is reached only after the contingency message box. url is still
                        // empty, so the element has empty text.
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = url;
                        // tipo.ToString() gives the member name, so the caller receives an element
                        // named StatusServico with no text. This sets the contingency dead end
                        // apart from a caught exception, whose element carries a message.
                        return documentElement;
                    }
                    catch (Exception ex)
                    {
                        // The text is the exception message followed by the inner exception's
                        // ToString, which is empty when there is no inner exception.
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // For example, an exception with message "x" and no inner exception gives
                        // the text "x " with a trailing space. With an inner exception, its
                        // ToString follows the space, stack trace included.
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                    // Every path in the try and the catch returns, so this break never runs.
                    break;
                // Autorizacao follows StatusServico's layout with three differences. MA and PA
                // share one ASMX branch, PR uses an ASMX client instead of WCF, and MG calls
                // NFeAutorizacao4Lote. The other clients call nfeAutorizacaoLote, MS passing an
                // nfeResultMsg wrapper and the rest passing msg.
                case servico.Autorizacao:
                    try
                    {
                        // Any TipoEmissao other than 1 counts as contingency here, including 0 or
                        // negative values. Only the value 1 reaches the UF-specific branches
                        // below.
                        if (dados.TipoEmissao != 1)
                        {
                            // The contingency groups are the same as for StatusServico.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://www.svc.fazenda.gov.br/NFeAutorizacao4/NFeAutorizacao4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://hom.svc.fazenda.gov.br/NFeAutorizacao4/NFeAutorizacao4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // AutorizacaoSVCAN is the generated client for the first
                                // contingency group in this case. The call is nfeAutorizacaoLote,
                                // and its reply is returned without change.
                                return new AutorizacaoSVCAN.NFeAutorizacao4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeAutorizacaoLote(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://nfe.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // The second group calls AutorizacaoSVCRS with the same binding
                                // settings. A failure here is caught like any other, so the caller
                                // never sees the exception object, only its text.
                                return new AutorizacaoSVCRS.NFeAutorizacao4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeAutorizacaoLote(msg);
                            }
                            else
                            {
                                // MessageBox.Show blocks until the user closes it. With an
                                // unlisted UF, the call therefore waits on the user and then
                                // returns the fixed-text element built after the if chain; nothing
                                // is sent to any service.
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            // MA and PA share this branch in Autorizacao and go to the same ASMX
                            // type and URL. The UF value plays no further part once it has
                            // matched.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx";
                            }
                            else
                            {
                                url = "\thttps://nfe-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            // NFeAutorizacao4 is the ASMX type reused by the MA/PA, PR, SP and AM
                            // branches, each giving it a different Url. nfeAutorizacaoLote returns
                            // the reply node directly.
                            return new NFeAutorizacao4.NFeAutorizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ba.gov.br/webservices/NFeAutorizacao4/NFeAutorizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.sefaz.ba.gov.br/webservices/NFeAutorizacao4/NFeAutorizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // BA's AutorizacaoBA client takes msg unchanged and returns the
                            // service's reply node as is. Unlike MG and MS, the request is not
                            // wrapped.
                            return new AutorizacaoBA.NFeAutorizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ce.gov.br/nfe4/services/NFeAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://nfeh.sefaz.ce.gov.br/nfe4/services/NFeAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // CE again uses a type name without the 4, NFeAutorizacaoSoapClient,
                            // and calls it through nfeAutorizacaoLote like the other WCF clients.
                            return new AutorizacaoCE.NFeAutorizacaoSoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // GO's NFeAutorizacao4ServiceClient receives the WSHttpBinding built
                            // above, and the reply goes straight back to the caller.
                            return new AutorizacaoGO.NFeAutorizacao4ServiceClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            // ServicePointManager.Expect100Continue is already true by default in
                            // the .NET Framework. This line changes behaviour only if other code
                            // in the process had set it to false, and it stays true afterwards.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // The MG client is built and given its certificate here but called
                            // only later. In between, the declaration is stripped from msg's
                            // document, so the caller's document changes even if the call then
                            // fails.
                            AutorizacaoMG.NFeAutorizacao4SoapClient nFeAutorizacao4SoapClient = new AutorizacaoMG.NFeAutorizacao4SoapClient(binding, remoteAddress);
                            nFeAutorizacao4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            AutorizacaoMG.nfeDadosMsg nfeDadosMsg = new AutorizacaoMG.nfeDadosMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeDadosMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeDadosMsg.Any[0] = ownerDocument;
                            // The MG reply is flattened the same way as for StatusServico: reply
                            // nodes from index 2 on are merged into an unattached "ret" element.
                            XmlNode[] resposta = (XmlNode[])nFeAutorizacao4SoapClient.NFeAutorizacao4Lote(nfeDadosMsg)[0];
                            // ret is created by the caller's document and stays detached. The
                            // caller therefore gets a node that belongs to its own document but
                            // sits in no tree, and can append it there without an import.
                            XmlNode ret = ownerDocument.CreateNode("element", "ret", "");
                            for (int i = 2; i < resposta.Length; i++)
                            {
                                // Each pass reads and reparses the whole InnerXml of ret. With n
                                // reply nodes, the text is parsed n − 2 times, and one piece that
                                // breaks well-formedness stops the loop with an XmlException.
                                if (resposta[i].InnerXml.IndexOf("</") > 0)
                                {
                                    ret.InnerXml += resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
                                }
                                else
                                {
                                    ret.InnerXml = ret.InnerXml + "<" + resposta[i].Name + ">" + resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty) + "</" + resposta[i].Name + ">";
                                }
                            }
                            // For Autorizacao, MG callers get this rebuilt ret, while every other
                            // UF returns the service's own node. Replies for MG and for other UFs
                            // can therefore differ in their root element.
                            return ret;
                        }
                        else if (dados.UF == "MS")
                        {
                            // Both process-wide settings are assigned before the URL is chosen, so
                            // they are already in force when the certificate lookup and the call
                            // run.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ms.gov.br/ws/NFeAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://hom.nfe.sefaz.ms.gov.br/ws/NFeAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // The AutorizacaoMS client is created without a certificate and gets
                            // one through ClientCertificates.Add two lines down. Url and
                            // certificate are both in place before nfeAutorizacaoLote runs.
                            AutorizacaoMS.NFeAutorizacao4 nFeAutorizacao = new AutorizacaoMS.NFeAutorizacao4();
                            nFeAutorizacao.Url = url;
                            nFeAutorizacao.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            AutorizacaoMS.nfeResultMsg nfeResultMsg = new AutorizacaoMS.nfeResultMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeResultMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeResultMsg.Any[0] = ownerDocument;
                            // nfeAutorizacaoLote here takes the nfeResultMsg wrapper and returns
                            // an object whose Any[0] is cast to XmlNode. Only that first node is
                            // returned, so any further nodes in Any are dropped.
                            return (XmlNode)nFeAutorizacao.nfeAutorizacaoLote(nfeResultMsg).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MT's AutorizacaoMT client is an "Nfe"-spelled SoapClient type. msg
                            // goes through nfeAutorizacaoLote unchanged, and the reply comes back
                            // as given.
                            return new AutorizacaoMT.NfeAutorizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // As in the other PE branches, the Soap12Client type is built from the
                            // binding and address and called with msg as is.
                            return new AutorizacaoPE.NFeAutorizacao4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            // PR authorisation uses an ASMX client, not the WCF client PR uses for
                            // the other services.
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefa.pr.gov.br/nfe/NFeAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeAutorizacao4?WSDL";
                            }
                            // On PR the certificate lookup and the Url assignment come before the
                            // trace box, the reverse of most branches. Anything BuscaNroSerie does
                            // with Trace on therefore happens before the URL box.
                            NFeAutorizacao4.NFeAutorizacao4 nFeAutorizacao = new NFeAutorizacao4.NFeAutorizacao4();
                            nFeAutorizacao.Url = url;
                            nFeAutorizacao.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            // PR's reply returns straight from the ASMX call. As in every ASMX
                            // branch, the request timeout is the client's own, not WsTimeOut.
                            return nFeAutorizacao.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefazrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // RS with TipoEmissao 1 uses AutorizacaoRS, separate from the SVRS
                            // client that the final else uses for UFs without a branch of their
                            // own.
                            return new AutorizacaoRS.NFeAutorizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.sp.gov.br/ws/nfeautorizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfeautorizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            // In this case SP's URL ends with ?WSDL, unlike SP's status URL, and
                            // is assigned as is to the shared ASMX type.
                            return new NFeAutorizacao4.NFeAutorizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "AM")
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.am.gov.br/services2/services/NfeAutorizacao4";
                            }
                            else
                            {
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/NfeAutorizacao4";
                            }
                            // AM constructs the client with only its certificate. Url is set after
                            // the trace box, just before nfeAutorizacaoLote runs.
                            NFeAutorizacao4.NFeAutorizacao4 nFeAutorizacao = new NFeAutorizacao4.NFeAutorizacao4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeAutorizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeAutorizacao.Url = url;
                            return nFeAutorizacao.nfeAutorizacaoLote(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'AutorizacaoSVRS' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // Every UF without its own branch is sent to AutorizacaoSVRS when
                            // TipoEmissao is 1, including any unknown code. There is no message
                            // box for an unrecognised UF on this path.
                            return new AutorizacaoSVRS.NFeAutorizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        // This is reached only after the contingency message box. The suffix is
                        // empty, so only the fixed text remains.
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // For example, with url still empty, the caller receives an element named
                        // Autorizacao whose text is "Problemas ao executar a operação. ", trailing
                        // space included.
                        documentElement.InnerText = "Problemas ao executar a operação. " + url;
                        return documentElement;
                    }
                    catch (Exception ex)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // The error element is the same as in StatusServico: its name comes from
                        // tipo and its text from the message and inner exception. The element's
                        // name tells the caller which case failed.
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                    break;
                // NFeRetAutorizacao keeps Autorizacao's UF groups but goes back to WCF for PR. The
                // clients call nfeRetAutorizacaoLote, MS with an nfeDadosMsg wrapper, while MG
                // calls nfeRetAutorizacao4 and goes through the flattening loop.
                case servico.NFeRetAutorizacao:
                    try
                    {
                        if (dados.TipoEmissao != 1)
                        {
                            // The contingency list is written out again in this case. Each case
                            // tests its own copy, so a code added to one case's list is not picked
                            // up by the others.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://www.svc.fazenda.gov.br/NFeRetAutorizacao4/NFeRetAutorizacao4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://hom.svc.fazenda.gov.br/NFeRetAutorizacao4/NFeRetAutorizacao4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // RetAutorizacaoSVCAN answers the first contingency group. The
                                // reply from nfeRetAutorizacaoLote goes back as the service sent
                                // it.
                                return new RetAutorizacaoSVCAN.NFeRetAutorizacao4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeRetAutorizacaoLote(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://nfe.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // RetAutorizacaoSVCRS is used for the second group. Only the
                                // client type and the URLs differ from the first group's branch.
                                return new RetAutorizacaoSVCRS.NFeRetAutorizacao4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeRetAutorizacaoLote(msg);
                            }
                            else
                            {
                                // The message box title here is RetAutorizacao. After the box
                                // closes, control leaves the if chain and builds the fixed-text
                                // element.
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx";
                            }
                            else
                            {
                                url = "\thttps://nfe-homologacao.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            // MA and PA share the ASMX NFeRetAutorizacao4 type here. Its Url is
                            // the plain service path without a query string, and the same type
                            // also serves SP and AM.
                            return new NFeRetAutorizacao4.NFeRetAutorizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ba.gov.br/webservices/NFeRetAutorizacao4/NFeRetAutorizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.sefaz.ba.gov.br/webservices/NFeRetAutorizacao4/NFeRetAutorizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // BA's RetAutorizacaoBA client sends msg unchanged, and the result of
                            // nfeRetAutorizacaoLote is returned directly.
                            return new RetAutorizacaoBA.NFeRetAutorizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ce.gov.br/nfe4/services/NFeRetAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://nfeh.sefaz.ce.gov.br/nfe4/services/NFeRetAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // CE uses NFeRetAutorizacaoSoapClient, again without the 4 in the type
                            // name, with the usual BasicHttpBinding.
                            return new RetAutorizacaoCE.NFeRetAutorizacaoSoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeRetAutorizacao4?wsdl";
                            }
                            else
                            {
                                url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeRetAutorizacao4?wsdl";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // GO's NFeRetAutorizacao4ServiceClient takes the WSHttpBinding, and
                            // its reply is returned unchanged.
                            return new RetAutorizacaoGO.NFeRetAutorizacao4ServiceClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            // MG again enables Expect100Continue before the TLS setting. Both stay
                            // in force for every later request in the process, whatever service or
                            // UF it targets.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeRetAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeRetAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // The RetAutorizacaoMG client receives its certificate in the
                            // statement right after construction. It is not called until the
                            // request wrapper is ready.
                            RetAutorizacaoMG.NFeRetAutorizacao4SoapClient nFeRetAutorizacao4SoapClient = new RetAutorizacaoMG.NFeRetAutorizacao4SoapClient(binding, remoteAddress);
                            nFeRetAutorizacao4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            RetAutorizacaoMG.nfeDadosMsg nfeDadosMsg = new RetAutorizacaoMG.nfeDadosMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeDadosMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeDadosMsg.Any[0] = ownerDocument;
                            // nfeRetAutorizacao4 returns an object array, and element 0 is cast to
                            // XmlNode[]. If the service puts another type there, the cast throws
                            // InvalidCastException and the catch reports it.
                            XmlNode[] resposta = (XmlNode[])nFeRetAutorizacao4SoapClient.nfeRetAutorizacao4(nfeDadosMsg)[0];
                            XmlNode ret = ownerDocument.CreateNode("element", "ret", "");
                            for (int i = 2; i < resposta.Length; i++)
                            {
                                if (resposta[i].InnerXml.IndexOf("</") > 0)
                                {
                                    ret.InnerXml += resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
                                }
                                else
                                {
                                    ret.InnerXml = ret.InnerXml + "<" + resposta[i].Name + ">" + resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty) + "</" + resposta[i].Name + ">";
                                }
                            }
                            // The flattened ret holds the reply nodes from index 2 on. For
                            // example, five reply nodes yield the content of nodes 2, 3 and 4
                            // inside <ret>.
                            return ret;
                        }
                        else if (dados.UF == "MS")
                        {
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ms.gov.br/ws/NFeRetAutorizacao4";
                            }
                            else
                            {
                                url = "https://hom.nfe.sefaz.ms.gov.br/ws/NFeRetAutorizacao4";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // This case wraps the document in nfeDadosMsg instead of nfeResultMsg.
                            RetAutorizacaoMS.NFeRetAutorizacao4 nFeRetAutorizacao = new RetAutorizacaoMS.NFeRetAutorizacao4();
                            // Url goes on the client first and the certificate second. Neither
                            // depends on the other, and both are set before nfeRetAutorizacaoLote
                            // runs.
                            nFeRetAutorizacao.Url = url;
                            nFeRetAutorizacao.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            // The request wrapper type is nfeDadosMsg, and, as in the other MS
                            // branches, it receives the whole owner document, not msg.
                            RetAutorizacaoMS.nfeDadosMsg nfeDadosMsg = new RetAutorizacaoMS.nfeDadosMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeDadosMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeDadosMsg.Any[0] = ownerDocument;
                            // The Any[0] of the returned object is what the caller receives;
                            // further elements of Any are never looked at.
                            return (XmlNode)nFeRetAutorizacao.nfeRetAutorizacaoLote(nfeDadosMsg).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeRetAutorizacao4?wsdl";
                            }
                            else
                            {
                                url = "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeRetAutorizacao4?wsdl";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MT's NfeRetAutorizacao4SoapClient receives msg as is, and its reply
                            // goes back unchanged.
                            return new RetAutorizacaoMT.NfeRetAutorizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeRetAutorizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeRetAutorizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoPE.NFeRetAutorizacao4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            // PR switches back to WSHttpBinding for this case, after an ASMX
                            // client in Autorizacao. The binding carries the same transport and
                            // certificate settings as GO's.
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefa.pr.gov.br/nfe/NFeRetAutorizacao4?wsdl";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeRetAutorizacao4?wsdl";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // The PR Soap12Client receives the WSHttpBinding and sends msg through
                            // nfeRetAutorizacaoLote.
                            return new RetAutorizacaoPR.NFeRetAutorizacao4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefazrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // RS's own RetAutorizacaoRS client is used when TipoEmissao is 1, and
                            // its reply is returned unchanged.
                            return new RetAutorizacaoRS.NFeRetAutorizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.sp.gov.br/ws/nferetautorizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.fazenda.sp.gov.br/ws/nferetautorizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            // SP shares the ASMX NFeRetAutorizacao4 type with the MA/PA and AM
                            // branches, each giving it a different Url.
                            return new NFeRetAutorizacao4.NFeRetAutorizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "AM")
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.am.gov.br/services2/services/NfeRetAutorizacao4";
                            }
                            else
                            {
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/NfeRetAutorizacao4";
                            }
                            // The AM client is created with only the certificate. Url is assigned
                            // after the trace box and just before the call.
                            NFeRetAutorizacao4.NFeRetAutorizacao4 nFeRetAutorizacao = new NFeRetAutorizacao4.NFeRetAutorizacao4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeRetAutorizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeRetAutorizacao.Url = url;
                            return nFeRetAutorizacao.nfeRetAutorizacaoLote(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // UFs not listed above reach RetAutorizacaoSVRS when TipoEmissao is 1.
                            // No check rejects an empty or unknown UF on this path.
                            return new RetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // This is reached only after the contingency message box. With url empty,
                        // the caller gets an element named NFeRetAutorizacao holding just the
                        // fixed text.
                        documentElement.InnerText = "Problemas ao executar a operação. " + url;
                        return documentElement;
                    }
                    catch (Exception ex)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                    break;
                // RecepcaoEvento uses the same UF layout as the earlier cases, but the call name
                // depends on the client. SVCAN, SVCRS, GO, MG, MS, MT, PE, RS and SVRS call
                // nfeRecepcaoEvento. The MA/PA, BA, CE, PR, SP and AM clients call
                // nfeRecepcaoEventoNF. Replacing a client type therefore also means matching its
                // call name.
                case servico.RecepcaoEvento:
                    try
                    {
                        if (dados.TipoEmissao != 1)
                        {
                            // The contingency list here has the same sixteen codes as in the
                            // earlier cases. ES, AP and SE come at its end but are tested like the
                            // rest.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://www.svc.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://hom.svc.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // RecepcaoEventoSVCAN is called through nfeRecepcaoEvento, without
                                // the NF suffix that several per-UF clients use in this case.
                                return new RecepcaoEventoSVCAN.NFeRecepcaoEvento4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeRecepcaoEvento(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://nfe.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://nfe-homologacao.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // The second contingency group's RecepcaoEventoSVCRS client also
                                // uses nfeRecepcaoEvento, with the same binding as the first
                                // group.
                                return new RecepcaoEventoSVCRS.NFeRecepcaoEvento4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeRecepcaoEvento(msg);
                            }
                            else
                            {
                                // After this box closes, the method returns the fixed-text element
                                // named RecepcaoEvento, and nothing is sent.
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetRecepcaoEvento - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "\thttps://nfe.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            // MA and PA share NFeRecepcaoEvento4, the ASMX type that SP and AM
                            // also use in this case, and call it through nfeRecepcaoEventoNF.
                            return new NFeRecepcaoEvento4.NFeRecepcaoEvento4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ba.gov.br/webservices/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.sefaz.ba.gov.br/webservices/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // BA's RecepcaoEventoBA client uses nfeRecepcaoEventoNF and passes msg
                            // as given.
                            return new RecepcaoEventoBA.NFeRecepcaoEvento4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ce.gov.br/nfe4/services/NFeRecepcaoEvento4?wsdl";
                            }
                            else
                            {
                                url = "https://nfeh.sefaz.ce.gov.br/nfe4/services/NFeRecepcaoEvento4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // CE's client type drops the 4 again, NFeRecepcaoEventoSoapClient, and
                            // is called through nfeRecepcaoEventoNF.
                            return new RecepcaoEventoCE.NFeRecepcaoEventoSoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeRecepcaoEvento4?WSDL";
                            }
                            else
                            {
                                url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeRecepcaoEvento4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // GO's event client is a ServiceClient over WSHttpBinding, called
                            // through nfeRecepcaoEvento rather than the NF name.
                            return new RecepcaoEventoGO.NFeRecepcaoEvento4ServiceClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            // MG sets Expect100Continue again. Once any MG, MS or
                            // ManifestacaoDestinatario path has run, it stays true for the rest of
                            // the process.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeRecepcaoEvento4?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeRecepcaoEvento4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // The MG event client goes through the same three steps as the other
                            // MG branches: construct it, set the certificate, and call it later
                            // with the wrapped document.
                            RecepcaoEventoMG.NFeRecepcaoEvento4SoapClient nFeRecepcaoEvento4SoapClient = new RecepcaoEventoMG.NFeRecepcaoEvento4SoapClient(binding, remoteAddress);
                            nFeRecepcaoEvento4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            RecepcaoEventoMG.nfeDadosMsg nfeDadosMsg = new RecepcaoEventoMG.nfeDadosMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeDadosMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeDadosMsg.Any[0] = ownerDocument;
                            // The event call returns an object array. Its element 0 is cast to
                            // XmlNode[] and then flattened from index 2 on, as in the other MG
                            // branches except Inutilizacao and ConsultaProtocolo.
                            XmlNode[] resposta = (XmlNode[])nFeRecepcaoEvento4SoapClient.nfeRecepcaoEvento(nfeDadosMsg)[0];
                            XmlNode ret = ownerDocument.CreateNode("element", "ret", "");
                            for (int i = 2; i < resposta.Length; i++)
                            {
                                if (resposta[i].InnerXml.IndexOf("</") > 0)
                                {
                                    ret.InnerXml += resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
                                }
                                else
                                {
                                    ret.InnerXml = ret.InnerXml + "<" + resposta[i].Name + ">" + resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty) + "</" + resposta[i].Name + ">";
                                }
                            }
                            // The detached ret built in msg's document is returned. By now the
                            // caller's document has lost its XML declaration, which was removed
                            // before the call.
                            return ret;
                        }
                        else if (dados.UF == "MS")
                        {
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ms.gov.br/ws/NFeRecepcaoEvento4?WSDL";
                            }
                            else
                            {
                                url = "https://hom.nfe.sefaz.ms.gov.br/ws/NFeRecepcaoEvento4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // RecepcaoEventoMS is the MS ASMX type for this case. Certificate and
                            // Url are set on it before the wrapped document is sent.
                            RecepcaoEventoMS.NFeRecepcaoEvento4 nFeRecepcaoEvento = new RecepcaoEventoMS.NFeRecepcaoEvento4();
                            nFeRecepcaoEvento.Url = url;
                            nFeRecepcaoEvento.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            RecepcaoEventoMS.nfeResultMsg nfeResultMsg = new RecepcaoEventoMS.nfeResultMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeResultMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeResultMsg.Any[0] = ownerDocument;
                            // Only Any[0] of the reply is returned. The call name here is
                            // nfeRecepcaoEvento, not the NF name.
                            return (XmlNode)nFeRecepcaoEvento.nfeRecepcaoEvento(nfeResultMsg).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.mt.gov.br/nfews/v2/services/RecepcaoEvento4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/RecepcaoEvento4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MT's type name is RecepcaoEvento4SoapClient, without the NFe prefix
                            // the other clients carry. It is called through nfeRecepcaoEvento.
                            return new RecepcaoEventoMT.RecepcaoEvento4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeRecepcaoEvento4?WSDL";
                            }
                            else
                            {
                                url = "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeRecepcaoEvento4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // PE's Soap12Client in this case calls nfeRecepcaoEvento, while PR's
                            // client below calls nfeRecepcaoEventoNF.
                            return new RecepcaoEventoPE.NFeRecepcaoEvento4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefa.pr.gov.br/nfe/NFeRecepcaoEvento4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeRecepcaoEvento4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // PR's event client calls nfeRecepcaoEventoNF over WSHttpBinding, and
                            // the reply is returned unchanged.
                            return new RecepcaoEventoPR.NFeRecepcaoEvento4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefazrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.sefazrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // RS's own event client is used when TipoEmissao is 1 and is called
                            // through nfeRecepcaoEvento.
                            return new RecepcaoEventoRS.NFeRecepcaoEvento4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.sp.gov.br/ws/nferecepcaoevento4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.fazenda.sp.gov.br/ws/nferecepcaoevento4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            // SP uses the shared ASMX NFeRecepcaoEvento4 type with ?WSDL URLs and
                            // calls nfeRecepcaoEventoNF.
                            return new NFeRecepcaoEvento4.NFeRecepcaoEvento4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "AM")
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.am.gov.br/services2/services/RecepcaoEvento4";
                            }
                            else
                            {
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/RecepcaoEvento4";
                            }
                            // AM builds the ASMX client with its certificate first and gives it
                            // the Url after the trace box.
                            NFeRecepcaoEvento4.NFeRecepcaoEvento4 nFeRecepcaoEvento = new NFeRecepcaoEvento4.NFeRecepcaoEvento4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeRecepcaoEvento4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeRecepcaoEvento.Url = url;
                            return nFeRecepcaoEvento.nfeRecepcaoEventoNF(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // UFs without a branch of their own go to RecepcaoEventoSVRS when
                            // TipoEmissao is 1, called through nfeRecepcaoEvento.
                            return new RecepcaoEventoSVRS.NFeRecepcaoEvento4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // This is reached only after the contingency box. The element is named
                        // RecepcaoEvento and holds the fixed text with an empty suffix.
                        documentElement.InnerText = "Problemas ao executar a operação. " + url;
                        return documentElement;
                    }
                    catch (Exception ex)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // Errors are reported as in every other case: an element named after tipo,
                        // with text built from Message and InnerException.
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                    break;
                // ConsultaProtocolo calls nfeConsultaNF on every client. That includes MG, whose
                // wrapped call rebuilds the reply with an extra protNFe wrapper, and MS, which
                // wraps the request in nfeResultMsg.
                case servico.ConsultaProtocolo:
                    try
                    {
                        if (dados.TipoEmissao != 1)
                        {
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://www.svc.fazenda.gov.br/NFeConsultaProtocolo4/NFeConsultaProtocolo4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://hom.svc.fazenda.gov.br/NFeConsultaProtocolo4/NFeConsultaProtocolo4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // ConsultaSVCAN handles the first contingency group, and msg goes
                                // through nfeConsultaNF unchanged.
                                return new ConsultaSVCAN.NFeConsultaProtocolo4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeConsultaNF(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                                {
                                    Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                    ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                    MaxReceivedMessageSize = int.MaxValue
                                };
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                {
                                    url = "https://nfe.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                                }
                                else
                                {
                                    url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                                }
                                if (dados.Trace)
                                    System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                                // ConsultaSVCRS handles the second group, with the same binding
                                // settings and call name.
                                return new ConsultaSVCRS.NFeConsultaProtocolo4SoapClient(binding, remoteAddress)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeConsultaNF(msg);
                            }
                            else
                            {
                                // After the box closes, the element named ConsultaProtocolo with
                                // the fixed text is returned, and no request is sent.
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetConsulta - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            // MA and PA share the ASMX NFeConsultaProtocolo4 type in this case;
                            // the same type serves SP and AM with other URLs.
                            return new NFeConsultaProtocolo4.NFeConsultaProtocolo4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ba.gov.br/webservices/NFeConsultaProtocolo4/NFeConsultaProtocolo4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.sefaz.ba.gov.br/webservices/NFeConsultaProtocolo4/NFeConsultaProtocolo4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // BA's ConsultaBA client sends msg unchanged through nfeConsultaNF and
                            // returns the reply as given.
                            return new ConsultaBA.NFeConsultaProtocolo4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ce.gov.br/nfe4/services/NFeConsultaProtocolo4?WSDL";
                            }
                            else
                            {
                                url = "https://nfeh.sefaz.ce.gov.br/nfe4/services/NFeConsultaProtocolo4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // CE's NFeConsultaProtocoloSoapClient again has no 4 in its type name.
                            // The call name is nfeConsultaNF, as elsewhere in this case.
                            return new ConsultaCE.NFeConsultaProtocoloSoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeConsultaProtocolo4?WSDL";
                            }
                            else
                            {
                                url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeConsultaProtocolo4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // GO's ConsultaGO ServiceClient takes the WSHttpBinding built above.
                            return new ConsultaGO.NFeConsultaProtocolo4ServiceClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            // Expect100Continue is turned on again for MG, before the TLS protocol
                            // is set.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeConsultaProtocolo4?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeConsultaProtocolo4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MG's client gets its certificate right after construction. It is
                            // called only after the declaration has been removed and the wrapper
                            // filled.
                            ConsultaMG.NFeConsultaProtocolo4SoapClient nFeConsultaProtocolo4SoapClient = new ConsultaMG.NFeConsultaProtocolo4SoapClient(binding, remoteAddress);
                            nFeConsultaProtocolo4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            ConsultaMG.nfeDadosMsg nfeDadosMsg = new ConsultaMG.nfeDadosMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeDadosMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeDadosMsg.Any[0] = ownerDocument;
                            // MG protocol lookup reply, flattened below with an extra wrapper.
                            XmlNode[] resposta = (XmlNode[])nFeConsultaProtocolo4SoapClient.nfeConsultaNF(nfeDadosMsg)[0];
                            XmlNode ret = ownerDocument.CreateNode("element", "ret", "");
                            // conteudo collects the rebuilt text outside ret. This lets the
                            // protNFe tags be added as plain strings around node 9 before anything
                            // is parsed.
                            string conteudo = string.Empty;
                            // The nodes from index 2 on are joined as text. The node at index 9 is
                            // wrapped in <protNFe>...</protNFe>, so the result depends on the
                            // position of each node in the reply. InnerXml is reassigned on every
                            // pass, so the text must parse after each step.
                            for (int i = 2; i < resposta.Length; i++)
                            {
                                // For example, a reply of 11 nodes runs i from 2 to 10, puts node
                                // 9 inside <protNFe>…</protNFe> and adds node 10 after it. A reply
                                // of 9 nodes stops at i = 8 and has no protNFe element at all.
                                if (i == 9)
                                {
                                    // The opening tag alone is not well-formed. conteudo is parsed
                                    // only at the end of the pass, after the closing tag for i = 9
                                    // has been added, so the unbalanced text never reaches the
                                    // parser.
                                    conteudo += "<protNFe>";
                                }
                                if (resposta[i].InnerXml.IndexOf("</") > 0)
                                {
                                    conteudo += resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
                                }
                                else
                                {
                                    conteudo = conteudo + "<" + resposta[i].Name + ">" + resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty) + "</" + resposta[i].Name + ">";
                                }
                                if (i == 9)
                                {
                                    conteudo += "</protNFe>";
                                }
                                // This assignment reparses the whole of conteudo on every pass, so
                                // a reply of n nodes is parsed n − 2 times.
                                ret.InnerXml = conteudo;
                            }
                            // With two or fewer reply nodes, the loop never runs and ret is
                            // returned empty, with no protNFe inside.
                            return ret;
                        }
                        else if (dados.UF == "MS")
                        {
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ms.gov.br/ws/NFeConsultaProtocolo4?WSDL";
                            }
                            else
                            {
                                url = "https://hom.nfe.sefaz.ms.gov.br/ws/NFeConsultaProtocolo4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // ConsultaMS is the ASMX type for this case. Url and certificate are
                            // set before the request wrapper is built.
                            ConsultaMS.NFeConsultaProtocolo4 nFeConsultaProtocolo = new ConsultaMS.NFeConsultaProtocolo4();
                            nFeConsultaProtocolo.Url = url;
                            nFeConsultaProtocolo.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            ConsultaMS.nfeResultMsg nfeResultMsg = new ConsultaMS.nfeResultMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeResultMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeResultMsg.Any[0] = ownerDocument;
                            // Only the first node in the reply's Any array is returned. An empty
                            // array throws, and the catch turns that into an error element.
                            return (XmlNode)nFeConsultaProtocolo.nfeConsultaNF(nfeResultMsg).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeConsulta4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeConsulta4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MT's NfeConsulta4SoapClient has a different name from the
                            // NFeConsultaProtocolo types in other branches but is called the same
                            // way, with msg unchanged.
                            return new ConsultaMT.NfeConsulta4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeConsultaProtocolo4?WSDL";
                            }
                            else
                            {
                                url = "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeConsultaProtocolo4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // PE's NFeConsultaProtocolo4Soap12Client sends msg as is through
                            // nfeConsultaNF.
                            return new ConsultaPE.NFeConsultaProtocolo4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefa.pr.gov.br/nfe/NFeConsultaProtocolo4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeConsultaProtocolo4?wsdl";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // PR's consultation client is a Soap12Client given the WSHttpBinding
                            // above.
                            return new ConsultaPR.NFeConsultaProtocolo4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefazrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // RS's own ConsultaRS client is used when TipoEmissao is 1, and its
                            // reply is returned unchanged.
                            return new ConsultaRS.NFeConsultaProtocolo4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.sp.gov.br/ws/nfeconsultaprotocolo4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfeconsultaprotocolo4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            // SP uses the shared NFeConsultaProtocolo4 ASMX type, the same as the
                            // MA/PA and AM branches.
                            return new NFeConsultaProtocolo4.NFeConsultaProtocolo4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "AM")
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.am.gov.br/services2/services/NfeConsulta4";
                            }
                            else
                            {
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/NfeConsulta4";
                            }
                            // AM gets the certificate on construction and the Url after the trace
                            // box.
                            NFeConsultaProtocolo4.NFeConsultaProtocolo4 nFeConsultaProtocolo = new NFeConsultaProtocolo4.NFeConsultaProtocolo4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeConsultaProtocolo4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeConsultaProtocolo.Url = url;
                            return nFeConsultaProtocolo.nfeConsultaNF(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // Every UF without a branch of its own reaches ConsultaSVRS here, and
                            // an unknown code is sent like any listed one.
                            return new ConsultaSVRS.NFeConsultaProtocolo4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // This is the contingency fallback for this case: an element named
                        // ConsultaProtocolo with the fixed text and an empty suffix.
                        documentElement.InnerText = "Problemas ao executar a operação. " + url;
                        return documentElement;
                    }
                    catch (Exception ex)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                    break;
                // ConsultaCadastro uses a version 2 service with a SOAP header for RS, MG and AM.
                // CE, RS, MG and the final else use fixed URLs, while the other branches pick
                // their URL from TipoAmbiente.
                case servico.ConsultaCadastro:
                    // Every branch of this try returns, so no fallback element follows the if
                    // chain. A failure reaches the caller only through the catch.
                    try
                    {
                        // The registry lookup has no contingency branch; TipoEmission is not
                        // checked here.
                        if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ba.gov.br/webservices/CadConsultaCadastro4/CadConsultaCadastro4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.sefaz.ba.gov.br/webservices/CadConsultaCadastro4/CadConsultaCadastro4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // BA calls consultaCadastro on its CadConsultaCadastro4SoapClient with
                            // msg unchanged.
                            return new ConsultaCadastroBA.CadConsultaCadastro4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            // CE builds the usual BasicHttpBinding. The URL below is fixed, so
                            // TipoAmbiente appears only in the trace box title.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            // CE always uses the production URL, whatever TipoAmbiente says. The
                            // trace box for CE shows only the URL.
                            url = "https://nfe.sefaz.ce.gov.br/nfe4/services/CadConsultaCadastro4?WSDL";
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // CE's CadConsultaCadastroSoap12Client is called through
                            // consultaCadastro with msg as given.
                            return new ConsultaCadastroCE.CadConsultaCadastroSoap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.go.gov.br/nfe/services/CadConsultaCadastro4?WSDL";
                            }
                            else
                            {
                                url = "https://homolog.sefaz.go.gov.br/nfe/services/CadConsultaCadastro4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // GO's CadConsultaCadastro4ServiceClient takes the WSHttpBinding built
                            // above.
                            return new ConsultaCadastroGO.CadConsultaCadastro4ServiceClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "MS")
                        {
                            // MS sets both process-wide settings before picking the URL. No
                            // binding is built for its ASMX client.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ms.gov.br/ws/CadConsultaCadastro4?WSDL";
                            }
                            else
                            {
                                url = "https://hom.nfe.sefaz.ms.gov.br/ws/CadConsultaCadastro4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // Url and certificate go on the MS client before the document is
                            // cleaned and sent.
                            ConsultaCadastroMS.CadConsultaCadastro4 cadConsultaCadastro = new ConsultaCadastroMS.CadConsultaCadastro4();
                            cadConsultaCadastro.Url = url;
                            cadConsultaCadastro.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            // The declaration is removed from the caller's document, and the
                            // document itself is passed as the request.
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            // Here the document itself is the argument, with no nfeResultMsg
                            // wrapper as in the other MS cases. The call's result is returned
                            // unchanged.
                            return cadConsultaCadastro.consultaCadastro(ownerDocument);
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.mt.gov.br/nfews/v2/services/CadConsultaCadastro4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/CadConsultaCadastro4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MT's CadConsultaCadastroSoapClient has no 4 in its name, and msg is
                            // passed as is.
                            return new ConsultaCadastroMT.CadConsultaCadastroSoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefa.pr.gov.br/nfe/CadConsultaCadastro4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.sefa.pr.gov.br/nfe/CadConsultaCadastro4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // PR's CadConsultaCadastro4Soap12Client runs over WSHttpBinding, and
                            // the reply is returned unchanged.
                            return new ConsultaCadastroPR.CadConsultaCadastro4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            // RS uses the version 2 service with a SOAP header. cUF comes from
                            // util.CodUFIBGE and versaoDados is fixed at "2.00". The URL is always
                            // production.
                            url = "https://sef.sefaz.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro2.asmx";
                            // The client is new on each call, so the header attached below applies
                            // to this request only and is not carried into other calls.
                            NFeCadastro2.CadConsultaCadastro2 cadConsultaCadastro = new NFeCadastro2.CadConsultaCadastro2();
                            NFeCadastro2.nfeCabecMsg nfeCabecMsg = new NFeCadastro2.nfeCabecMsg();
                            // util.CodUFIBGE receives the UF text, which is always "RS" on this
                            // branch. Its int result is written into cUF as plain decimal text.
                            int cUF = util.CodUFIBGE(dados.UF);
                            nfeCabecMsg.cUF = cUF.ToString();
                            nfeCabecMsg.versaoDados = "2.00";
                            // Assigning nfeCabecMsgValue before the call is what attaches the
                            // nfeCabecMsg header to the request that consultaCadastro2 sends.
                            cadConsultaCadastro.nfeCabecMsgValue = nfeCabecMsg;
                            cadConsultaCadastro.Url = url;
                            cadConsultaCadastro.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            // consultaCadastro2 sends msg with the header and returns its reply
                            // directly. The trace box, if shown, has already closed by this point.
                            return cadConsultaCadastro.consultaCadastro2(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.sp.gov.br/ws/cadconsultacadastro4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.fazenda.sp.gov.br/ws/cadconsultacadastro4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            // SP uses the version 4 ASMX type, with TipoAmbiente choosing the URL,
                            // unlike RS and MG, which use the version 2 type.
                            return new CadConsultaCadastro4.CadConsultaCadastro4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            // MG uses the same version 2 header setup as RS, also with a fixed
                            // production URL.
                            url = "https://nfe.fazenda.mg.gov.br/nfe2/services/cadconsultacadastro2?WSDL";
                            // MG reuses NFeCadastro2, the same generated type as RS and AM, so the
                            // header fields and the call name consultaCadastro2 are shared;
                            // CodUFIBGE receives "MG" here.
                            NFeCadastro2.CadConsultaCadastro2 cadConsultaCadastro = new NFeCadastro2.CadConsultaCadastro2();
                            NFeCadastro2.nfeCabecMsg nfeCabecMsg = new NFeCadastro2.nfeCabecMsg();
                            int cUF = util.CodUFIBGE(dados.UF);
                            nfeCabecMsg.cUF = cUF.ToString();
                            nfeCabecMsg.versaoDados = "2.00";
                            cadConsultaCadastro.nfeCabecMsgValue = nfeCabecMsg;
                            cadConsultaCadastro.Url = url;
                            cadConsultaCadastro.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            return cadConsultaCadastro.consultaCadastro2(msg);
                        }
                        else if (dados.UF == "AM")
                        {
                            // No SecurityProtocol is set on this path, so whatever protocol was
                            // set last in the process is used.
                            if (dados.TipoAmbiente == "1")
                            {
                                // AM chooses between two version 2 URLs by TipoAmbiente, unlike RS
                                // and MG, whose version 2 URL is fixed.
                                url = "https://nfe.sefaz.am.gov.br/services2/services/cadconsultacadastro2";
                            }
                            else
                            {
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/cadconsultacadastro2";
                            }
                            // The header steps match RS and MG: cUF from CodUFIBGE on "AM",
                            // versaoDados "2.00", then Url and certificate.
                            NFeCadastro2.CadConsultaCadastro2 cadConsultaCadastro = new NFeCadastro2.CadConsultaCadastro2();
                            NFeCadastro2.nfeCabecMsg nfeCabecMsg = new NFeCadastro2.nfeCabecMsg();
                            int cUF = util.CodUFIBGE(dados.UF);
                            nfeCabecMsg.cUF = cUF.ToString();
                            nfeCabecMsg.versaoDados = "2.00";
                            cadConsultaCadastro.nfeCabecMsgValue = nfeCabecMsg;
                            cadConsultaCadastro.Url = url;
                            cadConsultaCadastro.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            // The AM reply of consultaCadastro2 is returned unchanged.
                            return cadConsultaCadastro.consultaCadastro2(msg);
                        }
                        else
                        {
                            // This else covers every UF not tested above, including an empty or
                            // unknown code, because ConsultaCadastro has no message-box path.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            // Every other UF uses the svrs registry service, always at its
                            // production URL.
                            url = "https://cad.svrs.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro4.asmx?WSDL";
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // ConsultaCadastroSVRS's consultaCadastro returns the reply node
                            // directly.
                            return new ConsultaCadastroSVRS.CadConsultaCadastro4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // An exception anywhere in this case, including one raised in
                        // util.CodUFIBGE, is reported as an element named ConsultaCadastro.
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                    break;
                // This case ignores UF and TipoEmissao and always uses the national event
                // endpoint. Only TipoAmbiente chooses production or homologation.
                case servico.ManifestacaoDestinatario:
                    // The case has a single path: build the binding, set the process-wide
                    // settings, pick the URL and call. UF plays no part at any step.
                    try
                    {
                        BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                        {
                            Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                            ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                            MaxReceivedMessageSize = int.MaxValue
                        };
                        // Like the MG and MS paths, this leaves Expect100Continue on for the whole
                        // process.
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        if (dados.TipoAmbiente == "1")
                        {
                            url = "https://www.nfe.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                        }
                        else
                        {
                            url = "https://hom.nfe.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                        }
                        if (dados.Trace)
                            System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ManifestacaoDestinatario' - Ambiente (" + dados.TipoAmbiente + ")");
                        EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                        // The reply of the RecepcaoEventoAN client's nfeRecepcaoEventoNF is
                        // returned unchanged. The certificate comes from the same BuscaNroSerie
                        // call with the same arguments as in the other cases.
                        return new RecepcaoEventoAN.NFeRecepcaoEvento4SoapClient(binding, remoteAddress)
                        {
                            ClientCredentials =
                            {
                                ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }
                        }.nfeRecepcaoEventoNF(msg);
                    }
                    catch (Exception ex)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                    break;
                // Inutilizacao calls nfeInutilizacaoNF on every client except MG, which wraps the
                // document, calls nfeInutilizacao4 and flattens the reply from index 4. MS passes
                // an nfeResultMsg wrapper to nfeInutilizacaoNF.
                case servico.Inutilizacao:
                    try
                    {
                        // Number voiding is not offered in contingency. The user sees a box, then
                        // the break leads to an element with empty text.
                        if (dados.TipoEmissao != 1)
                        {
                            // Unlike the other message boxes, this one includes the header XML in
                            // its text, so the UF, TipoAmbiente, TipoEmissao and certificate
                            // serial are shown to the user.
                            System.Windows.Forms.MessageBox.Show("Serviço de inutilização indisponível para esse modo de emissão.\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            // With TipoEmissao 1, MA and PA share an ASMX branch here, as in the
                            // other cases after StatusServico.
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            // NFeInutilizacao4 is the ASMX type shared with SP and AM, and Url is
                            // taken as given.
                            return new NFeInutilizacao4.NFeInutilizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ba.gov.br/webservices/NFeInutilizacao4/NFeInutilizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.sefaz.ba.gov.br/webservices/NFeInutilizacao4/NFeInutilizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // BA's InutilizacaoBA client sends msg as given through
                            // nfeInutilizacaoNF.
                            return new InutilizacaoBA.NFeInutilizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ce.gov.br/nfe4/services/NFeInutilizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://nfeh.sefaz.ce.gov.br/nfe4/services/NFeInutilizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // CE's NFeInutilizacaoSoapClient again lacks the 4 and uses the usual
                            // binding.
                            return new InutilizacaoCE.NFeInutilizacaoSoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeInutilizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeInutilizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // GO's InutilizacaoGO ServiceClient uses the WSHttpBinding built
                            // above.
                            return new InutilizacaoGO.NFeInutilizacao4ServiceClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            // Expect100Continue is set to true again before the TLS change, as in
                            // every MG branch.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeInutilizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeInutilizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // The MG client gets its certificate at once, then waits for the
                            // cleaned document in the wrapper.
                            InutilizacaoMG.NFeInutilizacao4SoapClient nFeInutilizacao4SoapClient = new InutilizacaoMG.NFeInutilizacao4SoapClient(binding, remoteAddress);
                            nFeInutilizacao4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            InutilizacaoMG.nfeDadosMsg nfeDadosMsg = new InutilizacaoMG.nfeDadosMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeDadosMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeDadosMsg.Any[0] = ownerDocument;
                            // Element 0 of the returned object array must be an XmlNode[]. Any
                            // other type throws in the cast and ends in the catch.
                            XmlNode[] resposta = (XmlNode[])nFeInutilizacao4SoapClient.nfeInutilizacao4(nfeDadosMsg)[0];
                            XmlNode ret = ownerDocument.CreateNode("element", "ret", "");
                            // Here the first four reply nodes are skipped, not two as in the other
                            // MG cases.
                            for (int i = 4; i < resposta.Length; i++)
                            {
                                if (resposta[i].InnerXml.IndexOf("</") > 0)
                                {
                                    ret.InnerXml += resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
                                }
                                else
                                {
                                    ret.InnerXml = ret.InnerXml + "<" + resposta[i].Name + ">" + resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty) + "</" + resposta[i].Name + ">";
                                }
                            }
                            // For example, a reply of 6 nodes yields the content of nodes 4 and 5
                            // inside ret. With 4 or fewer nodes, ret is empty.
                            return ret;
                        }
                        else if (dados.UF == "MS")
                        {
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.ms.gov.br/ws/NFeInutilizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://hom.nfe.sefaz.ms.gov.br/ws/NFeInutilizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            // The MS ASMX client for this case gets its Url and certificate before
                            // the wrapper is built.
                            InutilizacaoMS.NFeInutilizacao4 nFeInutilizacao = new InutilizacaoMS.NFeInutilizacao4();
                            nFeInutilizacao.Url = url;
                            nFeInutilizacao.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            InutilizacaoMS.nfeResultMsg nfeResultMsg = new InutilizacaoMS.nfeResultMsg();
                            XmlDocument ownerDocument = msg.OwnerDocument;
                            foreach (XmlNode node in ownerDocument)
                            {
                                if (node.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument.RemoveChild(node);
                                }
                            }
                            nfeResultMsg.Any = new XmlNode[]
                            {
                                ownerDocument
                            };
                            nfeResultMsg.Any[0] = ownerDocument;
                            // Only Any[0] of the result is returned to the caller.
                            return (XmlNode)nFeInutilizacao.nfeInutilizacaoNF(nfeResultMsg).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "\thttps://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeInutilizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeInutilizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // MT's NfeInutilizacao4SoapClient is called with msg unchanged, and
                            // its address passes through Trim first.
                            return new InutilizacaoMT.NfeInutilizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeInutilizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeInutilizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // PE's Soap12Client for this case is given the BasicHttpBinding built
                            // above.
                            return new InutilizacaoPE.NFeInutilizacao4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefa.pr.gov.br/nfe/NFeInutilizacao4?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeInutilizacao4?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // PR's Soap12Client for this case runs over WSHttpBinding.
                            return new InutilizacaoPR.NFeInutilizacao4Soap12Client(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefazrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.sefazrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // RS's InutilizacaoRS client is used when TipoEmissao is 1.
                            return new InutilizacaoRS.NFeInutilizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.fazenda.sp.gov.br/ws/nfeinutilizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfeinutilizacao4.asmx?WSDL";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            // SP uses the shared ASMX NFeInutilizacao4 type with ?WSDL URLs.
                            return new NFeInutilizacao4.NFeInutilizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "AM")
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.am.gov.br/services2/services/NfeInutilizacao4";
                            }
                            else
                            {
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/NfeInutilizacao4";
                            }
                            // AM gets its certificate on construction and its Url after the trace
                            // box.
                            NFeInutilizacao4.NFeInutilizacao4 nFeInutilizacao = new NFeInutilizacao4.NFeInutilizacao4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeInutilizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeInutilizacao.Url = url;
                            return nFeInutilizacao.nfeInutilizacaoNF(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx?WSDL";
                            }
                            else
                            {
                                url = "https://nfe-homologacao.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx";
                            }
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
                            // UFs not listed above use InutilizacaoSVRS, and an empty or unknown
                            // code is sent here too.
                            return new InutilizacaoSVRS.NFeInutilizacao4SoapClient(binding, remoteAddress)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        // This runs only after the contingency message box. Control then goes to
                        // the element built after the switch.
                        break;
                    }
                    catch (Exception ex)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // As in the other cases, the error element is named after tipo and built
                        // in the local xmlDocument.
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                // An unknown tipo returns the fixed text with an empty suffix.
                default:
                    // default is reached only for a servico value outside the eight named members,
                    // for example (servico)99. Enum ToString gives the number for such a value, so
                    // the element is named "99", which is not a valid XML name, and CreateNode
                    // throws here, outside any try.
                    documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                    documentElement.InnerText = "Problemas ao executar a operação. " + url;
                    return documentElement;
            }
            // Reached only from the Inutilizacao contingency path. url is empty at that point.
            documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
            // The caller receives an element named Inutilizacao with empty text, unlike the
            // fixed-text fallbacks of the other cases.
            documentElement.InnerText = url;
            return documentElement;
        }

        /// <summary>
        /// Serialises obj with its runtime type and returns the root element of a new document. A
        /// null obj throws. If the serializer throws InvalidOperationException, the result is null.
        /// </summary>
        public static XmlNode SerializeObjectToXmlNode(object obj)
        {
            // The null check comes first because obj.GetType() below needs an instance.
            if (obj == null)
            {
                throw new ArgumentNullException("Argument cannot be null");
            }
            XmlNode result = null;
            // The serializer is built for the runtime type, so a derived object is written with
            // its own members. This constructor is outside the try, so an
            // InvalidOperationException for a type it cannot handle reaches the caller.
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
            // The stream lives only for this block. The loaded document holds its own nodes, so
            // the returned element stays usable after the stream is disposed.
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                try
                {
                    xmlSerializer.Serialize(memoryStream, obj);
                }
                catch (InvalidOperationException)
                {
                    // Only InvalidOperationException from Serialize is turned into null; other
                    // exception types still propagate to the caller.
                    return null;
                }
                // The stream is rewound so Load reads what Serialize just wrote.
                memoryStream.Position = 0L;
                XmlDocument xmlDocument = new XmlDocument();
                // Load reads from the stream's current position, which is why it was rewound
                // first. The document gets whatever declaration and namespaces the serializer
                // wrote.
                xmlDocument.Load(memoryStream);
                // The root element is returned while its new document stays its owner, so
                // inserting it into another document needs ImportNode.
                result = xmlDocument.DocumentElement;
            }
            return result;
        }

        /// <summary>
        /// Returns only the text content of the serialised element; all markup is dropped. A null
        /// obj throws on GetType.
        /// </summary>
        public static string SerializeObjectToString(XmlElement obj)
        {
            // The serializer is built for obj's runtime type. For an XmlElement argument that is
            // XmlElement itself, so the element is written out as its own XML.
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            System.IO.StringWriter textWriter = new System.IO.StringWriter(stringBuilder);
            // Writing to a StringWriter makes the serializer emit a declaration naming utf-16,
            // which LoadXml accepts when it reads from a string.
            xmlSerializer.Serialize(textWriter, obj);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(stringBuilder.ToString());
            // For example, <a><b>1</b><c>x</c></a> comes back as "1x". Text nodes are joined with
            // no separator, and attributes contribute nothing.
            return xmlDocument.InnerText;
        }

        /// <summary>
        /// The values follow the declaration order, 0 to 7. Inserting or reordering members changes
        /// the number behind each name.
        /// </summary>
        public enum servico : int
        {
            /// <summary>
            /// StatusServico is 0, so it is also default(servico) and the value of any servico
            /// field that was never assigned.
            /// </summary>
            StatusServico,
            /// <summary>
            /// Value 1. Its case calls nfeAutorizacaoLote on most clients and NFeAutorizacao4Lote
            /// on MG.
            /// </summary>
            Autorizacao,
            /// <summary>
            /// Value 2. Its case calls nfeRetAutorizacaoLote on most clients.
            /// </summary>
            NFeRetAutorizacao,
            /// <summary>
            /// Value 3. Its case calls nfeRecepcaoEvento or nfeRecepcaoEventoNF, depending on the
            /// client.
            /// </summary>
            RecepcaoEvento,
            /// <summary>
            /// Value 4. Its case calls nfeConsultaNF on every client.
            /// </summary>
            ConsultaProtocolo,
            /// <summary>
            /// Value 5. It is the only case with a UF chain but no TipoEmissao test, and it has no
            /// fallback element.
            /// </summary>
            ConsultaCadastro,
            /// <summary>
            /// Value 6. It is declared before ManifestacaoDestinatario although its case comes last
            /// in the switch, so declaration order and switch order differ.
            /// </summary>
            Inutilizacao,
            /// <summary>
            /// Value 7. Its case ignores UF and uses a single pair of URLs.
            /// </summary>
            ManifestacaoDestinatario
        }
    }
}
