/*
 * Wraps a SAT.dll fiscal device behind a COM-visible class. Each device method reads settings such
 * as the activation code and main path from HKCU\rendarix, makes a new six-digit session number
 * and calls a native entry point. It then splits the '|'-separated reply and reads field 1 as the
 * return code. Sale and cancellation sending load XML from the nfce\Arquivos folders, check the
 * device with cfeConsultarSAT, decode the base64 payload of an accepted reply and save it under
 * procNFCe in a folder for the current month. LerTagTotalXml fills the static total, change, tax
 * and linha values, and ImprimeDanfe passes them to the receipt forms it builds from the saved
 * files. Log extraction and software update run on a BackgroundWorker while a modal form stays
 * open.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;
using Validando_XML;

namespace belvovia
{
    /// <summary>
    /// Exposes the class to COM clients under the ProgId below; AutoDual generates a class
    /// interface that clients can bind to early or late, so changing public member order or
    /// signatures changes what those clients see.
    /// </summary>
    [ComVisible(true)]
    [ProgId("rendarix.Infhsnfce")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class nfsecsharp : rendarix.Infhsnfce
    {
        //declarações
        public static string retornoProc = string.Empty;
        public static string ChaveNFE = string.Empty;
        public static string HoraEmissao = string.Empty;
        public static string QRCode = string.Empty;
        /// <summary>
        /// Session number of the latest device call, replaced by cfeGerarCodigoSessao right before
        /// each native call; static, so all instances share it.
        /// </summary>
        public static int sessao;
        /// <summary>
        /// Text of vCFe from the last XML read by LerTagTotalXml, passed by ImprimeDanfe to both
        /// the receipt and the cancellation forms; it keeps whatever the last read wrote.
        /// </summary>
        public static string TotalNFCE = string.Empty;
        public static int decPositionSubTotal = 0;
        /// <summary>
        /// Text of vCFeLei12741 from the last XML read by LerTagTotalXml, handed to the receipt
        /// form.
        /// </summary>
        public static string TotalTributos = string.Empty;
        /// <summary>
        /// Text of pgto/vTroco from the last XML read by LerTagTotalXml, handed to the receipt
        /// form.
        /// </summary>
        public static string Troco = string.Empty;
        public static bool retorno = false;
        /// <summary>
        /// Extra-height counter for the receipt layout: ImprimeDanfe sets it to 0, adds 30 for a
        /// delivery address and 10 for its complement, and LerTagTotalXml adds 10 per discount or
        /// surcharge line. Example: delivery with complement plus a discount gives 50, which goes
        /// to frmEmissaoNFCE.
        /// </summary>
        public static int linha = 0;
        /// <summary>
        /// Set to true when a sale reply carries 06000; nothing in this class sets it back to
        /// false, so it keeps that value for the life of the instance and is passed to the receipt
        /// form and written into the sale result.
        /// </summary>
        private bool Contingencia = false;
        /// <summary>
        /// Log window shown modally by cfeExtrairLogs; the progress and completion handlers write
        /// to this field, so it must be assigned before the worker starts.
        /// </summary>
        private rendarix.frmMsg _frmMsg;
        private rendarix.frmMsg_Validacao _frmMsg_Validacao;
        /// <summary>
        /// Modal wait form for the software update; the update worker's completion handler closes
        /// it, which ends the ShowDialog call.
        /// </summary>
        private rendarix.frmMsgProcessando _frmMsgProcessando;
        /// <summary>
        /// Helper recreated before each use; its StringFromNativeUtf8 turns a native reply pointer
        /// into text for the calls that do not use PtrToStringAnsi.
        /// </summary>
        private rendarix.util Utilitarios;
        /// <summary>
        /// Buffer the log-extraction worker fills and hands to the UI progress handler as a copy; it
        /// is cleared and refilled for each log entry, so each progress report shows at most one
        /// line.
        /// </summary>
        public StringBuilder textoLog = new StringBuilder();

        #region Funções do SAT externo SAT.dll
        /// <summary>
        /// Each SAT.dll entry point returns a pointer to a reply text whose fields are separated by
        /// '|'; callers read field 1 as the return code, fields 2 to 4 as messages, and later
        /// fields as base64 payloads or a key.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(int numeroSessao, string codigoDeAtivacao);
        /// <summary>
        /// Takes only a session number, no activation code; cfeConsultarSAT uses it as the online
        /// check before sales and cancellations.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarSAT(int numeroSessao);
        /// <summary>
        /// Sends the whole sale XML as one string; EnvioRetornoDadosVendaSAT decodes its reply as
        /// UTF-8.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(int numeroSessao, string codigoDeAtivacao, string dadosVenda);
        /// <summary>
        /// Receives the sale key and the cancellation request XML; the reply is handled in
        /// EnvioRetornoDadosCancelamentoSAT.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(int numeroSessao, string codigoDeAtivacao, string cfeChave, string cancelMotivo);
        /// <summary>
        /// The third argument is the earlier session to look up, distinct from the new session
        /// number used for this call itself.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(int numeroSessao, string codigoDeAtivacao, int sessao_a_ser_consultada);
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DesbloquearSAT(int numeroSessao, string codigoDeAtivacao);
        /// <summary>
        /// The third argument is the test sale data; a 09000 reply carries a base64 document in
        /// field 5 and a name used for the saved file in field 8.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr TesteFimAFim(int numeroSessao, string codigoDeAtivacao, string dados);
        /// <summary>
        /// A 15000 reply carries the whole log text base64-encoded in field 5.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ExtrairLogs(int numeroSessao, string codigoDeAtivacao);
        /// <summary>
        /// Its reply code 14000 is treated as success by the update worker.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AtualizarSoftwareSAT(int numeroSessao, string codigoDeAtivacao);

        /// <summary>
        /// Produces the session number for each device call: Next(100000, 999999) yields 100000 to
        /// 999998, so the D6 text always has six digits and converts back to the same integer.
        /// </summary>
        private int cfeGerarCodigoSessao()
        {
            Random rnd = new Random();
            string sessao = rnd.Next(100000, 999999).ToString("D6");
            return Convert.ToInt32(sessao);
        }
        #endregion

        #region Métodos SAT

        #region Cfe Atualiza SAT

        /// <summary>
        /// Starts the update on a worker thread and blocks on the modal wait form until the
        /// worker's completion handler closes it. The true result only means the form was shown;
        /// the device outcome is reported in a message box from the worker.
        /// </summary>
        public bool cfeAtualizarSoftwareSAT()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_atualiza_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_atualiza_RunWorkerCompleted);
            if (!backgroundWorker.IsBusy)
            {
                // The form is created before RunWorkerAsync because the completion handler closes
                // this field and may run as soon as the work ends.
                _frmMsgProcessando = new rendarix.frmMsgProcessando();
                backgroundWorker.RunWorkerAsync();
                // ShowDialog blocks here, pumping messages, until the completion handler closes
                // the form.
                _frmMsgProcessando.ShowDialog();
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Calls AtualizarSoftwareSAT and shows fields 2 to 4 of the reply with the code in the
        /// caption; 14000 gets an information icon and any other code an error icon. A reply with
        /// fewer than five fields throws IndexOutOfRangeException, which the catch turns into a
        /// detailed message.
        /// </summary>
        private void backgroundWorker_atualiza_DoWork(object sender, DoWorkEventArgs e)
        {
            IntPtr retApp;
            // Reads the activation code from HKCU\rendarix; if the key is missing, rkApp is null
            // and the GetValue call throws inside the try, but the rkApp.Close below it then
            // throws a second time outside the try.
            RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            try
            {
                sessao = cfeGerarCodigoSessao();
                // A missing ChaveAtivacao value makes ToString throw inside the try, so the catch
                // reports it instead of the device reply.
                retApp = AtualizarSoftwareSAT(sessao, rkApp.GetValue("ChaveAtivacao").ToString());
                retornoProc = Marshal.PtrToStringAnsi(retApp);
                string[] arrayProc = retornoProc.Split('|');
                if (arrayProc[1] == "14000")
                {
                    MessageBox.Show("Mensagem: " + arrayProc[2] + "\r\nCód. Sefaz: " + arrayProc[3] + "\r\nMensagem Sefaz: " + arrayProc[4], "Retorno:" + arrayProc[1], MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Mensagem: " + arrayProc[2] + "\r\nCód. Sefaz: " + arrayProc[3] + "\r\nMensagem Sefaz: " + arrayProc[4], "Retorno:" + arrayProc[1], MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Frame 0 of the exception's trace supplies the reported line number, which is 0
                // when no debug symbols are available.
                StackTrace trace = new StackTrace(ex, true);
                MessageBox.Show("Erro ao tentar atualizar o  software do SAT.\r\n" + "Message: " + ex.Message + "\r\nException: " + ex.InnerException + "\r\nDetalhes: " + ex.ToString() + "\r\nSource: " + ex.Source + "\r\nTargetSite: " + ex.TargetSite + "\r\nDescrição do erro:\r\n" + ex.StackTrace + "\r\n" + ex.TargetSite.ReflectedType.Name + "\r\n" + ex.TargetSite.Name + "\r\n Linha:" + trace.GetFrame(0).GetFileLineNumber(), "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            rkApp.Close();
        }
        /// <summary>
        /// Runs after DoWork ends, whether or not it threw, and closes the wait form so the
        /// ShowDialog call in cfeAtualizarSoftwareSAT returns.
        /// </summary>
        private void backgroundWorker_atualiza_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _frmMsgProcessando.Close();
        }
        #endregion

        #region Cfe Extrair Logs
        /// <summary>
        /// Worker body for cfeExtrairLogs: decodes the log payload, turns each '|'-separated entry
        /// into one numbered line with a formatted time stamp and sends it through ReportProgress,
        /// so the text reaches the log window through the progress handler. Codes other than 15000
        /// show message field 2 instead.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Characters outside ISO-8859-1 (Latin-1) become '?' when the text is converted.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            Encoding utf8 = Encoding.UTF8;
            RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            try
            {
                sessao = cfeGerarCodigoSessao();
                IntPtr retApp = ExtrairLogs(sessao, rkApp.GetValue("ChaveAtivacao").ToString());
                retornoProc = Marshal.PtrToStringAnsi(retApp);
                string[] arrayProc = retornoProc.Split('|');
                if (arrayProc[1] == "15000")
                {
                    //Convert base 64 > array bytes
                    string decodedString = utf8.GetString(Convert.FromBase64String(arrayProc[5]));

                    // The decoded text is turned back into UTF-8 bytes, converted to Latin-1 bytes
                    // and read as Latin-1 text before the entries are split out on '|'.
                    byte[] latin1Bytes = Encoding.Convert(utf8, latin1, utf8.GetBytes(decodedString));
                    string[] arrayResultado = latin1.GetString(latin1Bytes).Split('|');
                    // Numbers only entries that contain a newline after their first character,
                    // starting at 1, so empty pieces do not use up a number.
                    int itemLinhaControle = 1;

                    for (int itemLinha = 0; itemLinha < arrayResultado.Length; itemLinha++)
                    {
                        // Cleared at the start of every pass, so an entry that yields no line
                        // reports an empty string.
                        textoLog.Clear();

                        // Checked before each entry; setting e.Cancel marks the run as cancelled
                        // for the completion handler and the loop stops.
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            break;
                        }

                        string dataEvento = "";
                        // For an entry made of some text, a newline and a stamp, dataEvento
                        // becomes the stamp and the line becomes the counter, the formatted stamp
                        // and the message text; entries with no newline, or one at position 0,
                        // produce nothing.
                        if (arrayResultado[itemLinha] != "" && arrayResultado[itemLinha].IndexOf("\n") > 0)
                        {
                            // Starting one past the first newline with length Length - 1 - index
                            // takes everything up to the end of the entry; an entry that ends
                            // right at the newline gives an empty stamp and no line is appended.
                            dataEvento = arrayResultado[itemLinha].Substring((arrayResultado[itemLinha].IndexOf("\n") + 1), arrayResultado[itemLinha].Length - 1 - arrayResultado[itemLinha].IndexOf("\n"));
                            if (dataEvento != "")
                            {
                                // Reads the stamp as year (0-3), month (4-5), day (6-7), hour,
                                // minute and second (8-13) and writes it as dd/MM/yyyy HH:mm:ss; a
                                // stamp shorter than 14 characters throws here, outside the inner
                                // try, so the outer catch ends the whole loop with a message box.
                                dataEvento = dataEvento.Substring(6, 2) + "/" + dataEvento.Substring(4, 2) + "/" + dataEvento.Substring(0, 4) + " " + dataEvento.Substring(8, 2) + ":" + dataEvento.Substring(10, 2) + ":" + dataEvento.Substring(12, 2);
                                try
                                {
                                    // The text from "nvl" up to the newline; without "nvl" this
                                    // throws and the catch falls back to all text before the
                                    // newline.
                                    textoLog.AppendLine(itemLinhaControle + " " + dataEvento + "   " + arrayResultado[itemLinha].Substring(arrayResultado[itemLinha].IndexOf("nvl"), arrayResultado[itemLinha].IndexOf("\n") - arrayResultado[itemLinha].IndexOf("nvl")));
                                }
                                catch
                                {
                                    textoLog.AppendLine(itemLinhaControle + " " + dataEvento + "   " + arrayResultado[itemLinha].Substring(0, arrayResultado[itemLinha].IndexOf("\n")));
                                }
                            }
                            itemLinhaControle += 1;
                        }
                        // The percentage is (index + 5) * 100 / count in integer division, so it
                        // runs ahead and can pass 100: with 10 entries, index 6 gives 110. The
                        // progress handler still appends the text but leaves the bar alone above
                        // 100.
                        worker.ReportProgress(((itemLinha + 5) * 100) / arrayResultado.Length, textoLog.ToString());
                        System.Threading.Thread.Sleep(1);
                    }
                }
                else
                {
                    MessageBox.Show(arrayProc[2], "Retorno: " + arrayProc[1], MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            rkApp.Close();
        }
        /// <summary>
        /// Opens the log window modally and lets the worker fill it. ShowDialog returns only when
        /// the window is closed, by the user or by the completion handler after an error. The true
        /// result only means the window was shown.
        /// </summary>
        public bool cfeExtrairLogs()
        {
            // Cria uma instancia da classe BackgroundWorker
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            // Registro os eventos, DoWork, ProgressChanged, RunWorkerCompleted
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

            if (!backgroundWorker.IsBusy)
            {
                // Created before RunWorkerAsync because the progress and completion handlers write
                // to this field as soon as the worker reports.
                _frmMsg = new rendarix.frmMsg();
                // The wait cursor stays on until the completion handler clears it.
                _frmMsg.UseWaitCursor = true;
                backgroundWorker.RunWorkerAsync();
                _frmMsg.ShowDialog();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When the worker was started from the UI thread, this runs on that thread and can touch
        /// the form directly. The text is appended for every report, while the message and bar
        /// change only for percentages up to 100.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _frmMsg.txtMsg.AppendText((string)e.UserState);
            if (e.ProgressPercentage <= 100)
            {
                _frmMsg.Message = "Processando, aguarde... " + e.ProgressPercentage.ToString() + "%";
                _frmMsg.ProgressValue = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Sets the bar to 100 and clears the wait cursor whatever the outcome; only an exception
        /// that escaped DoWork (e.Error) closes the window, otherwise it stays open so the user can
        /// read the log.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _frmMsg.ProgressValue = 100;
            _frmMsg.UseWaitCursor = false;
            if (e.Error != null)
            {
                MessageBox.Show("Error: " + e.Error.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _frmMsg.Close();
            }
        }
        #endregion

        #region Cfe Status Operacional
        /// <summary>
        /// Returns the raw status reply unchanged, or "Erro||Verifique a configuração||" with the
        /// exception message; a missing registry key or value ends in that catch because the using
        /// declaration sits inside the try.
        /// </summary>
        public string cfeVerificaStatusOperacionalSAT()
        {
            try
            {
                using RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
                sessao = cfeGerarCodigoSessao();
                IntPtr retApp = ConsultarStatusOperacional(sessao, rkApp.GetValue("ChaveAtivacao").ToString());
                retornoProc = Marshal.PtrToStringAnsi(retApp);
                return retornoProc;
            }
            catch (Exception ex)
            {
                return "Erro||Verifique a configuração||" + ex.Message;
            }

        }
        #endregion

        #region Cfe Consultar SAT
        /// <summary>
        /// Used as the online check by the sale and cancellation methods, which only look for
        /// "Erro" in the result. 08000 gives "SAT em Operação" and any other code gives "Erro||"
        /// plus message field 2. An exception, including a reply too short for the field read,
        /// gives the configuration error text.
        /// </summary>
        public string cfeConsultarSAT()
        {
            // Waits 120 ms before every query, so each sale or cancellation takes at least that
            // long.
            System.Threading.Thread.Sleep(120);
            try
            {
                sessao = cfeGerarCodigoSessao();
                IntPtr retApp = ConsultarSAT(sessao);
                retornoProc = Marshal.PtrToStringAnsi(retApp);
                string[] arrayProc = retornoProc.Split('|');
                if (arrayProc[1] == "08000")
                {
                    return "SAT em Operação";
                }
                else
                {
                    return "Erro||" + arrayProc[2];
                }
            }
            catch (Exception ex)
            {
                return "Erro||Verifique a configuração||" + ex.Message;
            }
        }
        #endregion

        #region Cfe Consultar Número Sessão
        /// <summary>
        /// Shows the return code, message, SEFAZ code and SEFAZ message for the queried session in
        /// a message box. Any failure, including a reply with fewer than five fields or a missing
        /// registry key or value, shows the exception message instead, since the GetValue call is
        /// inside the try.
        /// </summary>
        public void cfeConsultarNumeroSessao(int sessao_a_ser_consultada)
        {
            using RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            StringBuilder stringMsg = new StringBuilder();
            Utilitarios = new rendarix.util();
            try
            {
                sessao = cfeGerarCodigoSessao();
                IntPtr retApp = ConsultarNumeroSessao(sessao, rkApp.GetValue("ChaveAtivacao").ToString(), sessao_a_ser_consultada);
                // This call's reply is decoded as UTF-8 through rendarix.util, while most other
                // calls use PtrToStringAnsi; changing the decoder alters how accented text in the
                // message appears.
                retornoProc = Utilitarios.StringFromNativeUtf8(retApp);
                string[] arrayProc = retornoProc.Split('|');
                stringMsg.AppendLine("Código de Retorno: " + arrayProc[1]);
                stringMsg.AppendLine("Mensagem de Retorno: " + arrayProc[2]);
                stringMsg.AppendLine("Código Ref. SEFAZ: " + arrayProc[3]);
                stringMsg.AppendLine("Mensagem SEFAZ: " + arrayProc[4]);
                MessageBox.Show(stringMsg.ToString(), "Consulta Número Sessão", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Cfe Teste Fim a Fim Sat
        /// <summary>
        /// Runs the end-to-end test with the given sale data. On 09000 the base64 document in field
        /// 5 is decoded and appended to retornosTesteFimaFim\&lt;field 8&gt;.xml under
        /// PathPrincipal, and the user may open it in a read-only viewer. Any other code shows
        /// message field 2. The result is true whenever no exception occurred, and false after an
        /// exception message.
        /// </summary>
        public bool cfeTesteFimAFimSAT(string dadosVenda)
        {
            using RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            // A status query runs first with its own session number, outside the try, so a failure
            // here reaches the caller instead of the message box; its reply pointer is then
            // replaced by the test call.
            sessao = cfeGerarCodigoSessao();
            IntPtr retSAT = ConsultarSAT(sessao);
            try
            {
                sessao = cfeGerarCodigoSessao();
                retSAT = TesteFimAFim(sessao, rkApp.GetValue("ChaveAtivacao").ToString(), dadosVenda);
                retornoProc = Marshal.PtrToStringAnsi(retSAT);
                string[] arrayProc = retornoProc.Split('|');
                if (arrayProc[1] == "09000")
                    {
                        // A missing PathPrincipal value makes ToString throw, and the catch
                        // reports it and returns false.
                        string CaminhoPath = rkApp.GetValue("PathPrincipal").ToString() + "\\nfce\\Arquivos\\retornosTesteFimaFim\\";
                        if (!Directory.Exists(CaminhoPath))
                        {
                            Directory.CreateDirectory(CaminhoPath);
                        }
                        //Convert base 64 > array bytes
                        string decodedString = Encoding.UTF8.GetString(Convert.FromBase64String(arrayProc[5]));
                        string NomeArquivo = CaminhoPath + "\\" + arrayProc[8] + ".xml";
                        // Opened in append mode: running the test again with the same field 8 adds
                        // the new document after the old one in the same file.
                        StreamWriter sw = new StreamWriter(NomeArquivo, true);
                        sw.WriteLine(decodedString);
                        sw.Close();
                        DialogResult dr;
                        dr = MessageBox.Show(arrayProc[2] + " - Arquivo de retorno armazenado na pasta: " + NomeArquivo + "\r\n\r\n\r\nDeseja visualizar o arquivo gerado?", "Retorno: " + arrayProc[1], MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                        if (dr == DialogResult.Yes)
                        {
                            if (System.IO.File.Exists(NomeArquivo))
                            {
                                // The file is read line by line and rejoined with CRLF, which the
                                // multiline text box needs to show line breaks.
                                StreamReader reader = new StreamReader(NomeArquivo);
                                StringBuilder texto = new StringBuilder();
                                while (reader.Peek() >= 0)
                                {
                                    texto.Append(reader.ReadLine() + "\r\n");
                                }
                                reader.Close();
                                rendarix.frmVerXMLTesteFimaFim _frmVerXml = new rendarix.frmVerXMLTesteFimaFim();
                                _frmVerXml.Text = "Validação - Alerta";
                                _frmVerXml.txtMsg.Text = texto.ToString();
                                _frmVerXml.txtMsg.ReadOnly = true;
                                _frmVerXml.txtMsg.BackColor = System.Drawing.SystemColors.Window;
                                _frmVerXml.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(arrayProc[2], "Retorno: " + arrayProc[1], MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        #endregion

        #region Cfe Desbloquear a Sat
        /// <summary>
        /// Shows fields 2 to 4 of the unlock reply with the code in the caption, whatever the code
        /// is; true means only that no exception occurred, and false follows a warning box.
        /// </summary>
        public bool cfeDesbloquearSAT()
        {
            using RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            try
            {
                sessao = cfeGerarCodigoSessao();
                IntPtr retApp = DesbloquearSAT(sessao, rkApp.GetValue("ChaveAtivacao").ToString());
                retornoProc = Marshal.PtrToStringAnsi(retApp);
                string[] arrayProc = retornoProc.Split('|');
                MessageBox.Show("Mensagem: " + arrayProc[2] + "\r\nCód. Sefaz: " + arrayProc[3] + "\r\nMensagem Sefaz: " + arrayProc[4], "Retorno:" + arrayProc[1], MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao tentar desbloquear SAT.\r\n" + ex.Message + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
        #endregion

        #region Cfe Envio e Cancelamento Venda Sat
        /// <summary>
        /// Loads the generated sale XML, checks the device, sends the XML text and handles the
        /// reply. A code other than 06000 or 06010 returns "Erro||Envio Dados Vendas SAT!||" with
        /// field 3, and 06010 returns "Rejeitada". 06000 saves the decoded field 6 under procNFCe
        /// and returns "Processado||key||six characters of the key from position 34||file
        /// path||contingency flag||field 0".
        /// </summary>
        public string EnvioRetornoDadosVendaSAT(string CaminhoPathPrincipal, string arqXml, string modo_T_tela_I_impressora)
        {
            using RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            Utilitarios = new rendarix.util();
            XmlDocument xmlGer = new XmlDocument();
            xmlGer.XmlResolver = null;
            // In spool mode "S", arqXml is a complete file name under the caller's path. Otherwise
            // ".xml" is appended, the path comes from PathPrincipal, and that path also replaces
            // CaminhoPathPrincipal for the output folder. Example: arqXml "v1" outside spool mode
            // loads <PathPrincipal>\nfce\Arquivos\Gerados\v1.xml.
            if (rkApp.GetValue("EnviarSpool(S/N)").ToString() == "S")
            {
                try
                {
                    xmlGer.Load(CaminhoPathPrincipal + "\\nfce\\Arquivos\\Gerados\\" + arqXml);
                }
                catch (Exception ex)
                {
                    return "Erro||" + ex.Message + "\r\nCaminho XML " + CaminhoPathPrincipal + "\\nfce\\Arquivos\\Gerados\\" + arqXml;
                }
            }
            else
            {
                try
                {
                    xmlGer.Load(rkApp.GetValue("PathPrincipal").ToString() + "\\nfce\\Arquivos\\Gerados\\" + arqXml + ".xml");
                    CaminhoPathPrincipal = rkApp.GetValue("PathPrincipal").ToString();
                }
                catch (Exception ex)
                {
                    return "Erro||" + ex.Message + "\r\nCaminho XML " + rkApp.GetValue("PathPrincipal").ToString() + "\\nfce\\Arquivos\\Gerados\\" + arqXml + ".xml";
                }
            }
            string arqXML_Send = xmlGer.InnerXml;
            // The online check runs after the XML has loaded, so a missing file is reported before
            // the device is contacted; any result containing "Erro" stops the sale without
            // sending.
            string cSATOnline = this.cfeConsultarSAT();
            if (cSATOnline.Contains("Erro"))
            {
                rkApp.Close();
                return "Erro||Erro na conexão, processamento ou na configuração. Verifique e tente novamente!";
            }

            sessao = cfeGerarCodigoSessao();
            // A missing ChaveAtivacao value throws here, and no catch surrounds the send, so the
            // exception reaches the caller.
            IntPtr retSAT = EnviarDadosVenda(sessao, rkApp.GetValue("ChaveAtivacao").ToString(), arqXML_Send);
            retornoProc = Utilitarios.StringFromNativeUtf8(retSAT);
            string[] Arrayretorno = retornoProc.Split('|');
            // Field 1 must be 06000 or 06010 to go on; for any other code field 3 is returned, so
            // such a reply needs at least four fields.
            if (Arrayretorno[1] != "06000" & Arrayretorno[1] != "06010")
            {
                return "Erro||Envio Dados Vendas SAT!||" + Arrayretorno[3];
            }
            else
            {
                if (Arrayretorno[1] == "06010")
                {
                    return "Rejeitada||Erro de Validação de Conteúdo!||" + Arrayretorno[3];
                }
                else
                {
                    if (Arrayretorno[1] == "06000")
                    {
                        Contingencia = true;
                    }
                    // The output folder is procNFCe\ plus the current month as two digits and the
                    // year as four, taken from the clock at send time and not from the sale XML;
                    // it is created on first use.
                    string CaminhoPath = CaminhoPathPrincipal + "\\nfce\\Arquivos\\procNFCe\\" + string.Format("{0:MMyyyy}", DateTime.Now);
                    if (!Directory.Exists(CaminhoPath))
                    {
                        Directory.CreateDirectory(CaminhoPath);
                    }
                    //Convert base 64 > array bytes
                    string decodedString = Encoding.UTF8.GetString(Convert.FromBase64String(Arrayretorno[6]));
                    // Named after field 8 and opened in append mode, so a second accepted reply
                    // with the same key is written after the first in the same file.
                    string NomeArquivo = CaminhoPath + "\\" + Arrayretorno[8] + ".xml";
                    StreamWriter sw = new StreamWriter(NomeArquivo, true);
                    sw.WriteLine(decodedString);
                    sw.Close();
                    // Reads the saved file to refresh the static totals, change, tax and linha
                    // values used later by ImprimeDanfe; its returned text is discarded here, and
                    // a read error only shows a warning box.
                    this.LerTagTotalXml(NomeArquivo);
                    // Substring(34, 6) needs field 8 to be at least 40 characters, and a shorter
                    // key throws ArgumentOutOfRangeException to the caller; Contingencia is
                    // written as True or False.
                    return "Processado||" + Arrayretorno[8] + "||" +
                        Arrayretorno[8].Substring(34, 6) + "||" +
                        NomeArquivo + "||" +
                        Contingencia + "||" +
                        Arrayretorno[0];
                }
            }
        }
        /// <summary>
        /// Cancels the last sale: loads the stored sale from this month's procNFCe folder and the
        /// cancellation request canc-&lt;key&gt;.xml, sends them to the device and saves the reply
        /// as &lt;key&gt;-cancel.xml. Success is 07000; 07007 is returned as "Rejeitada".
        /// </summary>
        public string EnvioRetornoDadosCancelamentoSAT(string CaminhoPathPrincipal, string arqXml, string modo_T_tela_I_impressora, string chNFCe)
        {
            using RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            // The device check runs before any file is read, so an offline device is reported even
            // when the files are missing.
            string cSATOnline = this.cfeConsultarSAT();
            if (cSATOnline.Contains("Erro"))
            {
                return "Erro||Erro na conexão com o SAT ou no processamento. Tente novamente!";
            }

            string ps_LocalArqEnvio;
            XmlDocument xmlGer = new XmlDocument();
            xmlGer.XmlResolver = null;
            XmlDocument xmlCancel = new XmlDocument();
            xmlCancel.XmlResolver = null;
            XmlNodeList elemListGer = null;
            // Spool mode reads both files under the caller's path, and the other mode reads them
            // under PathPrincipal. Either way the stored sale is looked up in the folder of the
            // current month, so a sale saved in an earlier month is not found and an error is
            // returned.
            if (rkApp.GetValue("EnviarSpool(S/N)").ToString() == "S")
            {
                try
                {
                    xmlGer.Load(CaminhoPathPrincipal + "\\nfce\\Arquivos\\procNFCe\\" + string.Format("{0:MMyyyy}", DateTime.Now) + "\\" + chNFCe + ".xml");
                }
                catch (Exception ex)
                {
                    rkApp.Close();
                    return "Erro||" + ex.Message + "\r\nCaminho XML " + CaminhoPathPrincipal + "\\nfce\\Arquivos\\procNFCe\\" + string.Format("{0:MMyyyy}", DateTime.Now) + "\\" + chNFCe + ".xml";
                }
                try
                {
                    xmlCancel.Load(CaminhoPathPrincipal + "\\nfce\\Arquivos\\Gerados\\canc-" + chNFCe + ".xml");
                }
                catch (Exception)
                {
                    rkApp.Close();
                    return "Erro||Arquivo XML não encontrado. Caminho " + CaminhoPathPrincipal + "\\nfce\\Arquivos\\Gerados\\canc-" + chNFCe + ".xml";
                }
            }
            else
            {
                ps_LocalArqEnvio = rkApp.GetValue("PathPrincipal").ToString();
                try
                {
                    xmlGer.Load(rkApp.GetValue("PathPrincipal").ToString() + "\\nfce\\Arquivos\\procNFCe\\" + string.Format("{0:MMyyyy}", DateTime.Now) + "\\" + chNFCe + ".xml");
                }
                catch (Exception ex)
                {
                    rkApp.Close();
                    // The error text shows the Gerados path built from arqXml, not the procNFCe
                    // path that failed to load.
                    return "Erro||" + ex.Message + "\r\nCaminho XML " + ps_LocalArqEnvio + "\\nfce\\Arquivos\\Gerados\\" + arqXml + ".xml";
                }
                try
                {
                    xmlCancel.Load(rkApp.GetValue("PathPrincipal").ToString() + "\\nfce\\Arquivos\\Gerados\\canc-" + chNFCe + ".xml");
                }
                catch (Exception)
                {
                    rkApp.Close();
                    return "Erro||Arquivo XML não encontrado. Caminho " + ps_LocalArqEnvio + "\\nfce\\Arquivos\\Gerados\\canc-" + chNFCe + ".xml";
                }
            }
            string arqXMLCancel = xmlCancel.InnerXml;
            elemListGer = xmlGer.SelectNodes("CFe/infCFe/ide");
            foreach (XmlNode node in elemListGer)
            {
                string assinaturaQRCODE = node["assinaturaQRCODE"].InnerText;
                string strDtEmi = node["dEmi"].InnerText + node["hEmi"].InnerText;
            }


            // The emitter data collected here into DadosEmitente is not used later in this method.
            elemListGer = xmlGer.SelectNodes("CFe/infCFe/emit");
            string[] DadosEmitente = new string[6];
            string xcpl = "";
            foreach (XmlNode node in elemListGer)
            {
                DadosEmitente[0] = node["CNPJ"].InnerText;
                DadosEmitente[1] = node["xNome"].InnerText;
                try
                {
                    DadosEmitente[2] = node["xFant"].InnerText;
                }
                catch
                {
                    DadosEmitente[2] = "";
                }
                DadosEmitente[3] = node["IE"].InnerText;
                elemListGer = xmlGer.SelectNodes("CFe/infCFe/emit/IM");
                if (elemListGer.Count > 0)
                {
                    DadosEmitente[4] = node["IM"].InnerText;
                }
                elemListGer = xmlGer.SelectNodes("CFe/infCFe/emit/enderEmit");
                if (elemListGer.Count > 0)
                {
                    foreach (XmlNode node2 in elemListGer)
                    {
                        try {
                            xcpl = node2["xCpl"].InnerText;
                        }
                        catch
                        {
                            xcpl = "";
                        }

                        DadosEmitente[5] = node2["xLgr"].InnerText + " " +
                            node2["nro"].InnerText + " " +
                            xcpl + " " +
                            node2["xBairro"].InnerText + " " +
                            node2["CEP"].InnerText;
                    }
                }
            }
            Utilitarios = new rendarix.util();
            sessao = cfeGerarCodigoSessao();
            // The fourth argument is the cancellation XML text. For codes other than 07000 and
            // 07007 the result is "Erro||Cancelamento: " with field 3. 07000 goes on to decode
            // field 6 and save it.
            IntPtr retSAT = CancelarUltimaVenda(sessao, rkApp.GetValue("ChaveAtivacao").ToString(), chNFCe, arqXMLCancel);
            retornoProc = Utilitarios.StringFromNativeUtf8(retSAT);
            string[] Arrayretorno = retornoProc.Split('|');
            if (Arrayretorno[1] != "07000" && Arrayretorno[1] != "07007")
            {
                rkApp.Close();
                return "Erro||Cancelamento: " + Arrayretorno[3];
            }
            else
            {
                if (Arrayretorno[1] == "07007")
                {
                    rkApp.Close();
                    return "Rejeitada||" + Arrayretorno[3];
                }
                else
                {
                    string CaminhoPath = CaminhoPathPrincipal + "\\nfce\\Arquivos\\procNFCe\\" + string.Format("{0:MMyyyy}", DateTime.Now);
                    if (!Directory.Exists(CaminhoPath))
                    {
                        Directory.CreateDirectory(CaminhoPath);
                    }
                    //Convert base 64 > array bytes
                    string decodedString = Encoding.UTF8.GetString(Convert.FromBase64String(Arrayretorno[6]));
                    string NomeArquivoCancel = CaminhoPath + "\\" + Arrayretorno[8] + "-cancel.xml";
                    // Opened in append mode, so a repeated cancellation reply for the same key is
                    // added after the existing content of the file.
                    StreamWriter sw = new StreamWriter(NomeArquivoCancel, true);
                    sw.WriteLine(decodedString);
                    sw.Close();
                    elemListGer = xmlGer.SelectNodes("CFe/infCFe/total");
                    string ValorTotal = string.Empty;
                    foreach (XmlNode node in elemListGer)
                    {
                        ValorTotal = node["vCFe"].InnerText;
                    }
                    rkApp.Close();
                    // Same layout as the sale result without the contingency flag: status, key,
                    // six characters from position 34, saved path and field 0; the key must be at
                    // least 40 characters for the Substring call.
                    return "Processado||" + Arrayretorno[8] + "||" +
                        Arrayretorno[8].Substring(34, 6) + "||" +
                        NomeArquivoCancel + "||" +
                        Arrayretorno[0];
                }
            }
        }

        //Ler informações de totais do xml do cupom
        private string LerTagTotalXml(string arqXml)
        {
            // Builds the receipt's subtotal block from a saved sale XML and stores the change,
            // total and tax text in the static fields; returns the block, or "Erro" after showing
            // a warning when any step fails.
            string retTotalTag = string.Empty;
            #region Dados do XML
            double valorSubTotal = 0.00;
            double valorDesconto = 0.00;
            double valorAcrescimo = 0.00;
            #endregion

            #region Variáveis de Controle
            StringBuilder msg = new StringBuilder();
            #endregion
            #region Variaveis do XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            XmlNodeList elemList = null;
            #endregion
            try
            {
                //Carrega o arquivo xml
                xmlDoc.Load(arqXml);
                elemList = xmlDoc.SelectNodes("CFe/infCFe/total/ICMSTot");

                foreach (XmlNode node in elemList)
                {
                    // ICMSTot children are read by position, not by name: subtotal = child 1 +
                    // child 7 - child 2, parsed with the invariant culture. Example: children 1, 2
                    // and 7 holding 10.00, 1.00 and 2.00 give 11.00, placed after "Subtotal"
                    // padded to 20 columns and right-aligned in 10.
                    valorSubTotal = Convert.ToDouble(node.ChildNodes.Item(1).InnerText, System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDouble(node.ChildNodes.Item(7).InnerText, System.Globalization.CultureInfo.InvariantCulture) - Convert.ToDouble(node.ChildNodes.Item(2).InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    // The text from FormataValor has its dots turned into commas for display;
                    // every line of the block is 30 characters wide before the value overflows.
                    string linhaSubTotal = String.Format("{0,-20}{1,10}", "Subtotal", rendarix.util.FormataValor(valorSubTotal.ToString(), 2).Replace(".", ","));
                    msg.Append(linhaSubTotal);
                }
                elemList = xmlDoc.SelectNodes("CFe/infCFe/total/DescAcrEntr");
                if (elemList.Count > 0)
                {
                    // foreach evaluates elemList once, so the reassignments inside do not change
                    // the iteration; GetElementsByTagName searches the whole document, not just
                    // this node, and Item(0) takes the first match.
                    foreach (XmlNode node in elemList)
                    {
                        elemList = xmlDoc.GetElementsByTagName("vDescSubtot");
                        if (elemList.Count > 0)
                        {
                            valorDesconto = Convert.ToDouble(elemList.Item(0).InnerText, System.Globalization.CultureInfo.InvariantCulture);
                            // Only a positive amount adds a line; each added line also adds 10 to
                            // linha and starts with a newline, so the block holds one amount per
                            // line.
                            if (valorDesconto > 0)
                            {
                                linha += 10;
                                msg.Append("\n");
                                string linhaDesconto = String.Format("{0,-20}{1,10}", "Desconto", rendarix.util.FormataValor(valorDesconto.ToString(), 2).Replace(".", ","));
                                msg.Append(linhaDesconto);
                            }
                        }
                        elemList = xmlDoc.GetElementsByTagName("vAcresSubtot");
                        if (elemList.Count > 0)
                        {
                            valorAcrescimo = Convert.ToDouble(elemList.Item(0).InnerText, System.Globalization.CultureInfo.InvariantCulture);
                            if (valorAcrescimo > 0)
                            {
                                linha += 10;
                                msg.Append("\n");
                                string linhaValorAcrescimo = String.Format("{0,-20}{1,10}", "Acréscimo", rendarix.util.FormataValor(valorAcrescimo.ToString(), 2).Replace(".", ","));
                                msg.Append(linhaValorAcrescimo);
                            }
                        }
                    }
                }
                // These paths start at the root CFe element; a missing element makes Item(0) null
                // and the InnerText access throws. The catch then returns "Erro", and the statics
                // not yet reached keep their previous values.
                elemList = xmlDoc.SelectNodes("CFe/infCFe/pgto/vTroco");
                Troco = elemList.Item(0).InnerText;
                elemList = xmlDoc.SelectNodes("CFe/infCFe/total/vCFe");
                TotalNFCE = elemList.Item(0).InnerText;
                elemList = xmlDoc.SelectNodes("CFe/infCFe/total/vCFeLei12741");
                TotalTributos = elemList.Item(0).InnerText;
                retTotalTag = msg.ToString();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao ler Tag TotalXML.\r\n" + ex.Message + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                retTotalTag = "Erro";
            }
            return retTotalTag;
        }
        #endregion
        #endregion

        #region Cfe Imprime DANFE
        /// <summary>
        /// Builds the receipt for "E", or the cancellation receipt for any other value of
        /// emit_C_cancel_E_emissao, from the stored XML files. "T" shows the form without blocking,
        /// and any other mode calls its Run method. CriarPDF sets GeraPDF, and ChavePDF receives
        /// the full Id attribute. Returns false only when an XML file cannot be loaded.
        /// </summary>
        public bool ImprimeDanfe(string pathXML, string pathXMLCancel, ref string[] infoAdic, ref string[] obs, string emit_C_cancel_E_emissao, string modo_T_tela_I_impressora, Boolean CriarPDF, string Impressora)
        {
            string ChaveCancel = string.Empty;
            string QRCodeCancel = string.Empty;
            string HoraEmi = string.Empty;
            string HoraEmiCancel = string.Empty;
            // Reset on each call, before the destination data adds to it; LerTagTotalXml adds its
            // own amounts later in this method.
            linha = 0;



            #region Variaveis do XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            XmlDocument xmlCancel = new XmlDocument();
            XmlNodeList elemList = null;
            int i;
            #endregion
            try
            {
                //Carrega o arquivo NFe.xml
                xmlDoc.Load(pathXML);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao imprimir DANFE. Carregando o XML ProcNFCE.\r\n" + "Message: " + ex.Message + "\r\nException: " + ex.InnerException + "\r\nDetalhes: " + ex.ToString() + "\r\nSource: " + ex.Source + "\r\nTargetSite: " + ex.TargetSite + "\r\nStackTrace: " + ex.StackTrace + "\r\n - Caminho:" + pathXML + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            #region Dados NFCe

            //
            //---Dados da NFC-e
            //
            string id_nfce = string.Empty;
            // Takes the Id of the last infCFe under the first CFe element; a document without CFe
            // makes tagCFe null and throws to the caller, outside any try.
            XmlElement tagCFe = (XmlElement)xmlDoc.GetElementsByTagName("CFe")[0];
            foreach (XmlElement tagNFCe in tagCFe.GetElementsByTagName("infCFe"))
            {
                id_nfce = tagNFCe.Attributes["Id"].Value;
            }

            string vQRCode = string.Empty;
            elemList = xmlDoc.SelectNodes("CFe/infCFe/ide");
            foreach (XmlNode node in elemList)
            {
                // The signature text and the emission date followed by the time (dEmi then hEmi)
                // are kept for the forms; with several ide nodes the last one wins.
                vQRCode = node["assinaturaQRCODE"].InnerText;
                HoraEmi = node["dEmi"].InnerText + node["hEmi"].InnerText;
            }
            //---Dados do Emitente
            elemList = xmlDoc.SelectNodes("CFe/infCFe/emit");
            string[] info_emit = new string[6];
            string xcpl = "";
            foreach (XmlNode node in elemList)
            {
                info_emit[0] = node["CNPJ"].InnerText;
                info_emit[1] = node["xNome"].InnerText;
                // A missing xFant makes node["xFant"] null, so InnerText throws and the catch
                // stores an empty name; the optional xCpl below uses the same pattern.
                try
                {
                    info_emit[2] = node["xFant"].InnerText;
                }
                catch
                {
                    info_emit[2] = "";
                }
                info_emit[3] = node["IE"].InnerText;
                // The presence of IM is checked with a document-wide path and then read from the
                // current node; info_emit[4] is empty when it is absent.
                elemList = xmlDoc.SelectNodes("CFe/infCFe/emit/IM");
                if (elemList.Count > 0)
                {
                    info_emit[4] = node["IM"].InnerText;
                }
                else
                {
                    info_emit[4] = "";
                }
                elemList = xmlDoc.SelectNodes("CFe/infCFe/emit/enderEmit");
                if (elemList.Count > 0)
                {
                    foreach (XmlNode node2 in elemList)
                    {
                        try
                        {
                            xcpl = node2["xCpl"].InnerText;
                        }
                        catch
                        {
                            xcpl = "";
                        }
                        // Joins street, number, complement, district and postal code with single
                        // spaces; an empty complement leaves two spaces in a row.
                        info_emit[5] = node2["xLgr"].InnerText + " " +
                            node2["nro"].InnerText + " " +
                            xcpl + " " +
                            node2["xBairro"].InnerText + " " +
                            node2["CEP"].InnerText;
                    }
                }
            }

            //---Dados do Destinatário
            elemList = xmlDoc.SelectNodes("CFe/infCFe/dest");
            string[] info_dest = new string[8];
            // Any exception while reading the destination is shown in a message box and the method
            // goes on, leaving unfilled info_dest entries null.
            try
            {
                if (elemList.Count > 0)
                {
                    foreach (XmlNode node in elemList)
                    {
                        // CPF is used before CNPJ; with neither, the document field is empty.
                        elemList = xmlDoc.SelectNodes("CFe/infCFe/dest/CPF");
                        if (elemList.Count > 0)
                        {
                            info_dest[0] = node["CPF"].InnerText;
                        }
                        else
                        {
                            elemList = xmlDoc.SelectNodes("CFe/infCFe/dest/CNPJ");
                            if (elemList.Count > 0)
                            {
                                info_dest[0] = node["CNPJ"].InnerText;
                            }
                            else
                            {
                                info_dest[0] = "";
                            }
                        }
                        elemList = xmlDoc.SelectNodes("CFe/infCFe/dest/xNome");
                        if (elemList.Count > 0)
                        {
                            info_dest[1] = node["xNome"].InnerText;
                        }
                        else
                        {
                            info_dest[1] = "";
                        }                        
                        elemList = xmlDoc.SelectNodes("CFe/infCFe/entrega");
                        if (elemList.Count > 0)
                        {
                            foreach (XmlNode node2 in elemList)
                            {
                                info_dest[2] = node2["xLgr"].InnerText;
                                info_dest[3] = node2["nro"].InnerText;
                                // A delivery address adds 30 to linha and a complement 10 more;
                                // one entrega with xCpl makes linha 40 before the totals add
                                // theirs.
                                linha += 30;
                                try
                                {
                                    info_dest[4] = node2["xCpl"].InnerText;
                                    linha += 10;
                                }
                                catch
                                {
                                    info_dest[4] = "";
                                }
                                info_dest[5] = node2["xBairro"].InnerText;
                                info_dest[6] = node2["xMun"].InnerText;
                                info_dest[7] = node2["UF"].InnerText;
                            }
                            
                        }else
                        {
                            info_dest[2] = "";
                            info_dest[3] = "";
                            info_dest[4] = "";
                            info_dest[5] = "";
                            info_dest[6] = "";
                            info_dest[7] = "";
                        }

                    }
                }
                else
                {
                    info_dest[0] = "";
                    info_dest[1] = "";
                    info_dest[2] = "";
                    info_dest[3] = "";
                    info_dest[4] = "";
                    info_dest[5] = "";
                    info_dest[6] = "";
                    info_dest[7] = "";
                }
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                MessageBox.Show("Erro ao imprimir DANFE. Carregando dados do Destinatário.\r\n" + "Message: " + ex.Message + "\r\nException: " + ex.InnerException + "\r\nDetalhes: " + ex.ToString() + "\r\nSource: " + ex.Source + "\r\nTargetSite: " + ex.TargetSite + "\r\nDescrição do erro:\r\n" + ex.StackTrace + "\r\n" + ex.TargetSite.ReflectedType.Name + "\r\n" + ex.TargetSite.Name + "\r\n Linha:" + trace.GetFrame(0).GetFileLineNumber(), "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            //---Produtos
            elemList = xmlDoc.GetElementsByTagName("prod");
            // One row per prod element with 14 columns: 0 code or 1 EAN, 2 description, 3 NCM, 4
            // CFOP, 5 unit, 6 quantity, 7 unit price, 8 indRegra, 9 discount, 10 other charges, 11
            // vItem12741 and 13 vItem; column 12 stays null.
            string[,] strProdServ = new string[elemList.Count, 14];
            if (emit_C_cancel_E_emissao == "E")
            {
                for (i = 0; i < elemList.Count; i++)
                {                    
                    // When cProd is empty the EAN goes to column 1 and column 0 stays null, so
                    // only one of the two is ever filled per row.
                    if (elemList[i]["cProd"].InnerText.Length > 0)
                    {
                        strProdServ[i, 0] = elemList[i]["cProd"].InnerText;
                    }
                    else
                    {
                        strProdServ[i, 1] = elemList[i]["cEAN"].InnerText;
                    }
                    strProdServ[i, 2] = elemList[i]["xProd"].InnerText;
                    strProdServ[i, 3] = elemList[i]["NCM"].InnerText;
                    strProdServ[i, 4] = elemList[i]["CFOP"].InnerText;
                    strProdServ[i, 5] = elemList[i]["uCom"].InnerText;
                    strProdServ[i, 6] = elemList[i]["qCom"].InnerText;
                    strProdServ[i, 7] = elemList[i]["vUnCom"].InnerText;
                    strProdServ[i, 8] = elemList[i]["indRegra"].InnerText;
                    strProdServ[i, 13] = elemList[i]["vItem"].InnerText;
                    // vDesc and vOutro are optional: a missing element is null, the InnerText
                    // access throws, and the column becomes empty.
                    try
                    {
                        strProdServ[i, 9] = elemList[i]["vDesc"].InnerText;
                    }
                    catch
                    {
                        strProdServ[i, 9] = "";
                    }

                    try
                    {
                        strProdServ[i, 10] = elemList[i]["vOutro"].InnerText;
                    }
                    catch
                    {
                        strProdServ[i, 10] = "";
                    }


                    // The i-th imposto element of the whole document is paired with the i-th prod,
                    // so both must appear in the same order and number; a missing vItem12741 is
                    // shown as 0.00.
                    XmlElement tagNFCe = (XmlElement)xmlDoc.GetElementsByTagName("imposto")[i];
                    if (tagNFCe.GetElementsByTagName("vItem12741").Count == 0)
                    {
                        strProdServ[i, 11] = "0.00";
                    }
                    else
                    {
                        foreach (XmlElement tagNFCe2 in tagNFCe.GetElementsByTagName("vItem12741"))
                        {
                            strProdServ[i, 11] = tagNFCe2.InnerText;
                        }
                    }
                }
            }
            else
            {
                // A failed load of the cancellation XML is reported and nothing is printed.
                xmlCancel = new XmlDocument();
                xmlCancel.XmlResolver = null;
                elemList = null;
                try
                {
                    xmlCancel.Load(pathXMLCancel);
                }
                catch (Exception ex)
                {
                    StackTrace trace = new StackTrace(ex, true);
                    MessageBox.Show("Erro ao imprimir DANFE. Carregando XML de Cancelamento.\r\n" + "Message: " + ex.Message + "\r\nException: " + ex.InnerException + "\r\nDetalhes: " + ex.ToString() + "\r\nSource: " + ex.Source + "\r\nTargetSite: " + ex.TargetSite + "\r\nDescrição do erro:\r\n" + ex.StackTrace + "\r\n" + ex.TargetSite.ReflectedType.Name + "\r\n" + ex.TargetSite.Name + "\r\n Linha:" + trace.GetFrame(0).GetFileLineNumber(), "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // In cancel mode the customer document comes from the cancellation XML, CPF before
                // CNPJ, and is a single space when neither exists.
                elemList = xmlCancel.SelectNodes("CFeCanc/infCFe/dest/CPF");
                if (elemList.Count > 0)
                {
                    info_dest[0] = elemList.Item(0).InnerText;
                }
                else
                {
                    elemList = xmlCancel.SelectNodes("CFeCanc/infCFe/dest/CNPJ");
                    if (elemList.Count > 0)
                    {
                        info_dest[0] = elemList.Item(0).InnerText;
                    }
                    else
                    {
                        info_dest[0] = " ";
                    }
                }

                // The key, signature and emission time of the cancellation come from the last
                // infCFe and ide under CFeCanc; Substring(3) is applied to this key as well when
                // the form is built.
                XmlElement tagNFCeCancel = (XmlElement)xmlCancel.GetElementsByTagName("CFeCanc")[0];
                foreach (XmlElement tagNFCe in tagNFCeCancel.GetElementsByTagName("infCFe"))
                {
                    ChaveCancel = tagNFCe.Attributes["Id"].Value;
                }
                elemList = xmlCancel.SelectNodes("CFeCanc/infCFe/ide");
                foreach (XmlNode node in elemList)
                {
                    QRCodeCancel = node["assinaturaQRCODE"].InnerText;
                    HoraEmiCancel = node["dEmi"].InnerText + node["hEmi"].InnerText;
                }
            }


            //--Observações do Fisco
            elemList = xmlDoc.GetElementsByTagName("obsFisco");
            // Sized to the number of obsFisco elements, so the form gets an empty array when there
            // are none; each element needs an xTexto child, or the method throws to the caller.
            string[] info_obsFisco = new string[elemList.Count];
            if (elemList.Count > 0)
            {
                for (i = 0; i < elemList.Count; i++)
                {
                    info_obsFisco[i] = elemList[i]["xTexto"].InnerText;
                }
            }


            // Called after the destination data, so its discount and surcharge lines add to linha
            // last. It also fills TotalNFCE, Troco and TotalTributos, which are used below. If a
            // required total is missing it returns "Erro" after its own warning.
            string str_subTotais = LerTagTotalXml(pathXML);
            #endregion
            #region Pagamento
            if (emit_C_cancel_E_emissao == "E")
            {
                // Each MP element gives a payment code and value; a missing child shows a warning,
                // but the receipt is still built with the rows read so far and the rest left null.
                elemList = xmlDoc.GetElementsByTagName("MP");
                string[,] info_pagamento = new string[elemList.Count, 2];
                try
                {
                    for (i = 0; i < elemList.Count; i++)
                    {
                        info_pagamento[i, 0] = elemList[i]["cMP"].InnerText;
                        info_pagamento[i, 1] = elemList[i]["vMP"].InnerText;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro ao imprimir DANFE. Passagem de parametros Pagamento.\r\n" + ex.Message + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                #endregion
                try
                {

                    // Both branches build the same form; the PDF branch only adds GeraPDF, and the
                    // printer name is set on the static rendarix.Impressora.ImpressoraDefinida
                    // before the form is shown or run.
                    if (CriarPDF == true)
                    {
                        rendarix.frmEmissaoNFCE _frmEmissaoNfce = new rendarix.frmEmissaoNFCE(strProdServ, id_nfce.Substring(3), HoraEmi, vQRCode, TotalNFCE, info_dest[0], info_emit, info_dest, info_pagamento, str_subTotais, Troco, TotalTributos, linha, infoAdic, obs,Contingencia, info_obsFisco);
                        rendarix.Impressora.ImpressoraDefinida = Impressora;
                        _frmEmissaoNfce.GeraPDF = true;
                        _frmEmissaoNfce.ChavePDF = id_nfce;
                        if (modo_T_tela_I_impressora == "T")
                        {
                            _frmEmissaoNfce.ChavePDF = id_nfce;                            
                            // Show returns at once, so the form stays open after this method
                            // returns true.
                            _frmEmissaoNfce.Show();
                            return true;
                        }
                        else
                        {
                            _frmEmissaoNfce.ChavePDF = id_nfce;
                            _frmEmissaoNfce.Run();
                            return true;
                        }
                    }
                    else
                    {
                        rendarix.frmEmissaoNFCE _frmEmissaoNfce = new rendarix.frmEmissaoNFCE(strProdServ, id_nfce.Substring(3), HoraEmi, vQRCode, TotalNFCE, info_dest[0], info_emit, info_dest, info_pagamento, str_subTotais, Troco, TotalTributos, linha, infoAdic, obs,Contingencia, info_obsFisco);
                        rendarix.Impressora.ImpressoraDefinida = Impressora;
                        if (modo_T_tela_I_impressora == "T")
                        {
                            _frmEmissaoNfce.ChavePDF = id_nfce;                            
                            _frmEmissaoNfce.Show();
                            return true;
                        }
                        else
                        {
                            _frmEmissaoNfce.ChavePDF = id_nfce;
                            _frmEmissaoNfce.Run();
                            return true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    StackTrace trace = new StackTrace(ex, true);
                    MessageBox.Show("Erro ao imprimir DANFE." + "\r\nMessage: " + ex.Message + "\r\nException: " + ex.InnerException + "\r\nDetalhes: " + ex.ToString() + "\r\nSource: " + ex.Source + "\r\nTargetSite: " + ex.TargetSite + "\r\nDescrição do erro:\r\n" + ex.StackTrace + "\r\n" + ex.TargetSite.ReflectedType.Name + "\r\n" + ex.TargetSite.Name + "\r\n Linha:" + trace.GetFrame(0).GetFileLineNumber(), "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                try
                {
                    // The cancellation form gets the original and cancellation keys without their
                    // first three characters, plus the total, customer document, emitter data and
                    // fiscal notes; unlike the sale form it receives no items, payments or linha.
                    rendarix.frmCancelaNFCE _frmCancelaNFCE = new rendarix.frmCancelaNFCE(id_nfce.Substring(3), HoraEmi, vQRCode, ChaveCancel.Substring(3), HoraEmiCancel, QRCodeCancel, TotalNFCE, info_dest[0], info_emit, info_obsFisco);

                    if (CriarPDF == true)
                    {
                        _frmCancelaNFCE.GeraPDF = true;
                        _frmCancelaNFCE.ChavePDF = ChaveCancel;
                        _frmCancelaNFCE.Impressora = Impressora;
                        if (modo_T_tela_I_impressora == "T")
                        {
                            _frmCancelaNFCE.ChavePDF = ChaveCancel;
                            _frmCancelaNFCE.Impressora = Impressora;
                            _frmCancelaNFCE.Show();
                            return true;
                        }
                        else
                        {
                            _frmCancelaNFCE.ChavePDF = ChaveCancel;
                            _frmCancelaNFCE.Impressora = Impressora;
                            _frmCancelaNFCE.Run();
                            return true;
                        }
                    }
                    else
                    {
                        if (modo_T_tela_I_impressora == "T")
                        {
                            _frmCancelaNFCE.ChavePDF = ChaveCancel;
                            _frmCancelaNFCE.Impressora = Impressora;
                            _frmCancelaNFCE.Show();
                            return true;
                        }
                        else
                        {
                            _frmCancelaNFCE.ChavePDF = ChaveCancel;
                            _frmCancelaNFCE.Impressora = Impressora;
                            _frmCancelaNFCE.Run();
                            return true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    StackTrace trace = new StackTrace(ex, true);
                    MessageBox.Show("Erro ao imprimir DANFE de Cancelamento.\r\n" + "Message: " + ex.Message + "\r\nException: " + ex.InnerException + "\r\nSource: " + ex.Source + "\r\nTargetSite: " + ex.TargetSite + "\r\nDescrição do erro:\r\n" + ex.StackTrace + "\r\n" + ex.TargetSite.ReflectedType.Name + "\r\n" + ex.TargetSite.Name + "\r\n Linha:" + trace.GetFrame(0).GetFileLineNumber(), "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            // Reached only after one of the catch blocks above has shown its message; the result
            // is still true.
            return true;
        }
        //Function Email
        public bool EnviaEmail(string emailDest, string assunto, string msg, string pathFile)
        {
            // SMTP settings come from HKCU\rendarix\eMail; a missing key makes rkApp null, which
            // throws in the finally block rather than returning false.
            RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix\\eMail", true);
            try
            {
                // Attachment paths are split on ';', trimmed, and empty pieces dropped: " a.xml;
                // ;b.pdf" gives a.xml and b.pdf. A null pathFile throws here, and the method
                // returns false.
                string[] multiploAnexos = pathFile.Split(';');
                ArrayList multiploArquivoAnexos = new ArrayList();
                for (int i = 0; i < multiploAnexos.Length; i++)
                {
                    if (!string.IsNullOrEmpty(multiploAnexos[i].Trim()))
                    {
                        multiploArquivoAnexos.Add(multiploAnexos[i].Trim());
                    }
                }
                // Server, port, SSL flag, login, password and display name all come from the eMail
                // subkey; SSL is on only when the stored text is exactly "1", and a missing value
                // throws, which makes the method return false.
                SmtpClient _SmtpClient = new SmtpClient(rkApp.GetValue("ServidorSMTP").ToString(), Convert.ToInt32(rkApp.GetValue("Porta")));
                _SmtpClient.EnableSsl = rkApp.GetValue("SSL").ToString() == "1";
                _SmtpClient.Credentials = new System.Net.NetworkCredential(rkApp.GetValue("eMail").ToString(), rkApp.GetValue("Senha").ToString());
                MailMessage _MailMessage = new MailMessage();
                _MailMessage.Sender = new MailAddress(rkApp.GetValue("eMail").ToString(), rkApp.GetValue("NomeExibicao").ToString());
                _MailMessage.From = new MailAddress(rkApp.GetValue("eMail").ToString(), rkApp.GetValue("NomeExibicao").ToString());
                // The recipient address is also used as its display name; an invalid address
                // throws FormatException and yields false.
                _MailMessage.To.Add(new MailAddress(emailDest, emailDest));
                _MailMessage.Subject = assunto;
                _MailMessage.Body = msg;
                _MailMessage.IsBodyHtml = false;
                _MailMessage.Priority = MailPriority.Normal;
                if (pathFile != "" & pathFile != null)
                {
                    foreach (string arquivo in multiploArquivoAnexos)
                    {
                        Attachment anexo = new System.Net.Mail.Attachment(arquivo);
                        _MailMessage.Attachments.Add(anexo);
                    }
                }
                // Any exception from building or sending, including a missing attachment file, is
                // reported only as false; the finally block closes the key on every path.
                _SmtpClient.Send(_MailMessage);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                rkApp.Close();
            }
        }
        /// <summary>
        /// Validates a CFe file against CFeCancelamento_7.xsd when its path contains "canc"
        /// (case-sensitive) and against CFeRecebido_7.xsd otherwise. A rejection is returned when
        /// ValidarXml gives true and the report file nfce\retValidacao.txt exists under
        /// PathPrincipal, with the report text after "Rejeitada||".
        /// </summary>
        public string ValidarArquivoXML(string pathArquivo)
        {
            ValidacaoXML valida = new ValidacaoXML();
            RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            // A missing rendarix key or PathPrincipal value throws here, before any try, so the
            // exception reaches the caller.
            string NomeArquivo = rkApp.GetValue("PathPrincipal").ToString() + "\\nfce\\retValidacao.txt";
            string schemaArq;
            // This local hides the static field of the same name, which stays unchanged.
            bool retorno = false;
            if (pathArquivo.Contains("canc") == true)
            {
                schemaArq = "CFeCancelamento_7.xsd";
            }
            else
            {
                schemaArq = "CFeRecebido_7.xsd";
            }

            // Spool mode returns the report text without showing it and leaves the file in place.
            // The other mode shows the text in a dialog and deletes the file, so the next
            // validation does not read the same report.
            if (rkApp.GetValue("EnviarSpool(S/N)").ToString() == "S")
            {
                try
                {
                    retorno = valida.ValidarXml(pathArquivo, schemaArq);
                    if (retorno == true && File.Exists(NomeArquivo))
                    {
                        // The report is read as ISO-8859-1 and rejoined with CRLF line ends.
                        StreamReader reader = new StreamReader(NomeArquivo, Encoding.GetEncoding("iso-8859-1"));
                        StringBuilder texto = new StringBuilder();
                        while (reader.Peek() >= 0)
                        {
                            texto.Append(reader.ReadLine() + "\r\n");
                        }
                        reader.Close();
                        return "Rejeitada||" + texto.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // In spool mode an exception counts as a rejection with its message, while the
                    // other mode returns "Erro||" with it; the finally block closes the key again
                    // after either return.
                    rkApp.Close();
                    return "Rejeitada||" + ex.Message;
                }
                finally
                {
                    rkApp.Close();
                }
            }
            else
            {
                try
                {

                    retorno = valida.ValidarXml(pathArquivo, schemaArq);
                    if (retorno == true && File.Exists(NomeArquivo))
                    {
                        StreamReader reader = new StreamReader(NomeArquivo, Encoding.GetEncoding("iso-8859-1"));
                        StringBuilder texto = new StringBuilder();
                        while (reader.Peek() >= 0)
                        {
                            texto.Append(reader.ReadLine() + "\r\n");
                        }
                        reader.Close();
                        rendarix.frmMsg_Validacao _frmValidacao = new rendarix.frmMsg_Validacao();
                        _frmValidacao.Text = "Validação - Alerta";
                        _frmValidacao.txtMsg_Validacao.Text = texto.ToString();
                        _frmValidacao.txtMsg_Validacao.ReadOnly = true;
                        _frmValidacao.txtMsg_Validacao.BackColor = System.Drawing.SystemColors.Window;
                        // Deleted before the dialog opens, since the text is already held in
                        // memory.
                        File.Delete(NomeArquivo);
                        _frmValidacao.ShowDialog();
                        return "Rejeitada||" + texto.ToString();
                    }
                }
                catch (Exception ex)
                {
                    rkApp.Close();
                    return "Erro||" + ex.Message;
                }
                finally
                {
                    rkApp.Close();
                }
            }
            return "Validado";
        }
        #endregion
    }
}
