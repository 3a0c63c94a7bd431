/*
 * Builds a thermal-receipt DANFE in a ReportViewer from the sale data passed to the constructor,
 * then shows it or sends it to a printer. The constructor does all the layout work: it turns the
 * logo, a Code 128 barcode of the key and a QR code into Base64 JPEG text, composes the product
 * and payment blocks as fixed-width text lines, and hands everything to the embedded RDLC report
 * as parameters. While composing, it adds to a running height in linha, which ends up in
 * TamanhoPag. Run and Form1_Load both read TamanhoPag as the paper height, and Form1_Load also
 * reads GeraPDF and ChavePDF, so those must be set before the form is shown.
 */
using System;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using BarcodeLib;
using MessagingToolkit.QRCode.Codec;
using System.Reflection;
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.IO;

namespace rendarix
{
    public partial class frmEmissaoNFCE : Form
    {
        /// <summary>
        /// One encoder instance used once in the constructor to draw the access key as a barcode
        /// image.
        /// </summary>
        BarcodeLib.Barcode codigoBarras = new BarcodeLib.Barcode();
        /// <summary>
        /// ms, qr and mlogo each receive one JPEG encoding (barcode, QR code, logo) whose bytes are
        /// then turned into Base64 for a report image parameter.
        /// </summary>
        MemoryStream ms = new MemoryStream();
        MemoryStream qr = new MemoryStream();
        MemoryStream mlogo = new MemoryStream();
        /// <summary>
        /// Holds the item total of the row being laid out; overwritten on every pass of the
        /// products loop.
        /// </summary>
        double Total;
        public int newWidth;
        /// <summary>
        /// Text sent to the report as rptTipoEmissao; set at the top of the constructor.
        /// </summary>
        string TipoEmissao = string.Empty;
        /// <summary>
        /// Length of the whole products buffer after an item's main line, not just that item's
        /// text; the acréscimo step compares it with 41.
        /// </summary>
        public int Teste;
        /// <summary>
        /// Paper height computed by the constructor from linha; Run and Form1_Load use it for
        /// PaperSize.Height.
        /// </summary>
        public int TamanhoPag;
        /// <summary>
        /// When true, Form1_Load passes this flag and ChavePDF to ImprimeDireto after rendering;
        /// set both before the form loads.
        /// </summary>
        public bool GeraPDF;
        public string ChavePDF;

        /// <summary>
        /// Arrays are read by fixed index: prod columns 0,1,2,5,6,7,9,10,11,13, pag columns 0 and
        /// 1, emit 0 to 5, dest 0 to 3 and 5 to 7. A shorter array throws IndexOutOfRangeException.
        /// linha is the caller's starting height and grows as rows are added.
        /// </summary>
        public frmEmissaoNFCE(string[,] prod, string ChaveNFCE, string HoraEmissao, string QRCode, string TotalNFCE, string CPFCNPJ, string[] emit,
                                  string[] dest, string[,] pag, string tot, string troco, string ValTotTrib, int linha, string[] infoAdic, string[] obs,
                                   bool Contingencia, string[] obsFisco)
        {
            InitializeComponent();

            // Fixed base height of 500 added before any content rows; every later step adds 10 to
            // 50 per printed line or block.
            linha = linha + 500;
            if (Contingencia == true)
            {
                TipoEmissao = "CUPOM FISCAL ELETRÔNICO - SAT";
            }
            else
            {
                TipoEmissao = "CUPOM FISCAL ELETRÔNICO - SAT";
            }
            #region BARCODE
            // OpenSubKey returns null when the key is missing. The next line then throws, so
            // HKCU\rendarix with a pathLogo value must exist before the form is built.
            using RegistryKey chaveReg = Registry.CurrentUser.OpenSubKey("rendarix", true);

            using System.Drawing.Image Origem = System.Drawing.Image.FromFile(chaveReg.GetValue("pathLogo").ToString());

            // The logo is re-encoded as JPEG whatever its file format, so the report receives a
            // single image type.
            Origem.Save(mlogo, ImageFormat.Jpeg);

            // Report image parameters take text, so every image here is passed as a Base64 string.
            string base64LOGO = Convert.ToBase64String(mlogo.ToArray());

            codigoBarras.Alignment = AlignmentPositions.CENTER;

            // Code 128 subset C encodes pairs of digits, so the key passed here is expected to be
            // numeric.
            System.Drawing.Image img = codigoBarras.Encode(BarcodeLib.TYPE.CODE128C, ChaveNFCE);

            newWidth = 260;
            int newHeight = img.Height * newWidth / img.Width;

            // The final size fixes the height at 150 and scales the width by the same ratio. For
            // example, a 600 × 100 barcode becomes 900 × 150. The public newWidth keeps this final
            // width.
            newWidth = img.Width * 150 / img.Height;
            newHeight = 150;

            using System.Drawing.Image thumb = img.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);
            img.Dispose();
            // The thumbnail is saved to ms before the using scope ends; img was already disposed,
            // and the thumbnail is a separate image.
            thumb.Save(ms, ImageFormat.Jpeg);

            string base64 = Convert.ToBase64String(ms.ToArray());
            #endregion
            #region QRCode
            string UrlChaveQR = string.Empty;

            // Fields are joined with '|'. With no consumer document, the field is left empty but
            // its separator stays, giving "||" between the total and QRCode.
            if (CPFCNPJ.Length > 0)
            {
                UrlChaveQR = ChaveNFCE + "|" + HoraEmissao + "|" + TotalNFCE + "|" + CPFCNPJ + "|" + QRCode;
            }

            else
            {
                UrlChaveQR = ChaveNFCE + "|" + HoraEmissao + "|" + TotalNFCE + "||" + QRCode;
            }

            QRCodeEncoder encoder = new QRCodeEncoder();

            using System.Drawing.Image imgQRCode = encoder.Encode(UrlChaveQR);

            imgQRCode.Save(qr, ImageFormat.Jpeg);

            string base64QR = Convert.ToBase64String(qr.ToArray());
            #endregion
            #region NumeroCupom
            // Takes the six characters starting at index 31 of the key; the key must therefore be
            // at least 37 characters here, and 44 for the grouping further down.
            string NumeroCupom = ChaveNFCE.Substring(31, 6);
            #endregion
            #region Produtos
            string codigo = string.Empty;

            StringBuilder produtos = new StringBuilder();

            // Each item row is written as one or two 49-column lines, plus optional Desconto,
            // Acréscimo and Valor Líquido lines, and always ends with a newline.
            for (int i = 0; i < prod.GetLength(0); i++)
            {
                double val = 0;

                double desc = 0;

                double acre = 0;

                int x = 0;

                int y = 0;

                // Column 0 is used as the printed code when non-empty; otherwise column 1 is used.
                if (prod[i, 0].Length > 0)
                {
                    codigo = prod[i, 0];
                }
                else
                {
                    codigo = prod[i, 1];
                }

                // x is the length of "NN code description", with the description cut to 40
                // characters; NN is the 1-based item number padded to two digits.
                x = (string.Format("{0:00}", i + 1) + " " + codigo + " " + util.CortaTexto(util.LimpaTexto(prod[i, 2]), 40)).Length;

                // y is the length of the quantity/unit, unit price and bracketed column 11 part.
                // The later Replace(".", ",") keeps the same length, so y still matches the
                // printed text.
                y = (util.FormataValor(prod[i, 6], 3) + prod[i, 5] + " X " + util.FormataValor(prod[i, 7], 2) + " (" + util.FormataValor(prod[i, 11], 2) + ") ").Length;

                // Column 13 is parsed with the invariant culture, so it is read with a dot as the
                // decimal separator.
                Total = Convert.ToDouble(util.FormataValor(prod[i, 13], 2), System.Globalization.CultureInfo.InvariantCulture);
                // If the description, the price part and the total cannot fit in 49 columns, the
                // price part moves to a second line. For example, x = 30, y = 15 and a
                // four-character total give 49, so the row splits.
                if (x + y + Total.ToString().Length >= 49)
                {
                    produtos.Append(string.Format("{0:00}", i + 1) + " " + codigo + " " + util.CortaTexto(util.LimpaTexto(prod[i, 2]), 40));
                    produtos.Append("\n").Append(util.FormataValor(prod[i, 6], 3) + prod[i, 5] + " X " + util.FormataValor(prod[i, 7], 2).Replace(".", ",") + " (" + util.FormataValor(prod[i, 11], 2).Replace(".", ",") + ") ");
                    // The first item adds no height here, only in the later steps; every following
                    // item adds 10 for its main line.
                    if (i != 0)
                    {
                        linha = linha + 10;
                    }
                }
                else
                {
                    produtos.Append(string.Format("{0:00}", i + 1) + " " + codigo + " " + util.CortaTexto(util.LimpaTexto(prod[i, 2]), 40) + " " + util.FormataValor(prod[i, 6], 3) + prod[i, 5] + " X " + util.FormataValor(prod[i, 7], 2).Replace(".", ",") + " (" + util.FormataValor(prod[i, 11], 2).Replace(".", ",") + ") ");
                    if (i != 0)
                    {
                        linha = linha + 10;
                    }
                }


                // Snapshot of the cumulative buffer length, taken before any discount or surcharge
                // text is appended.
                Teste = produtos.Length;

                // The length check runs first so an empty string is never parsed; the value is
                // then reparsed with the invariant culture for printing.
                if ((prod[i, 9].Length > 0) && (Convert.ToDouble(prod[i, 9]) > 0))
                {
                    linha = linha + 10;
                    desc = Convert.ToDouble(prod[i, 9], System.Globalization.CultureInfo.InvariantCulture);
                    linha = linha + 10;
                    produtos.Append("\n");
                    // Label left-aligned in 39 columns plus the amount right-aligned in 10 gives a
                    // 49-column line, the same width as the separators.
                    string CDt = String.Format("{0,-39}{1,10}", "Desconto", String.Format("{0:0.00}", desc));
                    produtos.Append(CDt);
                }

                if ((prod[i, 10].Length > 0) && (Convert.ToDouble(prod[i, 10]) > 0))
                {
                    linha = linha + 10;
                    acre = Convert.ToDouble(prod[i, 10], System.Globalization.CultureInfo.InvariantCulture);
                    // Because Teste is the length of the whole buffer, this is true from the
                    // second item onward and for any first item longer than 41 characters; only
                    // then is the surcharge put on its own line.
                    if (Teste > 41)
                    {
                        linha = linha + 10;
                        produtos.Append("\n");
                    }
                    string ACr = String.Format("{0,-39}{1,10}", "Acréscimo", String.Format("{0:0.00}", acre));
                    produtos.Append(ACr);
                }

                val = Total;
                // Valor Líquido is printed whenever either column is non-empty, even if its value
                // is zero. It shows the column 13 total; otherwise the total goes at the end of
                // the price text.
                if ((prod[i, 9].Length > 0) || (prod[i, 10].Length > 0))
                {
                    linha = linha + 10;
                    produtos.Append("\n");
                    string Vlt = String.Format("{0,-39}{1,10}", "Valor Líquido", String.Format("{0:0.00}", val));
                    produtos.Append(Vlt);

                }
                else
                {
                    linha = linha + 10;
                    // LinhaTest measures the price part with two decimals on the quantity rather
                    // than three, and only the split-row branch below uses it.
                    int LinhaTest = (util.FormataValor(prod[i, 6], 2) + prod[i, 5] + " X " + util.FormataValor(prod[i, 7], 2) + " (" + util.FormataValor(prod[i, 11], 2) + ") ").Length;
                    if (x + y + Total.ToString().Length >= 49)
                    {
                        // Split row: the total is right-aligned in a field of 49 − LinhaTest
                        // characters after the second line's price text.
                        produtos.Append(string.Format("{0," + (49 - LinhaTest) + "}", String.Format("{0:0.00}", Total)));
                    }
                    else
                    {
                        // Single row: the printed text is x + 1 + y characters, so a field of 50 −
                        // (x + y + 2) brings the line to 49. For example, x = 20, y = 15 gives a
                        // 13-character field.
                        produtos.Append(string.Format("{0," + (50 - (x + y + 2)) + "}", String.Format("{0:0.00}", Total)));
                    }
                }
                // Each item ends here, so the next item's number starts on a fresh line.
                produtos.Append("\n");
            }

            StringBuilder pagamento = new StringBuilder();

            // A 49-underscore rule separates the items from the payments; the payments block is
            // also where the delivery and observation sections are appended later.
            pagamento.Append(new string('_', 49));
            pagamento.Append("\n");
            linha = linha + 20;
            // Each payment row gets a label from its code in column 0 and the amount from column
            // 1. Codes not listed produce no line but still add 10 to the height.
            for (int i = 0; i < pag.GetLength(0); i++)
            {
                if (pag[i, 0] == "01")
                {
                    // The amount is a string, so the {0:0.00} format does not change it; only the
                    // dot-to-comma replacement applies. Label (20) plus amount (10) gives a
                    // 30-column line.
                    String LinhaDin = String.Format("{0,-20}{1,10}", "Dinheiro", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaDin).Append("\n");
                }
                if (pag[i, 0] == "02")
                {
                    String LinhaCheque = String.Format("{0,-20}{1,10}", "Cheque", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaCheque).Append("\n");
                }
                if (pag[i, 0] == "03")
                {
                    String LinhaCrc = String.Format("{0,-20}{1,10}", "Cartão de Crédito", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaCrc).Append("\n");
                }
                if (pag[i, 0] == "04")
                {
                    String LinhaCrd = String.Format("{0,-20}{1,10}", "Cartão de Débito", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaCrd).Append("\n");
                }
                if (pag[i, 0] == "05")
                {
                    String LinhaCLoja = String.Format("{0,-20}{1,10}", "Crédito Loja", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaCLoja).Append("\n");
                }
                if (pag[i, 0] == "10")
                {
                    String LinhaVAli = String.Format("{0,-20}{1,10}", "Vale Alimentação", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaVAli).Append("\n");
                }
                if (pag[i, 0] == "11")
                {
                    String LinhaVRef = String.Format("{0,-20}{1,10}", "Vale Refeição", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaVRef).Append("\n");
                }
                if (pag[i, 0] == "12")
                {
                    String LinhaVPre = String.Format("{0,-20}{1,10}", "Vale Presente", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaVPre).Append("\n");
                }
                if (pag[i, 0] == "13")
                {
                    String LinhaVCom = String.Format("{0,-20}{1,10}", "Vale Combustível", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaVCom).Append("\n");
                }
                if (pag[i, 0] == "99")
                {
                    String LinhaOut = String.Format("{0,-20}{1,10}", "Outros", String.Format("{0:0.00}", pag[i, 1].Replace(".", ",")));
                    pagamento.Append(LinhaOut).Append("\n");
                }
                // Height grows by 10 for every payment entry, printed or not.
                linha = linha + 10;
            }

            try
            {
                // troco is parsed with the current culture. A parse failure shows a message box
                // and the build carries on with no change line.
                if (Convert.ToDouble(troco) > 0)
                {
                    linha = linha + 20;
                    String LinhaTroco = String.Format("{0,-20}{1,10}", "Troco", String.Format("{0:0.00}", troco.Replace(".", ",")));
                    pagamento.Append("\n").Append(LinhaTroco);
                }
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro ao imprimir DANFE. Troco.\r\nMessage: " + erro.Message + "\r\nException: " +
                 erro.InnerException + "\r\nDetalhes: " + erro.ToString() + "\r\nSource: " + erro.Source + "\r\nTargetSite: " + erro.TargetSite +
                 "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            #endregion
            #region DADOS PARA ENTREGA
            // The delivery block is added only when the address in dest[2] is present. Addresses
            // over 40 characters reserve 90 units of height, shorter ones 80.
            if ((dest[2] != null) && (dest[2] != ""))
            {
                try
                {
                    if (dest[2].Length > 0)
                    {
                        if (dest[2].Length > 40)
                        {
                            linha = linha + 50;
                        }
                        else
                        {
                            linha = linha + 40;
                        }

                        linha = linha + 40;

                        // The header is built from underscores to span the receipt width; the
                        // address is cut to 65 characters and followed by dest[3], with dest[5],
                        // dest[6] and dest[7] on the next line.
                        pagamento.Append("\n").Append("_________________DADOS PARA ENTREGA______________");
                        pagamento.Append("\n").Append("Endereço: " + util.CortaTexto(dest[2], 65) + "," + dest[3]);

                        pagamento.Append("\n").Append(dest[5] + "," + dest[6] + "," + dest[7]);
                        pagamento.Append("\n").Append("Destinatário: " + dest[1]);
                    }
                }
                catch (Exception erro)
                {
                    MessageBox.Show("Erro ao imprimir DANFE. Dados para entrega.\r\nMessage: " + erro.Message + "\r\nException: " +
                     erro.InnerException + "\r\nDetalhes: " + erro.ToString() + "\r\nSource: " + erro.Source + "\r\nTargetSite: " +
                     erro.TargetSite + "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            #endregion
            #region INFOS ADICIONAIS
            linha = linha + 30;
            // This header is always printed, even when obs is empty.
            pagamento.Append("\n").Append("____________OBSERVAÇÕES DO CONTRIBUINTE__________").Append("\n");
            if (obs.GetLength(0) > 0)
            {
                try
                {
                    linha = linha + 10;
                    for (int i = 0; i < obs.GetLength(0); i++)
                    {
                        // Entries of zero or one character are skipped but do not stop the loop.
                        if (obs[i].Length > 1)
                        {
                            // The first entry is followed by a newline, and later entries are
                            // preceded by one. After the first printed entry, two line breaks
                            // separate it from the next.
                            if (i == 0)
                            {
                                pagamento.Append(obs[i]).Append("\n");
                                linha = linha + 10;
                            }
                            else
                            {
                                pagamento.Append("\n").Append(obs[i]);
                                linha = linha + 10;
                            }
                        }
                    }
                    pagamento.Append("\n").Append(new string('_', 49)).Append("\n");
                    linha = linha + 30;
                }
                catch (Exception erro)
                {
                    MessageBox.Show("Erro ao imprimir DANFE. Observações do contribuinte.\r\nMessage: " + erro.Message + "\r\nException: " +
                     erro.InnerException + "\r\nDetalhes: " + erro.ToString() + "\r\nSource: " + erro.Source + "\r\nTargetSite: " + erro.TargetSite +
                     "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            // infoAdic follows the same rules as obs but has no header and no closing rule of its
            // own.
            if (infoAdic.GetLength(0) > 0)
            {
                try
                {
                    linha = linha + 10;
                    for (int i = 0; i < infoAdic.GetLength(0); i++)
                    {
                        if (infoAdic[i].Length > 1)
                        {
                            if (i == 0)
                            {
                                pagamento.Append(infoAdic[i]).Append("\n");
                                linha = linha + 10;
                            }
                            else
                            {
                                pagamento.Append("\n").Append(infoAdic[i]);
                                linha = linha + 10;
                            }
                        }
                    }
                    linha = linha + 30;
                }
                catch (Exception erro)
                {
                    MessageBox.Show("Erro ao imprimir DANFE. Informações adicionais.\r\nMessage: " + erro.Message + "\r\nException: " +
                     erro.InnerException + "\r\nDetalhes: " + erro.ToString() + "\r\nSource: " + erro.Source + "\r\nTargetSite: " +
                     erro.TargetSite + "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            // The fisco section, including its header, appears only when obsFisco has entries;
            // each entry of more than one character starts on a new line.
            if (obsFisco.GetLength(0) > 0)
            {
                linha = linha + 10;
                pagamento.Append("\n").Append("________________OBSERVAÇÕES DO FISCO_____________").Append("\n");
                try
                {
                    linha = linha + 10;
                    for (int i = 0; i < obsFisco.GetLength(0); i++)
                    {
                        if (obsFisco[i].Length > 1)
                        {
                            pagamento.Append("\n").Append(obsFisco[i]);
                            linha = linha + 10;
                        }
                    }
                    pagamento.Append("\n").Append(new string('_', 49)).Append("\n");
                    linha = linha + 40;
                }


                catch (Exception erro)
                {
                    MessageBox.Show("Erro ao imprimir DANFE. Observações do Fisco.\r\nMessage: " + erro.Message + "\r\nException: " +
                     erro.InnerException + "\r\nDetalhes: " + erro.ToString() + "\r\nSource: " + erro.Source + "\r\nTargetSite: " +
                     erro.TargetSite + "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            #endregion

            string NumeroCadastro = string.Empty;

            #region MONTA LINHA NUMERO CADASTRO
            // The three checks are mutually exclusive and test only for null. When both IE
            // (emit[3]) and IM (emit[4]) are null, NumeroCadastro stays empty.
            if ((emit[3] != null) && (emit[4] != null))
            {
                try
                {
                    NumeroCadastro = "CNPJ " + emit[0] + " IE " + emit[3] + " IM " + emit[4];
                }
                catch (Exception erro)
                {
                    MessageBox.Show("Erro ao imprimir DANFE. MontaLinhaCPF IE INSC.\r\nMessage: " + erro.Message + "\r\nException: " +
                     erro.InnerException + "\r\nDetalhes: " + erro.ToString() + "\r\nSource: " + erro.Source + "\r\nTargetSite: " +
                     erro.TargetSite + "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            if ((emit[3] != null) && (emit[4] == null))
            {
                try
                {
                    NumeroCadastro = "CNPJ " + emit[0] + " IE " + emit[3];
                }
                catch (Exception erro)
                {
                    MessageBox.Show("Erro ao imprimir DANFE. MontaLinhaCNPJ IE.\r\nMessage: " + erro.Message + "\r\nException: " +
                     erro.InnerException + "\r\nDetalhes: " + erro.ToString() + "\r\nSource: " + erro.Source + "\r\nTargetSite: " +
                     erro.TargetSite + "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            if ((emit[3] == null) && (emit[4] != null))
            {
                try
                {
                    NumeroCadastro = "CNPJ " + emit[0] + " IM " + emit[4];
                }
                catch (Exception erro)
                {
                    MessageBox.Show("Erro ao imprimir DANFE. MontaLinhaCNPJ IM.\r\nMessage: " + erro.Message + "\r\nException: " +
                     erro.InnerException + "\r\nDetalhes: " + erro.ToString() + "\r\nSource: " + erro.Source + "\r\nTargetSite: " +
                     erro.TargetSite + "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }

            #endregion
            #region VERSÂO SISTEMA
            Assembly Executavel = Assembly.GetExecutingAssembly();
            #endregion

            string NomeEmitente = "";

            StringBuilder sbCPFCNPJ = new StringBuilder();
            #region COMPOE CPF/CNPJ
            // emit[2] is used as the printed company name when non-empty, otherwise emit[1], cut
            // to 35 characters. A null emit[2] throws here, outside any try block.
            if (emit[2].ToString() == "")
            {
                NomeEmitente = util.CortaTexto(emit[1], 35);
            }
            else
            {
                NomeEmitente = util.CortaTexto(emit[2], 35);
            }

            // With a document in dest[0], one or two consumer lines are sent; without one, the
            // parameter gets four spaces instead of an empty string. Each case adds height.
            if (dest[0].Length > 0)
            {
                sbCPFCNPJ.Append("CPF/CNPJ: " + dest[0]);
                linha = linha + 10;

                if (dest[1].Length > 0)
                {
                    sbCPFCNPJ.Append("\n");
                    sbCPFCNPJ.Append("Consumidor: " + dest[1]);
                    linha = linha + 10;
                }
            }
            else
            {
                sbCPFCNPJ.Append("    ");
                linha = linha + 10;
            }
            #endregion

            // Height is frozen here, so any text added to the report after this point would not
            // enlarge the paper.
            TamanhoPag = linha;

            #region CARREGA PARAMETROS

            // Appends the executing assembly's version as Major.Minor.Build.Revision to the footer
            // text.
            string rptVersaoSistema = "www.software-vendor.example - rendarix VS: " + Executavel.GetName().Version.Major + "." + Executavel.GetName().Version.Minor + "." + Executavel.GetName().Version.Build + "." + Executavel.GetName().Version.Revision;

            ReportParameter rptRazaoSocialPassValue = new ReportParameter("rptRazaoSocial", NomeEmitente);
            ReportParameter rptTipoEmissaoPassValue = new ReportParameter("rptTipoEmissao", TipoEmissao);
            ReportParameter rptLogoPassValue = new ReportParameter("rptLogo", base64LOGO);
            ReportParameter rptNomeEmitentePassValue = new ReportParameter("rptNomeEmitente", util.CortaTexto(emit[1], 35));
            ReportParameter rptVersaoSistemaPassValue = new ReportParameter("rptRodape", rptVersaoSistema);

            ReportParameter rptTotalPassValue = new ReportParameter("rptTotal", TotalNFCE.Replace(".", ","));
            ReportParameter rptInformacoesPassValue = new ReportParameter("rptInformacoes", pagamento.ToString());
            ReportParameter rptProdutosPassValue = new ReportParameter("rptProdutos", produtos.ToString());
            ReportParameter rptTotalizadoresPassValue = new ReportParameter("rptTotalizadores", tot);

            ReportParameter rptNumeroCupom = new ReportParameter("rptNumeroCupom", "EXTRATO No " + NumeroCupom);
            ReportParameter rptBARCODE = new ReportParameter("rptBarCode", base64);
            ReportParameter rptQRCode = new ReportParameter("rptQRCode", base64QR);
            // Splits the key into eleven space-separated groups of four characters; a key shorter
            // than 44 characters makes Substring throw.
            ReportParameter rptChaveConsulta = new ReportParameter("rptChaveConsulta",ChaveNFCE.Substring(0, 4) + " " + ChaveNFCE.Substring(4, 4) + " " + ChaveNFCE.Substring(8, 4) + " " + ChaveNFCE.Substring(12, 4) + " " + ChaveNFCE.Substring(16, 4) + " " + ChaveNFCE.Substring(20, 4) + " " + ChaveNFCE.Substring(24, 4) + " " + ChaveNFCE.Substring(28, 4) + " " + ChaveNFCE.Substring(32, 4) + " " + ChaveNFCE.Substring(36, 4) + " " + ChaveNFCE.Substring(40, 4));
            // HoraEmissao is read as a year-month-day-hour-minute-second digit run, at least 14
            // characters long. It is printed as dd/MM/yyyy - HH:mm:ss.
            ReportParameter rptDataHoraEmissao = new ReportParameter("rptDataHoraEmissao", HoraEmissao.Substring(6, 2) + "/" + HoraEmissao.Substring(4, 2) + "/" + HoraEmissao.Substring(0, 4) + " - " + HoraEmissao.Substring(8, 2) + ":" + HoraEmissao.Substring(10, 2) + ":" + HoraEmissao.Substring(12, 2));

            // Takes the nine characters starting at index 22 of the key.
            ReportParameter rptNumeroSAT = new ReportParameter("rptNumeroSAT", "SAT No: " + ChaveNFCE.Substring(22, 9));

            ReportParameter rptCPFCNPJConsumidor = new ReportParameter("rptCPFCNPJConsumidor", sbCPFCNPJ.ToString());
            ReportParameter rptEnderecoEmitente = new ReportParameter("rptEnderecoEmitente", util.CortaTexto(emit[5], 35));
            ReportParameter rptNumeroCadastroPassValue = new ReportParameter("rptNumeroCadastro", NumeroCadastro);

            #endregion
            #region INCLUI RESOURCE
            // Repeats the resource name set in InitializeComponent, so the report definition is in
            // place before parameters are set.
            this.reportViewerEmissao.LocalReport.ReportEmbeddedResource = "rendarix.DanfeEmissao.rdlc";
            #endregion

            // Each parameter name must match one declared in DanfeEmissao.rdlc; LocalReport
            // rejects names the report does not define.
            reportViewerEmissao.LocalReport.SetParameters(rptRazaoSocialPassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptTipoEmissaoPassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptLogoPassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptNomeEmitentePassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptVersaoSistemaPassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptTotalPassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptInformacoesPassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptProdutosPassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptTotalizadoresPassValue);
            reportViewerEmissao.LocalReport.SetParameters(rptNumeroCupom);
            reportViewerEmissao.LocalReport.SetParameters(rptBARCODE);
            reportViewerEmissao.LocalReport.SetParameters(rptQRCode);
            reportViewerEmissao.LocalReport.SetParameters(rptChaveConsulta);
            reportViewerEmissao.LocalReport.SetParameters(rptDataHoraEmissao);
            reportViewerEmissao.LocalReport.SetParameters(rptNumeroSAT);
            reportViewerEmissao.LocalReport.SetParameters(rptCPFCNPJConsumidor);
            reportViewerEmissao.LocalReport.SetParameters(rptEnderecoEmitente);
            reportViewerEmissao.LocalReport.SetParameters(rptNumeroCadastroPassValue);
        }

        /// <summary>
        /// Call only after the constructor, which fills TamanhoPag. This method prints without
        /// showing the form.
        /// </summary>
        public void Run()
        {
            PageSettings pgSettings = new PageSettings();
            pgSettings.Margins.Top = 0;
            pgSettings.Margins.Bottom = 0;
            pgSettings.Margins.Left = 0;
            pgSettings.Margins.Right = 0;
            PaperSize pSize = new PaperSize();
            // PaperSize units are hundredths of an inch, so the width is 3.05 inches and the
            // height is linha in the same units.
            pSize.Width = 305;
            pSize.Height = TamanhoPag;
            pgSettings.PaperSize = pSize;
            this.reportViewerEmissao.SetPageSettings(pgSettings);
            this.reportViewerEmissao.RefreshReport();

            // The print helper reads its page size from these static fields, with a width of 315
            // rather than the viewer's 305.
            PrintReportSample.TamanhoPagina.Height = TamanhoPag;
            PrintReportSample.TamanhoPagina.Width = 315;

            using (PrintReportSample.ReportPrintDocument printdoc = new PrintReportSample.ReportPrintDocument(this.reportViewerEmissao.LocalReport))
            {
                // Uses the printer name held by Impressora.ImpressoraDefinida. An invalid name
                // raises an exception to the caller instead of printing to the default printer.
                printdoc.PrinterSettings.PrinterName = Impressora.ImpressoraDefinida;

                if (!printdoc.PrinterSettings.IsValid)
                {
                    throw new Exception("Impressora padrão não configurada!");
                }
                else
                {
                    printdoc.Print();
                }
            }
        }

        /// <summary>
        /// Runs when the form is first shown; it applies the same zero-margin page of width 305 and
        /// height TamanhoPag used by Run, in print-layout view at full-page zoom.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                PageSettings pgSettings = new PageSettings();
                pgSettings.Margins.Top = 0;
                pgSettings.Margins.Bottom = 0;
                pgSettings.Margins.Left = 0;
                pgSettings.Margins.Right = 0;
                PaperSize pSize = new PaperSize();
                pSize.Width = 305;
                pSize.Height = TamanhoPag;
                pgSettings.PaperSize = pSize;
                this.reportViewerEmissao.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
                reportViewerEmissao.ZoomMode = ZoomMode.FullPage;
                this.reportViewerEmissao.SetPageSettings(pgSettings);
                this.reportViewerEmissao.RefreshReport();

                // GeraPDF and ChavePDF are read at load time, so the caller sets them between
                // construction and showing the form.
                if (GeraPDF == true)
                {
                    this.reportViewerEmissao.LocalReport.ImprimeDireto(GeraPDF, ChavePDF, TamanhoPag, Impressora.ImpressoraDefinida);
                }
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro ao gerar visualizar DANFE Message: " + erro.Message + "\r\nException: " +
                     erro.InnerException + "\r\nSource: " + erro.Source + "\r\nTargetSite: " +
                     erro.TargetSite + "\r\nStackTrace: " + erro.StackTrace + "\r\n", "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

        }
    }
}
