/*
 * Builds, signs and sends NF-e event messages (correction letter and recipient manifestation), and
 * sends distribution, recipient-query and download requests to the tax web services. Each public
 * method first passes util.Autentica(). It then assembles the request XML in a StringBuilder from
 * its arguments and util.ParametroConfig settings, and writes it to a file under PathPrincipal.
 * The file is handed to a util web-service call. For the two event methods, AssinarArquivoXML must
 * succeed and leave a signed copy before the signed event is wrapped in an envEvento batch file
 * and sent. Results come back as strings: service output, user messages or a fixed failure text.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace nfec
{

    public partial class nfecsharp : nfec.Infecsharp
    {
        /// <summary>
        /// Sends a correction letter for the key chnfe and returns a status text. The flow is:
        /// build the evento XML, write it, sign infEvento, wrap the signed file in envEvento, send
        /// it, and then read the saved response from ret-CCe.xml. When that response carries nProt,
        /// a procEventoNFe file is written and "Envio concluído" is returned with the motive and
        /// protocol. Otherwise "Falha no Envio" is returned with the motive. Failures at signing or
        /// batch writing return the accumulated messages instead.
        /// </summary>
        public string GeraCCe(string chnfe, string seq, string tpEvento, string dhEvento, string xCorrecao)
        {
            // Collects the signing result and any user-message results; on most failure paths it
            // is what gets returned.
            string sRetornoCCe = string.Empty;

            // Without authentication nothing is written or sent and only the fixed failure text is
            // returned.
            if (util.Autentica())
            {
                #region Mapeamento do Evento
                System.Text.StringBuilder EnvCCe = new System.Text.StringBuilder();

                // The cleaned key is used both in the XML and in every file name below, so all
                // files for one key overwrite their previous versions.
                chnfe = util.LimpaTexto(chnfe.Trim());

                EnvCCe.Append("<evento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                // Id is "ID" + tpEvento + key + seq padded to at least two digits. For example,
                // seq "3" gives "03" and seq "123" stays "123". A non-numeric seq makes
                // Convert.ToInt32 throw before anything is written.
                EnvCCe.Append("<infEvento Id=\"ID" + tpEvento + chnfe + String.Format("{0:D2}", Convert.ToInt32(seq)) + "\">");
                // The issuing-body code is derived from the configured UnidadeFederada through
                // util.CodUFIBGE, unlike GeraManifestacao, which writes a fixed value.
                EnvCCe.Append("<cOrgao>" + util.CodUFIBGE(util.ParametroConfig("UnidadeFederada", "", "nfe")) + "</cOrgao>");
                EnvCCe.Append("<tpAmb>" + util.ParametroConfig("Ambiente", "2", "nfe") + "</tpAmb>");
                EnvCCe.Append("<CNPJ>" + util.LimpaTexto(util.ParametroConfig("CNPJ", string.Empty, "nfe")) + "</CNPJ>");
                EnvCCe.Append("<chNFe>" + chnfe + "</chNFe>");
                EnvCCe.Append("<dhEvento>" + dhEvento + "</dhEvento>");
                EnvCCe.Append("<tpEvento>" + tpEvento + "</tpEvento>");
                EnvCCe.Append("<nSeqEvento>" + seq.Trim() + "</nSeqEvento>");
                EnvCCe.Append("<verEvento>1.00</verEvento>");
                EnvCCe.Append("<detEvento versao=\"1.00\">");
                EnvCCe.Append("  <descEvento>Carta de Correcao</descEvento>");
                // The correction text is escaped, so characters such as "<" or "&" in it stay text.
                EnvCCe.Append("  <xCorrecao>" + System.Security.SecurityElement.Escape(xCorrecao.Trim()) + "</xCorrecao>");
                // Fixed conditions-of-use text placed verbatim inside detEvento; it is part of the
                // signed content.
                EnvCCe.Append("  <xCondUso>A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.</xCondUso>");
                EnvCCe.Append("</detEvento>");
                EnvCCe.Append("</infEvento>");
                EnvCCe.Append("</evento>");
                #endregion

                #region Geração do Arquivo XML
                // Base folder defaults to the application start-up folder. The nfe\arquivos
                // subfolders must already exist, since StreamWriter does not create directories.
                string sPathBase = util.ParametroConfig("PathPrincipal", Application.StartupPath, "nfe");
                string path = sPathBase + "\\nfe\\arquivos\\CCe" + chnfe + ".xml";
                // Writes the unsigned event that AssinarArquivoXML reads next.
                StreamWriter GravarXML = new StreamWriter(path);
                GravarXML.Write(EnvCCe.ToString());
                GravarXML.Close();
                #endregion

                #region Assinatura do Arquivo
                // Signs the infEvento element of the written file. Success is recognised only by
                // the word "sucesso" appearing in the returned text after its first character.
                sRetornoCCe = AssinarArquivoXML(path, "infEvento");
                if (sRetornoCCe.IndexOf("sucesso") > 0)
                {
                    // The signed copy is looked for under the assinado folder with the "-assinado"
                    // suffix; if it is absent, the method reports it and sends nothing.
                    string pathassinada = sPathBase + "\\nfe\\arquivos\\assinado\\CCe" + chnfe + "-assinado.xml";
                    if (File.Exists(pathassinada))
                    {
                        StringBuilder eventoAssinado = new StringBuilder();
                        // Batch file that is actually sent, kept in the CCe subfolder and named by
                        // key.
                        string pathLote = sPathBase + "\\nfe\\arquivos\\CCe\\" + chnfe + "-CCe.xml";
                        using StreamReader sr = new StreamReader(pathassinada);
                        GravarXML = new StreamWriter(pathLote);
                        // Stays true unless writing the batch throws; it gates the send.
                        bool escreveu = true;
                        try
                        {
                            // The envelope is written line by line around the signed event, which
                            // is copied verbatim with a fixed idLote.
                            GravarXML.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            GravarXML.WriteLine("<envEvento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                            GravarXML.WriteLine("<idLote>999</idLote>");
                            // The signed event text is kept in eventoAssinado because it is reused
                            // below inside procEventoNFe.
                            while (!sr.EndOfStream)
                                eventoAssinado.AppendLine(sr.ReadLine());
                            GravarXML.WriteLine(eventoAssinado.ToString());
                            GravarXML.WriteLine("</envEvento>");
                        }
                        catch (Exception erro)
                        {
                            // On a write failure the message result is appended to the signing
                            // text and the send is skipped, so that combined text is returned at
                            // the end.
                            sRetornoCCe += util.MostrarMensagem("Falha na tentativa de escrita do arquivo CC-e de lote." + "\r\n" +
                                            "Contate o administrador de sistemas." + "\r\n" +
                                            pathLote + "\r\n" +
                                            erro.Message, "CC-e",
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            escreveu = false;
                        }
                        finally
                        {
                            // Both streams are closed here on success and on failure, before the
                            // batch file is sent.
                            GravarXML.Close();
                            sr.Close();
                        }
                        if (escreveu)
                        {
                            #region Envio do Arquivo de CCe
                            util WsNFe = new util();

                            // Sends the batch with the configured certificate serial and event
                            // URL; tracing is on only when AtivaTrace is exactly "1".
                            sRetornoCCe = WsNFe.CCeRecepcao(util.ParametroConfig("NoSerieCertificado", "xxx", "nfe"),
                                                            util.ParametroConfig("NFeRecepcaoEvento", "", "nfe"),
                                                            pathLote, util.ParametroConfig("AtivaTrace", "0", "nfe") == "1");

                            // An empty service result skips all response handling and the method
                            // returns that empty string.
                            if (sRetornoCCe != string.Empty)
                            {
                                // Assembles procEventoNFe from the signed event plus a retEvento
                                // built from the saved response.
                                System.Text.StringBuilder AutXML = new StringBuilder();
                                AutXML.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                AutXML.AppendLine("<procEventoNFe versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                                AutXML.AppendLine(eventoAssinado.ToString().Trim());
                                AutXML.AppendLine("<retEvento versao=\"1.00\">");
                                XmlDocument doc = new XmlDocument();
                                // The response is read from this file, not from the returned
                                // string; doc.Load throws if the file is absent or malformed.
                                doc.Load(sPathBase + "\\nfe\\retornos\\ret-CCe.xml");
                                // The retEvento content is taken from the seventh child of the
                                // saved response's root element, by position rather than by name,
                                // so a change in the response layout changes what gets copied
                                // here. A reply without it, such as a batch rejection, uses the
                                // root itself, so its xMotivo is reported below.
                                XmlNode retorno = doc.DocumentElement.ChildNodes.Item(6) ?? doc.DocumentElement;
                                // Entra nesta condição quando não existe a tag raiz de resposta do SEFAZ
                                if (retorno.InnerXml.IndexOf("infEvento") <= 0)
                                    AutXML.AppendLine("<infEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                                AutXML.AppendLine(retorno.InnerXml);
                                // Sai desta condição quando não existe a tag raiz de resposta do SEFAZ
                                if (retorno.InnerXml.IndexOf("infEvento") <= 0)
                                    AutXML.AppendLine("</infEvento>");
                                AutXML.AppendLine("</retEvento>");
                                AutXML.AppendLine("</procEventoNFe>");

                                string arqPath = string.Empty;


                                // A non-empty nProt is taken as acceptance: only then is the
                                // procEventoNFe file written.
                                if (!(string.IsNullOrEmpty(RetornaValorTag(retorno.InnerXml, "nProt"))))
                                {
                                    // Folder name is "20" plus key characters 2 to 5. For example,
                                    // a key starting "352403" gives "...\procNFe\202403\", which
                                    // is created when missing.
                                    arqPath = sPathBase + "\\nfe\\arquivos\\procNFe\\20" + chnfe.Substring(2, 4) + "\\";
                                    if (!Directory.Exists(arqPath))
                                        Directory.CreateDirectory(arqPath);
                                    // File name joins event type and key, e.g.
                                    // "<tpEvento>-<key>-procEventoNfe.xml", so resending the same
                                    // event type overwrites it.
                                    arqPath = arqPath + tpEvento + "-" + chnfe + "-procEventoNfe.xml";

                                    GravarXML = new StreamWriter(arqPath);
                                    GravarXML.WriteLine(AutXML.ToString());
                                    GravarXML.Close();

                                    // The namespaced xMotivo opening tag is rewritten to a bare
                                    // <xMotivo> before RetornaValorTag looks it up.
                                    return "Envio concluído." + "\r\n" +
                                            "Motivo: " + RetornaValorTag(retorno.InnerXml.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<xMotivo>"), "xMotivo") + "\r\n" +
                                            "Protocolo: " + RetornaValorTag(retorno.InnerXml, "nProt");
                                }
                                else
                                    return "Falha no Envio da Carta de Correção." + "\r\n" +
                                            "Motivo: " + RetornaValorTag(retorno.InnerXml.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<xMotivo>"), "xMotivo");
                            }
                            #endregion

                        }
                    }
                    else
                        sRetornoCCe += util.MostrarMensagem("Arquivo XML Assinado não localizado." + "\r\n" +
                                        pathassinada, "CC-e",
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                    sRetornoCCe += util.MostrarMensagem("Falha ao assinar XML." + "\r\n" +
                                    "Tente novamente." + "\r\n" +
                                    sRetornoCCe, "CC-e",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                #endregion
                // Reached when signing failed, the signed copy was missing, batch writing failed
                // or the service returned empty.
                return sRetornoCCe;
            }
            else
                return "Falha na geração.";
        }

        /// <summary>
        /// Sends a recipient-manifestation event for chnfe. It follows the same build, sign, wrap
        /// and send steps as GeraCCe, but returns the raw ManifestacaoRecepcao result with no
        /// response parsing or procEvento file.
        /// </summary>
        public string GeraManifestacao(string chnfe, string seq, string tpEvento, string dhEvento, string xJust)
        {
            string sRetorno = string.Empty;

            if (util.Autentica())
            {
                #region Mapeamento do Evento
                System.Text.StringBuilder EnvManifestacao = new System.Text.StringBuilder();

                chnfe = util.LimpaTexto(chnfe.Trim());

                string sDescEvento = string.Empty;

                // Maps the four supported event codes to their descriptions; any other tpEvento
                // leaves descEvento empty but is still sent.
                switch (tpEvento)
                {
                    case "210200":
                        sDescEvento = "Confirmacao da Operacao";
                        break;
                    case "210210":
                        sDescEvento = "Ciencia da Operacao";
                        break;
                    case "210220":
                        sDescEvento = "Desconhecimento da Operacao";
                        break;
                    case "210240":
                        sDescEvento = "Operacao nao Realizada";
                        break;
                }

                EnvManifestacao.Append("<evento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                EnvManifestacao.Append("<infEvento Id=\"ID" + tpEvento + chnfe + String.Format("{0:D2}", Convert.ToInt32(seq)) + "\">");
                // The issuing-body code is fixed here rather than derived from configuration.
                EnvManifestacao.Append("<cOrgao>91</cOrgao>");
                EnvManifestacao.Append("<tpAmb>" + util.ParametroConfig("Ambiente", "2", "nfe") + "</tpAmb>");
                EnvManifestacao.Append("<CNPJ>" + util.LimpaTexto(util.ParametroConfig("CNPJ", string.Empty, "nfe")) + "</CNPJ>");
                EnvManifestacao.Append("<chNFe>" + chnfe + "</chNFe>");
                EnvManifestacao.Append("<dhEvento>" + dhEvento + "</dhEvento>");
                EnvManifestacao.Append("<tpEvento>" + tpEvento + "</tpEvento>");
                EnvManifestacao.Append("<nSeqEvento>" + seq.Trim() + "</nSeqEvento>");
                EnvManifestacao.Append("<verEvento>1.00</verEvento>");
                EnvManifestacao.Append("<detEvento versao=\"1.00\">");
                EnvManifestacao.Append("  <descEvento>" + sDescEvento + "</descEvento>");
                // xJust is optional: blank or whitespace-only text omits the element, and
                // otherwise it is escaped like xCorrecao.
                if (xJust.Trim() != string.Empty)
                    EnvManifestacao.Append("  <xJust>" + System.Security.SecurityElement.Escape(xJust.Trim()) + "</xJust>");
                EnvManifestacao.Append("</detEvento>");
                EnvManifestacao.Append("</infEvento>");
                EnvManifestacao.Append("</evento>");
                #endregion

                #region Geração do Arquivo XML
                string sPathBase = util.ParametroConfig("PathPrincipal", Application.StartupPath, "nfe");
                // Unsigned manifestation file, named by key and overwritten on each call for that
                // key.
                string path = sPathBase + "\\nfe\\arquivos\\ConfRecebto" + chnfe + ".xml";
                StreamWriter GravarXML = new StreamWriter(path);
                GravarXML.Write(EnvManifestacao.ToString());
                GravarXML.Close();
                #endregion

                #region Assinatura do Arquivo
                sRetorno = AssinarArquivoXML(path, "infEvento");
                if (sRetorno.IndexOf("sucesso") > 0)
                {
                    string pathassinada = sPathBase + "\\nfe\\arquivos\\assinado\\ConfRecebto" + chnfe + "-assinado.xml";
                    if (File.Exists(pathassinada))
                    {
                        StringBuilder eventoAssinado = new StringBuilder();
                        // Unlike GeraCCe, this batch file lives under assinado\ConfRecebto, which
                        // must exist beforehand.
                        string pathLote = sPathBase + "\\nfe\\arquivos\\assinado\\ConfRecebto\\" + chnfe + "-ConfRecebto.xml";
                        using StreamReader sr = new StreamReader(pathassinada);
                        GravarXML = new StreamWriter(pathLote);
                        bool escreveu = true;
                        try
                        {
                            GravarXML.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            GravarXML.WriteLine("<envEvento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                            GravarXML.WriteLine("<idLote>999</idLote>");
                            while (!sr.EndOfStream)
                                eventoAssinado.AppendLine(sr.ReadLine());
                            GravarXML.WriteLine(eventoAssinado.ToString());
                            GravarXML.WriteLine("</envEvento>");
                        }
                        catch (Exception erro)
                        {
                            // A write failure appends this message to the signing text, and the
                            // send below is skipped.
                            sRetorno += util.MostrarMensagem("Falha na tentativa de escrita do arquivo de lote do evento Manifestação do Destinatário." + "\r\n" +
                                            "Contate o administrador de sistemas." + "\r\n" +
                                            pathLote + "\r\n" +
                                            erro.Message, "Manifestação do Destinatário",
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            escreveu = false;
                        }
                        finally
                        {
                            GravarXML.Close();
                            sr.Close();
                        }
                        if (escreveu)
                        {
                            #region Envio do Arquivo de Manifestação
                            util WsNFe = new util();

                            // Whatever the service call returns becomes the method's result
                            // unchanged.
                            sRetorno = WsNFe.ManifestacaoRecepcao(util.ParametroConfig("NoSerieCertificado", "xxx", "nfe"),
                                                                    util.ParametroConfig("NFeManifestacao", "", "nfe"),
                                                                    pathLote, util.ParametroConfig("AtivaTrace", "0", "nfe") == "1");
                            #endregion

                        }
                    }
                    else
                        sRetorno += util.MostrarMensagem("Arquivo XML Assinado não localizado." + "\r\n" +
                                        pathassinada, "Manifestação do Destinatário",
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                    sRetorno += util.MostrarMensagem("Falha ao assinar XML." + "\r\n" +
                                    "Tente novamente." + "\r\n" +
                                    sRetorno, "Manifestação do Destinatário",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                #endregion
                // Reached on every authenticated path: service result, or signing text plus
                // messages.
                return sRetorno;
            }
            else
                return "Falha na geração.";
        }

        /// <summary>
        /// Requests documents from the distribution service and returns its raw result. On
        /// authentication failure it returns "Falha na consulta.". The request targets a sequence
        /// number, the last received number, or a single key, depending on ultNSU, chNFe and NSU.
        /// </summary>
        public string DistribuicaoDFe(string NSU, string CNPJ, string cUFAutor, string chNFe, bool ultNSU)
        {
            string sRetorno = "";
            if (util.Autentica())
            {
                // Left-pads a non-empty NSU with zeros to 15 characters. For example, "123"
                // becomes "000000000000123". Values of 15 or more characters are left as they are.
                if (!string.IsNullOrEmpty(NSU))
                    if (NSU.Length < 15)
                        for (int iNsuCompleto = NSU.Length; iNsuCompleto < 15; iNsuCompleto++)
                            NSU = "0" + NSU;

                #region Mapeamento do Evento
                System.Text.StringBuilder sMensagem = new System.Text.StringBuilder();
                sMensagem.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sMensagem.Append("<distDFeInt xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.01\">");
                sMensagem.Append("<tpAmb>" + util.ParametroConfig("ambiente", "", "nfe") + "</tpAmb>");
                // cUFAutor is written only when given.
                if (!string.IsNullOrEmpty(cUFAutor))
                    sMensagem.Append("<cUFAutor>" + cUFAutor + "</cUFAutor>");
                // A document of up to 11 characters goes out as CPF, and anything longer as CNPJ.
                if (CNPJ.Length < 12)
                    sMensagem.Append("<CPF>" + CNPJ + "</CPF>");
                else
                    sMensagem.Append("<CNPJ>" + CNPJ + "</CNPJ>");

                // When ultNSU is false and no key is given, the NSU query is used. Otherwise, a
                // non-empty NSU becomes ultNSU. Only when NSU is empty is the key query built,
                // even if chNFe is also empty.
                if (!ultNSU && string.IsNullOrEmpty(chNFe))
                {
                    sMensagem.Append("<consNSU>");
                    sMensagem.Append("<NSU>" + NSU + "</NSU>");
                    sMensagem.Append("</consNSU>");
                }
                else if (!string.IsNullOrEmpty(NSU))
                {
                    sMensagem.Append("<distNSU>");
                    sMensagem.Append("<ultNSU>" + NSU + "</ultNSU>");
                    sMensagem.Append("</distNSU>");
                }
                else
                {
                    sMensagem.Append("<consChNFe>");
                    sMensagem.Append("<chNFe>" + chNFe + "</chNFe>");
                    sMensagem.Append("</consChNFe>");
                }

                sMensagem.Append("</distDFeInt>");
                #endregion

                #region Geração do Arquivo XML
                string sPathBase = util.ParametroConfig("PathPrincipal", Application.StartupPath, "nfe");
                // Single fixed request file, overwritten on every call.
                string sPathMsg = sPathBase + "\\nfe\\arquivos\\DistribuicaoDFe.xml";
                StreamWriter GravarXML = new StreamWriter(sPathMsg);
                GravarXML.Write(sMensagem.ToString());
                GravarXML.Close();
                #endregion

                #region Envio do Arquivo de Distribuição
                string sRet = "";
                if (File.Exists(sPathMsg))
                {
                    util WsNFe = new util();
                    // The endpoint depends on Ambiente: "1" selects the first address, and any
                    // other value selects the second.
                    sRet = WsNFe.NFEDistribuicaoDFe(util.ParametroConfig("NoSerieCertificado", "xxx", "nfe"),
                                                    util.ParametroConfig("Ambiente", "2", "nfe") == "1" ? "https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx" : "https://hom.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx",
                                                    sPathMsg, util.ParametroConfig("AtivaTrace", "0", "nfe") == "1");
                }
                // sRet stays empty if the request file was not found, so the method then returns
                // an empty string.
                sRetorno += sRet;
                #endregion
            }
            else
                sRetorno = "Falha na consulta.";
            return sRetorno;
        }

        /// <summary>
        /// Queries documents addressed to the configured CNPJ using indNFe, indEmi and ultNSU.
        /// These are inserted as given, without padding or escaping, and the raw service result is
        /// returned.
        /// </summary>
        public string ConsultaDest(string indNFe, string indEmi, string ultNSU)
        {
            string sRetorno = "";
            if (util.Autentica())
            {
                #region Mapeamento do Evento
                System.Text.StringBuilder sMensagem = new System.Text.StringBuilder();
                sMensagem.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sMensagem.Append("<consNFeDest versao=\"1.01\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                sMensagem.Append("<tpAmb>" + util.ParametroConfig("ambiente", "", "nfe") + "</tpAmb>");
                sMensagem.Append("<xServ>CONSULTAR NFE DEST</xServ>");
                // The configured CNPJ is used as stored, without the LimpaTexto cleaning applied
                // in the event methods.
                sMensagem.Append("<CNPJ>" + util.ParametroConfig("CNPJ", "", "nfe") + "</CNPJ>");
                sMensagem.Append("<indNFe>" + indNFe + "</indNFe>");
                sMensagem.Append("<indEmi>" + indEmi + "</indEmi>");
                sMensagem.Append("<ultNSU>" + ultNSU + "</ultNSU>");
                sMensagem.Append("</consNFeDest>");
                #endregion

                #region Geração do Arquivo XML
                // Fixed request file name, overwritten on each call.
                string sPathMsg = util.ParametroConfig("PathPrincipal", Application.StartupPath, "nfe") + "\\nfe\\arquivos\\ConsultaDest.xml";
                StreamWriter GravarXML = new StreamWriter(sPathMsg);
                GravarXML.Write(sMensagem.ToString());
                GravarXML.Close();
                #endregion

                #region Envio do Arquivo de Distribuição
                string sRet = "";
                if (File.Exists(sPathMsg))
                {
                    util WsNFe = new util();
                    // Sent to a fixed endpoint regardless of the Ambiente setting.
                    sRet = WsNFe.NFeConsultaDest(util.ParametroConfig("NoSerieCertificado", "xxx", "nfe"),
                                                    "https://www.nfe.fazenda.gov.br/NFeConsultaDest/NFeConsultaDest.asmx?WSDL",
                                                    sPathMsg, util.ParametroConfig("AtivaTrace", "0", "nfe") == "1");
                }
                // Empty when the request file could not be found after writing.
                sRetorno += sRet;
                #endregion
            }
            else
                sRetorno = "Falha na consulta.";
            return sRetorno;
        }

        /// <summary>
        /// Downloads the NF-e for chNFe. On success it returns the path where the response XML was
        /// moved. On a service rejection it returns the cStat value from retNFe, and in every other
        /// case "Falha no download.".
        /// </summary>
        public string DonwloadNFe(string chNFe, string pathNFe)
        {
            if (util.Autentica())
            {
                // Without the NfeDownloadNF setting, a message is shown and the method falls
                // through to the failure text.
                string url = util.ParametroConfig("NfeDownloadNF", "", "nfe");
                if (url == string.Empty)
                {
                    util.MostrarMensagem("A URL não foi definida.\r\nVerifique o parâmetro 'NfeDownloadNF'.");
                }
                else
                {
                    #region Mapeamento do Envio
                    System.Text.StringBuilder Envio = new System.Text.StringBuilder();
                    // The key is cleaned before use in both the request and the file names.
                    chNFe = util.LimpaTexto(chNFe.Trim());
                    Envio.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    Envio.Append("<downloadNFe versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                    Envio.Append("<tpAmb>" + util.ParametroConfig("ambiente", "", "nfe") + "</tpAmb>");
                    Envio.Append("<xServ>DOWNLOAD NFE</xServ>");
                    Envio.Append("<CNPJ>" + util.ParametroConfig("CNPJ", "", "nfe") + "</CNPJ>");
                    Envio.Append("<chNFe>" + chNFe + "</chNFe>");
                    Envio.Append("</downloadNFe>");
                    #endregion

                    #region Geração do Arquivo XML
                    string sPathBase = util.ParametroConfig("PathPrincipal", Application.StartupPath, "nfe");
                    string arquivo = sPathBase + "\\nfe\\arquivos\\DownloadNFe" + chNFe + ".xml";
                    string sPathDest = string.Empty; 
                    // An empty pathNFe sends the result to DownloadNFe\<key>.xml under the base
                    // folder; otherwise the caller's path is used as is.
                    if (pathNFe == string.Empty)
                        sPathDest = sPathBase + "\\nfe\\arquivos\\DownloadNFe\\" + chNFe + ".xml";
                    else
                        sPathDest = pathNFe;
                    StreamWriter GravarXML = new StreamWriter(arquivo);
                    GravarXML.Write(Envio.ToString());
                    GravarXML.Close();
                    #endregion

                    #region Envio do arquivo Envio
                    string sPathRetorno = String.Empty;
                    if (File.Exists(arquivo))
                    {
                        // Envia o arquivo
                        util WsNFe = new util();
                        // The call returns the path of a saved response file, or an empty string,
                        // in which case the failure text is returned.
                        sPathRetorno = WsNFe.NFeDownloadNF(util.ParametroConfig("NoSerieCertificado", "xxx", "nfe"),
                                                    url, arquivo, util.ParametroConfig("AtivaTrace", "0", "nfe") == "1");
                        if (sPathRetorno != string.Empty)
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(sPathRetorno);

                            // Success requires both words to appear after the first character of
                            // the response XML.
                            if (doc.InnerXml.IndexOf("processado") > 0 && doc.InnerXml.IndexOf("disponibilizado") > 0)
                            {                                                        
                                // An existing destination is deleted first because File.Move
                                // throws when the target file exists.
                                if (File.Exists(sPathDest))
                                    File.Delete(sPathDest);

                                File.Move(sPathRetorno, sPathDest);
                                return sPathDest;
                            }
                            else
                                if (doc.GetElementsByTagName("retNFe").Count > 0)
                                    return RetornaValorTag(doc.GetElementsByTagName("retNFe")[0].InnerXml, "cStat").Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", String.Empty);
                        }
                    }
                    else
                        util.MostrarMensagem("Arquivo XML não localizado." + "\r\n" +
                                        arquivo, "Download NF-e",
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    #endregion
                }
            }
            // Shared fallback for missing URL, missing request file, empty response, and responses
            // without success words or retNFe.
            return "Falha no download.";
        }
    }
}
