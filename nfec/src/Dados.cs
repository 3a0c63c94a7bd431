namespace nfec
{
    /// <summary>
    /// Classe Dados para Gerenciar a Propriedades
    /// </summary>
    class Dados
    {
        /// <summary>
        /// Plain mutable holder: no property validates or converts its value, so every field keeps
        /// its type default until set (null strings, false, zero ints).
        /// </summary>
        string hostUrl;
        bool trace;
        string serieCert;
        /// <summary>
        /// Kept as a string, unlike TipoEmissao, so callers must pass the environment code in text
        /// form.
        /// </summary>
        string tpAmbiente;
        string uf;
        int tpEmissao;
        /// <summary>
        /// Starts at 0 when never assigned; the unit is not fixed here, so whoever reads it defines
        /// what 0 means.
        /// </summary>
        int wsTimeOut;

		/// <summary>
		/// Host End-Point URL
		/// </summary>
        public string HostUrl
        {
            get { return hostUrl; }
            set { hostUrl = value; }
        }

        /// <summary>
        /// Série do Cerificado Digital
        /// </summary>
        public string SerieCertificado
        {
            get { return serieCert; }
            set { serieCert = value; }
        }

        /// <summary>
        /// Tipo de Ambiente 
        /// </summary>
        public string TipoAmbiente
        {
            get { return tpAmbiente;  }
            set { tpAmbiente = value; }
        }
        
        /// <summary>
        /// Tipo de Emissão
        /// </summary>
        public int TipoEmissao
        {
            get { return tpEmissao; }
            set { tpEmissao = value; }
        }

        /// <summary>
        /// UF
        /// </summary>
        public string UF
        {
            get { return uf; }
            set { uf = value; }
        }

        /// <summary>
        /// TRACE
        /// </summary>
        public bool Trace
        {
            get { return trace; }
            set { trace = value; }
        }

        /// <summary>
        /// WS - TimeOut - Tempo de Espera por resposta do Webservice
        /// </summary>
        public int WsTimeOut
        {
            get { return wsTimeOut; }
            set { wsTimeOut = value; }
        }

    }
}
