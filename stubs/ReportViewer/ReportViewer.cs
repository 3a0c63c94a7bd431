// Stand-in for the ReportViewer control and its LocalReport (Microsoft.Reporting.WinForms, not
// served by NuGet here), written from how rendarix uses them (frmEmissaoNFCE, frmCancelaNFCE,
// LocalReportExtensions, PrintReportSample.ReportPrintDocument). Only the members the callers use,
// and a plain renderer. Not the real library.
// - The report is the .rdlc embedded in the assembly that sets ReportEmbeddedResource. SetParameters
//   refuses a parameter the report does not declare, as the real one does, and rendering refuses
//   while a declared parameter has no value.
// - What is rendered: the text boxes of the report, in their order, as lines of text. A text run
//   "=Parameters!Nome.Value" gives that parameter's value ('\n' splits lines); any other value is
//   shown as written. Images (logo, barcodes, QR codes: base64 parameters) are not drawn.
// - Render("Image") hands the callback one stream per page, each an EMF page of the device info's
//   PageWidth x PageHeight in its plainest form (header and end records: libgdiplus cannot record
//   a Metafile, and plays no text records). Render("PDF") returns a PDF whose pages carry the lines
//   as text (Courier 7 pt, 8 pt apart). The viewer shows the lines in a read-only text box.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public enum DisplayMode { PrintLayout }

    public enum ZoomMode { FullPage, PageWidth }

    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    public sealed class Warning { }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        internal string Value { get; }
    }

    public class LocalReport
    {
        const float Linha = 8;
        string recurso;
        Assembly origem;
        XDocument definicao;
        readonly Dictionary<string, string> valores = new Dictionary<string, string>();

        public string ReportEmbeddedResource
        {
            get { return recurso; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { recurso = value; origem = Assembly.GetCallingAssembly(); definicao = null; }
        }

        IEnumerable<XElement> Elementos(string nome)
        {
            if (definicao == null)
                using (Stream rdlc = origem?.GetManifestResourceStream(recurso ?? ""))
                    definicao = rdlc != null ? XDocument.Load(rdlc) : throw new InvalidOperationException("The report definition '" + recurso + "' is not embedded in " + origem + ".");
            return definicao.Descendants().Where(e => e.Name.LocalName == nome);
        }

        public void SetParameters(ReportParameter parameter)
        {
            if (!Elementos("ReportParameter").Any(p => (string)p.Attribute("Name") == parameter.Name))
                throw new ArgumentException("The report '" + recurso + "' declares no parameter '" + parameter.Name + "'.");
            valores[parameter.Name] = parameter.Value ?? "";
        }

        internal List<string> Linhas()
        {
            string[] faltam = Elementos("ReportParameter").Select(p => (string)p.Attribute("Name")).Where(n => !valores.ContainsKey(n)).ToArray();
            if (faltam.Length > 0)
                throw new InvalidOperationException("The report '" + recurso + "' has no value for: " + string.Join(", ", faltam) + ".");
            var linhas = new List<string>();
            foreach (XElement paragrafo in Elementos("Textbox").SelectMany(t => t.Descendants().Where(e => e.Name.LocalName == "Paragraph")))
            {
                string texto = string.Concat(paragrafo.Descendants().Where(e => e.Name.LocalName == "Value").Select(v =>
                {
                    Match m = Regex.Match(v.Value, @"^=Parameters!(\w+)\.Value$");
                    return m.Success ? valores[m.Groups[1].Value] : v.Value;
                }));
                linhas.AddRange(texto.Replace("\r", "").Split('\n'));
            }
            return linhas;
        }

        List<List<string>> Paginas(string deviceInfo, out float largura, out float altura)
        {
            XElement info = XElement.Parse(deviceInfo);
            largura = Medida(info, "PageWidth", 8.5f);
            altura = Medida(info, "PageHeight", 11f);
            int porPagina = Math.Max(1, (int)((altura - 8) / Linha));
            List<string> linhas = Linhas();
            var paginas = new List<List<string>>();
            for (int i = 0; i == 0 || i < linhas.Count; i += porPagina)
                paginas.Add(linhas.Skip(i).Take(porPagina).ToList());
            return paginas;
        }

        /// <summary>A size of the device info ("3.15in", "7.8cm") in points.</summary>
        static float Medida(XElement info, string nome, float polegadas)
        {
            string v = ((string)info.Element(nome) ?? "").Trim();
            if (v.Length < 3)
                return polegadas * 72;
            float n = float.Parse(v.Substring(0, v.Length - 2), CultureInfo.InvariantCulture);
            return v.EndsWith("cm") ? n * 72 / 2.54f : v.EndsWith("mm") ? n * 72 / 25.4f : n * 72;
        }

        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            if (format != "Image")
                throw new NotSupportedException("Rendering format '" + format + "' is not supported here.");
            List<List<string>> paginas = Paginas(deviceInfo, out float largura, out float altura);
            int w = (int)(largura * 96 / 72), h = (int)(altura * 96 / 72);
            for (int i = 0; i < paginas.Count; i++)
            {
                // EMR_HEADER (bounds in pixels at 96 dpi, frame in 0.01 mm) and EMR_EOF.
                int[] emf = { 1, 88, 0, 0, w - 1, h - 1, 0, 0, w * 2540 / 96, h * 2540 / 96, 0x464D4520, 0x10000, 108, 2, 1, 0, 0, 0, w, h, w * 254 / 960, h * 254 / 960,
                              14, 20, 0, 16, 20 };
                var pagina = new BinaryWriter(createStream(Path.GetFileNameWithoutExtension(recurso) + "_" + (i + 1), "EMF", null, "image/x-emf", true));
                foreach (int valor in emf)
                    pagina.Write(valor);
                pagina.Flush();
            }
            warnings = new Warning[0];
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            if (format != "PDF")
                throw new NotSupportedException("Rendering format '" + format + "' is not supported here.");
            List<List<string>> paginas = Paginas(deviceInfo, out float largura, out float altura);
            Encoding latin1 = Encoding.GetEncoding(28591);
            var pdf = new MemoryStream();
            var posicoes = new List<long>();
            Action<string> escrever = texto => { byte[] b = latin1.GetBytes(texto); pdf.Write(b, 0, b.Length); };
            Action<string> objeto = texto => { posicoes.Add(pdf.Position); escrever(posicoes.Count + " 0 obj\n" + texto + "\nendobj\n"); };
            escrever("%PDF-1.4\n");
            objeto("<< /Type /Catalog /Pages 2 0 R >>");
            objeto("<< /Type /Pages /Count " + paginas.Count + " /Kids [" + string.Join(" ", paginas.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] >>");
            objeto("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            foreach (List<string> linhas in paginas)
            {
                objeto(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>",
                    largura, altura, posicoes.Count + 2));
                string texto = string.Format(CultureInfo.InvariantCulture, "BT /F1 7 Tf {0} TL 4 {1:0.##} Td\n", Linha, altura - 4) +
                    string.Concat(linhas.Select(l => "(" + new string(Regex.Replace(l, @"[()\\]", "\\$0").Select(c => c > 255 || c < 32 ? '?' : c).ToArray()) + ") '\n")) + "ET";
                objeto("<< /Length " + texto.Length + " >>\nstream\n" + texto + "\nendstream");
            }
            long xref = pdf.Position;
            escrever("xref\n0 " + (posicoes.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(posicoes.Select(p => p.ToString("D10") + " 00000 n \n")) +
                     "trailer\n<< /Size " + (posicoes.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];
            return pdf.ToArray();
        }
    }

    public class ReportViewer : UserControl
    {
        readonly TextBox txtRelatorio = new TextBox
        {
            Multiline = true, ReadOnly = true, TabStop = false, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill,
            Font = new Font(FontFamily.GenericMonospace, 8)
        };

        public ReportViewer()
        {
            Controls.Add(txtRelatorio);
        }

        public LocalReport LocalReport { get; } = new LocalReport();

        public ZoomMode ZoomMode { get; set; }

        public void SetDisplayMode(DisplayMode mode) { }

        public void SetPageSettings(PageSettings pageSettings) { }

        /// <summary>Shows the report's lines.</summary>
        public void RefreshReport()
        {
            txtRelatorio.Text = string.Join("\r\n", LocalReport.Linhas());
        }
    }
}
