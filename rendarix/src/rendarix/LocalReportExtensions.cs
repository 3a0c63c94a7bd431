/*
 * Renders a LocalReport to in-memory EMF pages and, if asked, to a PDF file, then sends the EMF
 * pages to a named printer. ImprimeDireto calls Export first. Export reads the HKCU "rendarix"
 * key: when TipoVisualizacao(T/I) is "I" it renders EMF pages with a page size picked from the
 * printer name, and when GeraPDF is true it writes a PDF under PathPrincipal. ImprimeDireto then
 * checks the printer, and its PrintPage handler draws one stream per page, advancing a counter
 * until every stream is drawn. The array overload prints each report in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using Microsoft.Reporting.WinForms;
using Microsoft.Win32;

namespace rendarix
{
    public static class LocalReportExtensions
    {

        /// <summary>
        /// Reports are printed in array order through the single-report overload, so an exception
        /// thrown for one report skips every report after it.
        /// </summary>
        public static void ImprimeDireto(this LocalReport[] reports, bool GeraPDF, string ChaveArq, int AlturaPag, string Impressora)
        {
            foreach (LocalReport report in reports)
            {
                ImprimeDireto(report, GeraPDF, ChaveArq, AlturaPag, Impressora);
            }
        }

        /// <summary>
        /// Export runs first, so a PDF copy is already written even if the printer check below
        /// throws or printing is skipped. The HKCU "rendarix" key and its "TipoVisualizacao(T/I)"
        /// value must exist.
        /// </summary>
        public static void ImprimeDireto(this LocalReport report, bool GeraPDF, string ChaveArq, int AlturaPag, string Impressora)
        {
            var streams = Export(report, GeraPDF, ChaveArq, AlturaPag, Impressora);

            // The PrintPage lambda captures this index, so it carries over between page events and
            // picks which stream to draw next.
            int mCurrentPageIndex = 0;
            RegistryKey _rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            PrintDocument printDoc = new PrintDocument();
            printDoc.PrinterSettings.PrinterName = Impressora;
            
            // IsValid is false when no installed printer has the given name; the key is closed
            // here because the finally block below has not been entered yet.
            if (!printDoc.PrinterSettings.IsValid)
            {
                _rkey.Close();
                throw new Exception("Error: Impressora padrão não configurada!");
            }
            // The print system raises this handler once per page, and each call wraps the stream
            // at the current index in a Metafile.
            printDoc.PrintPage += (o, args) =>
            {
                using Metafile pageImage = new Metafile(streams[mCurrentPageIndex]);

                // The rectangle is shifted left and up by the hard margins so the image starts at
                // the physical page corner instead of the printable-area corner; with
                // PageBounds.Left 0 and HardMarginX 12, Left becomes -12.
                Rectangle adjustedRect = new Rectangle(
                    args.PageBounds.Left - (int)args.PageSettings.HardMarginX,
                    args.PageBounds.Top - (int)args.PageSettings.HardMarginY,
                    args.PageBounds.Width,
                    args.PageBounds.Height);

                // Draw a white background for the report
                args.Graphics.FillRectangle(Brushes.White, adjustedRect);

                // Draw the report content
                args.Graphics.DrawImage(pageImage, adjustedRect);
                // After page n is drawn the index becomes n+1, and HasMorePages stays true while
                // streams remain, so three streams give three PrintPage calls.
                mCurrentPageIndex++;
                args.HasMorePages = (mCurrentPageIndex < streams.Count);
            };

            try
            {
                // The job is sent only in "I" mode; otherwise the document is set up but never
                // printed. Print errors are shown in a message box rather than rethrown.
                if (_rkey.GetValue("TipoVisualizacao(T/I)").ToString() == "I")
                {
                    printDoc.Print();
                }

            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erro ao enviar documento para a impressora: " + ex.Message + "\r\n" + ex.InnerException);
            }
            finally
            {
                // The key is closed on every path, whether printing ran, was skipped or failed.
                _rkey.Close();
            }
        }

        /// <summary>
        /// Returns the EMF page streams filled by the Render callbacks, in page order. The list is
        /// empty unless the mode is "I", and the PDF can still be written either way.
        /// </summary>
        private static List<Stream> Export(LocalReport report, bool GeraPDF, string ChaveArq, int AlturaPag, string Impressora)
        {
            RegistryKey _rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("rendarix", true);
            try
            {
                Warning[] warnings;
                List<Stream> mStreams = new List<Stream>();

                if (_rkey.GetValue("TipoVisualizacao(T/I)").ToString() == "I")
                {
                    // The match is case-sensitive and checks only two spellings, so a name
                    // containing "epson" falls through to the default branch. The three branches
                    // differ only in page size and left margin: Epson gets 3.15in x 12in with a
                    // 0.11in left margin, Elgin gets 3.09in x 16in, and any other printer gets
                    // 3.05in x 12in.
                    if (Impressora.Contains("Epson") || Impressora.Contains("EPSON"))
                    {
                        report.Render(
                                        "Image",
                                        @"<DeviceInfo>
                                <OutputFormat>EMF</OutputFormat>
                                <PageWidth>3.15in</PageWidth>
                                <PageHeight>12in</PageHeight>
                                <MarginTop>0.0in</MarginTop>
                                <MarginLeft>0.11in</MarginLeft>
                                <MarginRight>0.00in</MarginRight>
                                <MarginBottom>0.0in</MarginBottom>
                                            </DeviceInfo>",
                                        (name, extension, encoding, type, seek) =>
                                        {
                                            // Render calls this factory once for each page it
                                            // produces, so each page gets its own MemoryStream,
                                            // appended in page order.
                                            Stream stream = new MemoryStream();
                                            mStreams.Add(stream);
                                            return stream;
                                        }, out warnings);
                        // Render leaves each stream positioned at its end, so rewinding lets the
                        // Metafile built in PrintPage read each page from its start.
                        foreach (Stream stream in mStreams)
                            stream.Position = 0;
                    }
                    else
                    {
                        if (Impressora.Contains("Elgin") || Impressora.Contains("ELGIN"))
                        {
                            report.Render(
                                        "Image",
                                        @"<DeviceInfo>
                                <OutputFormat>EMF</OutputFormat>
                                <PageWidth>3.09in</PageWidth>
                                <PageHeight>16in</PageHeight>
                                <MarginTop>0.0in</MarginTop>
                                <MarginLeft>0.0in</MarginLeft>
                                <MarginRight>0.0in</MarginRight>
                                <MarginBottom>0.0in</MarginBottom>
                                            </DeviceInfo>",
                                        (name, extension, encoding, type, seek) =>
                                        {
                                            Stream stream = new MemoryStream();
                                            mStreams.Add(stream);
                                            return stream;
                                        }, out warnings);
                            foreach (Stream stream in mStreams)
                                stream.Position = 0;
                        }
                        else
                        {
                            report.Render(
                                        "Image",
                                        @"<DeviceInfo>
                                <OutputFormat>EMF</OutputFormat>
                                <PageWidth>3.05in</PageWidth>
                                <PageHeight>12in</PageHeight>
                                <MarginTop>0.0in</MarginTop>
                                <MarginLeft>0.0in</MarginLeft>
                                <MarginRight>0.0in</MarginRight>
                                <MarginBottom>0.0in</MarginBottom>
                                            </DeviceInfo>",
                                                            (name, extension, encoding, type, seek) =>
                                                            {
                                                                Stream stream = new MemoryStream();
                                                                mStreams.Add(stream);
                                                                return stream;
                                                            }, out warnings);
                            foreach (Stream stream in mStreams)
                                stream.Position = 0;
                        }
                    }
                }

                if (GeraPDF == true)
                {
                    string deviceInfo = string.Empty;

                    #region Gerando NFCe em PDF

                    // Keys containing "cancel" (case-sensitive) get a fixed 7.2in page height;
                    // every other key uses AlturaPag.
                    if (ChaveArq.Contains("cancel"))
                    {
                        deviceInfo = @"<DeviceInfo>
                <OutputFormat>EMF</OutputFormat>
                <PageWidth>7.8cm</PageWidth>
                <PageHeight>7.2in</PageHeight>
                <MarginTop>0in</MarginTop>
                <MarginLeft>0in</MarginLeft>
                <MarginRight>0in</MarginRight>
                <MarginBottom>0in</MarginBottom>
                </DeviceInfo>";
                    }
                    else
                    {
                        try
                        {
                            // AlturaPag is in hundredths of an inch: 750 gives "7.5in".
                            deviceInfo =
                                @"<DeviceInfo>
                <OutputFormat>EMF</OutputFormat>
                <PageWidth>7.8cm</PageWidth>
                <PageHeight>" + (AlturaPag / 100.0).ToString(System.Globalization.CultureInfo.InvariantCulture) + "in</PageHeight>" +
                                "<MarginTop>0in</MarginTop>" +
                                "<MarginLeft>0in</MarginLeft>" +
                                "<MarginRight>0in</MarginRight>" +
                                "<MarginBottom>0in</MarginBottom>" +
                                   "</DeviceInfo>";
                        }
                        catch(Exception e)
                        {
                            System.Windows.Forms.MessageBox.Show("Erro ao enviar dados " + e.Message + "\r\n" + e.InnerException);
                        }
                    }

                    string mimeType, encoding, fileNameExtension;
                    string[] streams;

                    try
                    {
                        // The PDF is rendered as a single byte array and written to
                        // PathPrincipal\nfce\Arquivos\PDF\<ChaveArq>.pdf. FileMode.Create
                        // overwrites any existing file with that name. A failure here, such as a
                        // missing folder or PathPrincipal value, is only shown in a message box,
                        // and Export still returns the EMF streams.
                        byte[] bytes = report.Render("PDF", deviceInfo, out mimeType, out encoding, out fileNameExtension, out streams, out warnings);
                        using (FileStream fs2 = new FileStream(_rkey.GetValue("PathPrincipal").ToString() + @"\nfce\Arquivos\PDF\" + ChaveArq + ".pdf", FileMode.Create))
                        {
                            fs2.Write(bytes, 0, bytes.Length);
                            fs2.Close();
                        }
                    }
                    catch(Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("Erro ao gerar PDF" + ex.Message + "\r\n" + ex.InnerException);
                    }

                    #endregion

                }
                return mStreams;
            }
            finally
            {
                // This finally closes the key even when EMF or PDF rendering throws.
                _rkey.Close();
            }
        }
    }
}
