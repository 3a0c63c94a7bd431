// Replacement for the MessagingToolkit.QRCode library (not served by NuGet here), written from how
// rendarix uses it (frmEmissaoNFCE.cs and frmCancelaNFCE.cs: the receipt's QR code as an image).
// Only the members the callers use; ZXing.Net makes the symbol. Not the real library.
using System.Drawing;
using ZXing;
using ZXing.QrCode;

namespace MessagingToolkit.QRCode.Codec
{
    public class QRCodeEncoder
    {
        /// <summary>The QR code of content as a 200 x 200 pixel image (larger when the data needs it).</summary>
        public Bitmap Encode(string content)
        {
            var escritor = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 200, Height = 200, Margin = 1 }
            };
            return escritor.Write(content);
        }
    }
}
