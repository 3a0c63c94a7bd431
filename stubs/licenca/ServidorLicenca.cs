// Stand-in for the product's licence server, not the real one: the files do not say how the
// licence is decided, so this answer is always a refusal, whatever is asked.
namespace licenca
{
    public static class ServidorLicenca
    {
        /// <summary>Asks whether the product may run on this machine; always false.</summary>
        public static bool Consultar(string produto, string maquina)
        {
            return false;
        }
    }
}
