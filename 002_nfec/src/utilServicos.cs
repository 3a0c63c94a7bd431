namespace nfec
{
    /// <summary>
    /// Acesso aos web services da SEFAZ: cada método monta a mensagem, envia e devolve a resposta.
    /// </summary>
    public partial class util
    {
        public string NfeStatusServico(string cUF, string tpAmb, string serie, string url, bool trace) { throw new System.NotImplementedException(); }
        public string NfeCadastro(string uf, string cnpj, string serie, bool trace) { throw new System.NotImplementedException(); }
        public string NfeConsulta(string tpAmb, string serie, string url, string chNFe, bool trace) { throw new System.NotImplementedException(); }
        public string NfeRetAutorizacao(string tpAmb, string serie, string url, string nRec, bool trace) { throw new System.NotImplementedException(); }
        public string NfeAutorizacao(string serie, string url, string pathLote, bool trace) { throw new System.NotImplementedException(); }
        public string NfeRecepcao(string serie, string url, string pathLote, bool trace) { throw new System.NotImplementedException(); }
        public string NfeInutilizacao(string serie, string url, string pathInut, bool trace) { throw new System.NotImplementedException(); }
        public string NfeCancelamento(string tpAmb, string serie, string url, string pathCanc, bool trace) { throw new System.NotImplementedException(); }
        public string CCeRecepcao(string serie, string url, string pathLote, bool trace) { throw new System.NotImplementedException(); }
        public string ManifestacaoRecepcao(string serie, string url, string pathLote, bool trace) { throw new System.NotImplementedException(); }
        public string NFEDistribuicaoDFe(string serie, string url, string path, bool trace) { throw new System.NotImplementedException(); }
        public string NFeConsultaDest(string serie, string url, string path, bool trace) { throw new System.NotImplementedException(); }
        public string NFeDownloadNF(string serie, string url, string path, bool trace) { throw new System.NotImplementedException(); }
    }
}
