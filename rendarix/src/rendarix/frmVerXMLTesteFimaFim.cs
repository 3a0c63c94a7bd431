namespace rendarix
{
    /// <summary>Janela que mostra em txtMsg o XML devolvido pelo teste fim a fim do SAT.</summary>
    class frmVerXMLTesteFimaFim : nfsec.frmMsg
    {
    }
}
