namespace nfseAbrasf
{
    /// <summary>Busca do certificado digital pelo número de série, a mesma da NF-e.</summary>
    class Certificado : nfec.Certificado
    {
    }
}
