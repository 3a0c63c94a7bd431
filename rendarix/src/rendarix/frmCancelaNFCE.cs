/*
 * Builds the DANFE-style receipt for a cancelled sale and shows or outputs it through the embedded
 * RDLC report. The constructor does all the data work: it turns the logo, two barcodes and two QR
 * codes into Base64 JPEG strings, formats keys, dates and the emitter line, adds up a page height
 * from the tax-authority notes, and passes everything to the report as string parameters. Run and
 * the Load handler then apply a 305-wide, margin-free page of that height, refresh the viewer and
 * call ImprimeDireto. Callers set GeraPDF, ChavePDF and Impressora before Run is called or the
 * form loads.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BarcodeLib;
using System.IO;
using System.Drawing;
using Microsoft.Reporting.WinForms;
using System.Drawing.Printing;
using MessagingToolkit.QRCode.Codec;

namespace rendarix {
    public partial class frmCancelaNFCE : Form {
        /// <summary>
        /// Encoder for the original sale key; codigoBarrasCancel does the same for the cancellation
        /// key.
        /// </summary>
        Barcode codigoBarras = new Barcode();
        Barcode codigoBarrasCancel = new Barcode();
        /// <summary>
        /// Each stream receives the JPEG bytes of one image and is only read back to build its
        /// Base64 string.
        /// </summary>
        MemoryStream mlogo = new MemoryStream();
        MemoryStream ms = new MemoryStream();
        MemoryStream ms2 = new MemoryStream();
        MemoryStream qr = new MemoryStream();
        MemoryStream qr2 = new MemoryStream();
        /// <summary>
        /// Also reused inside the constructor as the barcode thumbnail width.
        /// </summary>
        public int newWidth;
        public bool GeraPDF;
        public string ChavePDF;
        public string Impressora;
        /// <summary>
        /// Page height worked out by the constructor and used as paper height by Run and
        /// Form1_Load.
        /// </summary>
        public int TamanhoPag;

        /// <summary>
        /// The emit array is indexed up to 5: 0 is the CNPJ, 1 and 2 names, 3 and 4 the optional IE
        /// and IM, 5 the address. Both keys are cut up to index 44 and both time strings up to
        /// index 14, so shorter values throw ArgumentOutOfRangeException.
        /// </summary>
        public frmCancelaNFCE(string ChaveCupomCancelado, string HoraEmissaoCupom, string QRCodeCupomCancelado, string ChaveCancelNFCE, string HoraCancelEmissao, string QRCodeCancel, string TotalNFCE, string CPFCNPJ, string[] emit, string[] obsFisco) {
            InitializeComponent();
            // Base receipt height before tax-authority notes are added.
            int TamPag = 750;
            StringBuilder ret = new StringBuilder();


            //LOGO
            using Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);

            //pathLogo

            using Image imgLogo = Image.FromFile(rk.GetValue("pathLogo").ToString());
            // Report parameters are strings, so every image is stored as JPEG bytes and passed as
            // Base64. This needs the HKCU "rendarix" key with a pathLogo value.
            imgLogo.Save(mlogo, System.Drawing.Imaging.ImageFormat.Jpeg);
            string logo = Convert.ToBase64String(mlogo.ToArray());

            //GERANDO CODIGO DE BARRAS CF-E-SAT
            codigoBarras.Alignment = AlignmentPositions.CENTER;
            // Code 128 set C only encodes digits, so the key must be numeric.
            Image imgBarras = codigoBarras.Encode(TYPE.CODE128C, ChaveCupomCancelado);

            newWidth = 300;

            int newHeight = (imgBarras.Height * newWidth) / imgBarras.Width;
            newHeight = (imgBarras.Width * 120) / imgBarras.Height;
            newHeight = 190;

            // The thumbnail is always 300 by 190, whatever the proportions of the encoded barcode.
            using var thumbnail = imgBarras.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);


            // The thumbnail is a separate image and stays usable after the barcode is released.
            imgBarras.Dispose();

            thumbnail.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

            string barrasCupom = Convert.ToBase64String(ms.ToArray());
            string qrdados = string.Empty;

            // An empty document is replaced by a single space, so the later check on the
            // cancellation QR code (length above 1) also takes its no-consumer branch.
            if (CPFCNPJ.Length > 0) {
                // QR payload is key, emission time, total, consumer document and the given QR
                // string joined by '|'; with no consumer the field stays empty, giving "||".
                qrdados = ChaveCupomCancelado + "|" + HoraEmissaoCupom + "|" + TotalNFCE + "|" + CPFCNPJ + "|" + QRCodeCupomCancelado;
            } else {
                CPFCNPJ = " ";
                qrdados = ChaveCupomCancelado + "|" + HoraEmissaoCupom + "|" + TotalNFCE + "||" + QRCodeCupomCancelado;
            }

            QRCodeEncoder enc = new QRCodeEncoder();
            using Image imgQRCode = enc.Encode(qrdados);

            imgQRCode.Save(qr, System.Drawing.Imaging.ImageFormat.Jpeg);
            string QRDanfe = Convert.ToBase64String(qr.ToArray());

            //GERANDO CODIGO DE BARRAS CF-E-SAT-CANCELADO

            codigoBarrasCancel.Alignment = AlignmentPositions.CENTER;
            Image imgBarrasCancel = codigoBarrasCancel.Encode(TYPE.CODE128C, ChaveCancelNFCE);

            newWidth = 320;

            int newHeight2 = (imgBarrasCancel.Height * newWidth) / imgBarrasCancel.Width;
            newWidth = (imgBarrasCancel.Width * 150) / imgBarrasCancel.Height;
            newHeight2 = 210;

            // Height is fixed at 210; the width comes from the barcode's own width-to-height ratio
            // times 150.
            using var thumbnail2 = imgBarrasCancel.GetThumbnailImage(newWidth, newHeight2, null, IntPtr.Zero);

            imgBarrasCancel.Dispose();

            thumbnail2.Save(ms2, System.Drawing.Imaging.ImageFormat.Jpeg);

            string barrasCancel = Convert.ToBase64String(ms2.ToArray());

            //GERANDO CODIGO QR-CODE CF-E-SAT-CANCELADO

            string qrdados2 = string.Empty;

            if (CPFCNPJ.Length > 1) {
                qrdados2 = ChaveCancelNFCE + "|" + HoraCancelEmissao + "|" + TotalNFCE + "|" + CPFCNPJ + "|" + QRCodeCancel;
                // The label is added only after the QR payload is built, so the QR code holds the
                // bare document.
                CPFCNPJ = "CPF/CNPJ do consumidor: " + CPFCNPJ;
            } else {
                CPFCNPJ = " ";
                qrdados2 = ChaveCancelNFCE + "|" + HoraCancelEmissao + "|" + TotalNFCE + "||" + QRCodeCancel;
            }

            QRCodeEncoder enc2 = new QRCodeEncoder();
            using Image imgQRCodeCancel = enc2.Encode(qrdados2);

            imgQRCodeCancel.Save(qr2, System.Drawing.Imaging.ImageFormat.Jpeg);
            string QRDanfe2 = Convert.ToBase64String(qr2.ToArray());

            // The extract number is the 6 characters at index 31 of the cancellation key.
            String numCupom = ChaveCancelNFCE.Substring(31, 6);


            string cnpj = string.Empty;

            // Picks the emitter line by which of IE (emit[3]) and IM (emit[4]) are present; when
            // both are null, cnpj stays empty.
            if (emit[3] != null && emit[4] != null) {
                cnpj = "CNPJ " + emit[0] + " IE " + emit[3] + " IM " + emit[4];
            }
            if (emit[3] != null && emit[4] == null) {
                cnpj = "CNPJ " + emit[0] + " IE " + emit[3];
            }
            if (emit[3] == null && emit[4] != null) {
                cnpj = "CNPJ " + emit[0] + " IM " + emit[4];
            }


            // Each step adds height: 10 for the header, 10 on entering the try, 10 per note longer
            // than one character, 30 for the closing rule. Two such notes give 750 + 10 + 10 + 20
            // + 30 = 820; an empty array leaves 750.
            if (obsFisco.GetLength(0) > 0) {
                TamPag = TamPag + 10;
                ret.Append("\n");
                ret.Append("_______________OBSERVAÇÕES DO FISCO____________\n");

                try {
                    TamPag = TamPag + 10;
                    for (int i = 0; i < obsFisco.GetLength(0); i++) {
                        // A null entry throws here; the catch shows the error and keeps the height
                        // reached so far.
                        if (obsFisco[i].Length > 1) {
                            ret.Append("\n");
                            ret.Append(obsFisco[i]);
                            TamPag = TamPag + 10;
                        }
                    }

                    ret.Append("\n");
                    // 47 underscores, the same width as the header line above.
                    ret.Append(new string('_', 47));
                    ret.Append("\n");

                    TamPag = TamPag + 30;
                } catch (Exception ex) {
                    MessageBox.Show("Erro ao imprimir DANFE. Observações do Fisco." + "\r\n"
                                        + "Message: " + ex.Message + "\r\n"
                                        + "Exception: " + ex.InnerException + "\r\n"
                                        + "Detalhes: " + ex.ToString() + "\r\n"
                                        + "Source: " + ex.Source + "\r\n"
                                        + "TargetSite: " + ex.TargetSite + "\r\n"
                                        + "StackTrace: " + ex.StackTrace + "\r\n",
                        "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
            } else
                ret.Append("\n");

            TamanhoPag = TamPag;


            Assembly assembly = Assembly.GetExecutingAssembly();



            // Footer shows all four parts of the running assembly's version.
            string rodape = "www.fornecedor.example - rendarix VS: " + assembly.GetName().Version.Major + "." + assembly.GetName().Version.Minor + "." + assembly.GetName().Version.Build + "." + assembly.GetName().Version.Revision;
            ReportParameter parameterLogo = new ReportParameter("rptLogo", logo);
            // Emitter texts go through util.CortaTexto with 35 before reaching the report.
            ReportParameter parameterNomeEmitente = new ReportParameter("rptNomeEmitente", util.CortaTexto(emit[1], 35));
            string rsocial = "";
            // An empty emit[2] falls back to emit[1] for the corporate-name line.
            if (emit[2].ToString() == "")
                rsocial = util.CortaTexto(emit[1], 35);
            else
                rsocial = util.CortaTexto(emit[2], 35);
            ReportParameter parameterRaz = new ReportParameter("rptRazaoSocial", rsocial);
            ReportParameter parameterEnderEmitido = new ReportParameter("rptEnderecoEmitente", util.CortaTexto(emit[5], 35));
            ReportParameter parameterCNPJIE = new ReportParameter("rptNumeroCadastro", cnpj);
            ReportParameter parameterDestinatario = new ReportParameter("rptCPFCNPJConsumidor", CPFCNPJ);
            // SAT number is the 9 characters at index 22 of the cancellation key.
            ReportParameter parameterNumeroSAT = new ReportParameter("rptNumeroSAT", "SAT No: " + ChaveCancelNFCE.Substring(22, 9));
            // The time string is read as yyyyMMddHHmmss and shown as dd/MM/yyyy - HH:mm:ss.
            ReportParameter parameterDataHoraEmissao = new ReportParameter("rptDataHoraEmissaoCFE", HoraEmissaoCupom.Substring(6, 2) + "/" + HoraEmissaoCupom.Substring(4, 2) + "/" + HoraEmissaoCupom.Substring(0, 4) + " - " + HoraEmissaoCupom.Substring(8, 2) + ":" + HoraEmissaoCupom.Substring(10, 2) + ":" + HoraEmissaoCupom.Substring(12, 2));
            // Splits the 44-character key into eleven groups of four separated by spaces.
            ReportParameter parameterChaveConsulta = new ReportParameter("rptChaveConsultaCFEEmit", ChaveCupomCancelado.Substring(0, 4) + " " + ChaveCupomCancelado.Substring(4, 4) + " " + ChaveCupomCancelado.Substring(8, 4) + " " + ChaveCupomCancelado.Substring(12, 4) + " " + ChaveCupomCancelado.Substring(16, 4) + " " + ChaveCupomCancelado.Substring(20, 4) + " " + ChaveCupomCancelado.Substring(24, 4) + " " + ChaveCupomCancelado.Substring(28, 4) + " " + ChaveCupomCancelado.Substring(32, 4) + " " + ChaveCupomCancelado.Substring(36, 4) + " " + ChaveCupomCancelado.Substring(40, 4));
            ReportParameter parameterQRCodeDanfe = new ReportParameter("rptQRCodeCFEEmit", QRDanfe);
            ReportParameter parameterDanfe = new ReportParameter("rptBarCodeCFEmit", barrasCupom);
            ReportParameter parameterNumeroCancel = new ReportParameter("rptNumeroCancel", "EXTRATO No " + numCupom);
            // Only the decimal point is swapped for a comma for display.
            ReportParameter parameterTotal = new ReportParameter("rptTotal", TotalNFCE.Replace(".", ","));
            ReportParameter parameterDataHoraCancel = new ReportParameter("rptDataHoraCancel", HoraCancelEmissao.Substring(6, 2) + "/" + HoraCancelEmissao.Substring(4, 2) + "/" + HoraCancelEmissao.Substring(0, 4) + " - " + HoraCancelEmissao.Substring(8, 2) + ":" + HoraCancelEmissao.Substring(10, 2) + ":" + HoraCancelEmissao.Substring(12, 2));
            ReportParameter parameterChaveConsultaCancel = new ReportParameter("rptChaveConsultaCancel", ChaveCancelNFCE.Substring(0, 4) + " " + ChaveCancelNFCE.Substring(4, 4) + " " + ChaveCancelNFCE.Substring(8, 4) + " " + ChaveCancelNFCE.Substring(12, 4) + " " + ChaveCancelNFCE.Substring(16, 4) + " " + ChaveCancelNFCE.Substring(20, 4) + " " + ChaveCancelNFCE.Substring(24, 4) + " " + ChaveCancelNFCE.Substring(28, 4) + " " + ChaveCancelNFCE.Substring(32, 4) + " " + ChaveCancelNFCE.Substring(36, 4) + " " + ChaveCancelNFCE.Substring(40, 4));
            ReportParameter parameterQRCodeCancel = new ReportParameter("rptQRCodeCancel", QRDanfe2);
            ReportParameter parameterDanfeCancel = new ReportParameter("rptBarCodeCancel", barrasCancel);
            ReportParameter parameterInformacoesAdicionais = new ReportParameter("rptInformacoes", ret.ToString());
            ReportParameter parameterRodape = new ReportParameter("rptRodape", rodape);

            // Each parameter name must match one declared in DanfeCancelamento.rdlc.
            this.reportViewerCancel.LocalReport.SetParameters(parameterLogo);
            this.reportViewerCancel.LocalReport.SetParameters(parameterNomeEmitente);
            this.reportViewerCancel.LocalReport.SetParameters(parameterRaz);
            this.reportViewerCancel.LocalReport.SetParameters(parameterEnderEmitido);
            this.reportViewerCancel.LocalReport.SetParameters(parameterCNPJIE);
            this.reportViewerCancel.LocalReport.SetParameters(parameterDestinatario);
            this.reportViewerCancel.LocalReport.SetParameters(parameterNumeroSAT);
            this.reportViewerCancel.LocalReport.SetParameters(parameterDataHoraEmissao);
            this.reportViewerCancel.LocalReport.SetParameters(parameterChaveConsulta);
            this.reportViewerCancel.LocalReport.SetParameters(parameterQRCodeDanfe);
            this.reportViewerCancel.LocalReport.SetParameters(parameterDanfe);
            this.reportViewerCancel.LocalReport.SetParameters(parameterNumeroCancel);
            this.reportViewerCancel.LocalReport.SetParameters(parameterTotal);
            this.reportViewerCancel.LocalReport.SetParameters(parameterDataHoraCancel);
            this.reportViewerCancel.LocalReport.SetParameters(parameterChaveConsultaCancel);
            this.reportViewerCancel.LocalReport.SetParameters(parameterQRCodeCancel);
            this.reportViewerCancel.LocalReport.SetParameters(parameterDanfeCancel);
            this.reportViewerCancel.LocalReport.SetParameters(parameterRodape);
            this.reportViewerCancel.LocalReport.SetParameters(parameterInformacoesAdicionais);
        }

        /// <summary>
        /// Applies the same page setup as the Load handler but without the display settings, then
        /// always calls ImprimeDireto.
        /// </summary>
        public void Run() {
            PageSettings ps = new PageSettings();
            ps.Margins.Top = 0;
            ps.Margins.Bottom = 0;
            ps.Margins.Left = 0;
            ps.Margins.Right = 0;
            PaperSize PgSz = new PaperSize();
            // PaperSize counts hundredths of an inch, so 305 is a 3.05-inch-wide roll.
            PgSz.Width = 305;
            PgSz.Height = TamanhoPag;
            ps.PaperSize = PgSz;

            this.reportViewerCancel.SetPageSettings(ps);
            this.reportViewerCancel.RefreshReport();


            // The "-cancel" suffix is added to ChavePDF for the output name.
            this.reportViewerCancel.LocalReport.ImprimeDireto(GeraPDF, ChavePDF+"-cancel", TamanhoPag, this.Impressora);
        }

        /// <summary>
        /// Sets print-layout display and page-width zoom, then applies the page setup. Showing the
        /// form with GeraPDF true also calls ImprimeDireto while it loads.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e) {
            PageSettings ps = new PageSettings();
            ps.Margins.Top = 0;
            ps.Margins.Bottom = 0;
            ps.Margins.Left = 0;
            ps.Margins.Right = 0;
            PaperSize PgSz = new PaperSize();
            PgSz.Width = 305;
            PgSz.Height = TamanhoPag;
            ps.PaperSize = PgSz;


            this.reportViewerCancel.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
            this.reportViewerCancel.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;

            this.reportViewerCancel.SetPageSettings(ps);
            this.reportViewerCancel.RefreshReport();

            if (GeraPDF) {

                this.reportViewerCancel.LocalReport.ImprimeDireto(GeraPDF, ChavePDF + "-cancel", TamanhoPag, this.Impressora);
            }
        }
    }
}
