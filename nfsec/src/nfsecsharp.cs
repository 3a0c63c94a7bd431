/*
 * Connects a COM client to an NFSe workflow: it checks XML files against a schema, sends issuance
 * and cancellation XML to a web service, turns the service's XML replies into delimited strings,
 * tests that the service URL answers, and emails files. Settings come from values under HKCU\nfse
 * (base path, schema folder, registration, hash, service URL) and HKCU\nfse\eMail (SMTP data). The
 * two sending methods return "status||details||raw reply", where the details come from LerTagXml
 * or LerTagXmlCancelamento parsing the same reply. Cancellation calls StatusServico first and
 * stops if that check fails. Schema checking is handed to util, which logs each problem to
 * retValidacao.txt, and ValidarArquivoXML shows that file when validation fails.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.Net.Mail;
using System.Net;
using nfsec.NfseTransmissao;
using System.Collections;
using System.IO;

namespace nfsec
{
    /// <summary>
    /// AutoDual plus the ProgId let COM callers create this class as "nfsec.nfsecsharp". It has no
    /// fields, and each public method reopens the registry itself, so no state is carried between
    /// calls.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("nfsec.nfsecsharp")]
    public class nfsecsharp : Infsecsharp
    {
        #region ValidarArquivoXML
        /// <summary>
        /// Builds both paths from the registry. The XML is
        /// &lt;base&gt;\nfse\arquivos\&lt;nomeArquivo&gt;.xml and the schema is
        /// &lt;base&gt;\&lt;Schemas value&gt;&lt;schema&gt;, so either the Schemas value ends with
        /// a backslash or the schema name starts with one. Example: base C:\app, Schemas "xsd\" and
        /// schema "nota.xsd" give C:\app\xsd\nota.xsd. The method returns true only when util
        /// raised no validation event.
        /// </summary>
        public bool ValidarArquivoXML(string nomeArquivo, string schema)
        {
            util utilidades = new util();
            RegistryKey key = Registry.CurrentUser.OpenSubKey("nfse", true);
            string pathPrincipalReg = "";
            string schemaArquivos = "";
            string pathXML = "";

            bool valido = false;

            // Trim and removing CRLF pairs let values stored with trailing spaces or line breaks
            // still work. An empty PathPrincipal falls back to the executable's folder below.
            pathPrincipalReg = key.GetValue("PathPrincipal").ToString().Trim().Replace("\r\n", "");
            schemaArquivos = key.GetValue("Schemas").ToString().Trim().Replace("\r\n", "");

            key.Close();

            try
            {
                pathXML = pathPrincipalReg == string.Empty ? Application.StartupPath :
                          pathPrincipalReg;

                // A malformed XML file, or a missing file or schema, throws out of util.ValidarXml
                // instead of returning false. That exception lands in the catch below, and valido
                // stays false.
                valido = utilidades.ValidarXml(pathXML + @"\nfse\arquivos\" + nomeArquivo + ".xml", pathXML + @"\" + schemaArquivos + schema);
                string arqRetValidacao = pathXML + @"\nfse\retornos\retValidacao.txt";
                // The file exists only if util's validation handler has written to it. The handler
                // opens it in append mode, so each reported problem adds its lines to the end.
                if ((!valido) && File.Exists(arqRetValidacao))
                {
                    StreamReader arq = new StreamReader(arqRetValidacao);

                    StringBuilder msg = new StringBuilder();

                    // Peek returns -1 at the end of the stream, so the loop copies every line and
                    // ends each one with CRLF for the text box.
                    while (arq.Peek() >= 0)
                    {
                        msg.Append(arq.ReadLine() + "\r\n");
                    }

                    arq.Close();

                    using frmMsg msgForm = new frmMsg();
                    msgForm.Text = "Validação - Alerta";
                    msgForm.txtMsg.Text = msg.ToString();
                    // Clearing the selection keeps the message from showing as selected text when
                    // the modal dialog opens.
                    msgForm.txtMsg.SelectionLength = 0;
                    msgForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised inside the try end here. The warning adds the attempted XML
                // path and the schema name, joined by "#", so the user can see which pair failed,
                // and the method then returns false.
                MessageBox.Show("Erro 96 - ValidarArquivoXML." + "\r\n" + ex.Message + "\r\n" + (pathXML == string.Empty ? Application.StartupPath : 
                pathXML) + @"\nfse\arquivos\" + nomeArquivo + "#" + schema, "NFSe",MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return valido;
        }

        #endregion

        #region EnviaEmail
        /// <summary>
        /// pathFile is a ';'-separated list of attachment paths, and blank entries are dropped:
        /// "a.xml; ;b.pdf" yields a.xml and b.pdf. Server, port, SSL flag, account, password and
        /// display name come from HKCU\nfse\eMail. The method returns true once SmtpClient.Send
        /// completes, and false after showing any error.
        /// </summary>
        public bool EnviaEmail(string emailDest, string assunto, string msg, string pathFile)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"nfse\eMail", true);
            int porta = 0;
            string[] arquivos;

            ArrayList arrayArquivos;

            try
            {
                // A null pathFile throws here, inside the try, so it ends in the error dialog and
                // a false result.
                arquivos = pathFile.Split(';');

                arrayArquivos = new ArrayList();

                for (int i = 0; i < arquivos.Length; i++)
                {
                    if (!String.IsNullOrEmpty(arquivos[i].Trim()))
                    {
                        arrayArquivos.Add(arquivos[i].Trim());
                    }
                }

                // A Porta value that is not a number throws FormatException, which is reported the
                // same way as any send failure.
                porta = int.Parse(key.GetValue("Porta").ToString().Replace("\r\n", ""));

                using SmtpClient smtp = new SmtpClient(key.GetValue("ServidorSMTP").ToString().Replace("\r\n", ""), porta);

                // Only the exact value "1" turns SSL on; any other text, such as "true", leaves it
                // off.
                smtp.EnableSsl = key.GetValue("SSL").ToString().Replace("\r\n", "") == "1";
                smtp.Credentials = new NetworkCredential(key.GetValue("eMail").ToString().Replace("\r\n", ""), key.GetValue("Senha").ToString().Replace("\r\n", ""));

                using MailMessage mail = new MailMessage();
                // Sender and From are both set to the configured account and its display name.
                mail.Sender = new MailAddress(key.GetValue("eMail").ToString().Replace("\r\n", ""), key.GetValue("NomeExibicao").ToString().Replace("\r\n", ""));
                mail.From = new MailAddress(key.GetValue("eMail").ToString().Replace("\r\n", ""), key.GetValue("NomeExibicao").ToString().Replace("\r\n", ""));
                // The recipient's address is also used as its display name.
                mail.To.Add(new MailAddress(emailDest, emailDest));
                mail.Subject = assunto;
                mail.Body = msg;
                mail.IsBodyHtml = false;
                mail.Priority = MailPriority.Normal;
                
                //anexando o arquivo na mensagem de e-mail
                if (pathFile != "" && pathFile != null)
                {   
                    // Each Attachment opens its file when it is created, so one missing path
                    // throws and stops the whole send. Disposing the MailMessage also disposes its
                    // attachments and releases those files.
                    foreach (string strPathArquivo in arrayArquivos)
                    {
                        //cria o anexo do email
                        Attachment anexoXml = new Attachment(strPathArquivo);
                        mail.Attachments.Add(anexoXml);
                    }
                }
                
                smtp.Send(mail);
                
                return true;
            }
            catch (Exception ex)
            {
                // The dialog shows ex.ToString() as well as the message, so the full exception
                // chain and stack trace appear.
                MessageBox.Show("Erro: " + ex.Message + "\r\nDetalhes: " + ex.ToString() + "\r\n", "NFSe",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // The finally closes the key on both the success and failure paths; a missing
                // nfse\eMail key leaves key null, and the catch has already returned false.
                key?.Close();
            }
        }
        #endregion
		
        #region EnvioRetornoNFSe
        /// <summary>
        /// Loads stringXML into a DOM only to check that it is well formed and to get its InnerXml,
        /// which is what gets sent along with inscrMunic and Hash through GerarNotaFiscal, with a
        /// 60-second timeout. The reply is classified by plain substring search: any
        /// "&lt;Erros&gt;" means erro, otherwise "&lt;Alertas&gt;" means alerta, otherwise
        /// processado. Example: a reply holding only Alertas gives
        /// "alerta||&lt;parsed&gt;||&lt;reply&gt;". Unlike cancellation, this path does not call
        /// StatusServico first.
        /// </summary>
        public string EnvioRetornoNFSe(string stringXML)
        {
            wsNotaFiscal enviar = new wsNotaFiscal();
            using RegistryKey key = Registry.CurrentUser.OpenSubKey("nfse", true);

            string retorno = string.Empty;
            string strResposta = string.Empty;
            string strXMLEnvio = string.Empty;
            string strInscMunic = string.Empty;
            string strCodValidServ = string.Empty;
            string pathPrincipal = string.Empty;

            //Pega os dados na chave do registro
            strInscMunic = key.GetValue("inscrMunic").ToString().Replace("\r\n", "");
            strCodValidServ = key.GetValue("Hash").ToString().Replace("\r\n", "");
            pathPrincipal = key.GetValue("PathPrincipal").ToString().Replace("\r\n", "");
            
            try
            {
                XmlDocument arqEnvio = new XmlDocument();
                // A null XmlResolver stops the parser from fetching DTDs or external entities
                // named in the incoming XML.
                arqEnvio.XmlResolver = null;
                arqEnvio.LoadXml(stringXML);
                strXMLEnvio = arqEnvio.InnerXml;

                // The service URL is trimmed here, while the cancellation path only strips CRLF
                // pairs from it.
                enviar.Url = key.GetValue("NFSeTransmissao").ToString().Trim();
                enviar.Timeout = 60000;
                
                // The ref arguments match the proxy method's signature.
                strResposta = enviar.GerarNotaFiscal
                (
                    ref strInscMunic,     //pega o codigo de inscricao
                    ref strCodValidServ,  //pega o codigo de validacao informados acima
                    ref strXMLEnvio               //passa o xml montado como parametro
                );

                if (!strResposta.Contains("<Erros>"))
                {
                    if (strResposta.Contains("<Alertas>"))
                    {
                        retorno = "alerta||" + this.LerTagXml(strResposta) + "||" + strResposta;
                    }
                    else
                    {
                        retorno = "processado||" + this.LerTagXml(strResposta) + "||" + strResposta;
                    }
                }
                else
                {
                    // The reply is passed to LerTagXml whole, so a parse failure there puts its
                    // own "erro|| - Mensagem: ..." text in the middle field, which gives a result
                    // such as "processado||erro|| - Mensagem: x||<reply>".
                    retorno = "erro||" + this.LerTagXml(strResposta) + "||" + strResposta;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as invalid stringXML or a timeout, gives status erro. The last
                // field holds whatever reply had already arrived, and is empty if the call never
                // returned.
                retorno = "erro|| - Mensagem: " + ex.Message + "||" + strResposta;
            }

            return retorno;
        }
		#endregion
        
        #region EnvioRetornoCancNFSe
        /// <summary>
        /// Uses the same result format as EnvioRetornoNFSe, but passes plain arguments to
        /// CancelarNotaFiscal and parses the reply with LerTagXmlCancelamento. It checks
        /// StatusServico first, and an unreachable service gives a two-field "erro||message" string
        /// with no raw-reply slot.
        /// </summary>
        public string EnvioRetornoCancNFSe(string stringXML)
        {
            wsNotaFiscal enviar = new wsNotaFiscal();
            using RegistryKey key = Registry.CurrentUser.OpenSubKey("nfse", true);

            string retorno = string.Empty;
            string strResposta = string.Empty;
            string strXMLEnvio = string.Empty;
            string strInscMunic = string.Empty;
            string strCodValidServ = string.Empty;

            //Pega os dados na chave do registro
            strInscMunic = key.GetValue("inscrMunic").ToString().Replace("\r\n", "");
            strCodValidServ = key.GetValue("Hash").ToString().Replace("\r\n", "");

            enviar.Url = key.GetValue("NFSeTransmissao").ToString().Replace("\r\n", "");
            enviar.Timeout = 60000;

            try
            {
                XmlDocument arqEnvio = new XmlDocument();
                arqEnvio.XmlResolver = null;
                arqEnvio.LoadXml(stringXML);
                strXMLEnvio = arqEnvio.InnerXml;

                // StatusServico shows its own alert dialog when the check fails, so the user sees
                // that dialog before this string is returned.
                if (this.StatusServico() == false)
                {
                    retorno = "erro||Erro na conexão ou no processamento. Tente novamente mais tarde!";
                    return retorno;
                }

                //Chama o método que envia o arquivo de Transmissão do Cancelamento
                strResposta = enviar.CancelarNotaFiscal(strInscMunic, strCodValidServ, strXMLEnvio);

                if (!strResposta.Contains("<Erros>"))
                {
                    if (strResposta.Contains("<Alertas>"))
                    {
                        retorno = "alerta||" + this.LerTagXmlCancelamento(strResposta) + "||" + strResposta;
                    }
                    else
                    {
                        retorno = "processado||" + this.LerTagXmlCancelamento(strResposta) + "||" + strResposta;
                    }
                }
                else
                {
                    retorno = "erro||" + this.LerTagXmlCancelamento(strResposta) + "||" + strResposta;
                }
            }
            catch (Exception ex)
            {
                retorno = "erro|| - Mensagem: " + ex.Message + "||" + strResposta;
            }
            return (retorno);
        }
		#endregion
        #region LerTagXml
        /*Método que verifica os dados recebidos do XML de resposta e retorna uma string com os dados 
         * que será mostrada na tela.*/
        public string LerTagXml(string stringXml)
        {
            // Builds the details field from an issuance reply. On success it reads children by
            // position, not by name: the 2nd and 5th child of /Retorno/Nota, then "||" and the 2nd
            // child of the root Retorno, then "||" and the 2nd child of each Alerta. If there are
            // several Nota nodes, only the last one's values survive, because retorno is
            // reassigned rather than appended.
            string retorno = string.Empty;
            using RegistryKey key = Registry.CurrentUser.OpenSubKey("nfse", true);

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlNodeList childList = null;
            try
            {
                doc.LoadXml(stringXml);

                //Se a tag Erros não existir no XML de resposta então o arquivo foi liberado para gerar a nota
                if (!stringXml.Contains("<Erros>"))
                {
                    // A Nota with fewer than five children makes Item(4) return null. The
                    // InnerText access then throws into the catch, and the result becomes an error
                    // message.
                    childList = doc.SelectNodes("/Retorno/Nota");
                    if (childList.Count > 0)
                    {
                        foreach (XmlNode child in childList)
                        {
                            if (child.ChildNodes.Count > 0)
                            {
                                retorno = child.ChildNodes.Item(1).InnerText;
                                retorno += "||" + child.ChildNodes.Item(4).InnerText;
                            }
                        }
                    }

                    // The path matches only when the document element is named Retorno. In that
                    // case the loop runs once and appends the root's second child text.
                    childList = doc.SelectNodes("/Retorno");
                    if (childList.Count > 0)
                    {
                        foreach (XmlNode child in childList)
                        {
                            if (child.ChildNodes.Count > 0)
                            {
                                retorno = retorno + "||" + child.ChildNodes.Item(1).InnerText;
                            }
                        }
                    }

                    childList = doc.SelectNodes("/Retorno/Alertas/Alerta");
                    if (childList.Count > 0)
                    {
                        foreach (XmlNode child in childList)
                        {
                            if (child.ChildNodes.Count > 0)
                            {
                                retorno = retorno + "||" + child.ChildNodes.Item(1).InnerText;
                            }
                        }
                    }
                }
                else
                {
                    /*Verifica se no XML de resposta contém as tags de erro e percorre elas pegando 
                      os dados para informar na tela.*/
                    childList = doc.SelectNodes("/Erros/Erro");
                    // retorno starts with the whole text of the first Erro, meaning all its
                    // children run together. The 2nd child of each Erro, including the first one,
                    // is then appended with no separator.
                    if (childList.Count > 0)
                    {
                        retorno = childList.Item(0).InnerText;

                        foreach (XmlNode child in childList)
                        {
                            if (child.ChildNodes.Count > 0)
                            {
                                // An error whose text contains "Validação Inscrição" returns at
                                // once, adding the inscrMunic and Hash values from the registry.
                                // Any Erro nodes after it are not included.
                                if (child.ChildNodes.Item(1).InnerText.Contains("Validação Inscrição"))
                                {
                                    return retorno + " - Descrição do erro: " + child.ChildNodes.Item(1).InnerText +  
                                    " - Inscrição: " + key.GetValue("inscrMunic").ToString() + 
                                    " - Chave: " + key.GetValue("Hash").ToString();
                                }
                                else
                                {
                                    retorno = retorno + child.ChildNodes.Item(1).InnerText;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a parse failure the whole result is replaced by this error text.
                retorno = "erro|| - Mensagem: " + ex.Message;
            }
            return (retorno);
        }
        #endregion
        
        #region LerTagXmlCancelamento
        /*Método que verifica os dados recebidos do XML de resposta do cancelamento e retorna uma string*/
        public string LerTagXmlCancelamento(string stringXML)
        {
            // Follows LerTagXml for cancellation replies, with three differences. From each Nota
            // it takes only the 5th child and appends across all Nota nodes. In the error branch
            // it does not start with the first Erro's full text. The "Validação Inscrição" case
            // returns the message without that prefix.
            string retorno = string.Empty;
            using RegistryKey key = Registry.CurrentUser.OpenSubKey("nfse", true);

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlNodeList childList = null;
            try
            {
                doc.LoadXml(stringXML);

                //Se a tag Erros não existir no XML de resposta então o arquivo foi liberado para cancelar a nota
                if (!stringXML.Contains("<Erros>"))
                {
                    childList = doc.SelectNodes("/Retorno/Nota");
                    if (childList.Count > 0)
                    {
                        foreach (XmlNode child in childList)
                        {
                            if (child.ChildNodes.Count > 0)
                            {
                                retorno = retorno + child.ChildNodes.Item(4).InnerText;
                            }
                        }
                    }

                    childList = doc.SelectNodes("/Retorno");
                    if (childList.Count > 0)
                    {
                        foreach (XmlNode child in childList)
                        {
                            if (child.ChildNodes.Count > 0)
                            {
                                retorno = retorno + "||" + child.ChildNodes.Item(1).InnerText;
                            }
                        }
                    }

                    childList = doc.SelectNodes("/Retorno/Alertas/Alerta");
                    if (childList.Count > 0)
                    {
                        foreach (XmlNode child in childList)
                        {
                            if (child.ChildNodes.Count > 0)
                            {
                                retorno = retorno + "||" + child.ChildNodes.Item(1).InnerText;
                            }
                        }
                    }
                }
                else
                {
                    /*Verifica se no XML de resposta contém as tags de erro e percorre elas pegando 
                     * os dados para informar na tela.*/
                    childList = doc.SelectNodes("/Erros/Erro");
                    if (childList.Count > 0)
                    {
                        foreach (XmlNode child in childList)
                        {
                            if (child.ChildNodes.Count > 0)
                            {
                                if (child.ChildNodes.Item(1).InnerText.Contains("Validação Inscrição"))
                                {
                                    return child.ChildNodes.Item(1).InnerText + 
                                           " - Inscrição: " + key.GetValue("inscrMunic").ToString() + 
                                           " - Chave: " + key.GetValue("Hash").ToString();
                                }
                                else
                                {
                                    retorno = retorno + child.ChildNodes.Item(1).InnerText;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This error text ends up as the middle field of EnvioRetornoCancNFSe's result, so
                // the status can read processado or alerta while the details say erro.
                retorno = "erro|| - Mensagem: " + ex.Message;
            }
            return (retorno);
        }
        #endregion

        #region StatusServico
        /// <summary>
        /// Sends a request to the NFSeTransmissao URL and returns true only for HTTP 200.
        /// GetResponse throws WebException for error statuses such as 404 or 500 and for timeouts,
        /// so those go to the first catch. The status branch handles codes other than 200 that
        /// arrive without an exception. Each failure path shows a modal alert before returning
        /// false.
        /// </summary>
        public bool StatusServico()
        {
            StringBuilder msgRetorno = new StringBuilder();

            try
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey("nfse", true);
                string url = key.GetValue("NFSeTransmissao").ToString();

                HttpWebRequest requisicao = HttpWebRequest.Create(url) as HttpWebRequest;
                requisicao.Timeout = 60000; // 1 minuto

                using (HttpWebResponse response = requisicao.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        using frmMsg msgForm = new frmMsg();
                        msgForm.Text = "Conexão com a Prefeitura - Alerta";
                        msgForm.txtMsg.Text = response.StatusCode.ToString();
                        // Closing the response before ShowDialog frees the connection while the
                        // dialog waits for the user. The using block would only close it after the
                        // dialog returns.
                        response.Close();

                        msgForm.txtMsg.SelectionLength = 0;
                        msgForm.ShowDialog();
                        
                        return false;
                    }
                    else
                    {
                        response.Close();
                        return true;
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                using frmMsg msgForm = new frmMsg();
                msgForm.Text = "Conexão com a Prefeitura - Alerta";
                
                msgRetorno.Append("Mensagem: " + ex.Message + "\r\n");
                // When an inner exception is present, its full ToString, including the stack
                // trace, is added below the message.
                msgRetorno.Append("Erro: " + (ex.InnerException != null ? ex.InnerException.ToString() : string.Empty) + "\r\n");

                msgForm.txtMsg.Text = msgRetorno.ToString();
                msgForm.txtMsg.SelectionLength = 0;
                msgForm.ShowDialog();
                return false;
            }
            catch (Exception ex)
            {
                using frmMsg msgForm = new frmMsg();
                // Catches failures other than WebException, such as a missing key or URL value. It
                // also catches a non-HTTP URL: the "as" cast then gives null and setting Timeout
                // throws.
                msgForm.Text = "Conexão com a Prefeitura - Alerta";
                
                msgRetorno.Append("Mensagem: " + ex.Message + "\r\n");
                msgRetorno.Append("Erro: " + (ex.InnerException != null ? ex.InnerException.ToString() : string.Empty) + "\r\n");

                msgForm.txtMsg.Text = msgRetorno.ToString();
                msgForm.txtMsg.SelectionLength = 0;
                msgForm.ShowDialog();
                return false;
            }
        }
        #endregion
    }
}
