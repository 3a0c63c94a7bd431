/*
 * Tests the NF-e class and its util helpers without the server: signing, validation, the
 * distribution file, QR code URLs, printouts, e-mail and the refusals of licensed methods. Each
 * test gets a fresh folder with the nfe sub-folders and rewrites the nfe registry key, because
 * some tests change that key or delete it. Several tests start from one signed file. NFeAssinada
 * writes it into assinado. DistribuicaoNFe then joins it with a situation reply written to
 * retornos to produce the procNFe, and later calls read that procNFe from disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using nfec;
using Xunit;

namespace testes
{
    public class NfecTestes
    {
        /// <summary>
        /// The access key used in the document Id, the file names, the reply and the expected
        /// outputs. ChaveAcessoNFe must build exactly this value.
        /// </summary>
        const string Chave = "35261212345678000195550010000001231000000011";
        /// <summary>
        /// A minimal NF-e whose infNFe is the signed element. Its dhEmi picks the procNFe
        /// sub-folder, and its vNF shows up in the contingency QR code.
        /// </summary>
        static readonly string NFe = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe Id=\"NFe" + Chave +
            "\" versao=\"4.00\"><ide><dhEmi>2026-12-14T10:00:00-03:00</dhEmi></ide><total><vNF>10.00</vNF></total></infNFe></NFe>";
        readonly string pasta = Ambiente.Pasta(@"nfe\arquivos\assinado", @"nfe\arquivos\procNFe", @"nfe\retornos", @"nfe\schemas", "pdf");

        public NfecTestes()
        {
            // Rewritten for every test: one test deletes this key and another empties
            // PathPrincipal.
            Ambiente.Registro("nfe", ("PathPrincipal", pasta), ("NoSerieCertificado", Ambiente.Serie), ("Ambiente", "2"), ("VerProc", "4.00"),
                ("UnidadeFederada", "SP"), ("CNPJ", "12345678000195"));
        }

        /// <summary>
        /// Writes into nfe\arquivos and returns the full path, overwriting any file already there.
        /// </summary>
        string Arquivo(string nome, string conteudo)
        {
            string caminho = Path.Combine(pasta, "nfe", "arquivos", nome);
            File.WriteAllText(caminho, conteudo);
            return caminho;
        }

        /// <summary>Signs the NF-e as AssinarArquivoXML does behind the licence check.</summary>
        string NFeAssinada()
        {
            // IndexOf > 0 requires "sucesso" to appear after the first character of the returned
            // text.
            Assert.True(new util().AssinarXML(Arquivo("NFe" + Chave + ".xml", NFe), Ambiente.Serie, "infNFe").IndexOf("sucesso") > 0);
            // The signed copy lands in assinado, named after the input file with "-assinado"
            // added.
            return Path.Combine(pasta, "nfe", "arquivos", "assinado", "NFe" + Chave + "-assinado.xml");
        }

        /// <summary>
        /// Builds a situation reply with cStat both in the header and in infProt. The tests pass
        /// "100" for an authorised note and "110" for one distribution refuses.
        /// </summary>
        static string Retorno(string cStat) =>
            "<retConsSitNFe versao=\"4.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\"><tpAmb>2</tpAmb><verAplic>SP</verAplic><cStat>" + cStat +
            "</cStat><xMotivo>Autorizado o uso da NF-e</xMotivo><cUF>35</cUF><dhRecbto>2026-12-14T10:01:00-03:00</dhRecbto><protNFe versao=\"4.00\"><infProt>" +
            "<tpAmb>2</tpAmb><chNFe>" + Chave + "</chNFe><nProt>135260000000001</nProt><cStat>" + cStat + "</cStat><xMotivo>Autorizado o uso da NF-e</xMotivo></infProt></protNFe></retConsSitNFe>";

        [Fact]
        public void VersaoDLL_HashCsrt_e_ChaveAcessoNFe()
        {
            var nfe = new nfecsharp();
            Assert.Equal("v7.0.6", nfe.VersaoDLL());
            // The CSRT hash of "abc" is pinned to a fixed value.
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", nfe.HashCsrt("abc"));
            // The key has to come back from the state, the emission date-time, a formatted CNPJ,
            // model 55 and the remaining numbers.
            Assert.Equal(Chave, nfe.ChaveAcessoNFe("SP", "2026-12-14T10:00:00-03:00", "12.345.678/0001-95", 55, 1, 123, 1, 1));
        }

        [Fact]
        public void DataCertificado_do_certificado_configurado()
        {
            // The expected date is the NotAfter of the same client certificate, formatted
            // dd/MM/yyyy.
            var cliente = new X509Certificate2(Path.Combine(Ambiente.Raiz, "stubs", "certificados", "out", "client.crt"));
            Assert.Equal(cliente.NotAfter.ToString("dd/MM/yyyy"), new nfecsharp().DataCertificado());

            // Without the nfe key the date is empty, as documented.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("nfe");
            Assert.Equal("", new nfecsharp().DataCertificado());
        }

        [Fact]
        public void AssinarXML_NFe_e_evento_e_ValidaAssinaturaDigital()
        {
            string assinada = NFeAssinada();
            string texto = File.ReadAllText(assinada);
            // Signing keeps the XML declaration and writes a single line with no indentation.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><NFe", texto);
            Assert.Single(File.ReadAllLines(assinada));
            Assert.True(new nfecsharp().ValidaAssinaturaDigital(assinada));

            // Changing vNF after signing must make the signature check fail.
            File.WriteAllText(assinada, texto.Replace("<vNF>10.00</vNF>", "<vNF>99.00</vNF>"));
            Assert.False(new nfecsharp().ValidaAssinaturaDigital(assinada));

            // An event is signed on infEvento, and its signed file starts without an XML
            // declaration.
            string evento = Arquivo("CCe" + Chave + ".xml", "<evento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infEvento Id=\"ID110110" + Chave +
                "01\"><tpEvento>110110</tpEvento><xCorrecao>Texto corrigido</xCorrecao></infEvento></evento>");
            Assert.Contains("sucesso", new util().AssinarXML(evento, Ambiente.Serie, "infEvento"));
            string eventoAssinado = Path.Combine(pasta, "nfe", "arquivos", "assinado", "CCe" + Chave + "-assinado.xml");
            Assert.StartsWith("<evento", File.ReadAllText(eventoAssinado));
            Assert.True(new nfecsharp().ValidaAssinaturaDigital(eventoAssinado));
        }

        [Fact]
        public void ValidarXML_valido_e_invalido()
        {
            string xsd = Path.Combine(pasta, "nfe", "schemas", "nfe.xsd");
            // The schema has to be in place before ValidarXML is given its path.
            File.Copy(Path.Combine("dados", "nfe.xsd"), xsd);
            Assert.True(util.ValidarXML(Arquivo("valida.xml", NFe), xsd));
            Assert.False(util.ValidarXML(Arquivo("invalida.xml", NFe.Replace("10.00", "dez")), xsd));
            // Validation errors go to retValidacao.txt, which names vNF qualified by its
            // namespace.
            Assert.Contains("'http://www.portalfiscal.inf.br/nfe:vNF'", File.ReadAllText(Path.Combine(pasta, "nfe", "retornos", "retValidacao.txt")));
        }

        [Fact]
        public void DistribuicaoNFe_QRCode_em_contingencia_e_Danfe()
        {
            NFeAssinada();
            // DistribuicaoNFe needs both the signed file and a reply named Chave + "-sit.xml" in
            // retornos.
            File.WriteAllText(Path.Combine(pasta, "nfe", "retornos", Chave + "-sit.xml"), Retorno("100"));
            var nfe = new nfecsharp();

            string proc = nfe.DistribuicaoNFe(Chave);
            // The output goes into procNFe under a year-month folder taken from dhEmi.
            Assert.EndsWith(@"procNFe\202612\" + Chave + "-procNFe.xml", proc);
            string texto = File.ReadAllText(proc);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><NFe", texto);
            Assert.Contains("<nProt>135260000000001</nProt>", texto);
            // The protNFe from the reply is placed after the NFe inside nfeProc.
            Assert.EndsWith("</infProt></protNFe></nfeProc>", texto);

            string normal = nfe.ObterUrlQrCode2("SP", Chave, "000001", "CSC123", "4.00", "2", false, 1);
            // The online URL carries the key and its parameters in p. The last field is the SHA-1
            // hex of that same pipe string with the CSC appended, here Chave|2|2|1 followed by
            // CSC123.
            Assert.Equal("https://www.homologacao.nfce.fazenda.sp.gov.br/NFCeConsultaPublica/Paginas/ConsultaQRCode.aspx?p=" + Chave + "|2|2|1|" +
                util.ObterHexSha1DeString(Chave + "|2|2|1CSC123"), normal);
            // The digest is read from the signed NFe that the procNFe contains.
            string digest = new System.Xml.XmlDocument { InnerXml = texto }.GetElementsByTagName("DigestValue")[0].InnerText;
            string contingencia = nfe.ObterUrlQrCode2("SP", Chave, "000001", "CSC123", "4.00", "2", true, 1);
            // The contingency URL adds vNF and the hex of the DigestValue, so it reads the procNFe
            // from disk.
            Assert.Contains("?p=" + Chave + "|2|2|14|10.00|" + util.ObterHexDeString(digest) + "|1|", contingencia);

            string pdf = Path.Combine(pasta, "pdf", "danfe.pdf");
            Assert.True(nfe.NFeDanfe(proc, pdf, 1, false));
            Assert.Contains(Chave, File.ReadAllText(pdf));

            // With PathPrincipal empty, the procNFe is looked up in the application folder.
            Ambiente.Registro("nfe", ("PathPrincipal", ""));
            var falta = Assert.ThrowsAny<IOException>(() => nfe.ObterUrlQrCode2("SP", Chave, "000001", "CSC123", "4.00", "2", true, 1));
            // Backslashes are turned into slashes so the path comparison works however the message
            // writes them.
            Assert.Contains(System.Windows.Forms.Application.StartupPath + "/nfe/arquivos/procNFe/202612/" + Chave, falta.Message.Replace('\\', '/'));
        }

        [Fact]
        public void DistribuicaoNFe_sem_arquivos_ou_nao_autorizada()
        {
            var nfe = new nfecsharp();
            // With no signed file, a fixed message comes back.
            Assert.Equal("Arquivo de NF-e não localizado.", nfe.DistribuicaoNFe(Chave));
            NFeAssinada();
            using (var dialogos = new Dialogos())
            {
                // With the signed file but no situation reply, the result is an empty string.
                // Dialogos closes any window shown meanwhile.
                Assert.Equal("", nfe.DistribuicaoNFe(Chave));
                // A cStat of 110 makes distribution refuse the note.
                File.WriteAllText(Path.Combine(pasta, "nfe", "retornos", Chave + "-sit.xml"), Retorno("110"));
                Assert.StartsWith("Arquivo de Distribuição não autorizado.", nfe.DistribuicaoNFe(Chave));
            }
        }

        [Fact]
        public void Impressoes_DPEC_CCe_e_FCI()
        {
            var nfe = new nfecsharp();
            // Adds a det with an nFCI, which NFeFCI is expected to write to its text file.
            string xml = Arquivo("NFe" + Chave + ".xml", NFe.Replace("</total>", "</total><det><prod><cProd>P1</cProd><nFCI>B01F70AF-10BF-4B1F-848C-65FF57F616FE</nFCI></prod></det>"));
            // An event holding only chNFe and xCorrecao is enough for the CC-e printout.
            string cce = Arquivo("CCe.xml", "<procEventoNFe><evento><infEvento><chNFe>" + Chave + "</chNFe><xCorrecao>Texto</xCorrecao></infEvento></evento></procEventoNFe>");

            // The protocol number is passed as a separate argument, and the PDF text must contain
            // the key.
            Assert.True(nfe.NFeDPEC(xml, Path.Combine(pasta, "pdf", "dpec.pdf"), 1, false, "135260000000002"));
            Assert.Contains(Chave, File.ReadAllText(Path.Combine(pasta, "pdf", "dpec.pdf")));
            Assert.True(nfe.ImpCCe(cce, Path.Combine(pasta, "pdf", "cce.pdf"), 1));
            Assert.Contains(Chave, File.ReadAllText(Path.Combine(pasta, "pdf", "cce.pdf")));
            Assert.True(nfe.NFeFCI(xml, Path.Combine(pasta, "fci.txt")));
            Assert.Contains("B01F70AF-10BF-4B1F-848C-65FF57F616FE", File.ReadAllText(Path.Combine(pasta, "fci.txt")));

            // A missing input file gives false rather than an exception.
            Assert.False(nfe.NFeDPEC(Path.Combine(pasta, "nao-existe.xml"), Path.Combine(pasta, "pdf", "x.pdf"), 1, false, ""));
        }

        [Fact]
        public void EnviaEmail_com_anexos()
        {
            string a = Arquivo("a.xml", NFe), b = Arquivo("b.xml", NFe);
            using (var smtp = new Smtp())
            using (new Dialogos())
            {
                // The call returns "OK" before delivery is certain, so the loop below waits up to
                // 100 × 100 ms, or 10 s, for the message.
                Assert.Equal("OK", new nfecsharp().EnviaEmail("cliente@exemplo.com.br", "NF-e", "Segue a nota", "127.0.0.1", "nfe@empresa.com.br", "", smtp.Porta, -1, 0, a + ";" + b));
                for (int i = 0; i < 100 && smtp.Mensagens.Count == 0; i++) Thread.Sleep(100);
                string mensagem = smtp.Mensagens.Single();
                Assert.Contains("cliente@exemplo.com.br", mensagem);
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(mensagem, "content-disposition: attachment", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count);
            }
        }

        [Fact]
        public void Metodos_licenciados_recusam_sem_licenca()
        {
            var nfe = new nfecsharp();
            string xml = Arquivo("NFe" + Chave + ".xml", NFe);
            // Without a licence, each licensed method returns its own fixed failure text.
            Assert.Equal("Falha na assinatura.", nfe.AssinarArquivoXML(xml, "infNFe"));
            Assert.Equal("Falha na geração do lote.", nfe.GerarLote(xml, 1));
            Assert.Equal("", nfe.ValidarArquivoXML(xml, "nfe.xsd", false));
            Assert.Equal("Falha na verificação do status do serviço.", nfe.NfeStatusServico());
            // GeraNFe is given arrays of fixed sizes whose entries are all null.
            Assert.Equal("Falha na geração do arquivo", nfe.GeraNFe(new string[37], new string[15], new string[56], new string[1, 206], new string[42],
                new string[28], new string[7], new string[8], new string[7], new string[1], true));
            // The refusal happens before signing, so no signed file exists.
            Assert.False(File.Exists(Path.Combine(pasta, "nfe", "arquivos", "assinado", "NFe" + Chave + "-assinado.xml")));
        }
    }
}
