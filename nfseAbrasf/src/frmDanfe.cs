/*
 * Shows the NFS-e data that the caller sets in the public fields before showing the form, in a
 * read-only monospaced text box. OnLoad builds both the window title and the text from those
 * fields once. Fields changed after the form has loaded are therefore not shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace nfseAbrasf
{
    /// <summary>
    /// Mostra a NFS-e identificada pelo município, ambiente, número, CNPJ do prestador, chave
    /// de autorização e código (HashId).
    /// </summary>
    public class frmDanfe : Form
    {
        public int tpAmb;
        public int CodMunicipio;
        public string ChaveAutorizacao;
        public string CNPJ;
        public int NumeroNota;
        public string HashId;
        public TextBox txtNota;

        public frmDanfe()
        {
            txtNota = new TextBox();
            txtNota.Multiline = true;
            txtNota.ReadOnly = true;
            txtNota.Dock = DockStyle.Fill;
            txtNota.TabStop = false;
            txtNota.Font = new Font(FontFamily.GenericMonospace, 10);
            Controls.Add(txtNota);
            ClientSize = new Size(520, 200);
            StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Only three municipality codes map to names; any other is shown as its number.
            // Likewise tpAmb 1 reads Produção, and every other value reads Homologação.
            string municipio = CodMunicipio == 3520509 ? "Indaiatuba" : CodMunicipio == 3539400 ? "Piratininga" :
                               CodMunicipio == 3506003 ? "Bauru" : CodMunicipio.ToString();
            Text = "NFS-e " + NumeroNota + " - " + municipio;
            txtNota.Text = "Município: " + municipio + " (" + CodMunicipio + ")\r\n" +
                           "Ambiente: " + (tpAmb == 1 ? "Produção" : "Homologação") + "\r\n" +
                           "Número da NFS-e: " + NumeroNota + "\r\n" +
                           "CNPJ do prestador: " + CNPJ + "\r\n" +
                           "Chave de autorização: " + ChaveAutorizacao + "\r\n" +
                           "Código de verificação: " + HashId;
            // Clears any selection so the text is not shown highlighted.
            txtNota.SelectionLength = 0;
            base.OnLoad(e);
        }
    }
}
