using System.Drawing;
using System.Windows.Forms;

namespace nfec
{
    /// <summary>
    /// Janela "Processando..." mostrada de forma modal enquanto um trabalho em segundo plano
    /// (envio de e-mail) corre; quem a abriu a fecha ao terminar.
    /// </summary>
    public class frmMsgProcessando : Form
    {
        public frmMsgProcessando()
        {
            Label lblMsg = new Label();
            lblMsg.Text = "Processando... Aguarde.";
            lblMsg.TextAlign = ContentAlignment.MiddleCenter;
            lblMsg.Dock = DockStyle.Fill;
            Controls.Add(lblMsg);
            ClientSize = new Size(260, 70);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Aguarde";
        }
    }
}
