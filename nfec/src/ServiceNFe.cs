using System;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Net;

namespace nfec
{
    internal class ServiceNFe
    {
        /// <summary>
        /// There is no setter, and the constructor does not assign it, so this property is always
        /// null.
        /// </summary>
        public string Dados { get; }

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
            string url = string.Empty;
            // WsTimeOut is in minutes. Zero or a negative value becomes 2 minutes, and that value
            // is written back into dados, so the caller sees the change.
            if (dados.WsTimeOut <= 0)
            {
                dados.WsTimeOut = 2;
            }
            XmlDocument xmlDocument = new XmlDocument();
            // The values are put into the attributes as they are. A quote or '<' in any of them
            // makes LoadXml throw here, before the switch and outside every try. This node is only
            // used for the Trace message boxes.
            xmlDocument.LoadXml("<ServiceNFe UF='" + dados.UF + "' Ambiente='" + dados.TipoAmbiente + "' TipoEmissao='" + dados.TipoEmissao + "' Certificado='" + dados.SerieCertificado + "'></ServiceNFe>");
            XmlNode documentElement = xmlDocument.DocumentElement;
            switch (tipo)
            {
                case servico.StatusServico:
                    try
                    {
                        // Any TipoEmissao other than 1 goes to a contingency server. The first UF
                        // list uses one server and the second list uses another. A UF in neither
                        // list only gets a message box.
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
                                // SecurityProtocol is process-wide, so this setting also applies
                                // to every other HTTPS connection the process opens afterwards.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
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
                                EndpointAddress remoteAddress = new EndpointAddress(url.Trim());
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
                                BasicHttpBinding binding2 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress2 = new EndpointAddress(url.Trim());
                                return new StatusServicoSVCRS.NfeStatusServico4SoapClient(binding2, remoteAddress2)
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
                            BasicHttpBinding binding3 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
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
                            BasicHttpBinding binding4 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            return new NFeStatusServico4.NFeStatusServico4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding5 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress3 = new EndpointAddress(url.Trim());
                            return new StatusServicoBA.NFeStatusServico4SoapClient(binding5, remoteAddress3)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding6 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress4 = new EndpointAddress(url.Trim());
                            return new StatusServicoCE.NFeStatusServicoSoapClient(binding6, remoteAddress4)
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
                            WSHttpBinding binding7 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress5 = new EndpointAddress(url.Trim());
                            return new StatusServicoGO.NFeStatusServico4ServiceClient(binding7, remoteAddress5)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding8 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress6 = new EndpointAddress(url.Trim());
                            StatusServicoMG.NFeStatusServico4SoapClient nFeStatusServico4SoapClient = new StatusServicoMG.NFeStatusServico4SoapClient(binding8, remoteAddress6);
                            nFeStatusServico4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            StatusServicoMG.nfeDadosMsg nfeDadosMsg = new StatusServicoMG.nfeDadosMsg();
                            // This works on msg's owner document, so the XML declaration is
                            // removed from the caller's document too.
                            XmlDocument ownerDocument = msg.OwnerDocument;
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
                                if (resposta[i].InnerXml.IndexOf("</") > 0)
                                {
                                    // InnerXml is parsed again on each pass, so the text gathered
                                    // so far must stay well-formed at every step.
                                    ret.InnerXml += resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
                                }
                                else
                                {
                                    ret.InnerXml = ret.InnerXml + "<" + resposta[i].Name + ">" + resposta[i].InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty) + "</" + resposta[i].Name + ">";
                                }
                            }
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
                            StatusServicoMS.NFeStatusServico4 nFeStatusServico = new StatusServicoMS.NFeStatusServico4();
                            nFeStatusServico.Url = url;
                            nFeStatusServico.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            // The document is wrapped in nfeResultMsg, and the first node of the
                            // reply's Any array is returned.
                            StatusServicoMS.nfeResultMsg nfeResultMsg = new StatusServicoMS.nfeResultMsg();
                            XmlDocument ownerDocument2 = msg.OwnerDocument;
                            foreach (XmlNode node2 in ownerDocument2)
                            {
                                if (node2.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument2.RemoveChild(node2);
                                }
                            }
                            nfeResultMsg.Any = new XmlNode[]
                            {
                                ownerDocument2
                            };
                            nfeResultMsg.Any[0] = ownerDocument2;
                            return (XmlNode)nFeStatusServico.nfeStatusServicoNF(nfeResultMsg).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding9 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress7 = new EndpointAddress(url.Trim());
                            return new StatusServicoMT.NfeStatusServico4SoapClient(binding9, remoteAddress7)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding10 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress8 = new EndpointAddress(url.Trim());
                            return new StatusServicoPE.NFeStatusServico4Soap12Client(binding10, remoteAddress8)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding11 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress9 = new EndpointAddress(url.Trim());
                            return new StatusServicoPR.NFeStatusServico4Soap12Client(binding11, remoteAddress9)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding12 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress10 = new EndpointAddress(url.Trim());
                            return new StatusServicoRS.NfeStatusServico4SoapClient(binding12, remoteAddress10)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeStatusServicoNF(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding13 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            NFeStatusServico4.NFeStatusServico4 nFeStatusServico2 = new NFeStatusServico4.NFeStatusServico4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeStatusServico4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeStatusServico2.Url = url;
                            return nFeStatusServico2.nfeStatusServicoNF(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding14 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress11 = new EndpointAddress(url.Trim());
                            return new StatusServicoSVRS.NfeStatusServico4SoapClient(binding14, remoteAddress11)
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
                        return documentElement;
                    }
                    catch (Exception ex)
                    {
                        // The text is the exception message followed by the inner exception's
                        // ToString, which is empty when there is no inner exception.
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex.Message + " " + ex.InnerException;
                        return documentElement;
                    }
                    // Every path in the try and the catch returns, so this break never runs.
                    break;
                case servico.Autorizacao:
                    try
                    {
                        if (dados.TipoEmissao != 1)
                        {
                            // The contingency groups are the same as for StatusServico.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding binding16 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress12 = new EndpointAddress(url.Trim());
                                return new AutorizacaoSVCAN.NFeAutorizacao4SoapClient(binding16, remoteAddress12)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeAutorizacaoLote(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                BasicHttpBinding binding17 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress13 = new EndpointAddress(url.Trim());
                                return new AutorizacaoSVCRS.NFeAutorizacao4SoapClient(binding17, remoteAddress13)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeAutorizacaoLote(msg);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            BasicHttpBinding binding18 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            return new NFeAutorizacao4.NFeAutorizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding19 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress14 = new EndpointAddress(url.Trim());
                            return new AutorizacaoBA.NFeAutorizacao4SoapClient(binding19, remoteAddress14)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding20 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress15 = new EndpointAddress(url.Trim());
                            return new AutorizacaoCE.NFeAutorizacaoSoapClient(binding20, remoteAddress15)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding21 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress16 = new EndpointAddress(url.Trim());
                            return new AutorizacaoGO.NFeAutorizacao4ServiceClient(binding21, remoteAddress16)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding22 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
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
                            EndpointAddress remoteAddress17 = new EndpointAddress(url.Trim());
                            AutorizacaoMG.NFeAutorizacao4SoapClient nFeAutorizacao4SoapClient = new AutorizacaoMG.NFeAutorizacao4SoapClient(binding22, remoteAddress17);
                            nFeAutorizacao4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            AutorizacaoMG.nfeDadosMsg nfeDadosMsg2 = new AutorizacaoMG.nfeDadosMsg();
                            XmlDocument ownerDocument3 = msg.OwnerDocument;
                            foreach (XmlNode node3 in ownerDocument3)
                            {
                                if (node3.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument3.RemoveChild(node3);
                                }
                            }
                            nfeDadosMsg2.Any = new XmlNode[]
                            {
                                ownerDocument3
                            };
                            nfeDadosMsg2.Any[0] = ownerDocument3;
                            // The MG reply is flattened the same way as for StatusServico: reply
                            // nodes from index 2 on are merged into an unattached "ret" element.
                            XmlNode[] resposta = (XmlNode[])nFeAutorizacao4SoapClient.NFeAutorizacao4Lote(nfeDadosMsg2)[0];
                            XmlNode ret = ownerDocument3.CreateNode("element", "ret", "");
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
                            return ret;
                        }
                        else if (dados.UF == "MS")
                        {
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
                            AutorizacaoMS.NFeAutorizacao4 nFeAutorizacao5 = new AutorizacaoMS.NFeAutorizacao4();
                            nFeAutorizacao5.Url = url;
                            nFeAutorizacao5.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            AutorizacaoMS.nfeResultMsg nfeResultMsg2 = new AutorizacaoMS.nfeResultMsg();
                            XmlDocument ownerDocument4 = msg.OwnerDocument;
                            foreach (XmlNode node4 in ownerDocument4)
                            {
                                if (node4.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument4.RemoveChild(node4);
                                }
                            }
                            nfeResultMsg2.Any = new XmlNode[]
                            {
                                ownerDocument4
                            };
                            nfeResultMsg2.Any[0] = ownerDocument4;
                            return (XmlNode)nFeAutorizacao5.nfeAutorizacaoLote(nfeResultMsg2).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding23 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress18 = new EndpointAddress(url.Trim());
                            return new AutorizacaoMT.NfeAutorizacao4SoapClient(binding23, remoteAddress18)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding24 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress19 = new EndpointAddress(url.Trim());
                            return new AutorizacaoPE.NFeAutorizacao4Soap12Client(binding24, remoteAddress19)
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
                            NFeAutorizacao4.NFeAutorizacao4 nFeAutorizacao6 = new NFeAutorizacao4.NFeAutorizacao4();
                            nFeAutorizacao6.Url = url;
                            nFeAutorizacao6.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                            return nFeAutorizacao6.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding25 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress20 = new EndpointAddress(url.Trim());
                            return new AutorizacaoRS.NFeAutorizacao4SoapClient(binding25, remoteAddress20)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding26 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            NFeAutorizacao4.NFeAutorizacao4 nFeAutorizacao7 = new NFeAutorizacao4.NFeAutorizacao4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeAutorizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeAutorizacao7.Url = url;
                            return nFeAutorizacao7.nfeAutorizacaoLote(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding27 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress21 = new EndpointAddress(url.Trim());
                            return new AutorizacaoSVRS.NFeAutorizacao4SoapClient(binding27, remoteAddress21)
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
                        documentElement.InnerText = "Problemas ao executar a operação. " + url;
                        return documentElement;
                    }
                    catch (Exception ex2)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex2.Message + " " + ex2.InnerException;
                        return documentElement;
                    }
                    break;
                case servico.NFeRetAutorizacao:
                    try
                    {
                        if (dados.TipoEmissao != 1)
                        {
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding binding28 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress22 = new EndpointAddress(url.Trim());
                                return new RetAutorizacaoSVCAN.NFeRetAutorizacao4SoapClient(binding28, remoteAddress22)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeRetAutorizacaoLote(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                BasicHttpBinding binding29 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress23 = new EndpointAddress(url.Trim());
                                return new RetAutorizacaoSVCRS.NFeRetAutorizacao4SoapClient(binding29, remoteAddress23)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeRetAutorizacaoLote(msg);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            BasicHttpBinding binding30 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            return new NFeRetAutorizacao4.NFeRetAutorizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding31 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress24 = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoBA.NFeRetAutorizacao4SoapClient(binding31, remoteAddress24)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding32 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress25 = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoCE.NFeRetAutorizacaoSoapClient(binding32, remoteAddress25)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding33 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress26 = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoGO.NFeRetAutorizacao4ServiceClient(binding33, remoteAddress26)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding34 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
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
                            EndpointAddress remoteAddress27 = new EndpointAddress(url.Trim());
                            RetAutorizacaoMG.NFeRetAutorizacao4SoapClient nFeRetAutorizacao4SoapClient = new RetAutorizacaoMG.NFeRetAutorizacao4SoapClient(binding34, remoteAddress27);
                            nFeRetAutorizacao4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            RetAutorizacaoMG.nfeDadosMsg nfeDadosMsg3 = new RetAutorizacaoMG.nfeDadosMsg();
                            XmlDocument ownerDocument5 = msg.OwnerDocument;
                            foreach (XmlNode node5 in ownerDocument5)
                            {
                                if (node5.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument5.RemoveChild(node5);
                                }
                            }
                            nfeDadosMsg3.Any = new XmlNode[]
                            {
                                ownerDocument5
                            };
                            nfeDadosMsg3.Any[0] = ownerDocument5;
                            XmlNode[] resposta = (XmlNode[])nFeRetAutorizacao4SoapClient.nfeRetAutorizacao4(nfeDadosMsg3)[0];
                            XmlNode ret = ownerDocument5.CreateNode("element", "ret", "");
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
                            RetAutorizacaoMS.NFeRetAutorizacao4 nFeRetAutorizacao5 = new RetAutorizacaoMS.NFeRetAutorizacao4();
                            nFeRetAutorizacao5.Url = url;
                            nFeRetAutorizacao5.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            RetAutorizacaoMS.nfeDadosMsg nfeDadosMsg4 = new RetAutorizacaoMS.nfeDadosMsg();
                            XmlDocument ownerDocument6 = msg.OwnerDocument;
                            foreach (XmlNode node6 in ownerDocument6)
                            {
                                if (node6.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument6.RemoveChild(node6);
                                }
                            }
                            nfeDadosMsg4.Any = new XmlNode[]
                            {
                                ownerDocument6
                            };
                            nfeDadosMsg4.Any[0] = ownerDocument6;
                            return (XmlNode)nFeRetAutorizacao5.nfeRetAutorizacaoLote(nfeDadosMsg4).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding35 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress28 = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoMT.NfeRetAutorizacao4SoapClient(binding35, remoteAddress28)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding36 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress29 = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoPE.NFeRetAutorizacao4Soap12Client(binding36, remoteAddress29)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding37 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress30 = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoPR.NFeRetAutorizacao4Soap12Client(binding37, remoteAddress30)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding38 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress31 = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoRS.NFeRetAutorizacao4SoapClient(binding38, remoteAddress31)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding39 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            NFeRetAutorizacao4.NFeRetAutorizacao4 nFeRetAutorizacao6 = new NFeRetAutorizacao4.NFeRetAutorizacao4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeRetAutorizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeRetAutorizacao6.Url = url;
                            return nFeRetAutorizacao6.nfeRetAutorizacaoLote(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding40 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress32 = new EndpointAddress(url.Trim());
                            return new RetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient(binding40, remoteAddress32)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRetAutorizacaoLote(msg);
                        }
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = "Problemas ao executar a operação. " + url;
                        return documentElement;
                    }
                    catch (Exception ex3)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex3.Message + " " + ex3.InnerException;
                        return documentElement;
                    }
                    break;
                case servico.RecepcaoEvento:
                    try
                    {
                        if (dados.TipoEmissao != 1)
                        {
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding binding41 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress33 = new EndpointAddress(url.Trim());
                                return new RecepcaoEventoSVCAN.NFeRecepcaoEvento4SoapClient(binding41, remoteAddress33)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeRecepcaoEvento(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                BasicHttpBinding binding42 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress34 = new EndpointAddress(url.Trim());
                                return new RecepcaoEventoSVCRS.NFeRecepcaoEvento4SoapClient(binding42, remoteAddress34)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeRecepcaoEvento(msg);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetRecepcaoEvento - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            BasicHttpBinding binding43 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            return new NFeRecepcaoEvento4.NFeRecepcaoEvento4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding44 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress35 = new EndpointAddress(url.Trim());
                            return new RecepcaoEventoBA.NFeRecepcaoEvento4SoapClient(binding44, remoteAddress35)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding45 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress36 = new EndpointAddress(url.Trim());
                            return new RecepcaoEventoCE.NFeRecepcaoEventoSoapClient(binding45, remoteAddress36)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding46 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress37 = new EndpointAddress(url.Trim());
                            return new RecepcaoEventoGO.NFeRecepcaoEvento4ServiceClient(binding46, remoteAddress37)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding47 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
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
                            EndpointAddress remoteAddress38 = new EndpointAddress(url.Trim());
                            RecepcaoEventoMG.NFeRecepcaoEvento4SoapClient nFeRecepcaoEvento4SoapClient = new RecepcaoEventoMG.NFeRecepcaoEvento4SoapClient(binding47, remoteAddress38);
                            nFeRecepcaoEvento4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            RecepcaoEventoMG.nfeDadosMsg nfeDadosMsg5 = new RecepcaoEventoMG.nfeDadosMsg();
                            XmlDocument ownerDocument7 = msg.OwnerDocument;
                            foreach (XmlNode node7 in ownerDocument7)
                            {
                                if (node7.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument7.RemoveChild(node7);
                                }
                            }
                            nfeDadosMsg5.Any = new XmlNode[]
                            {
                                ownerDocument7
                            };
                            nfeDadosMsg5.Any[0] = ownerDocument7;
                            XmlNode[] resposta = (XmlNode[])nFeRecepcaoEvento4SoapClient.nfeRecepcaoEvento(nfeDadosMsg5)[0];
                            XmlNode ret = ownerDocument7.CreateNode("element", "ret", "");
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
                            RecepcaoEventoMS.NFeRecepcaoEvento4 nFeRecepcaoEvento = new RecepcaoEventoMS.NFeRecepcaoEvento4();
                            nFeRecepcaoEvento.Url = url;
                            nFeRecepcaoEvento.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            RecepcaoEventoMS.nfeResultMsg nfeResultMsg3 = new RecepcaoEventoMS.nfeResultMsg();
                            XmlDocument ownerDocument8 = msg.OwnerDocument;
                            foreach (XmlNode node8 in ownerDocument8)
                            {
                                if (node8.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument8.RemoveChild(node8);
                                }
                            }
                            nfeResultMsg3.Any = new XmlNode[]
                            {
                                ownerDocument8
                            };
                            nfeResultMsg3.Any[0] = ownerDocument8;
                            return (XmlNode)nFeRecepcaoEvento.nfeRecepcaoEvento(nfeResultMsg3).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding48 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress39 = new EndpointAddress(url.Trim());
                            return new RecepcaoEventoMT.RecepcaoEvento4SoapClient(binding48, remoteAddress39)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding49 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress40 = new EndpointAddress(url.Trim());
                            return new RecepcaoEventoPE.NFeRecepcaoEvento4Soap12Client(binding49, remoteAddress40)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding50 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress41 = new EndpointAddress(url.Trim());
                            return new RecepcaoEventoPR.NFeRecepcaoEvento4Soap12Client(binding50, remoteAddress41)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEventoNF(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding51 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress42 = new EndpointAddress(url.Trim());
                            return new RecepcaoEventoRS.NFeRecepcaoEvento4SoapClient(binding51, remoteAddress42)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding52 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            NFeRecepcaoEvento4.NFeRecepcaoEvento4 nFeRecepcaoEvento2 = new NFeRecepcaoEvento4.NFeRecepcaoEvento4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeRecepcaoEvento4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeRecepcaoEvento2.Url = url;
                            return nFeRecepcaoEvento2.nfeRecepcaoEventoNF(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding53 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress43 = new EndpointAddress(url.Trim());
                            return new RecepcaoEventoSVRS.NFeRecepcaoEvento4SoapClient(binding53, remoteAddress43)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeRecepcaoEvento(msg);
                        }
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = "Problemas ao executar a operação. " + url;
                        return documentElement;
                    }
                    catch (Exception ex4)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex4.Message + " " + ex4.InnerException;
                        return documentElement;
                    }
                    break;
                case servico.ConsultaProtocolo:
                    try
                    {
                        if (dados.TipoEmissao != 1)
                        {
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding binding54 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress44 = new EndpointAddress(url.Trim());
                                return new ConsultaSVCAN.NFeConsultaProtocolo4SoapClient(binding54, remoteAddress44)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeConsultaNF(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")
                            {
                                BasicHttpBinding binding55 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                                EndpointAddress remoteAddress45 = new EndpointAddress(url.Trim());
                                return new ConsultaSVCRS.NFeConsultaProtocolo4SoapClient(binding55, remoteAddress45)
                                {
                                    ClientCredentials =
                                    {
                                        ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                    }
                                }.nfeConsultaNF(msg);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetConsulta - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            BasicHttpBinding binding56 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            return new NFeConsultaProtocolo4.NFeConsultaProtocolo4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding57 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress46 = new EndpointAddress(url.Trim());
                            return new ConsultaBA.NFeConsultaProtocolo4SoapClient(binding57, remoteAddress46)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding58 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress47 = new EndpointAddress(url.Trim());
                            return new ConsultaCE.NFeConsultaProtocoloSoapClient(binding58, remoteAddress47)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding59 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress48 = new EndpointAddress(url.Trim());
                            return new ConsultaGO.NFeConsultaProtocolo4ServiceClient(binding59, remoteAddress48)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding60 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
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
                            EndpointAddress remoteAddress49 = new EndpointAddress(url.Trim());
                            ConsultaMG.NFeConsultaProtocolo4SoapClient nFeConsultaProtocolo4SoapClient = new ConsultaMG.NFeConsultaProtocolo4SoapClient(binding60, remoteAddress49);
                            nFeConsultaProtocolo4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            ConsultaMG.nfeDadosMsg nfeDadosMsg6 = new ConsultaMG.nfeDadosMsg();
                            XmlDocument ownerDocument9 = msg.OwnerDocument;
                            foreach (XmlNode node9 in ownerDocument9)
                            {
                                if (node9.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument9.RemoveChild(node9);
                                }
                            }
                            nfeDadosMsg6.Any = new XmlNode[]
                            {
                                ownerDocument9
                            };
                            nfeDadosMsg6.Any[0] = ownerDocument9;
                            // MG protocol lookup reply, flattened below with an extra wrapper.
                            XmlNode[] resposta = (XmlNode[])nFeConsultaProtocolo4SoapClient.nfeConsultaNF(nfeDadosMsg6)[0];
                            XmlNode ret = ownerDocument9.CreateNode("element", "ret", "");
                            string conteudo = string.Empty;
                            // The nodes from index 2 on are joined as text. The node at index 9 is
                            // wrapped in <protNFe>...</protNFe>, so the result depends on the
                            // position of each node in the reply. InnerXml is reassigned on every
                            // pass, so the text must parse after each step.
                            for (int i = 2; i < resposta.Length; i++)
                            {
                                if (i == 9)
                                {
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
                                ret.InnerXml = conteudo;
                            }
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
                            ConsultaMS.NFeConsultaProtocolo4 nFeConsultaProtocolo5 = new ConsultaMS.NFeConsultaProtocolo4();
                            nFeConsultaProtocolo5.Url = url;
                            nFeConsultaProtocolo5.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            ConsultaMS.nfeResultMsg nfeResultMsg4 = new ConsultaMS.nfeResultMsg();
                            XmlDocument ownerDocument10 = msg.OwnerDocument;
                            foreach (XmlNode node10 in ownerDocument10)
                            {
                                if (node10.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument10.RemoveChild(node10);
                                }
                            }
                            nfeResultMsg4.Any = new XmlNode[]
                            {
                                ownerDocument10
                            };
                            nfeResultMsg4.Any[0] = ownerDocument10;
                            return (XmlNode)nFeConsultaProtocolo5.nfeConsultaNF(nfeResultMsg4).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding61 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress50 = new EndpointAddress(url.Trim());
                            return new ConsultaMT.NfeConsulta4SoapClient(binding61, remoteAddress50)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding62 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress51 = new EndpointAddress(url.Trim());
                            return new ConsultaPE.NFeConsultaProtocolo4Soap12Client(binding62, remoteAddress51)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding63 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress52 = new EndpointAddress(url.Trim());
                            return new ConsultaPR.NFeConsultaProtocolo4Soap12Client(binding63, remoteAddress52)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding64 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress53 = new EndpointAddress(url.Trim());
                            return new ConsultaRS.NFeConsultaProtocolo4SoapClient(binding64, remoteAddress53)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding65 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            NFeConsultaProtocolo4.NFeConsultaProtocolo4 nFeConsultaProtocolo6 = new NFeConsultaProtocolo4.NFeConsultaProtocolo4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeConsultaProtocolo4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeConsultaProtocolo6.Url = url;
                            return nFeConsultaProtocolo6.nfeConsultaNF(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding66 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress54 = new EndpointAddress(url.Trim());
                            return new ConsultaSVRS.NFeConsultaProtocolo4SoapClient(binding66, remoteAddress54)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeConsultaNF(msg);
                        }
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = "Problemas ao executar a operação. " + url;
                        return documentElement;
                    }
                    catch (Exception ex5)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex5.Message + " " + ex5.InnerException;
                        return documentElement;
                    }
                    break;
                case servico.ConsultaCadastro:
                    try
                    {
                        // The registry lookup has no contingency branch; TipoEmission is not
                        // checked here.
                        if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding67 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress55 = new EndpointAddress(url.Trim());
                            return new ConsultaCadastroBA.CadConsultaCadastro4SoapClient(binding67, remoteAddress55)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding68 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress56 = new EndpointAddress(url.Trim());
                            return new ConsultaCadastroCE.CadConsultaCadastroSoap12Client(binding68, remoteAddress56)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding69 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress57 = new EndpointAddress(url.Trim());
                            return new ConsultaCadastroGO.CadConsultaCadastro4ServiceClient(binding69, remoteAddress57)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "MS")
                        {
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
                            ConsultaCadastroMS.CadConsultaCadastro4 cadConsultaCadastro = new ConsultaCadastroMS.CadConsultaCadastro4();
                            cadConsultaCadastro.Url = url;
                            cadConsultaCadastro.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            // The declaration is removed from the caller's document, and the
                            // document itself is passed as the request.
                            XmlDocument ownerDocument11 = msg.OwnerDocument;
                            foreach (XmlNode node11 in ownerDocument11)
                            {
                                if (node11.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument11.RemoveChild(node11);
                                }
                            }
                            return cadConsultaCadastro.consultaCadastro(ownerDocument11);
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding70 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress58 = new EndpointAddress(url.Trim());
                            return new ConsultaCadastroMT.CadConsultaCadastroSoapClient(binding70, remoteAddress58)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding71 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress59 = new EndpointAddress(url.Trim());
                            return new ConsultaCadastroPR.CadConsultaCadastro4Soap12Client(binding71, remoteAddress59)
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
                            NFeCadastro2.CadConsultaCadastro2 cadConsultaCadastro2 = new NFeCadastro2.CadConsultaCadastro2();
                            NFeCadastro2.nfeCabecMsg nfeCabecMsg = new NFeCadastro2.nfeCabecMsg();
                            int cUF = util.CodUFIBGE(dados.UF);
                            nfeCabecMsg.cUF = cUF.ToString();
                            nfeCabecMsg.versaoDados = "2.00";
                            cadConsultaCadastro2.nfeCabecMsgValue = nfeCabecMsg;
                            cadConsultaCadastro2.Url = url;
                            cadConsultaCadastro2.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            return cadConsultaCadastro2.consultaCadastro2(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding72 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            NFeCadastro2.CadConsultaCadastro2 cadConsultaCadastro3 = new NFeCadastro2.CadConsultaCadastro2();
                            NFeCadastro2.nfeCabecMsg nfeCabecMsg3 = new NFeCadastro2.nfeCabecMsg();
                            int cUF = util.CodUFIBGE(dados.UF);
                            nfeCabecMsg3.cUF = cUF.ToString();
                            nfeCabecMsg3.versaoDados = "2.00";
                            cadConsultaCadastro3.nfeCabecMsgValue = nfeCabecMsg3;
                            cadConsultaCadastro3.Url = url;
                            cadConsultaCadastro3.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            return cadConsultaCadastro3.consultaCadastro2(msg);
                        }
                        else if (dados.UF == "AM")
                        {
                            // No SecurityProtocol is set on this path, so whatever protocol was
                            // set last in the process is used.
                            if (dados.TipoAmbiente == "1")
                            {
                                url = "https://nfe.sefaz.am.gov.br/services2/services/cadconsultacadastro2";
                            }
                            else
                            {
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/cadconsultacadastro2";
                            }
                            NFeCadastro2.CadConsultaCadastro2 cadConsultaCadastro4 = new NFeCadastro2.CadConsultaCadastro2();
                            NFeCadastro2.nfeCabecMsg nfeCabecMsg5 = new NFeCadastro2.nfeCabecMsg();
                            int cUF = util.CodUFIBGE(dados.UF);
                            nfeCabecMsg5.cUF = cUF.ToString();
                            nfeCabecMsg5.versaoDados = "2.00";
                            cadConsultaCadastro4.nfeCabecMsgValue = nfeCabecMsg5;
                            cadConsultaCadastro4.Url = url;
                            cadConsultaCadastro4.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            return cadConsultaCadastro4.consultaCadastro2(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding73 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress60 = new EndpointAddress(url.Trim());
                            return new ConsultaCadastroSVRS.CadConsultaCadastro4SoapClient(binding73, remoteAddress60)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.consultaCadastro(msg);
                        }
                    }
                    catch (Exception ex6)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex6.Message + " " + ex6.InnerException;
                        return documentElement;
                    }
                    break;
                // This case ignores UF and TipoEmissao and always uses the national event
                // endpoint. Only TipoAmbiente chooses production or homologation.
                case servico.ManifestacaoDestinatario:
                    try
                    {
                        BasicHttpBinding binding74 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                        EndpointAddress remoteAddress61 = new EndpointAddress(url.Trim());
                        return new RecepcaoEventoAN.NFeRecepcaoEvento4SoapClient(binding74, remoteAddress61)
                        {
                            ClientCredentials =
                            {
                                ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }
                        }.nfeRecepcaoEventoNF(msg);
                    }
                    catch (Exception ex7)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex7.Message + " " + ex7.InnerException;
                        return documentElement;
                    }
                    break;
                case servico.Inutilizacao:
                    try
                    {
                        // Number voiding is not offered in contingency. The user sees a box, then
                        // the break leads to an element with empty text.
                        if (dados.TipoEmissao != 1)
                        {
                            System.Windows.Forms.MessageBox.Show("Serviço de inutilização indisponível para esse modo de emissão.\r\n" + documentElement.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                        }
                        else if (dados.UF == "MA" || dados.UF == "PA")
                        {
                            BasicHttpBinding binding75 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            return new NFeInutilizacao4.NFeInutilizacao4
                            {
                                Url = url,
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "BA")
                        {
                            BasicHttpBinding binding76 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress62 = new EndpointAddress(url.Trim());
                            return new InutilizacaoBA.NFeInutilizacao4SoapClient(binding76, remoteAddress62)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "CE")
                        {
                            BasicHttpBinding binding77 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress63 = new EndpointAddress(url.Trim());
                            return new InutilizacaoCE.NFeInutilizacaoSoapClient(binding77, remoteAddress63)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "GO")
                        {
                            WSHttpBinding binding78 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress64 = new EndpointAddress(url.Trim());
                            return new InutilizacaoGO.NFeInutilizacao4ServiceClient(binding78, remoteAddress64)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "MG")
                        {
                            BasicHttpBinding binding79 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                            {
                                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } },
                                ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut),
                                MaxReceivedMessageSize = int.MaxValue
                            };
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
                            EndpointAddress remoteAddress65 = new EndpointAddress(url.Trim());
                            InutilizacaoMG.NFeInutilizacao4SoapClient nFeInutilizacao4SoapClient = new InutilizacaoMG.NFeInutilizacao4SoapClient(binding79, remoteAddress65);
                            nFeInutilizacao4SoapClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            InutilizacaoMG.nfeDadosMsg nfeDadosMsg7 = new InutilizacaoMG.nfeDadosMsg();
                            XmlDocument ownerDocument12 = msg.OwnerDocument;
                            foreach (XmlNode node12 in ownerDocument12)
                            {
                                if (node12.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument12.RemoveChild(node12);
                                }
                            }
                            nfeDadosMsg7.Any = new XmlNode[]
                            {
                                ownerDocument12
                            };
                            nfeDadosMsg7.Any[0] = ownerDocument12;
                            XmlNode[] resposta = (XmlNode[])nFeInutilizacao4SoapClient.nfeInutilizacao4(nfeDadosMsg7)[0];
                            XmlNode ret = ownerDocument12.CreateNode("element", "ret", "");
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
                            InutilizacaoMS.NFeInutilizacao4 nFeInutilizacao5 = new InutilizacaoMS.NFeInutilizacao4();
                            nFeInutilizacao5.Url = url;
                            nFeInutilizacao5.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            InutilizacaoMS.nfeResultMsg nfeResultMsg5 = new InutilizacaoMS.nfeResultMsg();
                            XmlDocument ownerDocument13 = msg.OwnerDocument;
                            foreach (XmlNode node13 in ownerDocument13)
                            {
                                if (node13.NodeType == XmlNodeType.XmlDeclaration)
                                {
                                    ownerDocument13.RemoveChild(node13);
                                }
                            }
                            nfeResultMsg5.Any = new XmlNode[]
                            {
                                ownerDocument13
                            };
                            nfeResultMsg5.Any[0] = ownerDocument13;
                            return (XmlNode)nFeInutilizacao5.nfeInutilizacaoNF(nfeResultMsg5).Any[0];
                        }
                        else if (dados.UF == "MT")
                        {
                            BasicHttpBinding binding80 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress66 = new EndpointAddress(url.Trim());
                            return new InutilizacaoMT.NfeInutilizacao4SoapClient(binding80, remoteAddress66)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "PE")
                        {
                            BasicHttpBinding binding81 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress67 = new EndpointAddress(url.Trim());
                            return new InutilizacaoPE.NFeInutilizacao4Soap12Client(binding81, remoteAddress67)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "PR")
                        {
                            WSHttpBinding binding82 = new WSHttpBinding(SecurityMode.Transport)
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
                            EndpointAddress remoteAddress68 = new EndpointAddress(url.Trim());
                            return new InutilizacaoPR.NFeInutilizacao4Soap12Client(binding82, remoteAddress68)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "RS")
                        {
                            BasicHttpBinding binding83 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress69 = new EndpointAddress(url.Trim());
                            return new InutilizacaoRS.NFeInutilizacao4SoapClient(binding83, remoteAddress69)
                            {
                                ClientCredentials =
                                {
                                    ClientCertificate = { Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                                }
                            }.nfeInutilizacaoNF(msg);
                        }
                        else if (dados.UF == "SP")
                        {
                            BasicHttpBinding binding84 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            NFeInutilizacao4.NFeInutilizacao4 nFeInutilizacao6 = new NFeInutilizacao4.NFeInutilizacao4
                            {
                                ClientCertificates = { cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace) }
                            };
                            if (dados.Trace)
                                System.Windows.Forms.MessageBox.Show(url + "\r\n" + documentElement.OuterXml, "Serviço 'NFeInutilizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                            nFeInutilizacao6.Url = url;
                            return nFeInutilizacao6.nfeInutilizacaoNF(msg);
                        }
                        else
                        {
                            BasicHttpBinding binding85 = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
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
                            EndpointAddress remoteAddress70 = new EndpointAddress(url.Trim());
                            return new InutilizacaoSVRS.NFeInutilizacao4SoapClient(binding85, remoteAddress70)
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
                    catch (Exception ex8)
                    {
                        documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        documentElement.InnerText = ex8.Message + " " + ex8.InnerException;
                        return documentElement;
                    }
                // An unknown tipo returns the fixed text with an empty suffix.
                default:
                    documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                    documentElement.InnerText = "Problemas ao executar a operação. " + url;
                    return documentElement;
            }
            // Reached only from the Inutilizacao contingency path. url is empty at that point.
            documentElement = xmlDocument.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
            documentElement.InnerText = url;
            return documentElement;
        }

        /// <summary>
        /// Serialises obj with its runtime type and returns the root element of a new document. A
        /// null obj throws. If the serializer throws InvalidOperationException, the result is null.
        /// </summary>
        public static XmlNode SerializeObjectToXmlNode(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("Argument cannot be null");
            }
            XmlNode result = null;
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                try
                {
                    xmlSerializer.Serialize(memoryStream, obj);
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
                // The stream is rewound so Load reads what Serialize just wrote.
                memoryStream.Position = 0L;
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(memoryStream);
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
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            System.IO.StringWriter textWriter = new System.IO.StringWriter(stringBuilder);
            xmlSerializer.Serialize(textWriter, obj);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(stringBuilder.ToString());
            return xmlDocument.InnerText;
        }

        /// <summary>
        /// The values follow the declaration order, 0 to 7. Inserting or reordering members changes
        /// the number behind each name.
        /// </summary>
        public enum servico : int
        {
            StatusServico,
            Autorizacao,
            NFeRetAutorizacao,
            RecepcaoEvento,
            ConsultaProtocolo,
            ConsultaCadastro,
            Inutilizacao,
            ManifestacaoDestinatario
        }
    }
}
