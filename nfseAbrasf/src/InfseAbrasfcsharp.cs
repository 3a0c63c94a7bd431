/*
 * Declares the ABRASF NFS-e component's operations. It can validate XML against a schema and
 * e-mail a file. For a given environment (tpAmb), municipality code and certificate serial, it can
 * send issue, cancel, substitute and lookup-by-RPS requests, each returning a string. It can also
 * show a note and check service status.
 */
namespace nfseAbrasf
{
    /// <summary>
    /// Interface COM da classe Abrasfcsharp.
    /// </summary>
    internal interface InfseAbrasfcsharp
    {
        bool ValidarArquivoXML(string dadosXML, string schema, string tag);
        bool EnviaEmail(string emailDest, string assunto, string msg, string pathFile);
        string GerarNfseEnvio(int tpAmb, int CodMunicipio, string pathPrincipal, string stringXML, string noSerieCert, string CNPJ, string NumeroRPS, string usuario = "", string senha = "");
        string CancelarNfseEnvio(int tpAmb, int CodMunicipio, string pathPrincipal, string stringXML, string noSerieCert, string CNPJ, string NumeroRPS, string usuario = "", string senha = "");
        string SubstituirNfseEnvio(int tpAmb, int CodMunicipio, string pathPrincipal, string noSerieCert, string CNPJ, string NumeroRPS, string stringXMLPedidoCancel, string stringXMLRpsSubstituir, string usuario = "", string senha = "");
        /// <summary>
        /// Here pathPrincipal comes after NumeroRPS and stringXML is optional, unlike the parameter
        /// order of GerarNfseEnvio and CancelarNfseEnvio, so callers must not reuse that order.
        /// </summary>
        string ConsultarNfseRpsEnvio(int tpAmb, int CodMunicipio, string noSerieCert, string CNPJ, string NumeroRPS, string pathPrincipal, string stringXML = "", string usuario = "", string senha = "");
        void ImprimirNFSe(int tpAmb, int CodMunicipio, string ChaveAutorizacao, string CNPJ = "", int NumeroNota = 0, string HashId = "");
        bool StatusServico(int tpAmb, int CodMunicipio, string noSerieCert);
    }
}
