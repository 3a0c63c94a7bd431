/*
 * Drives the SAT side of nfsecsharp from end to end: a sale, its cancellation, receipt previews
 * and prints, status services, log extraction, XML validation and e-mail. Every test gets a fresh
 * instance, so the constructor rebuilds the working folder, the rendarix registry keys, a logo
 * image and the device state path before any call. Replies come back as "||"-separated text, which
 * Campos splits and Local turns into usable paths. Windows the library opens are either collected
 * through a Dialogos instance and found with Janela, or closed by the watcher thread in Fechando.
 * Printed pages are awaited as PDF files by Impresso.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using belvovia;
using Xunit;

namespace testes
{
    /// <summary>
    /// rendarix against the SAT device stand-in (stubs/SAT, a state file of its own per test),
    /// the report stand-in and the CUPS-PDF queue of stubs/impressora.sh.
    /// </summary>
    public class RendarixTestes
    {
        /// <summary>
        /// Printer name passed to ImprimeDanfe in every call except the ones that check a printer
        /// which does not exist.
        /// </summary>
        const string Impressora = "EPSON_TM_T20";
        /// <summary>
        /// Root folder of this test; all later paths join "nfce/Arquivos/…" under it and must agree
        /// with what PathPrincipal in the registry points to.
        /// </summary>
        readonly string pasta = Ambiente.Pasta(@"nfce\Arquivos\Gerados", @"nfce\Arquivos\PDF");
        /// <summary>
        /// One library object per test; the retornoProc it fills is static and read through the
        /// type, not this instance.
        /// </summary>
        readonly nfsecsharp sat = new nfsecsharp();

        /// <summary>
        /// Order matters: the logo must exist before pathLogo is registered, and the sale XML must
        /// be in Gerados before any test calls Vender.
        /// </summary>
        public RendarixTestes()
        {
            // A blank 120×60 PNG, so any load of pathLogo finds a readable image.
            string logo = Path.Combine(pasta, "logo.png");
            using (var imagem = new Bitmap(120, 60))
                imagem.Save(logo, ImageFormat.Png);
            // "ChaveAcessoNFe"-style values are not read here; "12345678" is the activation code
            // the device accepts, since the refusal test swaps it for another and every call then
            // answers with an invalid-code error.
            Ambiente.Registro("rendarix", ("PathPrincipal", pasta), ("ChaveAtivacao", "12345678"), ("EnviarSpool(S/N)", "N"),
                ("TipoVisualizacao(T/I)", "T"), ("pathLogo", logo));
            // Points the device state at a file inside this test's own folder; xUnit builds a new
            // class instance per test, so numbering restarts, which is why the first sale of every
            // test is 000001.
            Environment.SetEnvironmentVariable("SAT_ESTADO", Path.Combine(pasta, "sat-estado"));
            // The sale later read under the base name "venda" (Vender) or "venda.xml" (spool
            // test); the refusal tests derive their altered copies from it.
            File.Copy(Path.Combine("dados", "cfe-venda.xml"), Gerado("venda.xml"));
        }

        /// <summary>
        /// Full path of a file in the Gerados folder, where the library looks for the XML named by
        /// the base name it is given.
        /// </summary>
        string Gerado(string nome) => Path.Combine(pasta, "nfce", "Arquivos", "Gerados", nome);

        /// <summary>
        /// Keeps empty fields, so indices stay fixed: for "Processado||CFe…||000001||…", field 0 is
        /// the status and field 1 the key.
        /// </summary>
        static string[] Campos(string retorno) => retorno.Split(new[] { "||" }, StringSplitOptions.None);

        /// <summary>
        /// Paths in replies use backslashes; turning them into "/" makes them open on this file
        /// system and compare equal to Path.Combine results.
        /// </summary>
        static string Local(string caminho) => caminho.Replace('\\', '/');

        /// <summary>
        /// Loads through Local, so a reply path can be passed as it came.
        /// </summary>
        static XmlDocument Xml(string caminho)
        {
            var xml = new XmlDocument();
            xml.Load(Local(caminho));
            return xml;
        }

        /// <summary>Sends dados/cfe-venda.xml; the fields of the reply (key, number, file, contingency, session).</summary>
        string[] Vender()
        {
            // "venda" is the base name of the file copied by the constructor; the reply fields
            // after the status are key, number, file, contingency flag and session.
            string retorno = sat.EnvioRetornoDadosVendaSAT(pasta, "venda", "T");
            // Fails the calling test at once if the device refused the sale, so callers can index
            // the fields without checks.
            Assert.StartsWith("Processado||CFe", retorno);
            return Campos(retorno);
        }

        /// <summary>
        /// Writes the cancellation request the library expects for this key, then sends it; returns
        /// the raw reply text, not split, so tests can check error replies whole.
        /// </summary>
        string Cancelar(string chave)
        {
            // The request is named canc-<key>.xml and carries only the key in chCanc, with emit,
            // dest and total left empty.
            File.WriteAllText(Gerado("canc-" + chave + ".xml"), "<CFeCanc><infCFe chCanc=\"" + chave + "\"><ide><CNPJ>16716114000172</CNPJ>" +
                "<signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC><numeroCaixa>001</numeroCaixa></ide><emit/><dest/><total/></infCFe></CFeCanc>");
            // The same base name "venda" as the sale is passed along with the key of the sale to
            // cancel.
            return sat.EnvioRetornoDadosCancelamentoSAT(pasta, "venda", "T", chave);
        }

        /// <summary>Pumps this thread's messages until Dialogos has closed a window with this title; its text.</summary>
        static string Janela(Dialogos dialogos, string titulo)
        {
            // 200 tries 50 ms apart give the window about ten seconds to appear and close.
            for (int i = 0; i < 200; i++)
            {
                // Lets windows shown on this thread run their messages, so they can open and be
                // closed while we wait.
                Application.DoEvents();
                // Reads Textos only under its lock, so a concurrent addition can't change the list
                // mid-search.
                lock (dialogos.Textos)
                {
                    // Matching on the start of the text works because a window's title comes
                    // first, as Texto builds it.
                    string texto = dialogos.Textos.FirstOrDefault(t => t.StartsWith(titulo));
                    if (texto != null)
                        return texto;
                }
                Thread.Sleep(50);
            }
            // Lists every text seen, so a failure shows which windows did appear instead.
            throw new Exception("No window '" + titulo + "' in:\n" + dialogos.Todos);
        }

        /// <summary>
        /// Depth-first: the control's own text, then each child's whole subtree, one text per line;
        /// a form's title therefore starts the result.
        /// </summary>
        static string Texto(Control janela) =>
            janela.Text + "\n" + string.Join("\n", janela.Controls.Cast<Control>().Select(Texto));

        /// <summary>
        /// Runs acao while a watcher closes each window for which fechar is true (Dialogos closes them
        /// all at once, and also the preview, shown without a modal loop); the texts of those closed.
        /// </summary>
        static string[] Fechando(Func<Form, bool> fechar, Action acao)
        {
            // Filled on the watcher thread and read by the caller only after the watcher has been
            // joined.
            var textos = new System.Collections.Generic.List<string>();
            bool ativo = true;
            // Runs apart from the thread doing acao, because that thread is blocked inside the
            // library call while its windows are open.
            var vigia = new Thread(() =>
            {
                // Polls every 100 ms until the finally block clears ativo.
                for (; ativo; Thread.Sleep(100))
                    try
                    {
                        // ToArray takes a snapshot, since closing a form removes it from OpenForms
                        // during the loop.
                        foreach (Form janela in Application.OpenForms.Cast<Form>().Where(f => f.Visible && fechar(f)).ToArray())
                            janela.Invoke(new Action(() =>
                            {
                                lock (textos)
                                    textos.Add(Texto(janela));
                                janela.Close();
                            }));
                    }
                    catch (InvalidOperationException) { }
            }) { IsBackground = true };
            vigia.Start();
            try
            {
                acao();
            }
            finally
            {
                // Stopping and joining in finally ends the watcher even when acao fails, and
                // ensures no Add is still running when the list is copied.
                ativo = false;
                vigia.Join();
            }
            return textos.ToArray();
        }

        /// <summary>The text the open preview of this type shows; closes it.</summary>
        static string Previa<T>() where T : Form
        {
            // Single throws when no preview of this type is open or when more than one is, so each
            // print call must leave exactly one.
            T janela = Application.OpenForms.OfType<T>().Single();
            string texto = Texto(janela);
            // Closing here leaves no form open for the next ImprimeDanfe call, whose Previa would
            // otherwise find two.
            janela.Close();
            return texto;
        }

        /// <summary>Waits for the page printed since inicio to land as a PDF in ~/PDF (CUPS-PDF); its text.</summary>
        static string Impresso(DateTime inicio)
        {
            // The folder in the user's home where the print queue drops its PDF output.
            string saida = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // 300 tries 100 ms apart wait about thirty seconds for the print to arrive.
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
            {
                // Only a non-empty file written at or after inicio counts, so PDFs from earlier
                // prints in the same test are ignored.
                FileInfo pdf = Directory.Exists(saida) ? new DirectoryInfo(saida).GetFiles("*.pdf").FirstOrDefault(f => f.LastWriteTime >= inicio && f.Length > 0) : null;
                if (pdf != null)
                {
                    // The file is already non-empty; the half-second pause gives the writer time
                    // to finish before it is read.
                    Thread.Sleep(500);
                    return File.ReadAllText(pdf.FullName);
                }
            }
            throw new Exception("Nothing printed to " + saida);
        }

        [Fact]
        public void Venda_de_dois_itens_e_seu_cancelamento()
        {
            // A single sale is checked field by field, then the saved CF-e, a session lookup, a
            // cancellation and a second cancellation of the same key.
            string[] venda = Vender();
            // The key is a fixed prefix, the current year and month, fixed digits, the six-digit
            // number 000001 and seven digits the test leaves free.
            Assert.Matches("^CFe35" + DateTime.Now.ToString("yyMM") + "61099008000141" + "59" + "900004019" + "000001[0-9]{7}$", venda[1]);
            Assert.Equal("000001", venda[2]);
            // Authorised CF-e are stored under procNFCe in a folder named by month and year, e.g.
            // "122026" in December 2026, under the key's file name.
            string arquivo = Path.Combine(pasta, "nfce", "Arquivos", "procNFCe", DateTime.Now.ToString("MMyyyy"), venda[1] + ".xml");
            Assert.Equal(arquivo, Local(venda[3]));
            // The contingency field reads "True" for this sale.
            Assert.Equal("True", venda[4]);
            XmlDocument cfe = Xml(arquivo);
            Assert.Equal(venda[1], cfe.SelectSingleNode("CFe/infCFe/@Id").Value);
            // Two items in the sale, in document order.
            Assert.Equal(new[] { "Pão de queijo", "Café expresso" }, cfe.SelectNodes("//xProd").Cast<XmlNode>().Select(n => n.InnerText));
            // The sale file pays 50.00 (the refusal test rewrites that vMP), so a 19.50 total
            // leaves 50.00 − 19.50 = 30.50 change.
            Assert.Equal("19.50", cfe.SelectSingleNode("CFe/infCFe/total/vCFe").InnerText);
            Assert.Equal("30.50", cfe.SelectSingleNode("CFe/infCFe/pgto/vTroco").InnerText);
            Assert.Equal("Validado", sat.ValidarArquivoXML(arquivo));

            // The Dialogos scope catches any window the lookup shows; the answer itself is read
            // from the static retornoProc.
            using (new Dialogos())
                sat.cfeConsultarNumeroSessao(int.Parse(venda[5]));
            // retornoProc begins with the session asked for and code 06000.
            Assert.StartsWith(venda[5] + "|06000|", nfsecsharp.retornoProc);

            // Cancelling takes the next number, 000002, and its file lies next to the sale as
            // <cancellation key>-cancel.xml.
            string[] cancelamento = Campos(Cancelar(venda[1]));
            Assert.Equal("Processado", cancelamento[0]);
            Assert.Equal("000002", cancelamento[2]);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(arquivo), cancelamento[1] + "-cancel.xml"), Local(cancelamento[3]));
            XmlDocument canc = Xml(cancelamento[3]);
            Assert.Equal(venda[1], canc.SelectSingleNode("CFeCanc/infCFe/@chCanc").Value);
            // The request Cancelar writes has an empty dest, so this CPF does not come from that
            // request.
            Assert.Equal("12345678909", canc.SelectSingleNode("CFeCanc/infCFe/dest/CPF").InnerText);
            Assert.Equal("Validado", sat.ValidarArquivoXML(Local(cancelamento[3])));

            // The same key can't be cancelled twice; the second attempt is rejected with this
            // message.
            Assert.StartsWith("Rejeitada||Rejeição: " + venda[1] + " não é a última venda", Cancelar(venda[1]));
        }

        [Fact]
        public void Venda_e_cancelamento_pelo_spool()
        {
            // With spool on, PathPrincipal is set to an unused path, yet the file still lands
            // under pasta, the folder passed to the call.
            Ambiente.Registro("rendarix", ("EnviarSpool(S/N)", "S"), ("PathPrincipal", "/nao/usado"));
            // Here the file name is given with its extension and the last argument is "I".
            string[] venda = Campos(sat.EnvioRetornoDadosVendaSAT(pasta, "venda.xml", "I"));
            Assert.Equal("Processado", venda[0]);
            Assert.StartsWith(Path.Combine(pasta, "nfce", "Arquivos", "procNFCe"), Local(venda[3]));
            Assert.Equal("Processado", Campos(Cancelar(venda[1]))[0]);
        }

        [Fact]
        public void Venda_recusada_pelo_SAT_e_codigo_de_ativacao_errado()
        {
            // pouco.xml lowers the payment from 50.00 to 5.00, below the 19.50 total, so the
            // device refuses it with the amounts in the message.
            File.WriteAllText(Gerado("pouco.xml"), File.ReadAllText(Gerado("venda.xml")).Replace("<vMP>50.00</vMP>", "<vMP>5.00</vMP>"));
            Assert.Equal("Rejeitada||Erro de Validação de Conteúdo!||Rejeição: pagamentos (5.00) menores que o total do CF-e (19.50).",
                sat.EnvioRetornoDadosVendaSAT(pasta, "pouco", "T"));
            // A refused sale leaves no procNFCe folder behind.
            Assert.False(Directory.Exists(Path.Combine(pasta, "nfce", "Arquivos", "procNFCe")));

            string[] venda = Vender();
            // Changing only the activation code makes the sale, the cancellation and the status
            // query all answer with the invalid-code error.
            Ambiente.Registro("rendarix", ("ChaveAtivacao", "00000000"));
            Assert.Equal("Erro||Envio Dados Vendas SAT!||Código de ativação inválido.", sat.EnvioRetornoDadosVendaSAT(pasta, "venda", "T"));
            Assert.Equal("Erro||Cancelamento: Código de ativação inválido.", Cancelar(venda[1]));
            Assert.Matches(@"^\d{6}\|10001\|Código de ativação inválido\.", sat.cfeVerificaStatusOperacionalSAT());
            using (var dialogos = new Dialogos())
            {
                // The unlock still returns true; only the code in its window, 17001 against 17000
                // when the code is right, shows the failure.
                Assert.True(sat.cfeDesbloquearSAT());
                Janela(dialogos, "Retorno:17001");
            }
        }

        [Fact]
        public void Cancelamento_sem_o_pedido_responde_erro()
        {
            // No canc-<key>.xml is written here, so the library answers with the backslash path
            // where it looked for it.
            string[] venda = Vender();
            Assert.Equal("Erro||Arquivo XML não encontrado. Caminho " + pasta + @"\nfce\Arquivos\Gerados\canc-" + venda[1] + ".xml",
                sat.EnvioRetornoDadosCancelamentoSAT(pasta, "venda", "T", venda[1]));
        }

        [Fact]
        public void Extratos_na_tela_com_PDF()
        {
            string[] venda = Vender();
            string[] cancelamento = Campos(Cancelar(venda[1]));
            string[] infoAdic = { "Volte sempre" }, obs = { "Trocas em 30 dias" };
            string tela = null, telaCancelamento = null;
            // Fechando closes every other window that appears; Assert.Empty then proves that
            // printing both receipts opened nothing but the two previews.
            Assert.Empty(Fechando(f => !(f is rendarix.frmEmissaoNFCE || f is rendarix.frmCancelaNFCE), () =>
            {
                // "E" prints the sale receipt from its file alone; "C" also needs the cancellation
                // file and opens a separate preview type.
                Assert.True(sat.ImprimeDanfe(Local(venda[3]), "", ref infoAdic, ref obs, "E", "T", true, Impressora));
                tela = Previa<rendarix.frmEmissaoNFCE>();
                Assert.True(sat.ImprimeDanfe(Local(venda[3]), Local(cancelamento[3]), ref infoAdic, ref obs, "C", "T", true, Impressora));
                telaCancelamento = Previa<rendarix.frmCancelaNFCE>();
            }));
            Assert.StartsWith("Visualizador de Impressão do DANFE NFCE", tela);
            Assert.Contains("Padaria São João", tela);
            Assert.Contains("EXTRATO No 000001", tela);
            // Quantity 4 at 2,50 gives 10,00; the line may show that total with a dot or a comma.
            Assert.Matches(@"01 001 Pão de queijo 4\.000UN X 2,50 \(1,20\) +10[.,]00", tela);
            Assert.Matches(@"Subtotal +19,50", tela);
            Assert.Contains("TOTAL R$ 19,50", tela);
            Assert.Matches(@"Troco +30,50", tela);
            Assert.Contains("Trocas em 30 dias", tela);
            Assert.Contains("Lei 12.741/2012: tributos aproximados", tela);
            // The key without "CFe", with a space after every group of four digits except the
            // last: 44 digits become 11 groups joined by 10 spaces.
            Assert.Contains(Regex.Replace(venda[1].Substring(3), ".{4}(?!$)", "$0 "), tela);
            Assert.StartsWith("Visualizador de Impressão do DANFE de cancelamento", telaCancelamento);
            Assert.Contains("EXTRATO No 000002", telaCancelamento);
            Assert.Contains("CPF/CNPJ do consumidor: 12345678909", telaCancelamento);
            Assert.Contains(Regex.Replace(cancelamento[1].Substring(3), ".{4}(?!$)", "$0 "), telaCancelamento);

            // Showing on screen also saves a PDF per receipt under nfce/Arquivos/PDF, named by
            // key, with "-cancel" for the cancellation.
            string pdf = File.ReadAllText(Path.Combine(pasta, "nfce", "Arquivos", "PDF", venda[1] + ".pdf"));
            Assert.StartsWith("%PDF", pdf);
            // In PDF page content a parenthesised string followed by ' is a line of text, so this
            // finds the words as written on the page.
            Assert.Contains("(EXTRATO No 000001) '", pdf);
            Assert.Contains("(EXTRATO No 000002) '", File.ReadAllText(Path.Combine(pasta, "nfce", "Arquivos", "PDF", cancelamento[1] + "-cancel.pdf")));
        }

        [Fact]
        public void Extratos_na_impressora_e_impressora_inexistente()
        {
            // "I" sends receipts to the printer instead of a preview.
            Ambiente.Registro("rendarix", ("TipoVisualizacao(T/I)", "I"));
            string[] venda = Vender();
            string[] cancelamento = Campos(Cancelar(venda[1]));
            // Empty extra lines and notes; the arrays are passed by ref.
            string[] infoAdic = { }, obs = { };
            using (var dialogos = new Dialogos())
            {
                // Each print gets its own start time, so Impresso can't return the PDF of the
                // previous print.
                DateTime inicio = DateTime.Now;
                Assert.True(sat.ImprimeDanfe(Local(venda[3]), "", ref infoAdic, ref obs, "E", "I", false, Impressora));
                Assert.StartsWith("%PDF", Impresso(inicio));
                inicio = DateTime.Now;
                Assert.True(sat.ImprimeDanfe(Local(venda[3]), Local(cancelamento[3]), ref infoAdic, ref obs, "C", "I", true, Impressora));
                Assert.StartsWith("%PDF", Impresso(inicio));
                // Even when printing, the cancellation receipt also gets its PDF file.
                Assert.True(File.Exists(Path.Combine(pasta, "nfce", "Arquivos", "PDF", cancelamento[1] + "-cancel.pdf")));
                // Successful prints show no window at all.
                Assert.Empty(dialogos.Textos);

                // An unknown printer does not make the call fail: it returns true and shows a
                // window titled "NFC-e", once per receipt type, two in total.
                Assert.True(sat.ImprimeDanfe(Local(venda[3]), "", ref infoAdic, ref obs, "E", "I", false, "NAO_EXISTE"));
                Janela(dialogos, "NFC-e");
                Assert.True(sat.ImprimeDanfe(Local(venda[3]), Local(cancelamento[3]), ref infoAdic, ref obs, "C", "I", false, "NAO_EXISTE"));
                Assert.Equal(2, dialogos.Textos.Count(t => t.StartsWith("NFC-e")));
                // A sale file that does not exist is the case that returns false.
                Assert.False(sat.ImprimeDanfe(Path.Combine(pasta, "nao-existe.xml"), "", ref infoAdic, ref obs, "E", "I", false, Impressora));
            }
        }

        [Fact]
        public void Consultas_e_servicos_do_SAT()
        {
            // Healthy device: status 10000, and the fields after the message include the series
            // 900004019 and a 14-digit value.
            Assert.Equal("SAT em Operação", sat.cfeConsultarSAT());
            Assert.Matches(@"^\d{6}\|10000\|Resposta com Sucesso\.\|\|\|900004019\|\d{14}\|$", sat.cfeVerificaStatusOperacionalSAT());
            using (var dialogos = new Dialogos())
            {
                Assert.True(sat.cfeDesbloquearSAT());
                // Unlock and software update each report their code only in a window, 17000 and
                // 14000, waited for by title.
                Janela(dialogos, "Retorno:17000");
                Assert.True(sat.cfeAtualizarSoftwareSAT());
                Janela(dialogos, "Retorno:14000");
                sat.cfeConsultarNumeroSessao(123);
                // An unknown session leaves 11003 in retornoProc.
                Assert.Matches(@"^\d{6}\|11003\|Sessão 123 não existe", nfsecsharp.retornoProc);
            }
        }

        [Fact]
        public void Teste_fim_a_fim()
        {
            using (var dialogos = new Dialogos())
            {
                // The test sale is sent as XML text, not as a file name; its result code 09000
                // appears in a window title written with a space after the colon.
                Assert.True(sat.cfeTesteFimAFimSAT(File.ReadAllText(Gerado("venda.xml"))));
                Janela(dialogos, "Retorno: 09000");
            }
            string[] arquivos = Directory.GetFiles(Path.Combine(pasta, "nfce", "Arquivos", "retornosTesteFimaFim"));
            // Exactly one file, named CFe plus 44 digits, is kept in retornosTesteFimaFim, and it
            // carries the sale's 19.50 total.
            Assert.Matches("/CFe[0-9]{44}\\.xml$", Assert.Single(arquivos));
            Assert.Equal("19.50", Xml(arquivos[0]).SelectSingleNode("CFe/infCFe/total/vCFe").InnerText);
        }

        [Fact]
        public void Extrair_logs()
        {
            // Field 5 is the sale's session, which must appear in the extracted log.
            string sessao = Vender()[5];
            // The worker reports to this thread's window loop, as on the billing program's window
            // thread, where the first form installs this context (xunit's own context stops that).
            SynchronizationContext xunit = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            string texto;
            try
            {
                // The log window stays open when the extraction is done (UseWaitCursor off).
                texto = Assert.Single(Fechando(f => f is rendarix.frmMsg && !f.UseWaitCursor, () => Assert.True(sat.cfeExtrairLogs())));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(xunit);
            }
            // The log lists entry 1 with code 08000 and entry 2 with the sale's session and 06000,
            // both with date and time.
            Assert.Matches(@"\n1 \d\d/\d\d/\d{4} \d\d:\d\d:\d\d   sessao \d{6}: retorno 08000\r?\n2 [^\n]*sessao " + sessao + ": retorno 06000", texto);
        }

        [Fact]
        public void Validacao_de_CFe_rejeitado()
        {
            // A copy of the authorised CF-e with a non-numeric total must be rejected, while the
            // original still validates.
            string arquivo = Local(Vender()[3]);
            string invalido = Path.Combine(pasta, "invalido.xml");
            File.WriteAllText(invalido, File.ReadAllText(arquivo).Replace("<vCFe>19.50</vCFe>", "<vCFe>dezenove</vCFe>"));
            using (var dialogos = new Dialogos())
            {
                string retorno = sat.ValidarArquivoXML(invalido);
                // The rejection text starts with "* " and names the field, and an alert window
                // shows the bad value.
                Assert.StartsWith("Rejeitada||* ", retorno);
                Assert.Contains("vCFe", retorno);
                Assert.Contains("dezenove", Janela(dialogos, "Validação - Alerta"));
            }
            // Validation leaves no retValidacao.txt in the nfce folder.
            Assert.False(File.Exists(Path.Combine(pasta, "nfce", "retValidacao.txt")));
            Assert.Equal("Validado", sat.ValidarArquivoXML(arquivo));
        }

        [Fact]
        public void EnviaEmail_com_o_CFe()
        {
            string arquivo = Local(Vender()[3]);
            // The Smtp server used here records each message received, so the test can inspect
            // what was sent.
            using (var smtp = new Smtp())
            {
                // Mail settings live under rendarix\eMail; SSL is off for the plain local
                // connection.
                Ambiente.Registro(@"rendarix\eMail", ("ServidorSMTP", "127.0.0.1"), ("Porta", smtp.Porta.ToString()), ("SSL", "0"),
                    ("eMail", "loja@exemplo.com.br"), ("Senha", "segredo"), ("NomeExibicao", "Padaria"));
                // Two attachments are passed as one string joined with ";", and the message must
                // carry two attachment parts.
                Assert.True(sat.EnviaEmail("cliente@exemplo.com.br", "CF-e", "Segue o seu cupom", arquivo + ";" + Gerado("venda.xml")));
                string mensagem = smtp.Mensagens.Single();
                Assert.Contains("cliente@exemplo.com.br", mensagem);
                Assert.Equal(2, Regex.Matches(mensagem, "content-disposition: attachment", RegexOptions.IgnoreCase).Count);
            }
        }
    }
}
