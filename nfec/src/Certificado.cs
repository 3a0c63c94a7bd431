/*
 * Returns an X.509 certificate from the current user's personal store, found either by serial
 * number or through a selection dialog limited to certificates valid now, and always closes the
 * store afterwards.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace nfec
{
    /// <summary>
    /// Localiza o certificado digital (A1) do usuário pelo número de série, no repositório
    /// "Pessoal" (CurrentUser\My). A série "xxx" pede ao usuário que escolha o certificado.
    /// </summary>
    public class Certificado
    {
        public X509Certificate2 BuscaNroSerie(string serie, bool selecionar = false, bool trace = false)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open fail rather than create the store. It runs before the
            // try, so Close is only reached once Open has succeeded.
            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
            try
            {
                X509Certificate2Collection certificados = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                // The serial lookup runs over the whole store, not the time-filtered set, with
                // spaces stripped: "0a 1b" becomes "0a1b".
                if (selecionar || serie == "xxx")
                    certificados = X509Certificate2UI.SelectFromCollection(certificados, "Certificado Digital",
                        "Selecione o certificado digital", X509SelectionFlag.SingleSelection);
                else
                    certificados = store.Certificates.Find(X509FindType.FindBySerialNumber, serie.Replace(" ", ""), false);

                // A cancelled dialog and an unmatched serial both end here.
                if (certificados.Count == 0)
                    throw new Exception("Certificado digital não encontrado. Número de série: " + serie);

                if (trace)
                    MessageBox.Show(certificados[0].Subject + "\r\nSérie: " + certificados[0].SerialNumber +
                        "\r\nValidade: " + certificados[0].NotAfter, "Certificado", MessageBoxButtons.OK, MessageBoxIcon.Information);

                return certificados[0];
            }
            finally
            {
                store.Close();
            }
        }
    }
}
