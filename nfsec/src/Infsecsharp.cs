/*
 * Declares the nfsec component's operations: schema validation, e-mail, sending note or
 * cancellation XML and returning the reply, reading tags, and service status.
 */
namespace nfsec
{
    /// <summary>
    /// Interface COM da classe nfsecsharp.
    /// </summary>
    interface Infsecsharp
    {
        bool ValidarArquivoXML(string nomeArquivo, string schema);
        bool EnviaEmail(string emailDest, string assunto, string msg, string pathFile);
        string EnvioRetornoNFSe(string stringXML);
        string EnvioRetornoCancNFSe(string stringXML);
        string LerTagXml(string stringXml);
        string LerTagXmlCancelamento(string stringXML);
        bool StatusServico();
    }
}
