// Replacement for the BarcodeLib library (not served by NuGet here), written from how rendarix
// uses it (frmEmissaoNFCE.cs and frmCancelaNFCE.cs: the CF-e key as a Code 128 set C barcode image).
// Only the members the callers use; ZXing.Net draws the bars. Not the real library.
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    /// <summary>Symbologies; the callers use Code 128 set C (digit pairs).</summary>
    public enum TYPE { CODE128C }

    /// <summary>Where the bars sit in the image.</summary>
    public enum AlignmentPositions { CENTER }

    public class Barcode
    {
        public AlignmentPositions Alignment { get; set; }

        /// <summary>
        /// The bars of data, 300 x 150 pixels, centred. ZXing picks set C for a run of digits, as a
        /// CF-e key is.
        /// </summary>
        public Image Encode(TYPE type, string data)
        {
            var escritor = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = 300, Height = 150, Margin = 0, PureBarcode = true }
            };
            return escritor.Write(data);
        }
    }
}
