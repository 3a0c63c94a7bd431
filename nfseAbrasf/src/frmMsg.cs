namespace nfseAbrasf
{
    /// <summary>Janela de mensagens, a mesma das outras DLLs.</summary>
    class frmMsg : nfsec.frmMsg
    {
    }
}
