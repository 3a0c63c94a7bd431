/*
 * Prints a LocalReport by rendering it once, in the constructor, into a list of EMF page streams,
 * then drawing one stream per printed sheet. The constructor fills m_paginas through the Render
 * callback. OnBeginPrint resets the page counter, and OnPrintPage draws the current page and
 * advances the counter. Dispose releases the streams.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using Microsoft.Reporting.WinForms;

namespace PrintReportSample
{
    /// <summary>
    /// Documento de impressão de um LocalReport: as páginas (EMF) são geradas na criação, no tamanho
    /// de TamanhoPagina (centésimos de polegada), e impressas uma por folha desse tamanho.
    /// </summary>
    public class ReportPrintDocument : PrintDocument
    {
        private List<Stream> m_paginas = new List<Stream>();
        private int m_pagina;

        public ReportPrintDocument(LocalReport report)
        {
            // TamanhoPagina is in hundredths of an inch while DeviceInfo takes inches, so a width
            // of 300 becomes 3in. The invariant culture keeps a dot as the decimal point, giving
            // 2.5in rather than 2,5in.
            string deviceInfo = string.Format(CultureInfo.InvariantCulture,
                "<DeviceInfo><OutputFormat>EMF</OutputFormat><PageWidth>{0}in</PageWidth><PageHeight>{1}in</PageHeight>" +
                "<MarginTop>0in</MarginTop><MarginLeft>0in</MarginLeft><MarginRight>0in</MarginRight><MarginBottom>0in</MarginBottom></DeviceInfo>",
                TamanhoPagina.Width / 100.0, TamanhoPagina.Height / 100.0);
            Warning[] warnings;
            report.Render("Image", deviceInfo, (name, extension, encoding, mimeType, willSeek) =>
            {
                // Render calls this once per page, so the list order is the page order.
                Stream stream = new MemoryStream();
                m_paginas.Add(stream);
                return stream;
            }, out warnings);
            DefaultPageSettings.PaperSize = new PaperSize("Cupom", TamanhoPagina.Width, TamanhoPagina.Height);
            DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            // Restarting at zero lets the same document be printed again from its first page.
            m_pagina = 0;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            // Rendering or an earlier print left the stream at its end, so it is rewound before
            // Metafile reads it.
            m_paginas[m_pagina].Position = 0;
            using (Metafile pagina = new Metafile(m_paginas[m_pagina]))
                e.Graphics.DrawImage(pagina, e.PageBounds);
            m_pagina++;
            e.HasMorePages = m_pagina < m_paginas.Count;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                foreach (Stream stream in m_paginas)
                    stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
