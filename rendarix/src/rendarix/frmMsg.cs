using System.Drawing;
using System.Windows.Forms;

namespace rendarix
{
    /// <summary>
    /// Janela de mensagens das outras DLLs, com a situação (Message) e uma barra de progresso
    /// (ProgressValue, de 0 a 100) para os trabalhos longos, como a extração dos logs do SAT.
    /// </summary>
    class frmMsg : nfsec.frmMsg
    {
        private Label lblMsg = new Label();
        private ProgressBar pbProgresso = new ProgressBar();

        public frmMsg()
        {
            lblMsg.Location = new Point(12, 227);
            lblMsg.Size = new Size(200, 18);
            lblMsg.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            pbProgresso.Location = new Point(215, 222);
            pbProgresso.Size = new Size(170, 23);
            pbProgresso.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(lblMsg);
            Controls.Add(pbProgresso);
        }

        public string Message
        {
            set { lblMsg.Text = value; }
        }

        public int ProgressValue
        {
            set { pbProgresso.Value = value; }
        }
    }
}
