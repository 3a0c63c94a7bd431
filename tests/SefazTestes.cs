/*
 * Runs the NF-e web-service calls of util, nfecsharp, ServiceNFe.WsMetodo and the DPEC clients
 * against the server provided by the "servidor" collection fixture. Each test writes its XML under
 * a fresh folder, signs it with util.AssinarXML and sends the signed copy, usually wrapped in a
 * batch or event envelope built here. Results are read with Tag, and the status codes checked
 * decide success or the expected refusal. A static counter shared by all tests supplies new NF-e
 * numbers, so keys do not repeat within a run. Registry keys under "nfe" set folder, certificate
 * series, environment and UF before every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using nfec;
using Xunit;

namespace testes
{
    /// <summary>
    /// The SEFAZ web-service jobs, called behind the licence check through util and
    /// ServiceNFe.WsMetodo, against the stand-in reached as the proxy of the real addresses.
    /// </summary>
    [Collection("servidor")]
    public class SefazTestes
    {
        /// <summary>
        /// Namespace written into every XML built here, so Tag and signing find the elements in it.
        /// </summary>
        const string Ns = "http://www.portalfiscal.inf.br/nfe";
        /// <summary>
        /// The subfolders listed are where signed files, cancellations, processed NF-e, batches and
        /// replies are written or expected.
        /// </summary>
        readonly string pasta = Ambiente.Pasta(@"nfe\arquivos\assinado\cancelamento", @"nfe\arquivos\procNFe", @"nfe\lotes", @"nfe\retornos");
        readonly util util = new util();
        /// <summary>
        /// Masking keeps the low 24 bits, at most 16,777,215, so even after increments the number
        /// fits nine digits; starting from the tick count makes runs differ.
        /// </summary>
        static int numero = Environment.TickCount & 0xFFFFFF;

        /// <summary>
        /// Taking the fixture makes xUnit build the collection's Servidor before the first test; it
        /// is not used further here.
        /// </summary>
        public SefazTestes(Servidor servidor)
        {
            Ambiente.Registro("nfe", ("PathPrincipal", pasta), ("NoSerieCertificado", Ambiente.Serie), ("Ambiente", "2"), ("VerProc", "4.00"),
                ("UnidadeFederada", "SP"), ("CNPJ", "12345678000195"));
        }

        /// <summary>A new NF-e of the UF with the emission type given, signed by util.AssinarXML; returns its key.</summary>
        string NFeAssinada(string uf, int tpEmis)
        {
            // numero is incremented first and then reused, so both number arguments of the key get
            // the same new value.
            string chave = new nfecsharp().ChaveAcessoNFe(uf, "2026-12-14", "12345678000195", 55, 1, ++numero, tpEmis, numero);
            // The first two digits of the key are written back as the document's cUF.
            string cUF = chave.Substring(0, 2);
            string arquivo = Path.Combine(pasta, "nfe", "arquivos", "NFe" + chave + ".xml");
            // The amount "10.00" in this document is what the tampering test later rewrites in the
            // signed copy.
            File.WriteAllText(arquivo, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><NFe xmlns=\"" + Ns + "\"><infNFe Id=\"NFe" + chave + "\" versao=\"4.00\"><ide><cUF>" + cUF +
                "</cUF><nNF>" + numero + "</nNF><dhEmi>2026-12-14T10:00:00-03:00</dhEmi><tpEmis>" + tpEmis + "</tpEmis><tpAmb>2</tpAmb></ide><emit><CNPJ>12345678000195</CNPJ>" +
                "<xNome>EMPRESA TESTE LTDA</xNome></emit><dest><CNPJ>11222333000181</CNPJ></dest><total><ICMSTot><vNF>10.00</vNF></ICMSTot></total></infNFe></NFe>");
            // Signing writes NFe<key>-assinado.xml under arquivos/assinado, the file Lote and
            // later asserts read.
            Assert.Contains("sucesso", util.AssinarXML(arquivo, Ambiente.Serie, "infNFe"));
            return chave;
        }

        /// <summary>The batch in GerarLote's format: the signed files without their declaration.</summary>
        string Lote(string indSinc, params string[] chaves)
        {
            // The batch is named after the current numero, so two batches built for the same NF-e
            // overwrite each other.
            string lote = Path.Combine(pasta, "nfe", "lotes", numero + "-env-lot.xml");
            string nfes = "";
            foreach (string chave in chaves)
                nfes += File.ReadAllText(Path.Combine(pasta, "nfe", "arquivos", "assinado", "NFe" + chave + "-assinado.xml")).Remove(0, 38);
            // idLote is numero padded to twelve digits, e.g. 1234 becomes 000000001234; indSinc
            // "0" asks for a receipt, "1" for an immediate protocol.
            File.WriteAllText(lote, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><enviNFe xmlns=\"" + Ns + "\" versao=\"4.00\"><idLote>" + numero.ToString("D12") +
                "</idLote><indSinc>" + indSinc + "</indSinc>" + nfes + "</enviNFe>");
            return lote;
        }

        /// <summary>
        /// Shortcut to the library's own tag reader, so tests read replies as the library does.
        /// </summary>
        static string Tag(string xml, string tag) => nfec.util.RetornaValorTag(xml, tag);

        /// <summary>
        /// The parameter pasta names the subfolder under nfe for the envelope, while this.pasta
        /// stays the test's root folder.
        /// </summary>
        string Evento(string chave, string tpEvento, string cOrgao, string detalhe, string pasta, string nome)
        {
            string arquivo = Path.Combine(this.pasta, "nfe", "arquivos", nome + ".xml");
            // The Id joins "ID", the event type, the key and sequence 01, matching nSeqEvento 1.
            File.WriteAllText(arquivo, "<evento versao=\"1.00\" xmlns=\"" + Ns + "\"><infEvento Id=\"ID" + tpEvento + chave + "01\"><cOrgao>" + cOrgao +
                "</cOrgao><tpAmb>2</tpAmb><CNPJ>12345678000195</CNPJ><chNFe>" + chave + "</chNFe><dhEvento>2026-12-14T11:00:00-03:00</dhEvento><tpEvento>" + tpEvento +
                "</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\">" + detalhe + "</detEvento></infEvento></evento>");
            // The signed event is written as <nome>-assinado.xml in arquivos/assinado, read back
            // just below.
            Assert.Contains("sucesso", util.AssinarXML(arquivo, Ambiente.Serie, "infEvento"));
            string lote = Path.Combine(this.pasta, "nfe", pasta, nome + "-lote.xml");
            // The envelope embeds the whole signed file with idLote 999.
            File.WriteAllText(lote, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><envEvento versao=\"1.00\" xmlns=\"" + Ns + "\"><idLote>999</idLote>" +
                File.ReadAllText(Path.Combine(this.pasta, "nfe", "arquivos", "assinado", nome + "-assinado.xml")) + "</envEvento>");
            return lote;
        }

        /// <summary>
        /// Each row picks a UF that goes through a different client family, per the row comments;
        /// RJ with emission type 6 takes the contingency route.
        /// </summary>
        [Theory]
        [InlineData("SP", 1)]   // ASMX client
        [InlineData("BA", 1)]   // WCF, SOAP 1.1
        [InlineData("PR", 1)]   // WCF WSHttpBinding, SOAP 1.2
        [InlineData("MG", 1)]   // MG wrapper
        [InlineData("MS", 1)]   // MS wrapper
        [InlineData("RJ", 6)]   // SVC-AN contingency
        public void Status_do_servico_em_cada_familia(string uf, int tpEmis)
        {
            var msg = new XmlDocument();
            msg.LoadXml("<consStatServ versao=\"4.00\" xmlns=\"" + Ns + "\"><tpAmb>2</tpAmb><cUF>" + nfec.util.CodUFIBGE(uf) + "</cUF><xServ>STATUS</xServ></consStatServ>");
            var dados = new Dados { UF = uf, TipoAmbiente = "2", TipoEmissao = tpEmis, SerieCertificado = Ambiente.Serie };
            // WsMetodo picks the endpoint from UF, environment and emission type, so the same
            // status message reaches each family.
            string ret = ServiceNFe.WsMetodo(dados, ServiceNFe.servico.StatusServico, msg.DocumentElement, new Certificado()).OuterXml;
            Assert.Equal("107", Tag(ret, "cStat"));
            // The reply must echo the UF's numeric code, proving it reached the right service.
            Assert.Equal(nfec.util.CodUFIBGE(uf).ToString(), Tag(ret, "cUF"));
        }

        [Fact]
        public void NfeStatusServico_pelo_codigo_da_UF()
        {
            // NfeStatusServico takes the numeric UF code instead of the letters.
            Assert.Equal("107", Tag(util.NfeStatusServico("29", "2", Ambiente.Serie, "", false), "cStat"));
        }

        [Fact]
        public void Autorizacao_recibo_consulta_e_distribuicao()
        {
            string chave = NFeAssinada("SP", 1);
            // indSinc "0" gets only a receipt, code 103; the protocol comes from NfeRetAutorizacao
            // with nRec.
            string retEnvio = util.NfeAutorizacao(Ambiente.Serie, "", Lote("0", chave), false);
            Assert.Equal("103", Tag(retEnvio, "cStat"));

            string retRecibo = util.NfeRetAutorizacao("2", Ambiente.Serie, "", Tag(retEnvio, "nRec"), false);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", retRecibo);
            Assert.Equal("100", Tag(Tag(retRecibo, "protNFe"), "cStat"));
            var assinada = new XmlDocument();
            assinada.Load(Path.Combine(pasta, "nfe", "arquivos", "assinado", "NFe" + chave + "-assinado.xml"));
            // The protocol's digVal must equal the DigestValue in the signed file sent.
            Assert.Equal(assinada.GetElementsByTagName("DigestValue")[0].InnerText, Tag(retRecibo, "digVal"));

            Assert.Equal("100", Tag(util.NfeConsulta("2", Ambiente.Serie, "", chave, false), "cStat"));
            // A query writes its reply as <key>-sit.xml in retornos.
            Assert.True(File.Exists(Path.Combine(pasta, "nfe", "retornos", chave + "-sit.xml")));
            string proc = new nfecsharp().DistribuicaoNFe(chave);
            // DistribuicaoNFe returns a file path, whose content must carry the protocol number
            // from the receipt reply.
            Assert.Contains("<nProt>" + Tag(retRecibo, "nProt") + "</nProt>", File.ReadAllText(proc));

            // Keeping the first 30 digits and zeroing the last 14 keeps 44 digits but names an
            // unknown NF-e, answered with 217.
            Assert.Equal("217", Tag(util.NfeConsulta("2", Ambiente.Serie, "", chave.Substring(0, 30) + "00000000000000", false), "cStat"));
        }

        [Fact]
        public void Autorizacao_sincrona_em_contingencia_e_assinatura_recusada()
        {
            // Emission type 7 with indSinc "1" gets the protocol straight in the sending reply.
            string chave = NFeAssinada("BA", 7);
            string ret = util.NfeAutorizacao(Ambiente.Serie, "", Lote("1", chave), false);
            Assert.Equal("100", Tag(Tag(ret, "protNFe"), "cStat"));

            string adulterada = NFeAssinada("GO", 1);
            string assinado = Path.Combine(pasta, "nfe", "arquivos", "assinado", "NFe" + adulterada + "-assinado.xml");
            // Editing the signed file after signing changes the value without its signature, so
            // the receipt reply must carry 297 and a reason.
            File.WriteAllText(assinado, File.ReadAllText(assinado).Replace("10.00", "99.00"));
            string recibo = Tag(util.NfeAutorizacao(Ambiente.Serie, "", Lote("0", adulterada), false), "nRec");
            string prot = Tag(util.NfeRetAutorizacao("2", Ambiente.Serie, "", recibo, false), "protNFe");
            Assert.Equal("297", Tag(prot, "cStat"));
            Assert.NotEqual("", Tag(prot, "xMotivo"));
        }

        [Fact]
        public void Inutilizacao_de_faixa()
        {
            // The same number is both start and end of the range, padded to nine digits twice in
            // the Id and written once in each range tag.
            string id = "ID35261234567800019555001" + (++numero).ToString("D9") + numero.ToString("D9");
            string arquivo = Path.Combine(pasta, "nfe", "arquivos", id + "-ped-inu.xml");
            File.WriteAllText(arquivo, "<inutNFe versao=\"4.00\" xmlns=\"" + Ns + "\"><infInut Id=\"" + id + "\"><tpAmb>2</tpAmb><xServ>INUTILIZAR</xServ><cUF>35</cUF><ano>26</ano>" +
                "<CNPJ>12345678000195</CNPJ><mod>55</mod><serie>1</serie><nNFIni>" + numero + "</nNFIni><nNFFin>" + numero + "</nNFFin><xJust>Numeracao pulada por erro do sistema</xJust></infInut></inutNFe>");
            Assert.Contains("sucesso", util.AssinarXML(arquivo, Ambiente.Serie, "infInut"));
            string ret = util.NfeInutilizacao(Ambiente.Serie, "", Path.Combine(pasta, "nfe", "arquivos", "assinado", id + "-ped-inu-assinado.xml"), false);
            // The numbering range is accepted with 102.
            Assert.Equal("102", Tag(ret, "cStat"));
        }

        [Fact]
        public void Eventos_carta_de_correcao_cancelamento_e_manifestacao()
        {
            string chave = NFeAssinada("PE", 1);
            // A synchronous batch, so nProt is already in the reply and can be used for the
            // cancellation event.
            string prot = Tag(util.NfeAutorizacao(Ambiente.Serie, "", Lote("1", chave), false), "nProt");

            // The correction event's reply is saved as ret-CCe.xml, whose seventh child holds the
            // result checked for 135.
            util.CCeRecepcao(Ambiente.Serie, "", Evento(chave, "110110", "26", "<descEvento>Carta de Correcao</descEvento><xCorrecao>Texto corrigido</xCorrecao>", @"arquivos", "CCe" + chave), false);
            var ret = new XmlDocument();
            ret.Load(Path.Combine(pasta, "nfe", "retornos", "ret-CCe.xml"));
            Assert.Equal("135", Tag(ret.DocumentElement.ChildNodes.Item(6).InnerXml, "cStat"));

            // Cancellation goes through the same CCeRecepcao call, with its envelope under
            // arquivos\assinado\cancelamento.
            string cancelamento = util.CCeRecepcao(Ambiente.Serie, "", Evento(chave, "110111", "26", "<descEvento>Cancelamento</descEvento><nProt>" + prot +
                "</nProt><xJust>Cancelamento por erro de digitacao</xJust>", @"arquivos\assinado\cancelamento", chave + "-ped-can"), false);
            // The reply must contain "registrado" in any case after its first character, and an
            // infEvento element.
            Assert.True(cancelamento.ToLower().IndexOf("registrado") > 0);
            Assert.Contains("<infEvento>", cancelamento);
            Assert.True(File.Exists(Path.Combine(pasta, "nfe", "retornos", "ret-ped-can.xml")));

            // Manifestation uses its own call and answers inside retEvento.
            string manifestacao = util.ManifestacaoRecepcao(Ambiente.Serie, "", Evento(chave, "210200", "91", "<descEvento>Confirmacao da Operacao</descEvento>", "arquivos", "ConfRecebto" + chave), false);
            Assert.Equal("135", Tag(Tag(manifestacao, "retEvento"), "cStat"));
        }

        [Fact]
        public void Cadastro_distribuicao_destinatario_download_e_recepcao()
        {
            // A lookup answered with 111 for each UF tried.
            Assert.Contains("<cStat>111</cStat>", util.NfeCadastro("SP", "12345678000195", Ambiente.Serie, false));
            Assert.Contains("<cStat>111</cStat>", util.NfeCadastro("RS", "12345678000195", Ambiente.Serie, false));   // v2, with nfeCabecMsg
            // MT's homologation lookup reaches MT's own server.
            using (var enderecos = new Enderecos())
            {
                Assert.Contains("<cStat>111</cStat>", util.NfeCadastro("MT", "12345678000195", Ambiente.Serie, false));
                Assert.Contains("homologacao.sefaz.mt.gov.br", enderecos.Pedidos.Select(u => u.Host));
            }

            string chave = NFeAssinada("SP", 1);
            string dist = Path.Combine(pasta, "nfe", "arquivos", "DistribuicaoDFe.xml");
            File.WriteAllText(dist, "<distDFeInt versao=\"1.01\" xmlns=\"" + Ns + "\"><tpAmb>2</tpAmb><cUFAutor>35</cUFAutor><CNPJ>11222333000181</CNPJ>" +
                "<distNSU><ultNSU>000000000000000</ultNSU></distNSU></distDFeInt>");
            // The NF-e is sent through NfeRecepcao at an explicit address before the destination
            // query, which must then list its key.
            util.NfeRecepcao(Ambiente.Serie, "https://nfe.fazenda.sp.gov.br/ws/nferecepcao2.asmx", Lote("1", chave), false);
            string retDist = util.NFEDistribuicaoDFe(Ambiente.Serie, "https://hom.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx", dist, false);
            // Distribution from the last NSU all zeros answers 138.
            Assert.Equal("138", Tag(retDist, "cStat"));

            string consulta = Path.Combine(pasta, "nfe", "arquivos", "ConsultaDest.xml");
            File.WriteAllText(consulta, "<consNFeDest versao=\"1.01\" xmlns=\"" + Ns + "\"><tpAmb>2</tpAmb><xServ>CONSULTAR NFE DEST</xServ><CNPJ>11222333000181</CNPJ>" +
                "<indNFe>0</indNFe><indEmi>0</indEmi><ultNSU>0</ultNSU></consNFeDest>");
            Assert.Contains(chave, util.NFeConsultaDest(Ambiente.Serie, "https://www.nfe.fazenda.gov.br/NFeConsultaDest/NFeConsultaDest.asmx", consulta, false));

            string download = Path.Combine(pasta, "nfe", "arquivos", "DownloadNFe" + chave + ".xml");
            File.WriteAllText(download, "<downloadNFe versao=\"1.00\" xmlns=\"" + Ns + "\"><tpAmb>2</tpAmb><xServ>DOWNLOAD NFE</xServ><CNPJ>11222333000181</CNPJ><chNFe>" +
                chave + "</chNFe></downloadNFe>");
            const string Download = "https://www.nfe.fazenda.gov.br/NfeDownloadNF/NfeDownloadNF.asmx";
            string salvo = util.NFeDownloadNF(Ambiente.Serie, Download, download, false);
            // NFeDownloadNF returns the path of a saved file holding the nfeProc.
            Assert.Contains("<nfeProc", File.ReadAllText(salvo));

            // DonwloadNFe answers an unknown key with the cStat of the reply's retNFe.
            File.WriteAllText(download, File.ReadAllText(download).Replace(chave, chave.Substring(0, 30) + "00000000000000"));
            var recusa = new XmlDocument();
            recusa.Load(util.NFeDownloadNF(Ambiente.Serie, Download, download, false));
            Assert.DoesNotContain("disponibilizado", recusa.InnerXml);
            // For an unknown key, the saved reply has no "disponibilizado" text and the 217 sits
            // in retNFe's cStat.
            Assert.Equal("217", recusa.GetElementsByTagName("retNFe")[0]["cStat"].InnerText);
        }

        /// <summary>What RecepcaoDPEC and DPECConsulta run: the two proxies with their sceCabecMsg header.</summary>
        [Fact]
        public void EPEC_registrado_e_consultado_pelo_numero_e_pela_chave()
        {
            // Emission type 4, with a fresh number as in NFeAssinada, and no signing, since the
            // EPEC message is sent as is.
            string chave = new nfecsharp().ChaveAcessoNFe("SP", "2026-12-14", "12345678000195", 55, 1, ++numero, 4, numero);
            var envio = new XmlDocument();
            envio.LoadXml("<envEPEC xmlns=\"" + Ns + "\" versao=\"1.01\"><idLote>1</idLote><infEPEC Id=\"EPEC12345678000195\"><ideDec><cUF>35</cUF><tpAmb>2</tpAmb>" +
                "<verProc>4.00</verProc><CNPJ>12345678000195</CNPJ><IE>111111111111</IE></ideDec><resNFe><chNFe>" + chave + "</chNFe><CNPJ>11222333000181</CNPJ>" +
                "<UF>SP</UF><vNF>10.00</vNF><vICMS>0.00</vICMS><vST>0.00</vST></resNFe></infEPEC></envEPEC>");
            // Both clients need the sceCabecMsg header with versaoDados 1.01 and a client
            // certificate found by series.
            var recepcao = new nfec.servicoDPEC.SCERecepcaoRFB { sceCabecMsgValue = new nfec.servicoDPEC.sceCabecMsg { versaoDados = "1.01" },
                Url = "https://hom.nfe.fazenda.gov.br/SCERecepcaoRFB/SCERecepcaoRFB.asmx" };
            recepcao.ClientCertificates.Add(new Certificado().BuscaNroSerie(Ambiente.Serie));
            string rec = recepcao.sceRecepcaoDPEC(envio.DocumentElement).InnerXml;
            // The registration answers 124 and returns the nRegEPEC used by the first query.
            Assert.Equal("124", Tag(rec, "cStat"));

            string Consulta(string pedido)
            {
                var consulta = new nfec.servicoConsultaDPEC.SCEConsultaRFB { sceCabecMsgValue = new nfec.servicoConsultaDPEC.sceCabecMsg { versaoDados = "1.01" },
                    Url = "https://hom.nfe.fazenda.gov.br/SCEConsultaRFB/SCEConsultaRFB.asmx" };
                consulta.ClientCertificates.Add(new Certificado().BuscaNroSerie(Ambiente.Serie));
                var msg = new XmlDocument();
                msg.LoadXml("<consEPEC xmlns=\"" + Ns + "\" versao=\"1.01\"><tpAmb>2</tpAmb><verAplic>6.6.5</verAplic>" + pedido + "</consEPEC>");
                // The Replace strips a namespaced opening tag from Tag's result when present,
                // leaving only the code.
                return Tag(consulta.sceConsultaDPEC(msg.DocumentElement).InnerXml, "cStat").Replace("<cStat xmlns=\"" + Ns + "\">", "");
            }
            // The registration is found both by its number and by the key (125); an unknown number
            // gives 126.
            Assert.Equal("125", Consulta("<nRegEPEC>" + Tag(rec, "nRegEPEC") + "</nRegEPEC>"));
            Assert.Equal("125", Consulta("<chNFe>" + chave + "</chNFe>"));
            Assert.Equal("126", Consulta("<nRegEPEC>1</nRegEPEC>"));
        }

        [Fact]
        public void UF_desconhecida_em_contingencia_devolve_o_elemento_de_falha()
        {
            var msg = new XmlDocument();
            msg.LoadXml("<consReciNFe versao=\"4.00\" xmlns=\"" + Ns + "\"><tpAmb>2</tpAmb><nRec>351000000000001</nRec></consReciNFe>");
            using (var dialogos = new Dialogos())
            {
                // "XX" is no known UF; with contingency type 6 WsMetodo returns an element named
                // after the service carrying the failure text instead of throwing.
                XmlNode ret = ServiceNFe.WsMetodo(new Dados { UF = "XX", TipoAmbiente = "2", TipoEmissao = 6, SerieCertificado = Ambiente.Serie },
                    ServiceNFe.servico.NFeRetAutorizacao, msg.DocumentElement, new Certificado());
                Assert.Equal("NFeRetAutorizacao", ret.Name);
                Assert.StartsWith("Problemas ao executar a operação.", ret.InnerText);
                // The failure is also shown in a window that names the service.
                Assert.Contains("RetAutorizacao", dialogos.Todos);
            }
        }

        [Fact]
        public void NfeCancelamento_legado_chega_ao_servico()
        {
            string chave = NFeAssinada("SP", 1);
            string prot = Tag(util.NfeAutorizacao(Ambiente.Serie, "", Lote("1", chave), false), "nProt");
            // The old cancellation service is reached through a registry address; AtivaTrace is
            // turned off for this call.
            Ambiente.Registro("nfe", ("NfeCancelamento", "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfecancelamento2.asmx"), ("AtivaTrace", "0"));
            string canc = Path.Combine(pasta, "nfe", "arquivos", chave + "-ped-can.xml");
            // The cancellation request must be signed over infCanc before NfeCancelamento sends
            // it; it uses the protocol from the synchronous batch.
            File.WriteAllText(canc, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cancNFe xmlns=\"" + Ns + "\" versao=\"2.00\"><infCanc Id=\"ID" + chave + "\"><tpAmb>2</tpAmb>" +
                "<xServ>CANCELAR</xServ><chNFe>" + chave + "</chNFe><nProt>" + prot + "</nProt><xJust>Cancelamento por erro de digitacao</xJust></infCanc></cancNFe>");
            Assert.Contains("sucesso", util.AssinarXML(canc, Ambiente.Serie, "infCanc"));

            // The Dialogos scope collects any window the call shows; success is the 101 code.
            using (new Dialogos())
                Assert.Equal("101", Tag(new nfecsharp().NfeCancelamento(chave, prot, "Cancelamento por erro de digitacao"), "cStat"));
        }
    }
}
