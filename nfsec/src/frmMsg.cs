using System.Drawing;
using System.Windows.Forms;

namespace nfsec
{
    /// <summary>
    /// Janela de mensagens: mostra em txtMsg o texto de alertas e retornos, com o título em Text.
    /// As outras DLLs usam esta mesma janela.
    /// </summary>
    public class frmMsg : Form
    {
        public TextBox txtMsg;
        private Button btnOk;

        public frmMsg()
        {
            txtMsg = new TextBox();
            btnOk = new Button();
            SuspendLayout();

            txtMsg.Multiline = true;
            txtMsg.ReadOnly = true;
            txtMsg.ScrollBars = ScrollBars.Both;
            txtMsg.Location = new Point(12, 12);
            txtMsg.Size = new Size(460, 200);
            txtMsg.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            btnOk.Text = "OK";
            btnOk.Location = new Point(397, 222);
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;

            ClientSize = new Size(484, 257);
            Controls.Add(txtMsg);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            ActiveControl = btnOk;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
