/*
 * Implements NF-e operations: querying EPEC contingency status, cancelling a note through the
 * legacy cancNFe request and through event 110111, building the 44-digit access key, assembling
 * the nfeProc distribution file, wrapping the print routines, sending e-mail and building the
 * NFC-e QR code URL. Settings come from the HKCU "nfe" registry key or util.ParametroConfig, and
 * files live under PathPrincipal (or the startup folder) in nfe\arquivos, nfe\arquivos\assinado
 * and nfe\retornos. DPECConsulta writes <key>-sit.xml into retornos; DistribuicaoNFe reads that
 * file to add the protocol, and is itself called by DPECConsulta and NFeDanfe. E-mail sending
 * fills AttachList and _senderMail, then runs the send on a BackgroundWorker while a modal wait
 * form blocks the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using AegisImplicitMail;
using Microsoft.Win32;
using nfec.servicoConsultaDPEC;

namespace nfec
{
    public partial class nfecsharp : Infecsharp
    {
        /// <summary>
        /// Static, so it is shared by every instance; EnviaEmail replaces it with a new list on
        /// each call, which drops the attachments of the previous call.
        /// </summary>
        private static List<Attachment> AttachList = new List<Attachment>();

        /// <summary>
        /// Returns "cStat-" followed by xMotivo, dhRecbto and "#nProt" when a protocol exists, or
        /// "Falha na consulta." when util.Autentica fails. The argument is either an access key or
        /// an EPEC registration number, and it also names the saved response file.
        /// </summary>
        public string DPECConsulta(string chaveRegDPEC)
        {
            if (util.Autentica())
            {
                string urlConsulta = util.ParametroConfig("NfeConsultaEPEC", "",
                    "nfe");
                string strAtivaTrace = util.ParametroConfig("AtivaTrace", "", "nfe");
                string ambiente = util.ParametroConfig("ambiente", "2", "nfe");
                string nSerieCert = util.ParametroConfig("NoSerieCertificado", "",
                    "nfe");
                // Only the exact value "1" turns on the trace message boxes.
                bool boolAtivaTrace = false;
                if (strAtivaTrace == "1")
                {
                    boolAtivaTrace = true;
                }

                using RegistryKey key = Registry.CurrentUser.OpenSubKey("nfe", true);
                // The key stays open until after the response file is written, because its
                // PathPrincipal value chooses the output folder; an empty value falls back to
                // Application.StartupPath.
                var certBuscado = new Certificado();
                var sv = new SCEConsultaRFB();
                // Cabecalho do serviço
                var scec = new sceCabecMsg {versaoDados = "1.01"};
                sv.sceCabecMsgValue = scec;
                sv.Url = urlConsulta;

                RegistryKey proxy = Registry.CurrentUser.OpenSubKey(@"nfe\proxy");
                // The proxy subkey and its Host, Porta, Usuario and Senha values are optional; a
                // missing one reads as empty. The proxy is applied only when the URI, user and
                // password are all non-empty.
                string proxyUri = "http://" + Convert.ToString(proxy?.GetValue("Host")) + ":" + Convert.ToString(proxy?.GetValue("Porta"));
                string proxyUser = Convert.ToString(proxy?.GetValue("Usuario"));
                string proxyPass = Convert.ToString(proxy?.GetValue("Senha"));
                proxy?.Close();
                if (proxyUri != string.Empty && proxyUser != string.Empty && proxyPass != string.Empty)
                {
                    if (boolAtivaTrace)
                    {
                        MessageBox.Show("uri: " + proxyUri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " +
                            "***", "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    var wp = new WebProxy();
                    var uri = new Uri(proxyUri);
                    var creds = new NetworkCredential(proxyUser, proxyPass);
                    wp.Address = uri;
                    wp.Credentials = creds;
                    sv.Proxy = wp;
                }
                // The certificate is looked up by the serial number from configuration and
                // attached as the client certificate of the SOAP call.
                sv.ClientCertificates.Add(certBuscado.BuscaNroSerie(nSerieCert, false, boolAtivaTrace));
                // Prepara e envia Consulta
                string XMLEnviar = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                XMLEnviar += $"<consEPEC xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"{scec.versaoDados}\">";
                XMLEnviar += "<tpAmb>" + ambiente + "</tpAmb><verAplic>6.6.5</verAplic>";

                // The length decides which element is sent: a 44-digit access key goes into chNFe,
                // while a value of up to 15 characters goes into nRegEPEC.
                if (chaveRegDPEC.Length > 15)
                {
                    XMLEnviar += "<chNFe>" + chaveRegDPEC + "</chNFe>";
                }
                else
                {
                    XMLEnviar += "<nRegEPEC>" + chaveRegDPEC + "</nRegEPEC>";
                }
                XMLEnviar += "</consEPEC>";
                var msgCons = new XmlDocument();
                // Parsing before the call makes LoadXml throw on malformed content, for example an
                // argument containing '<', before anything is sent.
                msgCons.LoadXml(XMLEnviar);
                if (boolAtivaTrace)
                {
                    MessageBox.Show(msgCons.DocumentElement.InnerXml, "Envio de Msg - EPECConsulta - v7.0.6");
                }
                // Only the consEPEC element is passed to the service, not the whole document with
                // its declaration.
                XmlNode retConsulta = sv.sceConsultaDPEC(msgCons.DocumentElement);
                if (boolAtivaTrace)
                {
                    MessageBox.Show(retConsulta.InnerXml, "Retorno de Msg - EPECConsulta - v7.0.6");
                }
                sv.Dispose();
                // The response is saved as retornos\<argument>-sit.xml inside a retConSitEPEC
                // root. DistribuicaoNFe later opens this file by access key and reads its children
                // from index 6, so the wrapper and the order of the children matter.
                using (StreamWriter sr = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfe\retornos\" + chaveRegDPEC + "-sit.xml"))
                {
                    sr.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?><retConSitEPEC>" + retConsulta.InnerXml + "</retConSitEPEC>");
                }
                key.Close();

                // Some responses carry only text and no child markup, so InnerText is used when
                // InnerXml is empty.
                string inn = retConsulta.InnerXml == string.Empty ? retConsulta.InnerText : retConsulta.InnerXml;
                // Removing the ns4 prefix lets the plain tag names used below, such as <cStat> and
                // <nProt>, match.
                inn = inn.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
                // When the response contains an element "<cStat>101</cStat>" after its start,
                // everything before it is cut, so the following tag lookups return the values that
                // come after it.
                int inicio = inn.IndexOf("<cStat>101</cStat>");

                if (inicio > 0)
                {
                    inn = inn.Substring(inicio);
                }

                // RetornaValorTag returns only the first match in the text, so the protocol comes
                // from the first nProt after the cut above.
                string protocolo = RetornaValorTag(inn, "nProt").Trim();

                // RetornaValorTag strips only an opening tag without attributes, so the namespaced
                // xMotivo opening tag has to be removed here. For example, xMotivo "Rejeicao X",
                // an empty dhRecbto and nProt "123" give "Rejeicao X#123".
                inn = (RetornaValorTag(inn, "xMotivo") + " " + RetornaValorTag(inn, "dhRecbto")).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Trim() + (protocolo == string.Empty ? string.Empty : "#" + protocolo);

                // cStat is read from the full, uncut InnerXml, so it is the first cStat in the
                // response, even when inn was cut to a later one.
                string cStat = RetornaValorTag(retConsulta.InnerXml, "cStat").Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
                // For these two status values the distribution file is built at once. A failure
                // there is reported and appended to the message, and does not abort the query.
                if (cStat == "126" || cStat == "127")
                {
                    try
                    {
                        DistribuicaoNFe(chaveRegDPEC);
                    }
                    catch (Exception ex)
                    {
                        inn += util.MostrarMensagem(ex.Message, "chaveRegEPEC - v7.0.6");
                    }
                }
                if (cStat != string.Empty) { cStat += "-"; }
                // For example, cStat "136" and text "Evento registrado" give "136-Evento
                // registrado". When no text was built, the raw InnerText is returned without a
                // cStat prefix.
                return !(inn == string.Empty) ? cStat + inn : retConsulta.InnerText;
            }
            return "Falha na consulta.";
        }
        /// <summary>
        /// Writes the legacy cancNFe request to arquivos\&lt;chNFe&gt;-ped-can.xml, signs its
        /// infCanc element and sends the signed copy from arquivos\assinado through
        /// util.NfeCancelamento, returning its result. Any exception is shown, and then "Erro 92"
        /// is returned.
        /// </summary>
        public string NfeCancelamento(string chNFe, string nProt, string xJust)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("nfe", true);
            string pathXml = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfe\arquivos\" + chNFe + "-ped-can.xml";

            try
            {
                using (var sw = new StreamWriter(pathXml, false))
                {
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    // A VerProc of "1.10" is written as version "1.07"; any other VerProc value is
                    // used as it is.
                    sw.WriteLine("<cancNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" +
                        (key.GetValue("VerProc").ToString() == "1.10" ? "1.07" : key.GetValue("VerProc").ToString()) + "\">");
                    sw.WriteLine("<infCanc Id=\"ID" + chNFe + "\">");
                    sw.WriteLine("<tpAmb>" + key.GetValue("Ambiente").ToString() + "</tpAmb>");
                    sw.WriteLine("<xServ>CANCELAR</xServ>");
                    sw.WriteLine("<chNFe>" + chNFe + "</chNFe>");
                    sw.WriteLine("<nProt>" + nProt + "</nProt>");
                    // The justification is cleaned first and then cut to 250 characters, so the
                    // cut applies to the cleaned text.
                    sw.WriteLine("<xJust>" + util.CortaTexto(util.LimpaTexto(xJust), 250) + "</xJust>");
                    sw.WriteLine("</infCanc></cancNFe>");
                    sw.Close();
                }

                // The signed file is read from assinado\<chNFe>-ped-can-assinado.xml, the path
                // passed to util.NfeCancelamento below.
                AssinarArquivoXML(pathXml, "infCanc");
                String nfeCancelamento = string.Empty;
                // When the NfeCancelamento value is missing, GetValue returns null and ToString
                // throws; the catch turns this into an empty service URL instead of an error.
                try
                {
                    nfeCancelamento = key.GetValue("NfeCancelamento").ToString().Trim();
                }
                catch
                {
                    nfeCancelamento = string.Empty;
                }

                util dll = new util();
                return dll.NfeCancelamento(key.GetValue("Ambiente").ToString(), key.GetValue("NoSerieCertificado").ToString(), nfeCancelamento, (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfe\arquivos\assinado\" + chNFe + "-ped-can-assinado.xml",
                    key.GetValue("AtivaTrace").ToString() == "1");
            }
            catch (Exception e)
            {
                string msg = "Erro 92 - NFeCancelamento.\r\n" + e.Message + "\r\n" + chNFe + "#" + nProt + "#" + xJust;
                // The message joins the access key, protocol and justification with '#' after the
                // error text.
                msg += util.MostrarMensagem(msg, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // The finally block closes the key on the success path, the error path and the
                // return path alike.
                key.Close();
            }
            return "Erro 92";
        }
        /// <summary>
        /// Builds cancellation event 110111 and writes it to arquivos\&lt;key&gt;-ped-can.xml. It
        /// signs infEvento, wraps the signed content in envEvento under assinado\cancelamento and
        /// sends it with CCeRecepcao. When the answer says "registrado", it stores a procEventoNFe
        /// in the procNFe folder for the month. Each early failure returns its own message.
        /// </summary>
        public string NfeCancelamentoEvento(string idLote, string chnfe, string seqEvento, string nProt, string xJust)
        {
            if (util.Autentica())
            {
                bool trace = util.ParametroConfig("AtivaTrace", "0", "nfe") == "1";
                var result = new StringBuilder();
                // The key is trimmed and cleaned before use, so the Id attribute, chNFe and every
                // file name below use the same form.
                chnfe = util.LimpaTexto(chnfe.Trim());
                if (trace)
                {
                    MessageBox.Show("Trace: NfeCancelamentoEvento\r\nidLote: " + idLote + "\r\nchnfe: " + chnfe +
                        "\r\nseqEvento: " + seqEvento + "\r\nnProt: " + nProt + "\r\nxJust: " + xJust);
                }
                result.Append("<evento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\">");
                // The Id is "ID110111" plus the 44-digit key plus the sequence padded to two
                // digits; seqEvento "1" gives a suffix of "01". A non-numeric seqEvento makes
                // Convert.ToInt32 throw, and nothing here catches it.
                result.Append("<infEvento Id=\"ID110111" + chnfe + string.Format("{0:D2}", Convert.ToInt32(seqEvento)) + "\">");
                // cOrgao is the IBGE numeric code of the state configured in UnidadeFederada.
                result.Append("<cOrgao>" + util.CodUFIBGE(util.ParametroConfig("UnidadeFederada", "", "nfe")) + "</cOrgao>");
                result.Append("<tpAmb>" + util.ParametroConfig("ambiente", "", "nfe") + "</tpAmb>");
                result.Append("<CNPJ>" + util.ParametroConfig("CNPJ", "", "nfe") + "</CNPJ>");
                result.Append("<chNFe>" + chnfe + "</chNFe>");
                DateTime localTime = TimeZone.CurrentTimeZone.ToLocalTime(DateTime.Now);
                // The TimeZone setting overrides the offset; without it the local offset in "zzz"
                // form, such as "-03:00", is used.
                var datatz = util.ParametroConfig("TimeZone", localTime.ToString("zzz"), "nfe");
                // The offset text is appended to the format string itself, so with "-03:00" the
                // result reads like "yyyy-MM-ddTHH:mm:ss-03:00" filled with the current local
                // time.
                result.Append("<dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss" + datatz) + "</dhEvento>");
                result.Append("<tpEvento>110111</tpEvento>");
                result.Append("<nSeqEvento>" + seqEvento + "</nSeqEvento>");
                result.Append("<verEvento>1.00</verEvento>");
                result.Append("<detEvento versao=\"1.00\">");
                result.Append("<descEvento>Cancelamento</descEvento>");
                result.Append("<nProt>" + nProt + "</nProt>");
                result.Append("<xJust>" + util.LimpaTexto(xJust) + "</xJust>");
                result.Append("</detEvento>");
                result.Append("</infEvento>");
                result.Append("</evento>");
                // Here the base folder comes from ParametroConfig with the startup folder as its
                // default, rather than from the empty-string test the registry-based methods use.
                string path = util.ParametroConfig("PathPrincipal", Application.StartupPath, "nfe");
                StreamWriter sw;
                string arqpedido = path + @"\nfe\arquivos\" + chnfe + "-ped-can.xml";
                // This uses the same file name as the legacy NfeCancelamento request, so either
                // method overwrites the other's request for that key.
                sw = new StreamWriter(arqpedido);
                try
                {
                    sw.Write(result.ToString());
                }
                finally
                {
                    sw.Close();
                }

                var dll = new util();
                String retorno = dll.AssinarXML(path + @"\nfe\arquivos\" + chnfe + "-ped-can.xml", util.ParametroConfig("NoSerieCertificado", "xxx",
                    "nfe"), "infEvento");

                // Signing counts as done only when AssinarXML's result text contains "sucesso";
                // the signed output is then expected at assinado\<key>-ped-can-assinado.xml.
                if (retorno.IndexOf("sucesso") > 0)
                {
                    var arqassinado = path + @"\nfe\arquivos\assinado\" + chnfe + "-ped-can-assinado.xml";
                    if (File.Exists(arqassinado))
                    {
                        var arqenv = path + @"\nfe\arquivos\assinado\cancelamento\" + chnfe + "-ped-can-assinado.xml";
                        var conteudo = new StringBuilder();
                        using var sr = new StreamReader(arqassinado);
                        // loteGravado records whether the envEvento batch was fully written; a
                        // write failure shows a message and skips sending.
                        sw = new StreamWriter(arqenv); var loteGravado = true;
                        try
                        {
                            sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            sw.WriteLine("<envEvento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                            sw.WriteLine("<idLote>999</idLote>");
                            // The signed event is copied line by line into conteudo, which is kept
                            // so the same signed text can be placed again in procEventoNFe after a
                            // successful send.
                            while (!sr.EndOfStream)
                            {
                                conteudo.AppendLine(sr.ReadLine());
                            }
                            sw.WriteLine(conteudo.ToString());
                            sw.WriteLine("</envEvento>");
                        }
                        catch (Exception exlote)
                        {
                            retorno += util.MostrarMensagem("Falha na tentativa de escrita do arquivo de Cancelamento de NF-e." +
                                "\r\nContate o administrador de sistemas." + "\r\n" + arqenv + "\r\n" +
                                exlote.Message, "Cancelamento NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning); loteGravado = false;
                        }

                        finally
                        {
                            sw.Close();
                            sr.Close();
                        }

                        if (loteGravado)
                        {
                            // The batch file is sent to the NFeRecepcaoEvento URL with the
                            // configured certificate; the returned text replaces the signing
                            // result in retorno.
                            retorno = dll.CCeRecepcao(util.ParametroConfig("NoSerieCertificado", "xxx", "nfe"), util.ParametroConfig("NFeRecepcaoEvento", "", "nfe"), arqenv, trace);

                            // The check ignores case and treats the answer as successful only when
                            // "registrado" appears in it.
                            if (retorno.ToLower().IndexOf("registrado") > 0)
                            {
                                var recibo = new StringBuilder();
                                recibo.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                recibo.AppendLine("<procEventoNFe versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                                recibo.AppendLine(conteudo.ToString().Trim());
                                recibo.AppendLine("<retEvento versao=\"1.00\">");
                                var xDoc = new XmlDocument();
                                // The event result is read from the fixed-name file
                                // retornos\ret-ped-can.xml, not from retorno, so that file must
                                // hold the answer to this send.
                                xDoc.Load(path + @"\nfe\retornos\ret-ped-can.xml");
                                // The event result is taken as the 7th child of ret-ped-can.xml.
                                // This depends on the response element order, and fewer children
                                // make retEvento null.
                                XmlNode retEvento = xDoc.DocumentElement.ChildNodes.Item(6);
                                recibo.AppendLine(retEvento.InnerXml);
                                recibo.AppendLine("</retEvento>");
                                recibo.AppendLine("</procEventoNFe>");
                                // Characters 2 to 5 of the key pick the month folder: a key
                                // starting "35" followed by "1234" is stored under procNFe\201234.
                                // Missing folders are created.
                                var caminho = path + @"\nfe\arquivos\procNFe\20" + chnfe.Substring(2, 4) + @"\";
                                if (!Directory.Exists(caminho)) Directory.CreateDirectory(caminho);
                                caminho = caminho + "Cancelamento-" + chnfe + "-procEventoNfe.xml";
                                sw = new StreamWriter(caminho);
                                sw.WriteLine(recibo.ToString());
                                sw.Close();

                                String sMotivo = "";
                                // The first infEvento block of the answer supplies the cStat and
                                // xMotivo added to the success message; without that block the
                                // message has no motive line.
                                if (retorno.IndexOf("<infEvento>") >= 0)
                                {
                                    Int32 iIniMotivo = retorno.IndexOf("<infEvento>");
                                    Int32 iFimMotivo = retorno.IndexOf("</infEvento>") + "</infEvento>".Length;
                                    String sMotivoXML = retorno.Substring(iIniMotivo, iFimMotivo - iIniMotivo);
                                    if (!String.IsNullOrEmpty(sMotivoXML))
                                    {
                                        sMotivo = "\r\n#Motivo: " + RetornaValorTag(sMotivoXML, "cStat") + " - " + RetornaValorTag(sMotivoXML, "xMotivo");
                                    }
                                }
                                switch (retorno)
                                {
                                    default:
                                        // The switch has only a default branch, so this message is
                                        // always the success result: chNFe is taken from the
                                        // answer and nProt from the stored retEvento.
                                        return " ## Evento registrado e vinculado a NFe: " + RetornaValorTag(retorno, "chNFe") + "\r\n#Nº do Protocolo: " + RetornaValorTag(retEvento.InnerXml, "nProt") + sMotivo;
                                }
                            }
                            else
                            {
                                // The namespaced opening tags are rewritten to plain tags, because
                                // RetornaValorTag strips only opening tags without attributes.
                                var rms = retorno.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<xMotivo>");
                                rms = rms.Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<cStat>");

                                if (retorno.IndexOf("<infEvento>") >= 0)
                                {
                                    Int32 iIniMotivo = rms.IndexOf("<infEvento>");
                                    Int32 iFimMotivo = rms.IndexOf("</infEvento>") + "</infEvento>".Length;
                                    String sMotivoXML = rms.Substring(iIniMotivo, iFimMotivo - iIniMotivo);
                                    if (!String.IsNullOrEmpty(sMotivoXML))
                                    {
                                        // When the answer has an infEvento block, its own cStat
                                        // and xMotivo are reported rather than the first ones in
                                        // the whole answer.
                                        return "Falha no cancelamento.\r\nMotivo: " + RetornaValorTag(sMotivoXML, "cStat") + " - " + RetornaValorTag(sMotivoXML, "xMotivo");
                                    }
                                }
                                switch (retorno)
                                {
                                    default:
                                        // Without an infEvento block, the first cStat and xMotivo
                                        // anywhere in the answer are reported.
                                        return "Falha no cancelamento.\r\nMotivo: " + RetornaValorTag(rms, "cStat") + " - " + RetornaValorTag(rms, "xMotivo");
                                }
                            }
                        }
                        // Reached only when writing the batch file failed.
                        return "Cancelamento não processado.";
                    }
                    return "Path assinado não encontrado!";
                }
                return "Falha na assinatura do arquivo!";
            }
            return "Falha na validação da licença!";
        }
        /// <summary>
        /// The 43 weights cover the digits from the rightmost one, cycling 2 to 9. For "12" the sum
        /// is 2*2 + 1*3 = 7 and 70 % 11 = 4, so the digit is 4. For "6" the sum is 12 and 120 % 11
        /// = 10, which becomes 0. Input longer than 43 characters throws; a non-digit makes
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        private int DigitoModulo11(string chave)
        {
            //Rotina que calcula o módulo 11 para a chave de acesso da Nota Fiscal Eletrônica
            int[] intMultiplicadores = new[] { 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4 };

            if (chave.Length > 43)
            {
                throw new Exception("Número não suportado pela função!");
            }

            int intSoma = 0;
            int f = 0;
            for (int i = chave.Length - 1; i >= 0; i--)
            {
                intSoma += Convert.ToInt32(chave[i].ToString()) * intMultiplicadores[f];
                f++;
            }

            int intResto = intSoma * 10 % 11;
            if (intResto >= 10)
            {
                intResto = 0;
            }

            return intResto;
        }
        /// <summary>
        /// The parts are 2 + 4 + 14 + 2 + 3 + 9 + 1 + 8 = 43 digits, and the check digit makes 44.
        /// A cUF that is not numeric, such as a state abbreviation, is converted to its IBGE code.
        /// A document of 11 or fewer digits gets "000" in front, so an 11-digit number fills the 14
        /// positions.
        /// </summary>
        public string ChaveAcessoNFe(string cUF, string dtEmissao, string cnpjEmissor, int modelo, int serie, int noNFe, int tpEmis, int codNum)
        {
            if (!Int32.TryParse(cUF, out _))
            {
                cUF = util.CodUFIBGE(cUF).ToString();
            }

            var cnpj = util.LimpaTexto(cnpjEmissor);
            if (cnpj.Length <= 11)
            {
                cnpj = "000" + cnpj;
            }

            // After cleaning, characters 2 to 5 of the date are taken, so a cleaned "YYYYMMDD"
            // date gives "YYMM"; this is the same pair the procNFe folder names are built from.
            var dt = util.LimpaTexto(dtEmissao).Substring(2, 4);

            String chave = cUF +
                                dt +
                                cnpj +
                                String.Format("{0:D2}", modelo) +
                                String.Format("{0:D3}", serie) +
                                String.Format("{0:D9}", noNFe) +
                                String.Format("{0:D1}", tpEmis) +
                                String.Format("{0:D8}", codNum);
            // The D formats pad but never truncate, so a noNFe over 9 digits or a codNum over 8
            // digits lengthens the key past 43 digits, and DigitoModulo11 then throws.
            int dv = DigitoModulo11(chave);

            return chave + dv;
        }
        public bool ImpCCe(string pathCCe, string pathPDF, int imp)
        {
            // Null paths are passed on as empty strings.
            return ImprimeCCe(pathCCe ?? "", pathPDF ?? "", imp);
        }
        public bool NFeDPEC(string pathXML, string pathPDF, int tipoImp, bool formSeguranca, string nProtDpec)
        {
            // Returns true only when ImprimeDPEC returns 1.
            return ImprimeDPEC(pathXML ?? "", pathPDF ?? "", tipoImp, nProtDpec) == 1;
        }
        /// <summary>
        /// Before printing a "-procNFe.xml" file that is not yet in its month folder, the method
        /// removes that 12-character suffix to get the access key and calls DistribuicaoNFe to
        /// build the file. It then prints and returns true only when ImprimeDanfe returns 1.
        /// </summary>
        public bool NFeDanfe(string pathXML, string pathPDF, int tipoImp, bool formSeguranca)
        {
            var i = pathXML.LastIndexOf(@"\") + 1;
            var nf = pathXML.Substring(i, pathXML.Length - i);
            using RegistryKey key = Registry.CurrentUser.OpenSubKey("nfe", true);
            // nf.Substring(2, 4) requires a file name of at least six characters, otherwise it
            // throws before anything is printed.
            string pathResp = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfe" + @"\arquivos\procNFe\20" + nf.Substring(2, 4) + @"\";
            // The single & evaluates File.Exists even when the name is not a procNFe name.
            if (nf.IndexOf("-procNFe.xml") > 0 & !File.Exists(pathResp + nf))
            {
                nf = nf.Substring(0, nf.Length - 12);
                DistribuicaoNFe(nf);
            }

            return ImprimeDanfe(pathXML ?? "", pathPDF ?? "", tipoImp, formSeguranca, string.Empty) == 1;
        }
        /// <summary>
        /// Returns the path of &lt;key&gt;-procNFe.xml, an error text when no signed note exists,
        /// or an empty string when the situation file is missing. An existing distribution file is
        /// returned as it is. Otherwise it is built from the signed NFe and the protocol stored in
        /// retornos\&lt;key&gt;-sit.xml, but only when that protocol's cStat is "100".
        /// </summary>
        public string DistribuicaoNFe(string chNFe)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("nfe", true);
            var pathNfe = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfe";
            string pathResp = pathNfe + @"\arquivos\procNFe\20" + chNFe.Substring(2, 4) + @"\";
            string nLocal = string.Empty; // local do novo arquivo Distribuição.
            if (File.Exists(pathResp + chNFe + "-procNFe.xml"))
            {
                nLocal = pathResp + chNFe + "-procNFe.xml";
            }
            else
            {
                // Signed notes are looked up in arquivos\assinado by the pattern "NFe<key>*.xml".
                string[] imp = Directory.GetFileSystemEntries(pathNfe + @"\arquivos\assinado", "NFe" + chNFe + "*.xml");
                if (imp.Length == 0)
                {
                    nLocal = "Arquivo de NF-e não localizado.";
                    key.Close();
                    return nLocal;
                }
                string impnfe = string.Empty;
                // When several files match, the last entry returned by GetFileSystemEntries is
                // used.
                foreach (String f in imp)
                {
                    impnfe = f;
                }

                if (File.Exists(pathNfe + @"\retornos\" + chNFe + "-sit.xml"))
                {
                    var rec = new XmlDocument();
                    rec.Load(pathNfe + @"\retornos\" + chNFe + "-sit.xml");
                    XmlNodeList nodes = rec.DocumentElement.ChildNodes;

                    // Protocol nodes start at child index 6. The last child from 6 onward that
                    // contains this chNFe wins, and otherwise node 6 is used. Fewer than 7
                    // children makes noProt null.
                    XmlNode noProt = nodes.Item(6);
                    for (int i = 6; i < nodes.Count; i++)
                    {
                        if (nodes.Item(i).InnerXml.IndexOf("<chNFe>" + chNFe + "</chNFe>") > 0)
                        {
                            noProt = nodes.Item(i);
                        }
                    }
                    var conteudoProt = noProt.InnerXml;
                    string cStat = util.RetornaValorTag(conteudoProt, "cStat");
                    // Any cStat other than "100" yields the message text instead of a path, and no
                    // file is written.
                    if (cStat != "100")
                    {
                        nLocal += util.MostrarMensagem("Arquivo de Distribuição não autorizado.\r\n" + util.RetornaValorTag(conteudoProt, "xMotivo"), "Distribuição NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        pathResp = pathNfe + @"\arquivos\procNFe\20" + chNFe.Substring(2, 4) + @"\";
                        if (!Directory.Exists(pathResp))
                        {
                            Directory.CreateDirectory(pathResp);
                        }
                        var conteudo = new StringBuilder();
                        conteudo.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                        // Both the nfeProc and protNFe versao attributes come from the VerProc
                        // registry value.
                        conteudo.Append("<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("VerProc") + "\">");
                        var sr = new StreamReader(impnfe);
                        while (!sr.EndOfStream)
                        {
                            // Each line of the signed file loses its first 38 characters before it
                            // is appended, so every line must have at least 38 characters or
                            // Remove throws.
                            conteudo.Append(sr.ReadLine().Remove(0, 38));
                        }
                        sr.Close();
                        conteudo.Append("<protNFe versao=\"" + key.GetValue("VerProc") + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                        conteudo.Append(conteudoProt);
                        conteudo.Append("</protNFe>");
                        conteudo.Append("</nfeProc>");
                        var sw = new StreamWriter(pathResp + chNFe + "-procNFe.xml");
                        sw.Write(conteudo.ToString());
                        sw.Close();
                        nLocal = pathResp + chNFe + "-procNFe.xml";
                    }
                }
                else
                {
                    nLocal += util.MostrarMensagem("Arquivo referente a Situação Atual da NF-e não foi localizado.\r\n" + pathNfe + @"\retornos\" + chNFe + "-sit.xml", "Distribuição NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The message text is discarded, so the caller receives an empty string for a
                    // missing situation file.
                    nLocal = string.Empty;
                }
            }

            key.Close();

            return nLocal;
        }
        public bool NFeFCI(string pathXML, string pathArquivo)
        {
            // Both paths are passed to CarregaFCI with an "x" in front.
            return CarregaFCI("x" + pathXML, "x" + pathArquivo);
        }
        /// <summary>
        /// Attachments and recipients are lists separated by ';'. The SSL number is cast straight
        /// to SslMode, and Autenticacao 1 sends Usuario and Senha with Base64 authentication, while
        /// any other value disables it. "OK" is returned once the wait dialog closes; send errors
        /// are only shown in message boxes, while setup errors are returned as the exception
        /// message.
        /// </summary>
        public string EnviaEmail(string emailDest, string assunto, string msg, string Host, string Usuario, string Senha, int Porta, int SSL, int Autenticacao, string Anexos)
        {
            var retorno = string.Empty;
            try
            {
                _senderMail = null;
                AttachList = new List<Attachment>();
                // An empty or blank Anexos adds no attachment; every other entry, even an empty
                // one between two ';', becomes an application/octet-stream attachment.
                if (Anexos.Trim().Length > 0)
                {
                    string[] Arquivos = Anexos.Split(';');
                    foreach (var arq in Arquivos)
                    {
                        var att = new MimeAttachment(arq);
                        att.ContentType = new ContentType("application/octet-stream");
                        att.Location = new AttachmentLocation();
                        AttachList.Add(att);
                    }
                }
                // The login user is also the From and Sender address.
                _senderMail = new MimeMailAddress(Usuario);
                var mailMessage = new MimeMailMessage
                {
                    Subject = assunto,
                    Body = msg,
                    IsBodyHtml = true,
                    From = _senderMail,
                    Sender = _senderMail,
                };
                var mailer = new MimeMailer(Host, Porta) { Host = Host, Port = Porta, MailMessage = mailMessage }; mailer.SslType = (SslMode)Convert.ToInt16(SSL);
                foreach (var att in AttachList)
                {
                    mailer.MailMessage.Attachments.Add((MimeAttachment)att);
                }
                var destinatario = emailDest.Split(';');
                for (var d = 0; d < destinatario.Length; d++)
                {
                    mailer.MailMessage.To.Add(destinatario[d]);
                }
                if (Autenticacao == 1)
                {
                    mailer.User = Usuario;
                    mailer.Password = Senha;
                    mailer.AuthenticationMode = AuthenticationType.Base64;
                }
                else
                {
                    mailer.AuthenticationMode = AuthenticationType.Disable;
                }

                var backgroundWorker_envia = new System.ComponentModel.BackgroundWorker();
                backgroundWorker_envia.WorkerReportsProgress = true;
                backgroundWorker_envia.DoWork += backgroundWorker_envia_DoWork;
                backgroundWorker_envia.RunWorkerCompleted += backgroundWorker_atualiza_RunWorkerCompleted;
                if (!backgroundWorker_envia.IsBusy)
                {
                    _frmMsgProcessando = new frmMsgProcessando();
                    backgroundWorker_envia.RunWorkerAsync(mailer);
                    // ShowDialog blocks this call until RunWorkerCompleted closes the form, so
                    // EnviaEmail returns only after the worker has finished.
                    _frmMsgProcessando.ShowDialog();
                }
                retorno = "OK";
            }
            catch (Exception ex)
            {
                retorno = ex.Message;
            }
            return retorno;
        }

        /// <summary>
        /// Runs on the worker thread. It subscribes SendCompleted before calling SendMail, so the
        /// result message can come from that handler, and it shows any exception with full details
        /// in a message box.
        /// </summary>
        void backgroundWorker_envia_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var enviaEmail = (MimeMailer)e.Argument;
            try
            {
                enviaEmail.SendCompleted += new SendCompletedEventHandler(SendCompleted);
                enviaEmail.SendMail(enviaEmail.MailMessage);
            }
            catch (Exception ex)
            {
                var stackTrace = new StackTrace(ex, true);
                MessageBox.Show("Erro ao tentar enviar e-mail.\r\n" + "Message: " + ex.Message + "\r\nException: " + ex.InnerException +
                                "\r\nDetalhes: " + ex.ToString() + "\r\nSource: " + ex.Source + "\r\nTargetSite: " + ex.TargetSite + "\r\nDescrição do erro:" + "\r\n" + ex.StackTrace + "\r\n" +
                                ex.TargetSite.ReflectedType.Name + "\r\n" + ex.TargetSite.Name + "\r\n Linha:" + stackTrace.GetFrame(0).GetFileLineNumber(), "Tire um Print e Reporte imediatamente", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Closing the form ends the ShowDialog in EnviaEmail and lets that method return.
        /// </summary>
        void backgroundWorker_atualiza_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            _frmMsgProcessando.Close();
        }

        /// <summary>
        /// Método acionado quando termina a tarefa assincrona
        /// </summary>
        private void SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs asynccompletedeventargs)
        {
            // An error is reported first; otherwise a non-empty UserState text means success, and
            // an empty one is reported as no answer from the server.
            if (asynccompletedeventargs.Error != null)
            {
                util.MostrarMensagem("Erro ao enviar e-mail : " + asynccompletedeventargs.Error.Message, "Envio de E-mail NF-e", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                if (!string.IsNullOrEmpty(asynccompletedeventargs.UserState.ToString()))
                {
                    util.MostrarMensagem("E-mail enviado com sucesso.", "Envio de E-mail", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    util.MostrarMensagem("Sem resposta do servidor! Favor verifique", "Envio de E-mail NF-e", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        public bool ValidaAssinaturaDigital(String path)
        {
            // Delegates to util.ValidaAssinatura with the fixed second argument 1.
            return util.ValidaAssinatura(path, 1);
        }
        private String RetornaValorTag(string xml, string tag)
        {
            // The \b lets the opening tag carry attributes, and the lazy group stops at the first
            // closing tag. Without RegexOptions.Singleline, content spanning a line break does not
            // match.
            var r = new Regex("<" + tag + @"\b[^>]*>(.*?)</" + tag + ">");
            var mr = r.Match(xml);
            // Only an opening tag without attributes is removed, so "<cStat>100</cStat>" gives
            // "100", while a namespaced opening tag stays in the result. No match gives an empty
            // string.
            return mr.Value.Replace("</" + tag + ">", string.Empty).Replace("<" + tag + ">", string.Empty).Trim();
        }
        /// <summary>
        /// The returned URL is the base URL, the '|'-joined parameters, a '|' and the SHA-1 hex of
        /// those parameters with the CSC appended. The CSC enters the hash but never appears in the
        /// URL. In contingency the parameters also include the emission day, vNF and the hex of the
        /// signature's DigestValue, read from the stored procNFe file.
        /// </summary>
        public string ObterUrlQrCode2(string Estado, string chaveNFe, string cIdToken, string csc, string versaoServico, string versaoQRCode, bool Contingencia, int opcao)
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey("nfe", true);
            // The environment number comes from the registry and is written into the parameters as
            // it is.
            Int16 iTipoAmbiente = Convert.ToInt16(key.GetValue("Ambiente").ToString());

            // Recupera a URL Base com base no WebService escolhido
            String sURLBase = util.ObterUrlQrCode2ComParametro(iTipoAmbiente, Estado, opcao);
            // Monta primeira parte do QRCode - Campos de 'p'
            int idToken = Convert.ToInt32(cIdToken);

            string parametrosQRCode;
            if (Contingencia)
            {
                var xmldoc = new XmlDocument();
                // Whitespace is preserved so the reloaded NFe and its DigestValue keep their text
                // exactly as stored in the file.
                xmldoc.PreserveWhitespace = true;
                xmldoc.Load((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfe\arquivos\procNFe\20" + chaveNFe.Substring(2, 4) + @"\" + chaveNFe + "-procNFe.xml");
                // Only the first NFe element is reparsed, so the DigestValue, dhEmi and vNF
                // lookups below stay inside the note.
                var xmlNFe = xmldoc.GetElementsByTagName("NFe")[0].OuterXml;
                var doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.LoadXml(xmlNFe);
                XmlNodeList nodeList = doc.GetElementsByTagName("DigestValue");
                string vdigest = util.ObterHexDeString(nodeList[0].InnerText);
                nodeList = doc.GetElementsByTagName("dhEmi");
                // The day is taken from dhEmi as two digits, so day 5 becomes "05".
                string dia = Convert.ToDateTime(nodeList[0].InnerText).Day.ToString("D2");
                nodeList = doc.GetElementsByTagName("vNF");
                string valor = nodeList[0].InnerText;
                // For example, this gives "key|2|1|05|10.00|<digest hex>|1" for QR version 2,
                // environment 1, day 05, a value of 10.00 and token 1.
                parametrosQRCode = chaveNFe + "|" + versaoQRCode + "|" + iTipoAmbiente + "|" + dia + "|" + valor + "|" + vdigest + "|" + idToken;
            }
            else
            {
                parametrosQRCode = chaveNFe + "|" + versaoQRCode + "|" + iTipoAmbiente + "|" + idToken;
            }
            //Concatenar o CSC ao final da string - Qrcode
            String sAux = parametrosQRCode + csc;
            //Gerar o codigohash(apha 1 gerando de forma hexadecimal
            String cHashQRCode = util.ObterHexSha1DeString(sAux);
            //concatenar  URL Base + codigo hash

            return sURLBase + parametrosQRCode + "|" + cHashQRCode;
        }
    }
}
