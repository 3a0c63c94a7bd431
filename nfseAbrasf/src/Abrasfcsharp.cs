/*
 * Exposes to COM callers the steps for electronic service invoices in the ABRASF layout: schema
 * validation, e-mail delivery, generation, cancellation, substitution and query of an invoice,
 * printing, and a reachability check. Each web operation verifies the certificate found by serial
 * number and picks one of three municipality branches by code. It then calls StatusServico, signs
 * the input through util, sends it through a service proxy, writes the reply to a month folder
 * below pathPrincipal and reloads that file to decide the outcome. Results are "||"-joined
 * strings: "processado||…", "erro||…", or empty when a status check or schema validation stops the
 * call.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.Win32;
using System.Text;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;
using System.Net.Mail;

namespace nfseAbrasf
{
    /// <summary>
    /// AutoDual plus the ProgId let COM clients create this object by the name
    /// nfseAbrasf.Abrasfcsharp and call its public methods through both late and early binding.
    /// Changing the ProgId, the method names or the parameter lists changes what existing COM
    /// callers bind to.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("nfseAbrasf.Abrasfcsharp")]
    [ComVisibleAttribute(true)]
    public class Abrasfcsharp : InfseAbrasfcsharp
    {

        /// <summary>
        /// Metodo para validar o XML recebido
        /// </summary>
        /// <param name="dadosXML"></param>
        /// <param name="schema"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public Boolean ValidarArquivoXML(string dadosXML, string schema, string tag)
        {
            // Validates dadosXML against the schema file named by schema, resolved below the
            // configured base folder, for the element named by tag. It returns true only when
            // util.ValidarXml reports success; on failure it shows whatever report that call left
            // in retValidacao.txt.
            util util = new util();
            // The base folder comes from the PathPrincipal value of HKEY_CURRENT_USER\nfseAbrasf
            // and is read before the try block, so a missing key or value raises out of this
            // method instead of reaching the message box below. Any CRLF in the stored text is
            // removed so it cannot end up inside the paths built from it.
            RegistryKey oRegistryKey = Registry.CurrentUser.OpenSubKey(@"nfseAbrasf", true);
            String PathPrincipal = oRegistryKey.GetValue("PathPrincipal").ToString().Trim().Replace("\r\n", "");
            oRegistryKey.Close();

            // Stays false unless validation returns true, so every exception path also yields
            // false.
            Boolean bRetorno = false;

            try
            {
                #region ValidarXml
                // An empty PathPrincipal falls back to the folder of the host executable; with an
                // empty value and a host in C:\App the report path is
                // C:\App\nfseAbrasf\arquivos\retornos\retValidacao.txt.
                String PathRetorno = (PathPrincipal == string.Empty ? Application.StartupPath : PathPrincipal) + @"\nfseAbrasf\arquivos\retornos\retValidacao.txt";

                // Removing the previous report first means the dialog below can only show text
                // produced by this validation run, never a report left behind by an earlier call.
                if (File.Exists(PathRetorno))
                {
                    File.Delete(PathRetorno);
                }
                // The schema path gets the same empty-folder fallback, while the raw
                // PathPrincipal, possibly empty, is passed on unchanged as the second argument.
                bRetorno = util.ValidarXml(dadosXML, PathPrincipal, (PathPrincipal == string.Empty ? Application.StartupPath : PathPrincipal) + @"\" + schema, tag);

                // The report is shown only when validation failed and a report file exists; a
                // failure that left no file returns false without any dialog.
                if (!bRetorno && File.Exists(PathRetorno))
                {
                    StreamReader leitor = new StreamReader(PathRetorno);
                    StringBuilder sRetorno = new StringBuilder();

                    // Peek returns -1 at end of stream, which ends the loop; every line gets CRLF
                    // appended so the multi-line text box shows each one on its own line.
                    while (leitor.Peek() >= 0)
                    {
                        sRetorno.Append(leitor.ReadLine() + "\r\n");
                    }
                    // Closing the reader before showing the dialog releases the file, so the next
                    // call can delete it.
                    leitor.Close();

                    // ShowDialog blocks until the user closes the alert, so the method returns
                    // only after that.
                    frmMsg _frmMsg = new frmMsg();
                    _frmMsg.Text = "Validação - Alerta";
                    _frmMsg.txtMsg.Text = sRetorno.ToString();
                    // A zero selection length keeps the text from opening highlighted.
                    _frmMsg.txtMsg.SelectionLength = 0;
                    _frmMsg.ShowDialog();
                }
                #endregion ValidarXml
            }
            catch (Exception e)
            {
                // Any exception in the folder work, the validation or the report display is shown
                // together with the schema name and leaves the result false.
                MessageBox.Show("Erro 96 - ValidarArquivoXML." + "\r\n" + e.Message + "\r\n" + schema, "NFSe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return bRetorno;
        }

        /// <summary>
        /// Metodo para Enviar E-mail
        /// </summary>
        /// <param name="emailDest"></param>
        /// <param name="assunto"></param>
        /// <param name="msg"></param>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Boolean EnviaEmail(string emailDest, string assunto, string msg, string pathFile)
        {
            // Sends a plain-text message to one recipient through the SMTP settings under
            // HKEY_CURRENT_USER\nfseAbrasf\eMail, attaching the files listed in pathFile. It
            // returns true once Send completes and false after showing any error. The key is
            // opened before the try so the finally block can close it on every exit path.
            RegistryKey oRegistryKey = Registry.CurrentUser.OpenSubKey(@"nfseAbrasf\eMail", true);
            // Declared outside the try only so it exists before parsing; it holds the port read
            // from the Porta value.
            int porta = 0;
            try
            {

                // pathFile is a semicolon-separated list; entries are trimmed and blanks dropped,
                // so "a.xml; ;b.pdf" yields the two attachments a.xml and b.pdf. A null pathFile
                // throws here and is reported by the catch below as a failed send.
                string[] vFilesAttach = pathFile.Split(';');
                ArrayList AFiles = new ArrayList();
                for (int iArray = 0; iArray < vFilesAttach.Length; iArray++)
                {
                    if (!string.IsNullOrEmpty(vFilesAttach[iArray].Trim()))
                        AFiles.Add((vFilesAttach[iArray].Trim()));
                }

                // Porta must parse as an integer once CRLF is removed; a non-numeric or missing
                // value throws and ends in the catch with false. A missing eMail key makes this
                // first GetValue throw on the null key the same way.
                porta = int.Parse(oRegistryKey.GetValue("Porta").ToString().Replace("\r\n", ""));
                using SmtpClient smtp = new SmtpClient(oRegistryKey.GetValue("ServidorSMTP").ToString().Replace("\r\n", ""), porta);
                // SSL is enabled only when the stored value is exactly "1"; any other text,
                // including "true", leaves it off.
                smtp.EnableSsl = (oRegistryKey.GetValue("SSL").ToString().Replace("\r\n", "") == "1");
                // The eMail value serves both as the login user and as the sender address, paired
                // with the Senha value as password.
                smtp.Credentials = new NetworkCredential(oRegistryKey.GetValue("eMail").ToString().Replace("\r\n", ""), oRegistryKey.GetValue("Senha").ToString().Replace("\r\n", ""));
                using MailMessage mensagem = new MailMessage();
                // Sender and From use the same address with the NomeExibicao display name.
                mensagem.Sender = new MailAddress(oRegistryKey.GetValue("eMail").ToString().Replace("\r\n", ""), oRegistryKey.GetValue("NomeExibicao").ToString().Replace("\r\n", ""));
                mensagem.From = new MailAddress(oRegistryKey.GetValue("eMail").ToString().Replace("\r\n", ""), oRegistryKey.GetValue("NomeExibicao").ToString().Replace("\r\n", ""));
                // The destination address doubles as its own display name; a malformed address
                // makes the MailAddress constructor throw, so nothing is sent.
                mensagem.To.Add(new MailAddress(emailDest, emailDest));
                mensagem.Subject = assunto;
                mensagem.Body = msg;
                // The body is sent as plain text, so any markup in msg reaches the recipient as
                // literal characters.
                mensagem.IsBodyHtml = false;
                mensagem.Priority = MailPriority.Normal;
                // AFiles is already empty for an empty pathFile, so this guard only skips the
                // loop. Each Attachment opens its file, and one missing file aborts the whole send
                // through the catch.
                if ((pathFile != "") && (pathFile != null))
                {
                    foreach (String arquivo in AFiles)
                    {
                        Attachment anexo = new Attachment(arquivo);
                        mensagem.Attachments.Add(anexo);
                    }
                }
                // Send is synchronous; true is returned only if it completes without an exception.
                smtp.Send(mensagem);
                return true;
            }
            catch (Exception e)
            {
                // Shows both the short message and the full exception text with its stack trace
                // before reporting false.
                MessageBox.Show("Erro: " + e.Message + "\r\nDetalhes: " + e.ToString() + "\r\n", "NFSe", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // The null-conditional close covers a missing eMail key, where OpenSubKey returned
                // null and the first GetValue already threw inside the try.
                oRegistryKey?.Close();
            }
        }

        /// <summary>
        /// Método que envia o RPS para gerar a NFSe
        /// </summary>
        /// <param name="tpAmb"></param>
        /// <param name="CodMunicipio"></param>
        /// <param name="pathPrincipal"></param>
        /// <param name="stringXML"></param>
        /// <param name="noSerieCert"></param>
        /// <param name="CNPJ"></param>
        /// <param name="NumeroRPS"></param>
        /// <returns></returns>
        public string GerarNfseEnvio(int tpAmb, int CodMunicipio, string pathPrincipal, string stringXML, string noSerieCert, string CNPJ, string NumeroRPS, string usuario = "", string senha = "")
        {
            // Signs the RPS in stringXML, checks it against the municipality schema, sends it for
            // invoice generation and returns the outcome as a ||-separated string. pathPrincipal
            // is the base folder for signed files, schemas and replies. usuario and senha are
            // forwarded only by the 3539400 branch. A municipality code other than the three
            // handled leaves this empty, so the method returns an empty string without contacting
            // any service.
            string msgRetorno = string.Empty;
            string pathAssinado = string.Empty;
            // Holds the input markup first and the signed markup later in the 3520509 and 3506003
            // branches.
            string conteudoXML = string.Empty;
            string retornoNFSe = string.Empty;
            // Collects one line per service error message for the erro|| result.
            string sMensagemErros = string.Empty;
            string nomeXML = string.Empty;
            string pathRetorno = string.Empty;
            string urlWebService = string.Empty;
            // Reused for each tag search on the reloaded reply.
            XmlNodeList nodes = null;
            util util = new util();

            Certificado certificado = new Certificado();
            // The certificate found by serial number is used both to sign the XML and as the TLS
            // client certificate of each proxy.
            X509Certificate2 certificadoAssinatura = certificado.BuscaNroSerie(noSerieCert);
            // Strips CRLF from the caller's folder. This runs before the try, so a null
            // pathPrincipal throws out of the method instead of becoming an erro|| result.
            pathPrincipal = pathPrincipal.Replace("\r\n", "");
            try
            {
                // Verify builds the certificate chain with the default policy; an expired or
                // untrusted certificate gets the invalid-certificate message below without any
                // signing or network call. If the lookup returned null, this call throws and the
                // outer catch reports the same wording plus the exception text.
                if (certificadoAssinatura.Verify())
                {
                    #region Indaiatuba - código -> 3520509 / cód. Int -> 3
                    // Branch for municipality code 3520509, whose proxy takes a separate header
                    // string plus the signed XML as a string.
                    if (CodMunicipio == 3520509) // código de Indaiatuba - 3520509
                    {
                        // tpAmb 1 selects the endpoint whose path says producao; every other
                        // value, not just 2, selects homologacao. The same rule holds in every
                        // branch of every method and in StatusServico.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://deiss.indaiatuba.sp.gov.br/producao/nfse?wsdl";
                        }
                        else
                        {
                            urlWebService = "https://deiss.indaiatuba.sp.gov.br/homologacao/nfse?wsdl";
                        }

                        // The proxy gets the endpoint, the client certificate for the TLS
                        // handshake and a 60000 ms (60 s) timeout before any call is made.
                        NfseIndaiatuba.NfseWebServiceService GerarNfse = new NfseIndaiatuba.NfseWebServiceService();
                        GerarNfse.Url = urlWebService;
                        GerarNfse.ClientCertificates.Add(certificadoAssinatura);
                        GerarNfse.Timeout = 60000;

                        try
                        {
                           // StatusServico shows its own alert on failure, so the caller gets only
                           // an empty string here, which is distinct from every erro|| result.
                           if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            // Reply file name, e.g. CNPJ 123 and RPS 15 give
                            // 123-rps15-retorno.xml.
                            nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                            XmlDocument xDoc = new XmlDocument();
                            XmlDocument xDocEnviar = new XmlDocument();

                            // Loading first makes malformed input fail with an XmlException,
                            // caught by the outer branch catch, before anything is signed;
                            // InnerXml is the document as re-serialized by XmlDocument.
                            xDoc.LoadXml(stringXML);
                            conteudoXML = xDoc.InnerXml;

                            // msgRetorno temporarily holds the ABRASF header with version 1.00
                            // that this proxy takes as its first argument; every later path
                            // overwrites it with the final result.
                            msgRetorno = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\">";
                            msgRetorno += "<versaoDados>1.00</versaoDados>";
                            msgRetorno += "</cabecalho>";

                            #region Validar assinatura + validar schema
                            try
                            {
                                // AssinarXML receives the element to sign, its parent element, the
                                // CNPJ and the RPS number, and returns the path of the signed file
                                // that the following steps read.
                                pathAssinado = util.AssinarXML(pathPrincipal, conteudoXML, certificadoAssinatura, "InfDeclaracaoPrestacaoServico", "Rps", CNPJ, NumeroRPS);
                                // A schema failure returns an empty string at once, without the
                                // erro|| prefix, so the caller sees the same value as for a failed
                                // status check.
                                if (!util.ValidarXml(pathAssinado, pathPrincipal, (pathPrincipal == String.Empty ? Application.StartupPath : pathPrincipal) + @"\nfseAbrasf\schemas\Indaiatuba\nfse.xsd", "Rps"))
                                {
                                    return "";
                                }

                                // The signed XML is read back from disk and parsed, so the proxy
                                // receives as InnerXml exactly the content that was signed and
                                // validated.
                                StreamReader objReader = System.IO.File.OpenText(pathAssinado);
                                conteudoXML = objReader.ReadToEnd();
                                objReader.Close();

                                xDocEnviar.LoadXml(conteudoXML);
                                #endregion Validar assinatura + validar schema

                                #region nfseAbrasf.NfseIndaiatuba.GerarNfse
                                // Synchronous call bounded by the 60 s timeout; the result is the
                                // raw reply XML string.
                                retornoNFSe = GerarNfse.GerarNfse(msgRetorno, xDocEnviar.InnerXml);
                                #endregion nfseAbrasf.NfseIndaiatuba.GerarNfse

                                
                                #region salva xml
                                // Replies go to a subfolder named with format {00:MMyyyy},
                                // two-digit month followed by four-digit year, below
                                // arquivos\retornos. util.Diretorio must report both levels
                                // available before anything is written.
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    // An existing reply for the same CNPJ and RPS in the same
                                    // month folder is deleted and replaced, so only the latest
                                    // attempt is kept there.
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(retornoNFSe);
                                    // Close flushes the text to disk before the file is reloaded
                                    // below; the Dispose after it has nothing left to release.
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion salva xml

                                #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                // The outcome is decided from the file just written, not from
                                // retornoNFSe in memory, so the write above must have happened for
                                // the result to reflect this reply.
                                xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                // A reply containing any InfNfse element counts as an issued
                                // invoice.
                                nodes = xDoc.GetElementsByTagName("InfNfse");

                                if (nodes.Count > 0)
                                {
                                    // The issued reply is copied under arquivos\procNFSe with the
                                    // -procNFSe.xml suffix, in the same month layout, replacing an
                                    // earlier copy for that CNPJ and RPS.
                                    pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\procNFSe";
                                    nomeXML = CNPJ + "-rps" + NumeroRPS + "-procNFSe.xml";

                                    if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                    {
                                        if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                        {
                                            System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        }
                                        System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        _WriterMsgXMLEnvio.Write(retornoNFSe);
                                        _WriterMsgXMLEnvio.Close();
                                        _WriterMsgXMLEnvio.Dispose();

                                    }

                                    // Success result has three fields: processado, the full reply
                                    // XML and the path of the procNFSe copy; callers split on ||
                                    // to read them.
                                    msgRetorno = "processado||" + retornoNFSe + "||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                }
                                else
                                {
                                    // Without InfNfse, every MensagemRetorno becomes a line
                                    // "Código: <Codigo> - Mensagem: <Mensagem>", so two messages
                                    // give two newline-terminated lines after erro||. A message
                                    // lacking Codigo or Mensagem throws and is reported through
                                    // the catch instead.
                                    nodes = xDoc.GetElementsByTagName("MensagemRetorno");
                                    for (int i = 0; i < nodes.Count; i++)
                                    {
                                        sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + "\n";
                                    }

                                    // A reply with neither InfNfse nor MensagemRetorno yields just
                                    // "erro||" with nothing after it.
                                    msgRetorno = "erro||" + sMensagemErros;
                                }
                                #endregion salva xml
                            }
                            catch (Exception e)
                            {
                                // Failures in signing, reading the signed file, the service call
                                // or the reply filing end here with only the exception message
                                // kept.
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }

                        }
                        catch (Exception e)
                        {
                            // Catches failures before the inner block, such as malformed stringXML
                            // in the LoadXml above.
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Indaiatuba

                    #region Fiorilli código -> 3539400 / cód. Int -> 35
                    else if (CodMunicipio == 3539400) // código do Piratininga - 3539400
                    {
                        // Branch for municipality code 3539400, whose proxy exchanges typed
                        // request and response objects and takes usuario and senha on each call
                        // instead of a header string.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://179.127.59.251:8080/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                        }
                        else
                        {
                            urlWebService = "http://fi1.fiorilli.com.br:5663/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                        }
                        
                        // Same proxy setup as the other branches: endpoint, client certificate and
                        // 60 s timeout.
                        NfsePiratininga.IssWebWS GerarNfse = new NfsePiratininga.IssWebWS();
                        GerarNfse.Url = urlWebService;
                        GerarNfse.ClientCertificates.Add(certificadoAssinatura);
                        GerarNfse.Timeout = 60000;

                        try
                        {
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                            XmlDocument xDoc = new XmlDocument();

                            // Parsed only to reject malformed input early; the content that is
                            // sent comes from the signed file, not from this document.
                            xDoc.LoadXml(stringXML);
                            conteudoXML = xDoc.InnerXml;

                            #region Validar assinatura + validar schema
                            try
                            {
                                // Signs the same elements as the 3520509 branch; the returned path
                                // is checked for existence before use.
                                pathAssinado = util.AssinarXML(pathPrincipal, conteudoXML, certificadoAssinatura, "InfDeclaracaoPrestacaoServico", "Rps", CNPJ, NumeroRPS);
                                // Only proceeds when the signed file exists; otherwise the erro||
                                // message below asks the user to check the folder for signed
                                // files.
                                if (File.Exists(pathAssinado))
                                {
                                    // Validated against the nfse.xsd in this branch's own schema
                                    // folder; failure returns an empty string as in the other
                                    // branches.
                                    if (!util.ValidarXml(pathAssinado, pathPrincipal, (pathPrincipal == String.Empty ? Application.StartupPath : pathPrincipal) + @"\nfseAbrasf\schemas\Fiorilli\nfse.xsd", "Rps"))
                                    {
                                        return "";
                                    }
                                    #endregion Validar assinatura + validar schema

                                    // The signed file is deserialized into the proxy's request
                                    // type, so the signature travels inside that object graph
                                    // instead of as a raw string.
                                    NfsePiratininga.GerarNfseEnvio arquivo = util.DeserializarObjeto<NfsePiratininga.GerarNfseEnvio>(pathAssinado);

                                    #region nfseAbrasf.NfsePiratininga.GerarNfse
                                    // Credentials go with each call. The typed response is
                                    // serialized back to XML only so it can be stored and searched
                                    // the same way as the string replies of the other branches.
                                    NfsePiratininga.GerarNfseResposta resposta = GerarNfse.gerarNfse(arquivo, usuario , senha);
                                    string sRetorno = util.SerializarObjeto<NfsePiratininga.GerarNfseResposta>(resposta);
                                    #endregion nfseAbrasf.NfsePiratininga.GerarNfse

                                    #region salva xml
                                    pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";

                                    if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                    {
                                        if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                        {
                                            System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        }

                                        // Written as UTF-16 through Encoding.Unicode; WriteAllText
                                        // adds a byte order mark, which lets XmlDocument.Load
                                        // detect the encoding when the file is reloaded.
                                        System.IO.File.WriteAllText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML, sRetorno, Encoding.Unicode);
                                    }
                                    #endregion salva xml

                                    #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                    xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    // Success is recognised by InfNfse in the serialized response,
                                    // the same test as the string-based branches.
                                    nodes = xDoc.GetElementsByTagName("InfNfse");

                                    if (nodes.Count > 0)
                                    {
                                        pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\procNFSe";
                                        nomeXML = CNPJ + "-rps" + NumeroRPS + "-procNFSe.xml";

                                        if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                        {
                                            if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                            {
                                                System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                            }

                                            // The procNFSe copy is the serialized response, also
                                            // in UTF-16.
                                            System.IO.File.WriteAllText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML, sRetorno, Encoding.Unicode);
                                        }

                                        // Success here carries six fields: processado, the reply
                                        // XML, the procNFSe path, then Numero, Id and
                                        // CodigoVerificacao read from the typed response. If the
                                        // response lacks ListaNfse or CompNfse, the access throws
                                        // and the outcome becomes erro|| even though both files
                                        // were already written.
                                        msgRetorno = "processado||" + sRetorno + "||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML + "||" + resposta.ListaNfse.CompNfse.Nfse.InfNfse.Numero.ToString() + "||" + resposta.ListaNfse.CompNfse.Nfse.InfNfse.Id.ToString() + "||" + resposta.ListaNfse.CompNfse.Nfse.InfNfse.CodigoVerificacao.ToString();
                                    }
                                    else
                                    {
                                        // Error lines are built as in the other branches.
                                        nodes = xDoc.GetElementsByTagName("MensagemRetorno");
                                        for (int i = 0; i < nodes.Count; i++)
                                        {
                                            sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + "\n";
                                            // A "Correção:" part is added only when Correcao is
                                            // the message's last child; a Correcao placed
                                            // elsewhere is not reported.
                                            if(nodes[i].LastChild.Name == "Correcao")
                                                sMensagemErros += "Correção: " + nodes[i]["Correcao"].InnerText;
                                        }

                                        msgRetorno = "erro||" + sMensagemErros;
                                    }
                                    #endregion salva xml
                                }
                                else
                                {
                                    // Reached when AssinarXML returned a path that does not exist.
                                    msgRetorno = "erro||O Arquivo não pode ser assinado corretamente! Verifique o caminho da pasta onde os arquivos assinados são gerados.";
                                }
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Fiorilli

                    #region Bauru código -> 3506003 / cód. Int -> 3
                    else if (CodMunicipio == 3506003) // código do Bauru - 3506003
                    {
                        // Branch for municipality code 3506003, whose proxy takes the signed XML
                        // as its only argument, with no header and no credentials.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://tributario.bauru.sp.gov.br/services/Abrasf23?wsdl";
                        }
                        else
                        {
                            urlWebService = "http://tbhomologacao.bauru.sp.gov.br/services/Abrasf23?wsdl";
                        }
                        
                        NfseBauru.Abrasf23 GerarNfse = new NfseBauru.Abrasf23();
                        GerarNfse.Url = urlWebService;
                        GerarNfse.ClientCertificates.Add(certificadoAssinatura);
                        GerarNfse.Timeout = 60000;

                        try
                        {
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                            XmlDocument xDoc = new XmlDocument();
                            XmlDocument xDocEnviar = new XmlDocument();

                            xDoc.LoadXml(stringXML);
                            conteudoXML = xDoc.InnerXml;

                            #region Validar assinatura + validar schema
                            try
                            {
                                pathAssinado = util.AssinarXML(pathPrincipal, conteudoXML, certificadoAssinatura, "InfDeclaracaoPrestacaoServico", "Rps", CNPJ, NumeroRPS);
                                // Validated against this branch's own nfse.xsd; from reading back
                                // the signed file to filing the reply, the flow matches the
                                // 3520509 branch.
                                if (!util.ValidarXml(pathAssinado, pathPrincipal, (pathPrincipal == String.Empty ? Application.StartupPath : pathPrincipal) + @"\nfseAbrasf\schemas\Bauru\nfse.xsd", "Rps"))
                                {
                                    return "";
                                }

                                StreamReader objReader = System.IO.File.OpenText(pathAssinado);
                                conteudoXML = objReader.ReadToEnd();
                                objReader.Close();

                                xDocEnviar.LoadXml(conteudoXML);
                                #endregion Validar assinatura + validar schema

                                #region nfseAbrasf.NfseBauru.GerarNfse
                                // The reply string is stored and checked exactly as in the 3520509
                                // branch.
                                retornoNFSe = GerarNfse.gerarNfse(xDocEnviar.InnerXml);
                                #endregion nfseAbrasf.NfseBauru.GerarNfse

                                #region salva xml
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(retornoNFSe);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion salva xml

                                #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                nodes = xDoc.GetElementsByTagName("InfNfse");

                                if (nodes.Count > 0)
                                {
                                    pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\procNFSe";
                                    nomeXML = CNPJ + "-rps" + NumeroRPS + "-procNFSe.xml";

                                    if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                    {
                                        if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                        {
                                            System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        }
                                        System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        _WriterMsgXMLEnvio.Write(retornoNFSe);
                                        _WriterMsgXMLEnvio.Close();
                                        _WriterMsgXMLEnvio.Dispose();

                                    }

                                    // Same three-field success result as the 3520509 branch.
                                    msgRetorno = "processado||" + retornoNFSe + "||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                }
                                else
                                {
                                    nodes = xDoc.GetElementsByTagName("MensagemRetorno");
                                    for (int i = 0; i < nodes.Count; i++)
                                    {
                                        sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + "\n";
                                    }

                                    msgRetorno = "erro||" + sMensagemErros;
                                }
                                #endregion salva xml
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Bauru                    
                }
                else
                {
                    // Verify returned false: no signing or network call happens, and the message
                    // asks the user to check the certificate.
                    msgRetorno = "erro|| - Mensagem: O certificado digital é inválido ou está vencido. \n\n Favor verificar.";
                }
            }
            catch(Exception e)
            {
                // Any exception escaping the branch blocks is reported with the certificate
                // wording and the exception message appended.
                msgRetorno = "erro|| - Mensagem: O certificado digital é inválido ou está vencido. \n\n" + e.Message + "\n\n Favor verificar.";
            }
            // Empty when no branch matched the municipality code.
            return msgRetorno;
        }


        /// <summary>
        /// Método que Cancela a NFSe ja emitida
        /// </summary>
        /// <param name="tpAmb"></param>
        /// <param name="CodMunicipio"></param>
        /// <param name="stringXML"></param>
        /// <param name="noSerieCert"></param>
        /// <param name="CNPJ"></param>
        /// <param name="NumeroRPS"></param>
        /// <returns></returns>
        public string CancelarNfseEnvio(int tpAmb, int CodMunicipio, string pathPrincipal, string stringXML, string noSerieCert, string CNPJ, string NumeroRPS, string usuario = "", string senha = "")
        {
            // Signs the cancellation request in stringXML and sends it to the municipality
            // service. It returns processado||… when the reply contains Confirmacao and erro||…
            // otherwise. Unlike generation there is no schema validation, and pathPrincipal is
            // used as given, without CRLF stripping. An unmatched municipality code again yields
            // an empty string.
            string msgRetorno = string.Empty;
            string pathAssinado = string.Empty;
            string conteudoXML = string.Empty;
            string retornoCancelado = string.Empty;
            string nomeXML = string.Empty;
            string pathRetorno = string.Empty;
            XmlNodeList nodes = null;
            string sMensagemErros = string.Empty;
            string urlWebService;
            util util = new util();

            Certificado certificado = new Certificado();
            // One certificate serves for signing and for the TLS client certificate of every proxy
            // below.
            X509Certificate2 certificadoAssinatura = certificado.BuscaNroSerie(noSerieCert);

            try
            {
                // Same certificate gate as generation; false gives the invalid-certificate message
                // below.
                if (certificadoAssinatura.Verify())
                {
                    #region Indaiatuba - código -> 3520509 / cód. Int -> 3
                    // 3520509: the signed request is sent as a string together with the version
                    // 1.00 header.
                    if (CodMunicipio == 3520509) // código de Indaiatuba - 3520509
                    {
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://deiss.indaiatuba.sp.gov.br/producao/nfse?wsdl";
                        }
                        else
                        {
                            urlWebService = "https://deiss.indaiatuba.sp.gov.br/homologacao/nfse?wsdl";
                        }

                        NfseIndaiatuba.NfseWebServiceService CancelarNfse = new NfseIndaiatuba.NfseWebServiceService();
                        CancelarNfse.Url = urlWebService;
                        CancelarNfse.ClientCertificates.Add(certificadoAssinatura);
                        CancelarNfse.Timeout = 60000;

                        try
                        {
                            // A failed status check returns an empty string, after StatusServico
                            // has shown its alert.
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            XmlDocument xDoc = new XmlDocument();
                            XmlDocument xDocEnviar = new XmlDocument();

                            xDoc.LoadXml(stringXML);
                            conteudoXML = xDoc.InnerXml;

                            // The header is built in msgRetorno and overwritten by the result on
                            // every later path.
                            msgRetorno = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\">";
                            msgRetorno += "<versaoDados>1.00</versaoDados>";
                            msgRetorno += "</cabecalho>";

                            #region Validar assinatura + validar schema
                            // Signs InfPedidoCancelamento inside Pedido; CNPJ and RPS number are
                            // passed along, and the returned path points to the signed file read
                            // next.
                            pathAssinado = util.AssinarXML(pathPrincipal, conteudoXML, certificadoAssinatura, "InfPedidoCancelamento", "Pedido", CNPJ, NumeroRPS);

                            // Read back and reparsed so InnerXml carries exactly what was signed.
                            StreamReader objReader = System.IO.File.OpenText(pathAssinado);
                            conteudoXML = objReader.ReadToEnd();
                            objReader.Close();

                            xDocEnviar.LoadXml(conteudoXML);
                            #endregion Validar assinatura + validar schema

                            #region nfseAbrasf.NfseIndaiatuba.GerarNfse
                            try
                            {
                                // Synchronous call bounded by the 60 s timeout; the reply is raw
                                // XML text.
                                retornoCancelado = CancelarNfse.CancelarNfse(msgRetorno, xDocEnviar.InnerXml);

                                #region salva xml
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                // Cancellation replies get their own -retornoCancelado.xml suffix,
                                // so they do not replace the generation reply for the same RPS.
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-retornoCancelado.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(retornoCancelado);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion salva xml

                                #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                // Reloaded from disk, so the outcome depends on the write above.
                                xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                // A Confirmacao element anywhere in the reply means the
                                // cancellation was accepted.
                                nodes = xDoc.GetElementsByTagName("Confirmacao");

                                if (nodes.Count > 0)
                                {
                                    pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\procNFSe";
                                    // Accepted cancellations are copied to procNFSe as
                                    // -Cancelado.xml, beside the -procNFSe.xml copy of the issued
                                    // invoice when both fall in the same month.
                                    nomeXML = CNPJ + "-rps" + NumeroRPS + "-Cancelado.xml";

                                    if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                    {
                                        if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                        {
                                            System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        }
                                        System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        _WriterMsgXMLEnvio.Write(retornoCancelado);
                                        _WriterMsgXMLEnvio.Close();
                                        _WriterMsgXMLEnvio.Dispose();

                                    }

                                    // Three fields: processado, the reply XML and the path of the
                                    // procNFSe copy.
                                    msgRetorno = "processado||" + retornoCancelado + "||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                }
                                else
                                {
                                    nodes = xDoc.GetElementsByTagName("MensagemRetorno");
                                    for (int i = 0; i < nodes.Count; i++)
                                    {
                                        // Error lines also carry a Solução part; the
                                        // null-conditional turns a missing Correcao into empty
                                        // text after the label instead of an exception.
                                        sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + " - Solução: " + nodes[i]["Correcao"]?.InnerText + "\n";
                                    }

                                    msgRetorno = "erro||" + sMensagemErros;
                                }
                                #endregion salva xml
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }
                            #endregion nfseAbrasf.NfseIndaiatuba.GerarNfse

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Indaiatuba

                    #region Fiorilli código -> 3539400 / cód. Int -> 35
                    else if (CodMunicipio == 3539400) // código do Piratininga - 3539400
                    {
                        // 3539400: typed request and response objects with per-call usuario and
                        // senha, as in generation, but without the existence check on the signed
                        // file and without schema validation.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://179.127.59.251:8080/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                        }
                        else
                        {
                            urlWebService = "http://fi1.fiorilli.com.br:5663/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                        }
                        
                        NfsePiratininga.IssWebWS CancelarNfse = new NfsePiratininga.IssWebWS();
                        CancelarNfse.Url = urlWebService;
                        CancelarNfse.ClientCertificates.Add(certificadoAssinatura);
                        CancelarNfse.Timeout = 60000;

                        try
                        {
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            // The reply of this branch uses the same -retorno.xml name as the
                            // generation reply, replacing it when both fall in the same month
                            // folder.
                            nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                            XmlDocument xDoc = new XmlDocument();

                            xDoc.LoadXml(stringXML);
                            conteudoXML = xDoc.InnerXml;

                            #region Validar assinatura + validar schema
                            try
                            {
                                // Signs InfPedidoCancelamento inside Pedido, as in the other
                                // branches.
                                pathAssinado = util.AssinarXML(pathPrincipal, conteudoXML, certificadoAssinatura, "InfPedidoCancelamento", "Pedido", CNPJ, NumeroRPS);
                                #endregion Validar assinatura + validar schema

                                // Deserializing throws if AssinarXML did not leave a readable
                                // file, which ends in the catch with an erro|| message.
                                NfsePiratininga.CancelarNfseEnvio arquivo = util.DeserializarObjeto<NfsePiratininga.CancelarNfseEnvio>(pathAssinado);

                                #region nfseAbrasf.NfsePiratininga.GerarNfse
                                // Credentials travel with the call; the typed response is
                                // serialized right after so it can be stored as XML.
                                NfsePiratininga.CancelarNfseResposta resposta = CancelarNfse.cancelarNfse(arquivo, usuario, senha);
                                string sRetorno = util.SerializarObjeto<NfsePiratininga.CancelarNfseResposta>(resposta);
                                #endregion nfseAbrasf.NfsePiratininga.GerarNfse

                                #region salva xml
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }

                                    // Stored as UTF-16 with a byte order mark for the reload
                                    // below.
                                    System.IO.File.WriteAllText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML, sRetorno, Encoding.Unicode);
                                }
                                #endregion salva xml

                                #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                // Success test is the same Confirmacao search as the string-based
                                // branches.
                                nodes = xDoc.GetElementsByTagName("Confirmacao");

                                if (nodes.Count > 0)
                                {
                                    // Accepted cancellations are written as -cancelado.xml.
                                    // pathRetorno still points at arquivos\retornos, so this copy
                                    // goes to the retornos month folder, not to procNFSe.
                                    nomeXML = CNPJ + "-rps" + NumeroRPS + "-cancelado.xml";

                                    if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                    {
                                        if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                        {
                                            System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        }

                                        System.IO.File.WriteAllText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML, sRetorno, Encoding.Unicode);
                                    }

                                    // Three fields: processado, the serialized reply and the path
                                    // of the -cancelado.xml copy; no invoice numbers are added.
                                    msgRetorno = "processado||" + sRetorno + "||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                }
                                else
                                {
                                    // Error lines in this branch have no Solução part.
                                    nodes = xDoc.GetElementsByTagName("MensagemRetorno");
                                    for (int i = 0; i < nodes.Count; i++)
                                    {
                                        sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + "\n";
                                    }

                                    msgRetorno = "erro||" + sMensagemErros;
                                }
                                #endregion salva xml
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Fiorilli

                    #region Bauru código -> 3506003 / cód. Int -> 3
                    else if (CodMunicipio == 3506003) // código do Bauru - 3506003
                    {
                        // 3506003: single-argument cancelarNfse with the signed XML string,
                        // otherwise the same flow and file names as the 3520509 branch.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://tributario.bauru.sp.gov.br/services/Abrasf23?wsdl";
                        }
                        else
                        {
                            urlWebService = "http://tbhomologacao.bauru.sp.gov.br/services/Abrasf23?wsdl";
                        }
                        
                        NfseBauru.Abrasf23 CancelarNfse = new NfseBauru.Abrasf23();
                        CancelarNfse.Url = urlWebService;
                        CancelarNfse.ClientCertificates.Add(certificadoAssinatura);
                        CancelarNfse.Timeout = 60000;

                        try
                        {
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            XmlDocument xDoc = new XmlDocument();
                            XmlDocument xDocEnviar = new XmlDocument();

                            xDoc.LoadXml(stringXML);
                            conteudoXML = xDoc.InnerXml;

                            #region Validar assinatura + validar schema
                            pathAssinado = util.AssinarXML(pathPrincipal, conteudoXML, certificadoAssinatura, "InfPedidoCancelamento", "Pedido", CNPJ, NumeroRPS);

                            StreamReader objReader = System.IO.File.OpenText(pathAssinado);
                            conteudoXML = objReader.ReadToEnd();
                            objReader.Close();

                            xDocEnviar.LoadXml(conteudoXML);
                            #endregion Validar assinatura + validar schema

                            #region nfseAbrasf.NfseBauru.GerarNfse
                            try
                            {
                                // No header; the signed markup is the only argument.
                                retornoCancelado = CancelarNfse.cancelarNfse(xDocEnviar.InnerXml);

                                #region salva xml
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-retornoCancelado.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(retornoCancelado);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion salva xml

                                #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                // Same Confirmacao test and -Cancelado.xml copy as the 3520509
                                // branch.
                                nodes = xDoc.GetElementsByTagName("Confirmacao");

                                if (nodes.Count > 0)
                                {
                                    pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\procNFSe";
                                    nomeXML = CNPJ + "-rps" + NumeroRPS + "-Cancelado.xml";

                                    if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                    {
                                        if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                        {
                                            System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        }
                                        System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                        _WriterMsgXMLEnvio.Write(retornoCancelado);
                                        _WriterMsgXMLEnvio.Close();
                                        _WriterMsgXMLEnvio.Dispose();

                                    }

                                    msgRetorno = "processado||" + retornoCancelado + "||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                }
                                else
                                {
                                    nodes = xDoc.GetElementsByTagName("MensagemRetorno");
                                    for (int i = 0; i < nodes.Count; i++)
                                    {
                                        // A missing Correcao gives an empty Solução part through
                                        // the null-conditional.
                                        sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + " - Solução: " + nodes[i]["Correcao"]?.InnerText + "\n";
                                    }

                                    msgRetorno = "erro||" + sMensagemErros;
                                }
                                #endregion salva xml
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }
                            #endregion nfseAbrasf.NfseBauru.GerarNfse

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Bauru

                }
                else
                {
                    // Verify returned false, so nothing is signed or sent.
                    msgRetorno = "erro|| - Mensagem: O certificado digital é inválido ou está vencido. \n\n Favor verificar.";
                }
            }
            catch (Exception e)
            {
                // This outer catch reports only the exception message, without the certificate
                // wording used by GerarNfseEnvio.
                msgRetorno = "erro|| - Mensagem: " + e.Message + "\n\n Favor verificar.";
            }
            return msgRetorno;
        }

        /// <summary>
        /// Método que envia uma nota Fiscal para Substitui uma outra
        /// </summary>
        /// <param name="tpAmb"></param>
        /// <param name="CodMunicipio"></param>
        /// <param name="noSerieCert"></param>
        /// <param name="CNPJ"></param>
        /// <param name="NumeroRPS"></param>
        /// <param name="stringXMLPedidoCancel"></param>
        /// <param name="stringXMLRpsSubstituir"></param>
        /// <returns></returns>
        public string SubstituirNfseEnvio(int tpAmb, int CodMunicipio, string pathPrincipal, string noSerieCert, string CNPJ, string NumeroRPS, string stringXMLPedidoCancel, string stringXMLRpsSubstituir, string usuario = "", string senha = "")
        {
            // Replaces an issued invoice: signs a cancellation request and a new RPS separately,
            // wraps both in a SubstituirNfseEnvio envelope and sends it. pathPrincipal is the base
            // folder for the saved envelope and replies. If the reply holds neither
            // MensagemRetorno nor RetSubstituicao, msgRetorno stays empty and the caller gets an
            // empty string, as for an unmatched municipality code or a failed status check.
            string msgRetorno = string.Empty;
            string dadosAssinado = string.Empty;
            string pedidoAssinado = string.Empty;
            string rpsAssinado = string.Empty;
            string conteudoXML = string.Empty;
            string retornoSubstituir = string.Empty;
            XmlNodeList nodes = null;
            // Shared by all branches to reload the stored reply.
            XmlDocument xDocRetorno = new XmlDocument();
            string sMensagemErros = string.Empty;
            string nomeXML = string.Empty;
            string pathRetorno = string.Empty;
            // The header is kept apart from msgRetorno, so msgRetorno stays empty until an outcome
            // is known.
            string cabecalho = string.Empty;
            // Holds the envelope markup; the 3539400 branch later reuses it for the path of the
            // saved envelope.
            string fileEnvio = string.Empty;

            string urlWebService;
            Certificado certificado = new Certificado();
            util util = new util();
            // The same certificate signs all three parts and authenticates each proxy.
            X509Certificate2 certificadoAssinatura = certificado.BuscaNroSerie(noSerieCert);

            try
            {
                // Same certificate gate as the other web methods.
                if (certificadoAssinatura.Verify())
                {
                    #region Indaiatuba - código -> 3520509 / cód. Int -> 3
                    // 3520509: the envelope is signed as a whole on top of the two inner
                    // signatures and sent as a string together with the header.
                    if (CodMunicipio == 3520509) // código de Indaiatuba - 3520509
                    {
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://deiss.indaiatuba.sp.gov.br/producao/nfse?wsdl";
                        }
                        else
                        {
                            urlWebService = "https://deiss.indaiatuba.sp.gov.br/homologacao/nfse?wsdl";
                        }

                        NfseIndaiatuba.NfseWebServiceService SubstituirNfse = new NfseIndaiatuba.NfseWebServiceService();
                        SubstituirNfse.Url = urlWebService;
                        SubstituirNfse.ClientCertificates.Add(certificadoAssinatura);
                        SubstituirNfse.Timeout = 60000;

                        try
                        {
                            // Status check before any signing; failure gives an empty string.
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            #region Assinar
                            cabecalho = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\">";
                            cabecalho += "<versaoDados>1.00</versaoDados>";
                            cabecalho += "</cabecalho>";

                            // The envelope is built by string concatenation: XML declaration, root
                            // element in the ABRASF namespace, then a SubstituicaoNfse element
                            // whose Id is the fixed text SUBS_ in this branch.
                            fileEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            fileEnvio += "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                            fileEnvio += "<SubstituicaoNfse Id=\"SUBS_\">";


                            XmlDocument xDocPedido = new XmlDocument();
                            // Parsing the cancellation XML first makes malformed input fail with
                            // an XmlException before anything is signed.
                            xDocPedido.LoadXml(stringXMLPedidoCancel);
                            conteudoXML = xDocPedido.InnerXml;

                            // AssinarXMLSubstituido returns the signed fragment as a string,
                            // appended directly inside SubstituicaoNfse; appended first, the
                            // cancellation request precedes the RPS.
                            pedidoAssinado = util.AssinarXMLSubstituido(conteudoXML, certificadoAssinatura, "InfPedidoCancelamento", "Pedido");
                            fileEnvio += pedidoAssinado;


                            XmlDocument xDocRps = new XmlDocument();
                            xDocRps.LoadXml(stringXMLRpsSubstituir);
                            conteudoXML = xDocRps.InnerXml;
                            
                            // The new RPS is signed on InfDeclaracaoPrestacaoServico inside Rps
                            // and appended after the cancellation request.
                            rpsAssinado = util.AssinarXMLSubstituido(conteudoXML, certificadoAssinatura, "InfDeclaracaoPrestacaoServico", "Rps");
                            fileEnvio += rpsAssinado;


                            fileEnvio += "</SubstituicaoNfse>";
                            fileEnvio += "</SubstituirNfseEnvio>";

                            // The closed envelope is signed once more, on SubstituicaoNfse inside
                            // SubstituirNfseEnvio, so the document sent carries three signatures.
                            dadosAssinado = util.AssinarXMLSubstituido(fileEnvio, certificadoAssinatura, "SubstituicaoNfse", "SubstituirNfseEnvio");

                            #endregion Assinar

                            #region nfseAbrasf.NfseIndaiatuba.GerarNfse
                            try
                            {
                                #region salva xml - MockPedidoCanceleletronicoXmlAssinado
                                // Before sending, the fully signed envelope is saved under
                                // arquivos\assinados\substituidos with the -substituido.xml
                                // suffix, replacing an older one for the same CNPJ and RPS in the
                                // same month.
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\assinados\substituidos";
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-substituido.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(dadosAssinado);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion

                                // The header and the signed envelope go as two strings; the reply
                                // is raw XML.
                                retornoSubstituir = SubstituirNfse.SubstituirNfse(cabecalho, dadosAssinado);

                                #region salva xml - retorno
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                // The reply uses the same -retorno.xml name as the generation
                                // reply, replacing that file when both happen in the same month.
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(retornoSubstituir);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion salva xml

                                #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                // Reloaded from disk, so the outcome depends on the write above.
                                xDocRetorno.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                // Errors are checked first here: any MensagemRetorno makes the
                                // outcome erro||, even if the reply also holds a RetSubstituicao.
                                nodes = xDocRetorno.GetElementsByTagName("MensagemRetorno");
                                if (nodes.Count > 0)
                                {
                                    for (int i = 0; i < nodes.Count; i++)
                                    {
                                        sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + "\n";
                                    }

                                    msgRetorno = "erro||" + sMensagemErros;
                                }
                                else
                                {
                                    // With no error messages, a RetSubstituicao element marks
                                    // success.
                                    nodes = xDocRetorno.GetElementsByTagName("RetSubstituicao");
                                    if (nodes.Count > 0)
                                    {
                                        // Success carries only two fields in this branch,
                                        // processado and the path of the stored reply, and no copy
                                        // is made to procNFSe.
                                        msgRetorno = "processado||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                    }
                                }
                                #endregion salva xml
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }
                            #endregion nfseAbrasf.NfseIndaiatuba.GerarNfse

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Indaiatuba

                    #region Fiorilli código -> 3539400 / cód. Int -> 35
                    else if (CodMunicipio == 3539400) // código do Piratininga - 3539400
                    {
                        // 3539400: the two signed fragments are wrapped, but the envelope itself
                        // is not signed again; it is saved to disk and deserialized into the
                        // proxy's request type.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://179.127.59.251:8080/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                        }
                        else
                        {
                            urlWebService = "http://fi1.fiorilli.com.br:5663/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                        }
                       
                        NfsePiratininga.IssWebWS SubstituirNfse = new NfsePiratininga.IssWebWS();
                        SubstituirNfse.Url = urlWebService;
                        SubstituirNfse.ClientCertificates.Add(certificadoAssinatura);
                        SubstituirNfse.Timeout = 60000;

                        try
                        {
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            #region Assinar
                            fileEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            fileEnvio += "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                            // The Id is Sub followed by CNPJ and RPS number, e.g. CNPJ 123 and RPS
                            // 45 give Sub12345.
                            fileEnvio += "<SubstituicaoNfse Id=\"Sub" + CNPJ + NumeroRPS + "\">";

                            XmlDocument xDocPedido = new XmlDocument();
                            xDocPedido.LoadXml(stringXMLPedidoCancel);
                            conteudoXML = xDocPedido.InnerXml;

                            pedidoAssinado = util.AssinarXMLSubstituido(conteudoXML, certificadoAssinatura, "InfPedidoCancelamento", "Pedido");
                            fileEnvio += pedidoAssinado;


                            XmlDocument xDocRps = new XmlDocument();
                            xDocRps.LoadXml(stringXMLRpsSubstituir);
                            conteudoXML = xDocRps.InnerXml;

                            rpsAssinado = util.AssinarXMLSubstituido(conteudoXML, certificadoAssinatura, "InfDeclaracaoPrestacaoServico", "Rps");
                            fileEnvio += rpsAssinado;


                            fileEnvio += "</SubstituicaoNfse>";
                            fileEnvio += "</SubstituirNfseEnvio>";

                            #endregion Assinar

                            #region nfseAbrasf.NfsePiratininga.GerarNfse
                            try
                            {
                                #region salva xml - MockPedidoCanceleletronicoXmlAssinado
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\assinados\substituidos";
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-substituido.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }

                                    // Written as UTF-16 so the file can be deserialized next;
                                    // util.Diretorio must succeed for the file to exist.
                                    System.IO.File.WriteAllText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML, fileEnvio, Encoding.Unicode);
                                }
                                #endregion

                                // fileEnvio now holds the path of the saved envelope instead of
                                // its content.
                                fileEnvio = pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;

                                // Deserialization reads the saved file, so a missing file or
                                // content not matching SubstituirNfseEnvio throws into the catch
                                // below.
                                NfsePiratininga.SubstituirNfseEnvio arquivo = util.DeserializarObjeto<NfsePiratininga.SubstituirNfseEnvio>(fileEnvio);

                                // Credentials go with each call; the typed response is serialized
                                // right after for storage.
                                NfsePiratininga.SubstituirNfseResposta resposta = SubstituirNfse.substituirNfse(arquivo, usuario , senha);
                                string sRetorno = util.SerializarObjeto<NfsePiratininga.SubstituirNfseResposta>(resposta);

                                #region salva xml - retorno
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }

                                    System.IO.File.WriteAllText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML, sRetorno, Encoding.Unicode);
                                }
                                #endregion salva xml

                                #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                xDocRetorno.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                // Errors are checked before success, as in the 3520509 branch.
                                nodes = xDocRetorno.GetElementsByTagName("MensagemRetorno");
                                if (nodes.Count > 0)
                                {
                                    for (int i = 0; i < nodes.Count; i++)
                                    {
                                        sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + "\n";
                                    }

                                    msgRetorno = "erro||" + sMensagemErros;
                                }
                                else
                                {
                                    nodes = xDocRetorno.GetElementsByTagName("RetSubstituicao");
                                    if (nodes.Count > 0)
                                    {
                                        // On success the serialized reply is also copied to
                                        // procNFSe as -procNFSe.xml, replacing the copy made when
                                        // an invoice for this RPS number was generated in the same
                                        // month.
                                        pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\procNFSe";
                                        nomeXML = CNPJ + "-rps" + NumeroRPS + "-procNFSe.xml";

                                        if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                        {
                                            if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                            {
                                                System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                            }

                                            System.IO.File.WriteAllText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML, sRetorno, Encoding.Unicode);
                                        }

                                        // Six fields: processado, the reply XML, the procNFSe
                                        // path, then Numero, Id and CodigoVerificacao of the
                                        // replacing invoice under
                                        // RetSubstituicao.NfseSubstituidora; a missing level there
                                        // throws into the catch.
                                        msgRetorno = "processado||" + sRetorno + "||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML + "||" + resposta.RetSubstituicao.NfseSubstituidora.CompNfse.Nfse.InfNfse.Numero.ToString() + "||" + resposta.RetSubstituicao.NfseSubstituidora.CompNfse.Nfse.InfNfse.Id.ToString() + "||" + resposta.RetSubstituicao.NfseSubstituidora.CompNfse.Nfse.InfNfse.CodigoVerificacao.ToString();
                                    }
                                }
                                #endregion salva xml
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }
                            #endregion nfseAbrasf.NfsePiratininga.GerarNfse

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Fiorilli

                    #region Bauru código -> 3506003 / cód. Int -> 3
                    else if (CodMunicipio == 3506003) // código do Bauru - 3506003
                    {
                        // 3506003: same signing and filing as the 3520509 branch, with a
                        // single-argument substituirNfse and no header; the envelope Id follows
                        // the Sub plus CNPJ plus RPS pattern.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://tributario.bauru.sp.gov.br/services/Abrasf23?wsdl";
                        }
                        else
                        {
                            urlWebService = "http://tbhomologacao.bauru.sp.gov.br/services/Abrasf23?wsdl";
                        }
                        NfseBauru.Abrasf23 SubstituirNfse = new NfseBauru.Abrasf23();
                        SubstituirNfse.Url = urlWebService;
                        SubstituirNfse.ClientCertificates.Add(certificadoAssinatura);
                        SubstituirNfse.Timeout = 60000;

                        try
                        {
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            #region Assinar
                            fileEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            fileEnvio += "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                            fileEnvio += "<SubstituicaoNfse Id=\"Sub" + CNPJ + NumeroRPS + "\">";

                            XmlDocument xDocPedido = new XmlDocument();
                            xDocPedido.LoadXml(stringXMLPedidoCancel);
                            conteudoXML = xDocPedido.InnerXml;

                            pedidoAssinado = util.AssinarXMLSubstituido(conteudoXML, certificadoAssinatura, "InfPedidoCancelamento", "Pedido");
                            fileEnvio += pedidoAssinado;

                            XmlDocument xDocRps = new XmlDocument();
                            xDocRps.LoadXml(stringXMLRpsSubstituir);
                            conteudoXML = xDocRps.InnerXml;

                            rpsAssinado = util.AssinarXMLSubstituido(conteudoXML, certificadoAssinatura, "InfDeclaracaoPrestacaoServico", "Rps");
                            fileEnvio += rpsAssinado;


                            fileEnvio += "</SubstituicaoNfse>";
                            fileEnvio += "</SubstituirNfseEnvio>";

                            // Third signature, over the whole SubstituicaoNfse element.
                            dadosAssinado = util.AssinarXMLSubstituido(fileEnvio, certificadoAssinatura, "SubstituicaoNfse", "SubstituirNfseEnvio");

                            #endregion Assinar

                            #region nfseAbrasf.NfseBauru.GerarNfse
                            try
                            {
                                #region salva xml - MockPedidoCanceleletronicoXmlAssinado
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\assinados\substituidos";
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-substituido.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(dadosAssinado);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion

                                // The signed envelope is the only argument.
                                retornoSubstituir = SubstituirNfse.substituirNfse(dadosAssinado);

                                #region salva xml - retorno
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                nomeXML = CNPJ + "-rps" + NumeroRPS + "-retorno.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(retornoSubstituir);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion salva xml

                                #region verifica retorno da nfse e salva na pasta de enviados nfse process
                                xDocRetorno.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                // Errors are checked first; any MensagemRetorno gives erro||.
                                nodes = xDocRetorno.GetElementsByTagName("MensagemRetorno");
                                if (nodes.Count > 0)
                                {
                                    for (int i = 0; i < nodes.Count; i++)
                                    {
                                        sMensagemErros += "Código: " + nodes[i]["Codigo"].InnerText + " - Mensagem: " + nodes[i]["Mensagem"].InnerText + "\n";
                                    }

                                    msgRetorno = "erro||" + sMensagemErros;
                                }
                                else
                                {
                                    nodes = xDocRetorno.GetElementsByTagName("RetSubstituicao");
                                    if (nodes.Count > 0)
                                    {
                                        // Two-field success result, as in the 3520509 branch.
                                        msgRetorno = "processado||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                    }
                                }
                                #endregion salva xml
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }
                            #endregion nfseAbrasf.NfseBauru.GerarNfse

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Bauru
                }
                else
                {
                    // Verify returned false, so nothing is signed or sent.
                    msgRetorno = "erro|| - Mensagem: O certificado digital é inválido ou está vencido. \n\n Favor verificar.";
                }
            }
            catch (Exception e)
            {
                // Reports only the exception message, without the certificate wording.
                msgRetorno = "erro|| - Mensagem: " + e.Message + "\n\n Favor verificar.";
            }
            return msgRetorno;
        }

        /// <summary>
        /// Método que consulta a NFSe a partir do RPS
        /// </summary>
        /// <param name="tpAmb"></param>
        /// <param name="CodMunicipio"></param>
        /// <param name="pathPrincipal"></param>
        /// <param name="stringXML"></param>
        /// <param name="noSerieCert"></param>
        /// <param name="CNPJ"></param>
        /// <param name="NumeroRPS"></param>
        /// <returns></returns>
        public string ConsultarNfseRpsEnvio(int tpAmb, int CodMunicipio, string noSerieCert, string CNPJ, string NumeroRPS, string pathPrincipal, string stringXML = "", string usuario = "", string senha = "")
        {
            // Queries the invoice issued for an RPS. The parameter order differs from the other
            // web methods: noSerieCert, CNPJ and NumeroRPS come before pathPrincipal, and
            // stringXML is optional. The query is sent unsigned; success means the reply contains
            // a ConsultarNfseRpsResposta element, whose content is not searched for
            // MensagemRetorno.
            string msgRetorno = string.Empty;
            string retornoNFSe = string.Empty;
            string nomeXML = string.Empty;
            string pathRetorno = string.Empty;
            string urlWebService;
            util util = new util();

            Certificado certificado = new Certificado();
            // Used here only as the TLS client certificate, since nothing is signed.
            X509Certificate2 certificadoAssinatura = certificado.BuscaNroSerie(noSerieCert);

            try
            {
                if (certificadoAssinatura.Verify())
                {

                    #region Indaiatuba - código -> 3520509 / cód. Int -> 3
                    // 3520509: the query goes with the header; the default empty stringXML fails
                    // in LoadXml and ends as an erro|| message.
                    if (CodMunicipio == 3520509) // código de Indaiatuba - 3520509
                    {
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://deiss.indaiatuba.sp.gov.br/producao/nfse?wsdl";
                        }
                        else
                        {
                            urlWebService = "https://deiss.indaiatuba.sp.gov.br/homologacao/nfse?wsdl";
                        }

                        NfseIndaiatuba.NfseWebServiceService ConsultarNfseRps = new NfseIndaiatuba.NfseWebServiceService();
                        ConsultarNfseRps.Url = urlWebService;
                        ConsultarNfseRps.ClientCertificates.Add(certificadoAssinatura);
                        ConsultarNfseRps.Timeout = 60000;

                        try
                        {
                            // A failed status check returns an empty string.
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            XmlDocument xDoc = new XmlDocument();

                            // Parsed only to reject malformed XML; the original string, not the
                            // parsed document, is what gets sent.
                            xDoc.LoadXml(stringXML);

                            msgRetorno = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\">";
                            msgRetorno += "<versaoDados>1.00</versaoDados>";
                            msgRetorno += "</cabecalho>";

                            #region nfseAbrasf.NfseIndaiatuba.ConsultarNfseRps
                            try
                            {
                                // The header travels in msgRetorno until the result replaces it.
                                retornoNFSe = ConsultarNfseRps.ConsultarNfsePorRps(msgRetorno, stringXML);
                                #region salva xml do retorno
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                // Each query gets a new file named consulta_ plus a 14-digit
                                // timestamp (day, month, four-digit year, hours, minutes,
                                // seconds), so queries in different seconds never replace each
                                // other and two in the same second keep only the later one.
                                nomeXML = "consulta_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + "-retorno.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(retornoNFSe);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion salva xml do retorno

                                #region verifica retorno da consulta
                                // Reloaded from disk, so the outcome depends on the write above.
                                xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);

                                // Presence of ConsultarNfseRpsResposta anywhere counts as success.
                                if (xDoc.GetElementsByTagName("ConsultarNfseRpsResposta").Count > 0)
                                {
                                    // Two fields: processado and the stored reply path; callers
                                    // read the invoice data from that file.
                                    msgRetorno = "processado||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                }
                                else
                                {
                                    // Otherwise the raw reply text follows erro||.
                                    msgRetorno = "erro||" + retornoNFSe;
                                }
                                #endregion verifica retorno da consulta

                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }
                            #endregion nfseAbrasf.NfseIndaiatuba.ConsultarNfseRps

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Indaiatuba

                    #region Fiorilli código -> 3539400 / cód. Int -> 35
                    else if (CodMunicipio == 3539400) // código do Piratininga - 3539400
                    {
                        // 3539400: stringXML is not parsed up front; it is written to a file and
                        // deserialized into the proxy's request type.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://179.127.59.251:8080/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                        }
                        else
                        {
                            urlWebService = "http://fi1.fiorilli.com.br:5663/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                        }
                        
                        NfsePiratininga.IssWebWS ConsultarNfseRps = new NfsePiratininga.IssWebWS();
                        ConsultarNfseRps.Url = urlWebService;
                        ConsultarNfseRps.ClientCertificates.Add(certificadoAssinatura);
                        ConsultarNfseRps.Timeout = 60000;

                        try
                        {
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            XmlDocument xDoc = new XmlDocument();

                            #region nfseAbrasf.NfsePiratininga.ConsultarNfseRps
                            try
                            {
                                #region salva em arquivo xml a nota gerada
                                // The query XML is saved in arquivos\gerados, not split by month,
                                // as consulta_<CNPJ>rps<RPS>.xml, e.g. consulta_123rps45.xml.
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\gerados";
                                nomeXML = "consulta_" + CNPJ + "rps" + NumeroRPS + ".xml";

                                if (util.Diretorio(pathRetorno))
                                {
                                    if (System.IO.File.Exists(pathRetorno))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + nomeXML);
                                    }

                                    // WriteAllText replaces any existing file of that name,
                                    // writing UTF-16 for the deserializer.
                                    System.IO.File.WriteAllText(pathRetorno + "\\" + nomeXML, stringXML, Encoding.Unicode);
                                }
                                #endregion salva em arquivo xml a nota gerada

                                // Deserialized from the file just written; if util.Diretorio
                                // reported failure and nothing was written, this throws into the
                                // catch.
                                NfsePiratininga.ConsultarNfseRpsEnvio arquivo = util.DeserializarObjeto<NfsePiratininga.ConsultarNfseRpsEnvio>(pathRetorno + "\\" + nomeXML);

                                // Credentials go with each call; the typed response is serialized
                                // right after.
                                NfsePiratininga.ConsultarNfseRpsResposta resposta = ConsultarNfseRps.consultarNfsePorRps(arquivo,usuario,senha);
                                string sRetorno = util.SerializarObjeto<NfsePiratininga.ConsultarNfseRpsResposta>(resposta);

                                #region salva xml do retorno
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                // Replies of this branch are named by CNPJ and RPS, so a repeated
                                // query in the same month replaces the earlier reply.
                                nomeXML = "consulta_" + CNPJ + "rps" + NumeroRPS + "-retorno.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }

                                    System.IO.File.WriteAllText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML, sRetorno, Encoding.Unicode);
                                }
                                #endregion salva xml do retorno

                                #region verifica retorno da consulta
                                xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);

                                if (xDoc.GetElementsByTagName("ConsultarNfseRpsResposta").Count > 0)
                                {
                                    // Six fields: processado, the reply path, then Numero, Id and
                                    // CodigoVerificacao from resposta.CompNfse; a response without
                                    // CompNfse throws and becomes erro||.
                                    msgRetorno = "processado||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML + "||" + resposta.CompNfse.Nfse.InfNfse.Numero.ToString() + "||" + resposta.CompNfse.Nfse.InfNfse.Id.ToString() + "||" + resposta.CompNfse.Nfse.InfNfse.CodigoVerificacao.ToString();
                                }
                                else
                                {
                                    // Otherwise the serialized reply follows erro||.
                                    msgRetorno = "erro||" + sRetorno;
                                }
                                #endregion verifica retorno da consulta
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }
                            #endregion nfseAbrasf.NfsePiratininga.ConsultarNfseRps

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Fiorilli

                    #region Bauru código -> 3506003 / cód. Int -> 3
                    else if (CodMunicipio == 3506003) // código do Bauru - 3506003
                    {
                        // 3506003: like the 3520509 branch, but the unsigned query is the only
                        // argument and no header is sent.
                        if (tpAmb == 1)
                        {
                            urlWebService = "https://tributario.bauru.sp.gov.br/services/Abrasf23?wsdl";
                        }
                        else
                        {
                            urlWebService = "http://tbhomologacao.bauru.sp.gov.br/services/Abrasf23?wsdl";
                        }
                        
                        NfseBauru.Abrasf23 ConsultarNfseRps = new NfseBauru.Abrasf23();
                        ConsultarNfseRps.Url = urlWebService;
                        ConsultarNfseRps.ClientCertificates.Add(certificadoAssinatura);
                        ConsultarNfseRps.Timeout = 60000;

                        try
                        {
                            if (!this.StatusServico(tpAmb, CodMunicipio, noSerieCert)){return "";}

                            XmlDocument xDoc = new XmlDocument();

                            xDoc.LoadXml(stringXML);

                            #region nfseAbrasf.NfseBauru.GerarNfse
                            try
                            {
                                // Synchronous call bounded by the 60 s timeout.
                                retornoNFSe = ConsultarNfseRps.consultarNfsePorRps(stringXML);
                                #region salva xml do retorno
                                pathRetorno = pathPrincipal + @"\nfseAbrasf\arquivos\retornos";
                                // Same per-second timestamp naming as the 3520509 branch.
                                nomeXML = "consulta_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + "-retorno.xml";

                                if (util.Diretorio(pathRetorno) && util.Diretorio(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now)))
                                {
                                    if (System.IO.File.Exists(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML))
                                    {
                                        System.IO.File.Delete(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    }
                                    System.IO.StreamWriter _WriterMsgXMLEnvio = System.IO.File.CreateText(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);
                                    _WriterMsgXMLEnvio.Write(retornoNFSe);
                                    _WriterMsgXMLEnvio.Close();
                                    _WriterMsgXMLEnvio.Dispose();
                                }
                                #endregion salva xml do retorno

                                #region verifica retorno da consulta
                                xDoc.Load(pathRetorno + "\\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML);

                                // Same success test and two-field result as the 3520509 branch.
                                if (xDoc.GetElementsByTagName("ConsultarNfseRpsResposta").Count > 0)
                                {
                                    msgRetorno = "processado||" + pathRetorno + @"\" + String.Format("{00:MMyyyy}", DateTime.Now) + "\\" + nomeXML;
                                }
                                else
                                {
                                    msgRetorno = "erro||" + retornoNFSe;
                                }
                                #endregion verifica retorno da consulta
                            }
                            catch (Exception e)
                            {
                                msgRetorno = "erro|| - Mensagem: " + e.Message;
                            }
                            #endregion nfseAbrasf.NfseBauru.GerarNfse

                        }
                        catch (Exception e)
                        {
                            msgRetorno = "erro|| - Mensagem: " + e.Message;
                        }
                    }
                    #endregion Bauru
                }
                else
                {
                    // Verify returned false, so no query is sent.
                    msgRetorno = "erro|| - Mensagem: O certificado digital é inválido ou está vencido. \n\n Favor verificar.";
                }
            }
            catch (Exception e)
            {
                // Any exception escaping the branch blocks gets the certificate wording plus the
                // exception message.
                msgRetorno = "erro|| - Mensagem: O certificado digital é inválido ou está vencido. \n\n" + e.Message + "\n\n Favor verificar.";
            }
            // Empty when no branch matched or a status check failed.
            return msgRetorno;
        }

        /// <summary>
        /// Opens frmDanfe with environment, municipality code, authorization key and the optional
        /// identifiers set as properties before it is shown. Show is modeless, so the method
        /// returns while the form stays open, and errors the form raises after that are not caught
        /// here; only failures while creating, configuring or showing it reach the message box.
        /// </summary>
        public void ImprimirNFSe(int tpAmb, int CodMunicipio, string ChaveAutorizacao, string CNPJ = "", int NumeroNota = 0, string HashId = "")
        {
            try
            {
                frmDanfe Danfe = new frmDanfe();

                Danfe.tpAmb = tpAmb;
                Danfe.CodMunicipio = CodMunicipio;
                Danfe.ChaveAutorizacao = ChaveAutorizacao;
                Danfe.CNPJ = CNPJ;
                Danfe.NumeroNota = NumeroNota;
                Danfe.HashId = HashId;

                Danfe.Show();
            }
            catch (Exception e)
            {
                MessageBox.Show("Mensagem: " + e.Message + "\n\n Favor verificar.", "Erro");
            }
        }


        /// <summary>
        /// esse método verifica se o site está off
        /// </summary>
        /// <param name="tpAmb"></param>
        /// <param name="CodMunicipio"></param>
        /// <param name="noSerieCert"></param>
        /// <returns></returns>
        public Boolean StatusServico(int tpAmb, int CodMunicipio, string noSerieCert)
        {
            // Checks that the municipality web service answers before any document is sent:
            // verifies the certificate again, requests the WSDL address with that certificate and
            // returns true only on HTTP 200. Every failure shows a modal alert and returns false,
            // which the other methods turn into an empty-string result.
            StringBuilder sMsgErro = new StringBuilder();

            Certificado certificado = new Certificado();

            String urlWebService = string.Empty;
            //pega o certificado com a chave privada
            X509Certificate2 certificadoAssinatura = certificado.BuscaNroSerie(noSerieCert);

            try
            {
                #region valida certificado digital
                // An invalid certificate is reported without any network request.
                if (certificadoAssinatura.Verify())
                {
                    try
                    {
                        #region tpAmb
                        // Maps the municipality code to the same endpoints the web methods use. An
                        // unknown code leaves urlWebService empty, so WebRequest.Create throws
                        // UriFormatException and the general catch below shows it and returns
                        // false.
                        switch (CodMunicipio)
                        {
                            case 3520509: if (tpAmb == 1)
                                {
                                    urlWebService = "https://deiss.indaiatuba.sp.gov.br/producao/nfse?wsdl";
                                }
                                else
                                {
                                    urlWebService = "https://deiss.indaiatuba.sp.gov.br/homologacao/nfse?wsdl";
                                }
                                break;
                            case 3539400: if (tpAmb == 1)
                                {
                                    urlWebService = "https://179.127.59.251:8080/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                                }
                                else
                                {
                                    urlWebService = "http://fi1.fiorilli.com.br:5663/IssWeb-ejb/IssWebWS/IssWebWS?wsdl";
                                }
                                break;
                            case 3506003: if (tpAmb == 1)
                                {
                                    urlWebService = "https://tributario.bauru.sp.gov.br/services/Abrasf23?wsdl";
                                }
                                else
                                {
                                    urlWebService = "http://tbhomologacao.bauru.sp.gov.br/services/Abrasf23?wsdl";
                                }
                                break;
                        }
                        #endregion tpAmb

                        #region teste http
                        // A GET of the WSDL address, with the signing certificate attached as
                        // client certificate the same way the proxies attach it, and a 60 s
                        // timeout.
                        HttpWebRequest request = WebRequest.Create(urlWebService) as HttpWebRequest;
                        request.Timeout = 60000;
                        request.ClientCertificates.Add(certificadoAssinatura);
                        // The using block disposes the response on every return. GetResponse
                        // itself throws WebException for protocol errors such as 404 or 500, for
                        // timeouts and for TLS failures, so this block only sees statuses that
                        // came back normally.
                        using (HttpWebResponse resposta = request.GetResponse() as HttpWebResponse)
                        {
                            // Any status other than 200, for example 204 No Content, is shown by
                            // name and treated as unavailable.
                            if (resposta.StatusCode != HttpStatusCode.OK)
                            {
                                #region Exibe alerta
                                frmMsg _frmMsg = new frmMsg();
                                _frmMsg.Text = "Conexão com a Prefeitura - Alerta";
                                _frmMsg.txtMsg.Text = resposta.StatusCode.ToString();
                                resposta.Close();

                                _frmMsg.txtMsg.SelectionLength = 0;
                                _frmMsg.ShowDialog();
                                #endregion

                                return false;
                            }
                            else
                            {
                                resposta.Close();
                                return true;
                            }
                        }
                        #endregion teste http

                    }
                    #region catch
                    catch (WebException webex)
                    {
                        #region Exibe alerta
                        // Connection failures show the exception message and, when present, the
                        // inner exception text; without an inner exception the null-conditional
                        // leaves the Erro line empty.
                        frmMsg _frmMsg = new frmMsg();
                        _frmMsg.Text = "Conexão com a Prefeitura - Alerta";
                        sMsgErro.Append("Mensagem: " + webex.Message + "\r\n");
                        sMsgErro.Append("Erro: " + webex.InnerException?.ToString() + "\r\n");
                        _frmMsg.txtMsg.Text = sMsgErro.ToString();
                        _frmMsg.txtMsg.SelectionLength = 0;
                        _frmMsg.ShowDialog();
                        #endregion

                        return false;

                    }
                    catch (Exception ex)
                    {
                        #region Exibe alerta
                        // Other failures, including the UriFormatException from an unknown
                        // municipality code, get the same alert format.
                        frmMsg _frmMsg = new frmMsg();
                        _frmMsg.Text = "Conexão com a Prefeitura - Alerta";
                        sMsgErro.Append("Mensagem: " + ex.Message + "\r\n");
                        sMsgErro.Append("Erro: " + ex.InnerException?.ToString() + "\r\n");
                        _frmMsg.txtMsg.Text = sMsgErro.ToString();
                        _frmMsg.txtMsg.SelectionLength = 0;
                        _frmMsg.ShowDialog();
                        #endregion

                        return false;
                    }
                    #endregion catch
                }
                else
                {
                    #region Exibe alerta
                    // Certificate verification failed, so the alert is shown without contacting
                    // the service.
                    frmMsg _frmMsg = new frmMsg();
                    _frmMsg.Text = "Conexão com a Prefeitura - Alerta";
                    sMsgErro.Append("Mensagem: O certificado digital é inválido ou está vencido. \n\n Favor verificar.");
                    _frmMsg.txtMsg.Text = sMsgErro.ToString();
                    _frmMsg.txtMsg.SelectionLength = 0;
                    _frmMsg.ShowDialog();
                    #endregion

                    return false;
                }
                #endregion ValidaCertificado
            }
            catch (Exception e)
            {
                #region Exibe alerta
                // Outer catch for failures outside the inner try, such as Verify throwing when the
                // certificate lookup returned null.
                frmMsg _frmMsg = new frmMsg();
                _frmMsg.Text = "Conexão com a Prefeitura - Alerta";
                sMsgErro.Append("Mensagem: " + e.Message + "\r\n");
                _frmMsg.txtMsg.Text = sMsgErro.ToString();
                _frmMsg.txtMsg.SelectionLength = 0;
                _frmMsg.ShowDialog();
                #endregion

                return false;
            }
        }

    }
}
