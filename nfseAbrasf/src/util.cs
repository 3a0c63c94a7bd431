using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace nfseAbrasf
{
    /// <summary>
    /// Rotinas da NFS-e ABRASF: assinatura e validação (as mesmas da NF-e), pastas e a conversão
    /// entre arquivos XML e as mensagens tipadas dos web services.
    /// </summary>
    class util : nfec.util
    {
        /// <summary>
        /// Valida o XML (caminho do arquivo ou o próprio texto) pelo schema; os erros vão para
        /// nfseAbrasf\arquivos\retornos\retValidacao.txt.
        /// </summary>
        public bool ValidarXml(string xml, string pathPrincipal, string schema, string tag)
        {
            string retornos = (pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfseAbrasf\arquivos\retornos";
            Diretorio(retornos);
            return ValidarXML(xml, schema, retornos + @"\retValidacao.txt");
        }

        /// <summary>
        /// Assina tagAssinar, com a assinatura em tagPai, e grava o XML assinado em
        /// nfseAbrasf\arquivos\assinados; devolve o caminho do arquivo.
        /// </summary>
        public string AssinarXML(string pathPrincipal, string xml, X509Certificate2 cert, string tagAssinar, string tagPai, string CNPJ, string NumeroRPS)
        {
            string pasta = pathPrincipal + @"\nfseAbrasf\arquivos\assinados";
            string destino = pasta + @"\" + CNPJ + "-rps" + NumeroRPS + "-" + tagPai + "-assinado.xml";
            if (Diretorio(pasta))
                File.WriteAllText(destino, Assinado(xml, cert, tagAssinar, tagPai).OuterXml);
            return destino;
        }

        /// <summary>Assina tagAssinar, com a assinatura em tagPai, e devolve o texto assinado.</summary>
        public string AssinarXMLSubstituido(string xml, X509Certificate2 cert, string tagAssinar, string tagPai)
        {
            return Assinado(xml, cert, tagAssinar, tagPai).OuterXml;
        }

        static XmlDocument Assinado(string xml, X509Certificate2 cert, string tagAssinar, string tagPai)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Assinar((XmlElement)doc.GetElementsByTagName(tagAssinar)[0], (XmlElement)doc.GetElementsByTagName(tagPai)[0], cert);
            return doc;
        }

        /// <summary>Garante que a pasta existe; false quando ela não pode ser criada.</summary>
        public bool Diretorio(string path)
        {
            try
            {
                return Directory.CreateDirectory(path).Exists;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public T DeserializarObjeto<T>(string filePath)
        {
            using (StreamReader leitor = new StreamReader(filePath))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        public string SerializarObjeto<T>(T obj)
        {
            using (StringWriter texto = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(texto, obj);
                return texto.ToString();
            }
        }
    }
}
