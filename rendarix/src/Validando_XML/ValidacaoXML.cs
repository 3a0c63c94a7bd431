using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Win32;

namespace Validando_XML
{
    /// <summary>Validação do XML do CF-e pelos schemas embutidos na DLL.</summary>
    public class ValidacaoXML
    {
        /// <summary>
        /// Valida o XML pelo schema embutido xsdFileName (lido por ManifestResourceResolver). Os erros
        /// vão para PathPrincipal\nfce\retValidacao.txt (ISO-8859-1), um por linha com a posição e a
        /// linha; retorna true quando houve erro (arquivo gravado) e false quando o XML é válido.
        /// </summary>
        public bool ValidarXml(string xmlPath, string xsdFileName)
        {
            StringBuilder erros = new StringBuilder();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas.XmlResolver = new ManifestResourceResolver(Assembly.GetExecutingAssembly(), "rendarix");
            settings.Schemas.Add(null, xsdFileName);
            settings.ValidationEventHandler += (sender, args) =>
            {
                erros.AppendLine("* " + args.Message);
                erros.AppendLine("Posicao: " + args.Exception.LinePosition);
                erros.AppendLine("Linha: " + args.Exception.LineNumber);
            };
            using (XmlReader reader = XmlReader.Create(xmlPath, settings))
                while (reader.Read()) ;
            if (erros.Length == 0)
                return false;
            using (RegistryKey rkApp = Registry.CurrentUser.OpenSubKey("rendarix"))
                File.WriteAllText(rkApp.GetValue("PathPrincipal").ToString() + "\\nfce\\retValidacao.txt", erros.ToString(), Encoding.GetEncoding("iso-8859-1"));
            return true;
        }
    }
}
