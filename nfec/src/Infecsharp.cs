/*
 * Declares, as one contract, the operations the library offers over electronic invoice XML:
 * signing and validating files, generating documents and lots, sending them to the services,
 * querying status and records, printing to PDF, sending email, and reading certificate data. Every
 * member takes plain strings, arrays, ints or bools. Results come back as strings or bools.
 */
namespace nfec
{
    /// <summary>
    /// Internal, so only code in the same assembly can name or implement it.
    /// </summary>
    internal interface Infecsharp
    {
        string AssinarArquivoXML(string pathArquivo, string tagURI);
        string GeraNFe(string[] ide, string[] emit, string[] dest, string[,] detProd, string[] total, string[] transp, string[] cobr, string[] pag, string[] infAdic, string[] autXML, bool assinar);
        string GeraDPEC(string pathLoteXML);
        string GerarLote(string pathNFe, int idLote);
        string NfeCancelamento(string chNFe, string nProt, string xJust);
        string NfeConsulta(string chNFe);
        string DPECConsulta(string chaveRegDPEC);
        /// <summary>
        /// This one and the next two return bool, as does ValidaAssinaturaDigital; every other
        /// member returns string.
        /// </summary>
        bool ImpCCe(string pathCCe, string pathPDF, int imp);
        bool NFeDanfe(string pathXML, string pathPDF, int tipoImp, bool formSeguranca);
        bool NFeDPEC(string pathXML, string pathPDF, int tipoImp, bool formSeguranca, string nProtDpec);
        string NfeRecepcao(string pathLoteXML);
        string NfeAutorizacao(string pathLoteXML);
        string RecepcaoDPEC(string pathDPECXml);
        string NfeRetAutorizacao(string nRec);
        string NfeStatusServico();
        string NfeInutilizacao(string ano, string nNFIni, string nNFFin, string xJust);
        string ValidarArquivoXML(string pathArquivo, string schema, bool exbForm);
        string DistribuicaoNFe(string chNFe);
        /// <summary>
        /// SSL and Autenticacao are passed as int rather than bool.
        /// </summary>
        string EnviaEmail(string emailDest, string assunto, string msg, string Host, string Usuario, string Senha, int Porta, int SSL, int Autenticacao, string Anexos);
        string NfeConsultaCadastro(string UF, string CNPJ);
        string DataCertificado();
        bool ValidaAssinaturaDigital(string path);
        string VersaoDLL();
        string HashCsrt(string texto);
        string ObterUrlQrCode2(string Estado, string chaveNFe, string cIdToken, string csc, string versaoServico, string versaoQRCode, bool Contingencia, int opcao);
    }
}
