using System.Windows.Forms;

namespace rendarix
{
    /// <summary>Janela com o resultado da validação do XML do CF-e (a janela de mensagens das outras DLLs).</summary>
    class frmMsg_Validacao : nfsec.frmMsg
    {
        public TextBox txtMsg_Validacao
        {
            get { return txtMsg; }
        }
    }
}
