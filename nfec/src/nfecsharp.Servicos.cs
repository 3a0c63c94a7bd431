/*
 * Exposes the NF-e service operations of nfecsharp as string-returning methods. Each one first
 * checks util.Autentica and reads its settings from the HKCU "nfe" registry subkey or through
 * util.ParametroConfig. It then either builds or reads XML files under PathPrincipal, falling back
 * to Application.StartupPath when that value is empty, or hands a web-service call to a util
 * object. Files pass between methods: GerarLote joins signed invoices into an enviNFe lot,
 * GeraDPEC turns such a lot into an envEPEC request, and RecepcaoDPEC can send a request file.
 * Most failures are shown through util.MostrarMensagem and folded into the returned text rather
 * than thrown.
 */
#region Using Directives

using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.Net;

#endregion

namespace nfec
{
    public partial class nfecsharp : Infecsharp
    {
        /// <summary>
        /// Validates pathArquivo against the schema file under nfe\schemas and returns "OK" when
        /// util.ValidarXML succeeds. When it fails and a retValidacao.txt result exists, it returns
        /// a report instead: each result line naming a "/nfe:" element is paired with that
        /// element's xs:documentation text from a layout xsd chosen by VerProc. The result is the
        /// empty string when authentication fails, or when validation fails without producing a
        /// result file.
        /// </summary>
        public string ValidarArquivoXML(string pathArquivo, string schema, bool exbForm)
        {
            string msg = String.Empty;

            if (util.Autentica())
            {
                // Opened once and shared by every read below; it is closed in the finally.
                RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);

                string path;
                string xsd;
                string verProc;

                try
                {
                    // Removing an old result file first means the File.Exists check after
                    // validation can only find a file written after this point.
                    path = (nfe.GetValue("PathPrincipal").ToString() == String.Empty) ? Application.StartupPath : nfe.GetValue("PathPrincipal").ToString();
                    path += "\\nfe\\retornos\\retValidacao.txt";
                    if (File.Exists(path))
                        File.Delete(path);

                    // The schema argument is a file name relative to the nfe\schemas folder,
                    // resolved with the same PathPrincipal fallback as the result path.
                    if (util.ValidarXML(pathArquivo, ((nfe.GetValue("PathPrincipal").ToString() == String.Empty) ? Application.StartupPath : nfe.GetValue("PathPrincipal").ToString()) + "\\nfe\\schemas\\" + schema))
                    { msg = "OK"; }
                    else if (File.Exists(path))
                    {
                        verProc = nfe.GetValue("VerProc").ToString();
                        // identifica xsd de documentação a partir de VerProc
                        xsd = String.Empty;
                        // Only the first character of VerProc is compared: "4.00" selects
                        // leiauteNFe_v4.00.xsd and "3.10" selects v3.10. An empty VerProc makes
                        // Substring throw, and the outer catch reports it. Any other first
                        // character appends a message and processing continues.
                        if (verProc.Substring(0, 1) == "2")
                            xsd = "leiauteNFe_v2.00.xsd";
                        else if (verProc.Substring(0, 1) == "3")
                            xsd = "leiauteNFe_v3.10.xsd";
                        else if (verProc.Substring(0, 1) == "4")
                            xsd = "leiauteNFe_v4.00.xsd";
                        else
                            msg += util.MostrarMensagem("Falha ao identificar xsd de documentação (chave VerProc).", "NFeDLL - ValidarArquivoXML", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                        // Like the lines above, this path falls back to the startup folder when
                        // PathPrincipal is empty. If VerProc did not match, xsd is empty and this
                        // names the schemas folder itself.
                        string doc = ((nfe.GetValue("PathPrincipal").ToString() == String.Empty) ? Application.StartupPath : nfe.GetValue("PathPrincipal").ToString()) + "\\nfe\\schemas\\" + xsd;
                        // The message is appended but execution goes on. If the file is missing,
                        // the StreamReader below throws and the outer catch adds its own message.
                        if (!File.Exists(doc))
                            msg += util.MostrarMensagem("Problemas ao localizar path de xsd/documentação." + "\r\n" + doc, "NFeDLL - ValidarArquivoXML", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                        // The whole xsd is joined without line breaks, so the name and
                        // documentation searches below can span lines of the original file.
                        StreamReader sr = new StreamReader(doc);
                        string textoLinha = String.Empty;
                        StringBuilder arqLeiaute = new StringBuilder();
                        while ((textoLinha = sr.ReadLine()) != null)
                            arqLeiaute.Append(textoLinha);
                        sr.Close();
                        // le alerta de validacao
                        StreamReader avisoValidacao = new StreamReader(path);
                        StringBuilder msgAlerta = new StringBuilder();
                        string pegaLinha = String.Empty;
                        string paraProcura = String.Empty;
                        int contagem = 0;
                        // Reads the validation result line by line until Peek reports end of
                        // stream.
                        while (avisoValidacao.Peek() >= 0)
                        {
                            pegaLinha = avisoValidacao.ReadLine();

                            // A line counts as an element reference only when "/nfe:" occurs after
                            // its first character. Every other line, including one that starts
                            // with "/nfe:", is copied to the report unchanged with a CRLF.
                            if (pegaLinha.IndexOf("/nfe:") > 0)
                            {
                                try
                                {
                                    contagem += 1;
                                    string paraLeitura = arqLeiaute.ToString();
                                    string saida = String.Empty;
                                    // The name runs from just after the first "/nfe:" (+5 is its
                                    // length) to the last single quote on the line. For example,
                                    // "... '/nfe:cUF' ..." yields "cUF". If the last quote comes
                                    // before the start, the length is negative, Substring throws,
                                    // and the catch writes "<erro msg>".
                                    int posIni = pegaLinha.IndexOf("/nfe:") + 5;
                                    int posFim = pegaLinha.LastIndexOf("\'");
                                    paraProcura = pegaLinha.Substring(posIni, (posFim - posIni));
                                    // Only the first occurrence of name="..." in the xsd is used.
                                    // A match at position 0 is not accepted because the test is >
                                    // 0.
                                    if (arqLeiaute.ToString().IndexOf("name=\"" + paraProcura + "\"") > 0)
                                    {
                                        // Drops everything before the matching name so the first
                                        // xs:documentation found belongs to it or follows it; 18
                                        // is the length of "<xs:documentation>". With no
                                        // documentation tags left, posIni becomes 17 and posFim
                                        // -1, so Substring throws and "<erro msg>" is appended.
                                        paraLeitura = paraLeitura.Remove(0, arqLeiaute.ToString().IndexOf("name=\"" + paraProcura + "\""));
                                        posIni = paraLeitura.IndexOf("<xs:documentation>") + 18;
                                        posFim = paraLeitura.IndexOf("</xs:documentation>");
                                        saida = paraLeitura.Substring(posIni, (posFim - posIni));
                                    }
                                    // Produces entries such as "## 1. 'cUF': text". saida stays
                                    // empty when the name was not found in the xsd. The counter is
                                    // incremented before any failure, so numbering also counts
                                    // lines that ended in "<erro msg>".
                                    msgAlerta.Append("## " + contagem.ToString() + ". \'" + paraProcura + "\': " + saida + "\r\n");

                                }
                                catch
                                {
                                    // No CRLF follows this marker, so the next report entry
                                    // continues on the same line.
                                    msgAlerta.Append("<erro msg>");
                                }
                            }
                            else
                                msgAlerta.Append(pegaLinha + "\r\n");

                        }
                        avisoValidacao.Close();
                        // The assignment replaces anything appended to msg earlier in this branch,
                        // such as the VerProc or xsd-location messages.
                        msg = msgAlerta.ToString();


                        // The result file is deleted only after the modal form is shown. Otherwise
                        // it stays until the next call removes it at the start.
                        if (exbForm)
                        {
                            frmMsg frm = new frmMsg();
                            frm.Text = "Validação - Alerta";
                            frm.txtMsg.Text = msgAlerta.ToString();
                            frm.txtMsg.SelectionLength = 0;
                            frm.ShowDialog();
                            File.Delete(path);
                        }
                    }
                }
                catch (Exception err)
                {
                    // Whatever MostrarMensagem returns is appended to msg, after any text already
                    // there.
                    msg += util.MostrarMensagem("Erro 96 - ValidarArquivoXML." + "\r\n" + err.Message + "\r\n" + pathArquivo + "#" + schema, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                finally
                {
                    // If the "nfe" subkey is missing, GetValue throws inside the try and the
                    // catch reports it; the key is closed only when it was opened.
                    nfe?.Close();
                }
            }

            return msg;
        }

        /// <summary>
        /// Builds an envEPEC request from a lot file and writes it to
        /// nfe\arquivos\{idLote}-env-epec.xml under PathPrincipal. It adds one resNFe per NFe
        /// element, holding the access key, the recipient document, the UF and three totals. It
        /// returns a fixed success or failure text; the detailed error text is only shown, not
        /// returned.
        /// </summary>
        public string GeraDPEC(string pathLoteXML)
        {
            if (util.Autentica())
            {
                string strRetorna = String.Empty;

                XmlDocument xmlLote = new XmlDocument();
                // Loading and reading idLote happen outside the try. A missing file, bad XML or a
                // lot without enviNFe/idLote throws to the caller.
                xmlLote.Load(pathLoteXML);
                XmlNodeList nodes = xmlLote.GetElementsByTagName("enviNFe");
                string idLote = nodes[0]["idLote"].InnerText;

                // The writer is opened before the try, so an error here is not caught. If the loop
                // throws, the writer is still closed when the method leaves this block.
                using StreamWriter writeEPEC = new StreamWriter(util.ParametroConfig("PathPrincipal", "c:\\nfe-app", "nfe") + "\\nfe\\arquivos\\" + idLote + "-env-epec.xml");
                try
                {
                    // Read once for the infEPEC Id; the CNPJ element below reads the setting
                    // again.
                    string cnpj = util.ParametroConfig("CNPJ", "", "nfe");
                    StringBuilder strEPEC = new StringBuilder();

                    strEPEC.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    strEPEC.Append("<envEPEC xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.01\">");
                    strEPEC.Append("<infEPEC Id=\"EPEC" + cnpj + "\">");
                    strEPEC.Append("<ideDec>");
                    // The configured UF is converted by util.CodUFIBGE before being written as
                    // cUF.
                    strEPEC.Append("<cUF>" + util.CodUFIBGE(util.ParametroConfig("UnidadeFederada", "", "nfe")) + "</cUF>");
                    strEPEC.Append("<tpAmb>" + util.ParametroConfig("ambiente", "2", "nfe") + "</tpAmb>");
                    strEPEC.Append("<verProc>" + util.ParametroConfig("verProc", "2", "nfe") + "</verProc>");
                    strEPEC.Append("<CNPJ>" + util.ParametroConfig("CNPJ", "", "nfe") + "</CNPJ>");
                    strEPEC.Append("<IE>" + util.ParametroConfig("IE", "", "nfe") + "</IE>");
                    strEPEC.Append("</ideDec>");

                    nodes = xmlLote.GetElementsByTagName("NFe");
                    for (int vInd = 0; vInd < nodes.Count; vInd++)
                    {
                        XmlElement infNFe = nodes[vInd]["infNFe"];
                        XmlElement dest = infNFe["dest"];
                        XmlElement icmsTot = infNFe["total"]["ICMSTot"];

                        strEPEC.Append("<resNFe>");
                        // The key is the 44 characters that follow the first three of the Id
                        // attribute. An Id shorter than 47 characters throws, and the catch
                        // returns the failure text.
                        strEPEC.Append("<chNFe>" + infNFe.GetAttribute("Id").Substring(3, 44) + "</chNFe>");
                        // Writes CNPJ when dest has that child and CPF otherwise. If dest has
                        // neither, dest["CPF"] is null, and the resulting exception ends in the
                        // failure text.
                        if (dest.GetElementsByTagName("CNPJ").Count != 0)
                            strEPEC.Append("<CNPJ>" + dest["CNPJ"].InnerText + "</CNPJ>");
                        else
                            strEPEC.Append("<CPF>" + dest["CPF"].InnerText + "</CPF>");
                        strEPEC.Append("<UF>" + dest["enderDest"]["UF"].InnerText + "</UF>");
                        strEPEC.Append("<vNF>" + icmsTot["vNF"].InnerText + "</vNF>");
                        strEPEC.Append("<vICMS>" + icmsTot["vICMS"].InnerText + "</vICMS>");
                        strEPEC.Append("<vST>" + icmsTot["vST"].InnerText + "</vST>");
                        strEPEC.Append("</resNFe>");
                    }

                    strEPEC.Append("</infEPEC>");
                    strEPEC.Append("</envEPEC>");
                    // The document is written as a single line. Closing here flushes it before
                    // success is reported; the later dispose by using has no further effect.
                    writeEPEC.WriteLine(strEPEC);
                    writeEPEC.Close();
                    strRetorna = "EPEC gerado com sucesso.";
                }
                catch (Exception err)
                {
                    strRetorna += util.MostrarMensagem("Erro 96 - GerarEPEC.\r\n" + err.Message + "\r\n" + pathLoteXML + "#", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    // Overwrites the text just appended, so the caller only sees the generic
                    // failure message.
                    strRetorna = "Falha na geração da EPEC.";
                }

                return strRetorna;
            }
            else
                return "Falha na geração.";
        }

        /// <summary>
        /// Splits pathNFe on ';' and wraps the content of each existing invoice file in one enviNFe
        /// lot, written to nfe\lotes\{idLote:D12}-env-lot.xml. Each included file is renamed to
        /// show it has been put in a lot. Returns the lot path, with any message text shown along
        /// the way appended to it.
        /// </summary>
        public string GerarLote(string pathNFe, int idLote)
        {
            if (util.Autentica())
            {
                RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);
                string str_PathLoteXMLTMP = (nfe.GetValue("PathPrincipal").ToString() == String.Empty) ? Application.StartupPath : nfe.GetValue("PathPrincipal").ToString();
                // D12 pads the lot number with zeros to twelve digits; for example, idLote 57
                // gives "000000000057-env-lot.xml".
                str_PathLoteXMLTMP += "\\nfe\\lotes\\" + String.Format("{0:D12}", idLote) + "-env-lot.xml";
                if (File.Exists(str_PathLoteXMLTMP))
                    File.Delete(str_PathLoteXMLTMP);
                // Created before the try, so a failure to open the file is not caught here. Once
                // open, the finally closes it together with the registry key.
                StreamWriter writeLote = new StreamWriter(str_PathLoteXMLTMP);

                try
                {
                    StringBuilder strNFEnvio = new StringBuilder();

                    strNFEnvio.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    // versao is the raw VerProc value and indSinc the raw indSinc value; a missing
                    // value concatenates as empty text.
                    strNFEnvio.Append("<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfe.GetValue("VerProc") + "\">");
                    strNFEnvio.Append("<idLote>" + String.Format("{0:D12}", idLote) + "</idLote>");
                    strNFEnvio.Append("<indSinc>" + nfe.GetValue("indSinc") + "</indSinc>");

                    // Empty entries, such as the one after a trailing ';' in "a.xml;b.xml;", are
                    // skipped by the check below.
                    string[] arquivosNFe = pathNFe.Split(';');

                    for (int vInd = 0; vInd < arquivosNFe.Length; vInd++)
                    {
                        if ((arquivosNFe[vInd] != String.Empty))
                        {
                            if (!File.Exists(arquivosNFe[vInd]))
                            {
                                // The message is appended to the returned path, so the caller
                                // receives the lot path followed by the message text, and the lot
                                // is still written without this file.
                                str_PathLoteXMLTMP += util.MostrarMensagem("Arquivo NF-e Inexistente \r\n" + arquivosNFe[vInd], "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            else
                            {
                                using StreamReader readNfe = new StreamReader(arquivosNFe[vInd]);
                                while (!readNfe.EndOfStream)
                                {
                                    // Every line loses its first 38 characters, the length of the
                                    // XML declaration the lot itself starts with. In a multi-line
                                    // file each line is cut, and a line shorter than 38 characters
                                    // throws into the outer catch.
                                    strNFEnvio.Append(readNfe.ReadLine().Remove(0, 38));
                                }
                                // The reader must release the file before File.Move below can
                                // rename it.
                                readNfe.Close();
                                // renomeia o arquivo da NF-e Assinada para -env-lot indicando que ja foi processado em Lote
                                // A name without "assinado.xml" stays as it is: the move is then to itself,
                                // and deleting the "existing" target would delete the invoice.
                                if (arquivosNFe[vInd].Contains("assinado.xml") && File.Exists(arquivosNFe[vInd].Replace("assinado.xml", String.Format("{0:D12}", idLote) + "-env-lot.xml")))
                                    File.Delete(arquivosNFe[vInd].Replace("assinado.xml", String.Format("{0:D12}", idLote) + "-env-lot.xml"));
                                // For example, "nota-assinado.xml" with idLote 57 is moved to
                                // "nota-000000000057-env-lot.xml" in the same folder.
                                File.Move(arquivosNFe[vInd], arquivosNFe[vInd].Replace("assinado.xml", String.Format("{0:D12}", idLote) + "-env-lot.xml"));
                            }
                        }
                    }

                    strNFEnvio.Append("</enviNFe>");
                    // The lot is written as one line; the writer is flushed and closed in the
                    // finally.
                    writeLote.WriteLine(strNFEnvio);
                }
                catch (Exception err)
                {
                    // As with a missing invoice, the error text is appended to the returned path,
                    // and the partly built lot is not written.
                    str_PathLoteXMLTMP += util.MostrarMensagem("Erro inesperado ao tentar gerar arquivo de Lote. \r\n" + err.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                finally
                {
                    writeLote.Close();
                    nfe.Close();
                }

                return str_PathLoteXMLTMP;
            }
            else
                return "Falha na geração do lote.";
        }

        /// <summary>
        /// Returns "&lt;falha-parametros&gt;" when ValidaRegistro fails. Otherwise it reads five
        /// settings, each in its own try so that a missing value becomes empty (or false for
        /// trace), and passes them to util.NfeStatusServico with the UF converted by CodUFIBGE.
        /// </summary>
        public string NfeStatusServico()
        {
            if (util.Autentica())
            {
                string strRetorna = String.Empty;

                if (!ValidaRegistro())
                {
                    return "<falha-parametros>";
                }

                // A local util object is created for the service call below.
                util util = new util();
                RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);
                try
                {
                    string ambiente = String.Empty;
                    string noSerieCertificado = String.Empty;
                    string urlStatusServico = String.Empty;
                    bool ativaTrace = false;
                    string UF = String.Empty;

                    try
                    {
                        ambiente = nfe.GetValue("Ambiente").ToString();
                    }
                    catch
                    {
                        ambiente = String.Empty;
                    }

                    try
                    {
                        noSerieCertificado = nfe.GetValue("NoSerieCertificado").ToString();
                    }
                    catch
                    {
                        noSerieCertificado = String.Empty;
                    }

                    try
                    {
                        urlStatusServico = nfe.GetValue("NfeStatusServico").ToString();
                    }
                    catch
                    {
                        urlStatusServico = String.Empty;
                    }

                    try
                    {
                        // Tracing is on only when AtivaTrace is exactly "1".
                        ativaTrace = (nfe.GetValue("AtivaTrace").ToString() == "1");
                    }
                    catch
                    {
                        ativaTrace = false;
                    }

                    try
                    {
                        UF = nfe.GetValue("UnidadeFederada").ToString();
                    }
                    catch
                    {
                        UF = String.Empty;
                    }

                    // The UF code is passed as text, followed by ambiente, certificate serial,
                    // service URL and the trace flag.
                    strRetorna = util.NfeStatusServico(util.CodUFIBGE(UF).ToString(), ambiente, noSerieCertificado, urlStatusServico, ativaTrace);
                }
                catch (Exception err)
                {
                    strRetorna += util.MostrarMensagem("Erro 90 - NfeStatusServico.\r\n" + err.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                finally
                {
                    nfe.Close();
                }

                return strRetorna;
            }
            else
                return "Falha na verificação do status do serviço.";
        }

        /// <summary>
        /// Queries the taxpayer register for CNPJ in the given UF, which is upper-cased first. A
        /// missing NoSerieCertificado or AtivaTrace value throws, and the message shown is what
        /// gets returned.
        /// </summary>
        public string NfeConsultaCadastro(string UF, string CNPJ)
        {
            if (util.Autentica())
            {
                util util = new util();
                RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);

                string strRetorna = String.Empty;
                try
                {
                    strRetorna = util.NfeCadastro(UF.ToUpper(), CNPJ, nfe.GetValue("NoSerieCertificado").ToString(), (nfe.GetValue("AtivaTrace").ToString() == "1"));
                }
                catch (Exception err)
                {
                    strRetorna += util.MostrarMensagem("Erro 90 - NFeCadastro.\r\n" + err.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                finally
                {
                    nfe?.Close();
                }

                return strRetorna;
            }
            else
                return "Falha na consulta.";
        }

        /// <summary>
        /// Requests voiding of the invoice number range nNFIni..nNFFin for the given year. It
        /// writes an inutNFe request, signs it with AssinarArquivoXML on the infInut element, and
        /// sends the signed file through util.NfeInutilizacao. It returns the service result or the
        /// error text.
        /// </summary>
        public string NfeInutilizacao(string ano, string nNFIni, string nNFFin, string xJust)
        {
            if (util.Autentica())
            {
                string str_Retorno = String.Empty;

                // Length is checked on the raw justification, before util.LimpaTexto is applied
                // when it is written.
                if (xJust.Length < 15)
                {
                    str_Retorno = "A justificativa deve ter no mínimo 15 caracteres.";
                }
                else
                {
                    using RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);

                    //Grava XML de inutilizacao
                    string idInutilizacao = "ID" +
                                            util.CodUFIBGE(nfe.GetValue("UnidadeFederada").ToString()) +
                                            util.CortaTextoEsquerda(ano, 2) +
                                            util.LimpaTexto(nfe.GetValue("CNPJ").ToString()) +
                                            String.Format("{0:D2}", Convert.ToInt32(nfe.GetValue("modelo").ToString())) +
                                            String.Format("{0:D3}", Convert.ToInt32(nfe.GetValue("serie").ToString())) +
                                            String.Format("{0:D9}", Convert.ToInt32(nNFIni)) +
                                            String.Format("{0:D9}", Convert.ToInt32(nNFFin));
                    // The Id above pads its numbers: modelo 55 gives "55", serie 1 gives "001",
                    // and nNFIni 10 gives "000000010". Those reads and conversions run before the
                    // try, so a missing registry value or non-numeric number throws to the caller.
                    string path = (nfe.GetValue("PathPrincipal").ToString() == String.Empty) ? Application.StartupPath : nfe.GetValue("PathPrincipal").ToString();
                    path += "\\nfe\\arquivos\\" + idInutilizacao + "-ped-inu.xml";
                    try
                    {
                        //Deleta arquivo
                        if (File.Exists(path))
                            File.Delete(path);

                        //Cria arquivo de inutilizacao
                        StreamWriter writeInut = new StreamWriter(path, false);
                        try
                        {
                            writeInut.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            // A VerProc of "1.10" is written as versao "1.07"; any other value is
                            // written as it is.
                            writeInut.WriteLine("<inutNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + ((nfe.GetValue("VerProc").ToString() == "1.10") ? "1.07" : nfe.GetValue("VerProc").ToString()) + "\">");
                            writeInut.WriteLine("<infInut Id=\"" + idInutilizacao + "\">");
                            writeInut.WriteLine("<tpAmb>" + nfe.GetValue("Ambiente").ToString() + "</tpAmb>");
                            writeInut.WriteLine("<xServ>INUTILIZAR</xServ>");
                            writeInut.WriteLine("<cUF>" + util.CodUFIBGE(nfe.GetValue("UnidadeFederada").ToString()) + "</cUF>");
                            writeInut.WriteLine("<ano>" + util.CortaTextoEsquerda(ano, 2) + "</ano>");
                            writeInut.WriteLine("<CNPJ>" + util.LimpaTexto(nfe.GetValue("CNPJ").ToString()) + "</CNPJ>");
                            writeInut.WriteLine("<mod>" + String.Format("{0:D2}", Convert.ToInt32(nfe.GetValue("modelo").ToString())) + "</mod>");
                            // Unlike in the Id, the series is written here without zero padding.
                            writeInut.WriteLine("<serie>" + nfe.GetValue("serie").ToString() + "</serie>");
                            writeInut.WriteLine("<nNFIni>" + nNFIni + "</nNFIni>");
                            writeInut.WriteLine("<nNFFin>" + nNFFin + "</nNFFin>");
                            writeInut.WriteLine("<xJust>" + util.LimpaTexto(xJust) + "</xJust>");
                            writeInut.WriteLine("</infInut></inutNFe>");
                        }
                        finally
                        {
                            // Closing in the finally ensures the file is complete on disk before
                            // it is signed below.
                            writeInut.Close();
                        }

                        //Deleta arquivo da Nf-e de inutilizacao assinado
                        string path_arqInutAss = (nfe.GetValue("PathPrincipal").ToString() == String.Empty) ? Application.StartupPath : nfe.GetValue("PathPrincipal").ToString();
                        // Deleting an earlier signed file means its presence after
                        // AssinarArquivoXML shows that this signing produced it.
                        path_arqInutAss += "\\nfe\\arquivos\\assinado\\" + idInutilizacao + "-ped-inu-assinado.xml";

                        if (File.Exists(path_arqInutAss))
                            File.Delete(path_arqInutAss);

                        //Cria assinatura
                        AssinarArquivoXML(path, "infInut");

                        //cria path XML Nota Fiscal - Inutilizacao assinada
                        string pathInut = (nfe.GetValue("PathPrincipal").ToString() == String.Empty) ? Application.StartupPath : nfe.GetValue("PathPrincipal").ToString();
                        // The same path as path_arqInutAss, rebuilt for the existence check.
                        pathInut += "\\nfe\\arquivos\\assinado\\" + idInutilizacao + "-ped-inu-assinado.xml";

                        //Verifica e envia XML
                        if (File.Exists(pathInut))
                        {
                            util util = new util();

                            string nfeInutilizacao = String.Empty;
                            try
                            {
                                nfeInutilizacao = nfe.GetValue("NfeInutilizacao").ToString().Trim();
                            }
                            catch
                            {
                                nfeInutilizacao = String.Empty;
                            }

                            // The certificate serial and AtivaTrace must exist; a missing value
                            // throws into the outer catch.
                            str_Retorno = util.NfeInutilizacao(nfe.GetValue("NoSerieCertificado").ToString(), nfeInutilizacao, pathInut, (nfe.GetValue("AtivaTrace").ToString() == "1"));
                        }
                        else
                        {
                            str_Retorno = "Arquivo assinado não localizado.\r\n" + pathInut;
                            // The returned text holds the message followed by whatever
                            // MostrarMensagem returns for it.
                            str_Retorno += util.MostrarMensagem(str_Retorno, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }

                    }
                    catch (Exception err)
                    {
                        str_Retorno += util.MostrarMensagem("Erro 91 - NFeInutilizacao.\r\n" + err.Message + "\r\n" + idInutilizacao + "#" + xJust, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    finally
                    {
                        // Close runs here, and the using declaration disposes the key again when
                        // the block ends.
                        nfe.Close();
                    }
                }

                return str_Retorno;
            }
            else
                return "Falha na inutilização.";

        }

        /// <summary>
        /// Asks the service for the processing result of receipt nRec using the NFeRetAutorizacao
        /// URL setting, trimmed and empty when missing. On any error the message is shown and only
        /// "Erro 98" is returned.
        /// </summary>
        public string NfeRetAutorizacao(string nRec)
        {
            if (util.Autentica())
            {
                util util = new util();
                RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);

                string strRetorna = String.Empty;
                try
                {
                    string pathArq = String.Empty;

                    try
                    {
                        pathArq = nfe.GetValue("NFeRetAutorizacao").ToString().Trim();
                    }
                    catch
                    {
                        pathArq = String.Empty;
                    }

                    strRetorna = util.NfeRetAutorizacao(nfe.GetValue("Ambiente").ToString(), nfe.GetValue("NoSerieCertificado").ToString(), pathArq, nRec, (nfe.GetValue("AtivaTrace").ToString() == "1"));
                }
                catch (Exception err)
                {
                    strRetorna += util.MostrarMensagem("Erro 98 - NfeRetAutorização.\r\n" + err.Message + "\r\n" + nRec.ToString(), "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    strRetorna = "Erro 98";
                }
                finally
                {
                    nfe?.Close();
                }

                return strRetorna;
            }
            else
                return "Falha na consulta do processamento.";

        }

        /// <summary>
        /// Sends the lot at pathLoteXML through util.NfeAutorizacao with the NFeAutorizacao URL
        /// setting, which is not trimmed here. On any error the message is shown and "Erro 94" is
        /// returned.
        /// </summary>
        public string NfeAutorizacao(string pathLoteXML)
        {
            if (util.Autentica())
            {
                util util = new util();
                RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);

                string strRetorna = String.Empty;

                try
                {
                    string nfeAutorizacao = String.Empty;
                    try
                    {
                        nfeAutorizacao = nfe.GetValue("NFeAutorizacao").ToString();
                    }
                    catch
                    {
                        nfeAutorizacao = String.Empty;
                    }
                    strRetorna = util.NfeAutorizacao(nfe.GetValue("NoSerieCertificado").ToString(), nfeAutorizacao, pathLoteXML, (nfe.GetValue("AtivaTrace").ToString() == "1"));
                }
                catch (Exception err)
                {
                    strRetorna += util.MostrarMensagem("Erro 94 - NFeAutorização.\r\n" + err.Message + "\r\n" + pathLoteXML, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    strRetorna = "Erro 94";
                }
                finally
                {
                    nfe?.Close();
                }

                return strRetorna;
            }
            else
                return "Falha na autorização da NFe.";
        }

        /// <summary>
        /// Sends the lot at pathLoteXML through util.NfeRecepcao with the trimmed NfeRecepcao URL
        /// setting. On error the message is shown and "Erro 94" is returned.
        /// </summary>
        public string NfeRecepcao(string pathLoteXML)
        {
            if (util.Autentica())
            {
                util util = new util();
                RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);

                string strRetorna = String.Empty;
                try
                {
                    string nfeRecepcao = String.Empty;
                    try
                    {
                        nfeRecepcao = nfe.GetValue("NfeRecepcao").ToString().Trim();
                    }
                    catch
                    {
                        nfeRecepcao = String.Empty;
                    }

                    strRetorna = util.NfeRecepcao(nfe.GetValue("NoSerieCertificado").ToString(), nfeRecepcao, pathLoteXML, (nfe.GetValue("AtivaTrace").ToString() == "1"));
                }
                catch (Exception err)
                {
                    strRetorna += util.MostrarMensagem("Erro 94 - NFeRecepcao.\r\n" + err.Message + "\r\n" + pathLoteXML, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    strRetorna = "Erro 94";
                }
                finally
                {
                    nfe?.Close();
                }

                return strRetorna;
            }
            else
                return "Falha na recepção.";

        }

        /// <summary>
        /// Sends an EPEC request file through the servicoDPEC SOAP client with an optional proxy
        /// and the certificate found by serial number. It writes the reply to nfe\retornos, and
        /// moves the request to lotes\transmitidos when the reply carries nRegEPEC. No try
        /// surrounds this code, so file, certificate and service errors reach the caller.
        /// </summary>
        public string RecepcaoDPEC(string pathDPECXml)
        {
            if (util.Autentica())
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("nfe", true);

                Certificado cert = new Certificado();
                // The serial falls back to the literal "xxx" passed to ParametroConfig.
                string nSerieCert = util.ParametroConfig("NoSerieCertificado", "xxx", "nfe");
                string strUrlScan = util.ParametroConfig("NfeRecepcaoDPEC", "", "nfe");
                string strAtivaTrace = util.ParametroConfig("AtivaTrace", "", "nfe");
                bool boolAtivaTrace = false;
                if (strAtivaTrace == "1")
                {
                    boolAtivaTrace = true;
                }

                servicoDPEC.SCERecepcaoRFB soapClient = new servicoDPEC.SCERecepcaoRFB();
                servicoDPEC.sceCabecMsg Header = new servicoDPEC.sceCabecMsg();
                Header.versaoDados = "1.01";
                soapClient.sceCabecMsgValue = Header;
                soapClient.Url = strUrlScan;

                #region --[Proxy]
                // The proxy subkey and its values are optional; a missing one reads as empty.
                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(@"nfe\proxy");
                string strProxyUri = "http://" + Convert.ToString(keyProxy?.GetValue("Host")) + ":" + Convert.ToString(keyProxy?.GetValue("Porta"));
                string strProxyUsuario = Convert.ToString(keyProxy?.GetValue("Usuario"));
                string strProxySenha = Convert.ToString(keyProxy?.GetValue("Senha"));
                keyProxy?.Close();

                if ((strProxyUri != String.Empty) && (strProxyUsuario != String.Empty) && (strProxySenha != String.Empty))
                {
                    // With tracing on, the proxy settings are shown with the password masked.
                    if (boolAtivaTrace)
                        System.Windows.Forms.MessageBox.Show(
                                                            "uri: " + strProxyUri + "\r\n" +
                                                            "Usuario: " + strProxyUsuario + "\r\n" +
                                                            "Senha: ****", "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    //Configura o proxy
                    WebProxy proxy = new WebProxy();

                    //Cria o objeto Uri necessário para criar o objeto de credenciais.
                    Uri proxyUri = new Uri(strProxyUri);

                    //Cria o objeto de Credenciais passando o Usuario e senha para o Objeto.
                    System.Net.NetworkCredential Credentials = new System.Net.NetworkCredential(strProxyUsuario, strProxySenha);

                    //adiciona o endereco e as credenciais para o proxy
                    proxy.Address = proxyUri;
                    proxy.Credentials = Credentials;

                    //adiciona o proxy a conexao
                    soapClient.Proxy = proxy;
                }
                #endregion

                //Habilita o certificado utilizado
                soapClient.ClientCertificates.Add(cert.BuscaNroSerie(nSerieCert, false, boolAtivaTrace));

                //Leitura do XML
                string strXML = string.Empty;
                // Lines are joined with no separator before the text is parsed as XML.
                StreamReader sr = new StreamReader(pathDPECXml);
                while (sr.Peek() >= 0)
                {
                    strXML += sr.ReadLine();
                }
                sr.Close();

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(strXML);

                string strTMP = string.Empty;

                if (boolAtivaTrace)
                    System.Windows.Forms.MessageBox.Show(xml.DocumentElement.InnerXml, "Envio de Msg - SCERecepcaoRFB (Serviço de Contingência EPEC)");
                // Only the root element of the request file is sent as the message body.
                XmlNode rec = soapClient.sceRecepcaoDPEC(xml.DocumentElement);

                // Webservices asmx devolvem retorna branco (quando sim, tem retorno no InnerText) 
                strTMP = (rec.InnerXml == String.Empty) ? rec.InnerText : rec.InnerXml;
                // The client is disposed only after the reply node has been read into strTMP.
                soapClient.Dispose();
                if (boolAtivaTrace)
                    System.Windows.Forms.MessageBox.Show(rec.InnerText, "Retorno de Msg - SCERecepcaoRFB (Serviço de Contingência EPEC)");

                //Cria arquivo de retorno na pasta temporaria
                StreamWriter sw = new StreamWriter((key.GetValue("PathPrincipal").ToString() == String.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfe\retornos\" + RetornaValorTag(strTMP, "nRegEPEC") + @"-rec.xml");
                sw.WriteLine("<retDPEC versao=\"" + Header.versaoDados + "\">" + strTMP + "</retDPEC>");
                sw.Close();

                //Move o arquivo XML para a pasta de processados caso tenha sido autorizado
                if (strTMP.IndexOf("nRegEPEC") > 0)
                {
                    // Takes the 20 characters after the last backslash; for
                    // "...\000000000057-env-epec.xml" that is "000000000057-env-epe". A file name
                    // shorter than 20 characters throws.
                    string arqProcessado = pathDPECXml.Substring(pathDPECXml.LastIndexOf(@"\") + 1, 20);
                    System.IO.File.Move(pathDPECXml, ((key.GetValue("PathPrincipal").ToString() == String.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfe\lotes\transmitidos\" + arqProcessado + "-nRec" + RetornaValorTag(strTMP, "nRec") + ".xml"));
                }
                key.Close();

                // Strips the namespaced cStat opening tag left in the value. A non-empty code gets
                // a "-" separator, giving a result such as code-xMotivo#nRegEPEC.
                string cStatDPEC = RetornaValorTag(strTMP, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", String.Empty);

                if (cStatDPEC != String.Empty)
                    cStatDPEC += "-";

                // The result joins the xMotivo and nRegEPEC values with "#", after removing the
                // namespaced xMotivo opening tag.
                strTMP = RetornaValorTag(strTMP, "xMotivo") + "#" + RetornaValorTag(strTMP, "nRegEPEC");
                strTMP = strTMP.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", String.Empty);

                if (strTMP != String.Empty)
                    return cStatDPEC + strTMP;
                else
                    return rec.InnerText;
            }
            else
                return "Falha no processamento.";
        }

        /// <summary>
        /// Looks up the invoice with access key chNFe through util.NfeConsulta, using the trimmed
        /// NfeConsultaProtocolo URL setting, empty when missing. On any error the message is shown
        /// and "Erro 93" is returned.
        /// </summary>
        public string NfeConsulta(string chNFe)
        {
            if (util.Autentica())
            {
                util util = new util();
                RegistryKey nfe = Registry.CurrentUser.OpenSubKey("nfe", true);

                string strRetorna = String.Empty;
                try
                {
                    string nfeConsultaProtocolo = String.Empty;
                    try
                    {
                        nfeConsultaProtocolo = nfe.GetValue("NfeConsultaProtocolo").ToString().Trim();
                    }
                    catch
                    {
                        nfeConsultaProtocolo = String.Empty;
                    }

                    strRetorna = util.NfeConsulta(nfe.GetValue("Ambiente").ToString(), nfe.GetValue("NoSerieCertificado").ToString(), nfeConsultaProtocolo, chNFe, (nfe.GetValue("AtivaTrace").ToString() == "1"));
                }
                catch (Exception err)
                {
                    strRetorna += util.MostrarMensagem("Erro 93 - NFeConsulta.\r\n" + err.Message + "\r\n" + chNFe, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    strRetorna = "Erro 93";
                }
                finally
                {
                    nfe?.Close();
                }

                return strRetorna;
            }
            else
                return "Falha na consulta.";

        }
    }
}
