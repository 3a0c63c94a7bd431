namespace rendarix
{
    /// <summary>
    /// Classe para captura ou setar a impressora a ser utilizada na impressão de cupons
    /// </summary>
    public static class Impressora
    {
        /// <summary>
        /// Starts as an empty string, not null, so readers get "" until a printer is chosen.
        /// </summary>
        static string m_impressora = "";
        /// <summary>
        /// Propriedade impressora padrão
        /// </summary>
        public static string ImpressoraDefinida
        {
            // Stores any value as given, including null or empty; nothing is checked here.
            set { m_impressora = value; }
            get { return m_impressora; }
        }
    }
}
