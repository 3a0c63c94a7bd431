namespace rendarix
{
    /// <summary>Janela "Processando..." das outras DLLs, mostrada enquanto o SAT atualiza o software.</summary>
    class frmMsgProcessando : nfec.frmMsgProcessando
    {
    }
}
