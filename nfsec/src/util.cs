/*
 * Checks an XML file against one XSD and logs each problem to a text file, and also offers two
 * string helpers: one extracts a tag's text with a regular expression, the other replaces accented
 * Latin letters with plain ones. ValidarXml and ValidationEventHandler share the falhou flag:
 * ValidarXml clears it and reads the whole file, and the handler sets it on any reported problem.
 * The handler appends to <PathPrincipal or startup folder>\nfse\retornos\retValidacao.txt, the
 * file nfsecsharp.ValidarArquivoXML reads back, and passes each message through TirarAcentos
 * first.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Schema;

namespace nfsec
{
    class util
    {
        /// <summary>
        /// Set by the handler during a ValidarXml run; Falhou exposes the outcome of the latest run
        /// on this instance.
        /// </summary>
        private bool falhou = false;

        public bool Falhou
        {
            get { return falhou; }
        }

        /// <summary>
        /// Retorna true se o XML é válido de acordo com o xsd(schema)
        /// </summary>
        /// <param name="xmlFilename"></param>
        /// <param name="schemaFilename"></param>
        public bool ValidarXml(string xmlFilename, string schemaFilename)
        {
            //Create the XmlSchemaSet class.
            XmlReaderSettings configuracoesDeLeitura = new XmlReaderSettings();

            //Add the schema to the collection.
            configuracoesDeLeitura.ValidationType = ValidationType.Schema;
            configuracoesDeLeitura.Schemas = new XmlSchemaSet();

            // A null namespace tells the schema set to take the target namespace from the schema
            // file itself. An unreadable or invalid schema throws here, before any XML is read.
            configuracoesDeLeitura.Schemas.Add(null, schemaFilename);

            //Set the validation settings.
            configuracoesDeLeitura.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandler);

            //Create the XmlReader object.
            XmlReader reader = XmlReader.Create(xmlFilename, configuracoesDeLeitura);

            // Cleared before parsing, so a failure from an earlier call on the same instance does
            // not carry over.
            falhou = false;

            // Reading to the end is what drives validation. Because a handler is attached, schema
            // violations raise events instead of throwing, and the loop reaches the end. XML that
            // is not well formed throws XmlException, which leaves the method after finally closes
            // the reader.
            try
            {
                //Parse the file.
                while (reader.Read()) ;
            }
            finally
            {
                reader.Close();
            }

            return !falhou;
        }

        //Display any warnings or errors.
        private void ValidationEventHandler(object sender, ValidationEventArgs args)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("nfse", true);
            string pathXML = (key.GetValue("PathPrincipal").ToString() == string.Empty ?
            Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfse\retornos\retValidacao.txt";
            // The flag is set before the log is written, so the failure is recorded even if the
            // write throws.
            falhou = true;

            // Append mode creates the file if it is missing, but the retornos folder must already
            // exist or StreamWriter throws.
            StreamWriter linhas = new StreamWriter(pathXML, true);
            linhas.WriteLine("* " + TirarAcentos(args.Exception.Message));
            linhas.WriteLine("Posicao: " + args.Exception.LinePosition.ToString());
            linhas.WriteLine("Linha: " + args.Exception.LineNumber.ToString());
            linhas.Close();
            key.Close();
        }

        #region RetornaValorTag
        /// <summary>
        /// Returns the trimmed text of the first &lt;tag ...&gt;...&lt;/tag&gt; in xml, or "" when
        /// nothing matches, since a failed match has an empty group. Example: "&lt;Numero
        /// id=\"1\"&gt; 123 &lt;/Numero&gt;" with tag "Numero" gives "123".
        /// </summary>
        public string RetornaValorTag(string xml, string tag)
        {
            // \b keeps "Numero" from matching an opening "<NumeroLote", and the lazy (.*?) stops
            // at the first closing tag. Without RegexOptions.Singleline, "." skips newlines, so
            // content that spans lines does not match.
            Regex rgx = new Regex("<" + tag + "\\b[^>]*>(.*?)</" + tag + ">");
            Match m = rgx.Match(xml);
            return m.Groups[1].Value.Trim();
        }
        #endregion

        #region TirarAcentos
        /*Método para trocar os caracteres acentuados por caracteres não acentuados.*/
        public string TirarAcentos(string texto)
        {
            // Builds a new string one character at a time, swapping each listed accented vowel or
            // cedilla for its plain letter. Example: "Validação Inscrição" becomes "Validacao
            // Inscricao". Letters with no entry, such as ñ, î or û, are kept, and a null texto
            // throws on Length.
            string retorno = "";

            for (int i = 0; i < texto.Length; i++)
            {
                // Every matching case ends in continue, so each character gets at most one
                // replacement. Lowercase letters are checked first, then uppercase.
                if (texto[i].ToString() == "ã")
                {
                    retorno = retorno + "a";
                    continue;
                }
                if (texto[i].ToString() == "á")
                {
                    retorno = retorno + "a";
                    continue;
                }
                if (texto[i].ToString() == "à")
                {
                    retorno = retorno + "a";
                    continue;
                }
                if (texto[i].ToString() == "â")
                {
                    retorno = retorno + "a";
                    continue;
                }
                if (texto[i].ToString() == "ä")
                {
                    retorno = retorno + "a";
                    continue;
                }
                if (texto[i].ToString() == "é")
                {
                    retorno = retorno + "e";
                    continue;
                }
                if (texto[i].ToString() == "è")
                {
                    retorno = retorno + "e";
                    continue;
                }
                if (texto[i].ToString() == "ê")
                {
                    retorno = retorno + "e";
                    continue;
                }
                if (texto[i].ToString() == "ë")
                {
                    retorno = retorno + "e";
                    continue;
                }
                if (texto[i].ToString() == "í")
                {
                    retorno = retorno + "i";
                    continue;
                }
                if (texto[i].ToString() == "ì")
                {
                    retorno = retorno + "i";
                    continue;
                }
                if (texto[i].ToString() == "ï")
                {
                    retorno = retorno + "i";
                    continue;
                }
                if (texto[i].ToString() == "õ")
                {
                    retorno = retorno + "o";
                    continue;
                }
                if (texto[i].ToString() == "ô")
                {
                    retorno = retorno + "o";
                    continue;
                }
                if (texto[i].ToString() == "ó")
                {
                    retorno = retorno + "o";
                    continue;
                }
                if (texto[i].ToString() == "ò")
                {
                    retorno = retorno + "o";
                    continue;
                }
                if (texto[i].ToString() == "ö")
                {
                    retorno = retorno + "o";
                    continue;
                }
                if (texto[i].ToString() == "ú")
                {
                    retorno = retorno + "u";
                    continue;
                }
                if (texto[i].ToString() == "ù")
                {
                    retorno = retorno + "u";
                    continue;
                }
                if (texto[i].ToString() == "ü")
                {
                    retorno = retorno + "u";
                    continue;
                }
                // The checks compare single UTF-16 chars, so an accent written as a separate
                // combining mark is not matched and is copied as-is.
                if (texto[i].ToString() == "ç")
                {
                    retorno = retorno + "c";
                    continue;
                }
                // The uppercase block repeats the lowercase mappings in the same order, keeping
                // the case of the output letter.
                if (texto[i].ToString() == "Ã")
                {
                    retorno = retorno + "A";
                    continue;
                }
                if (texto[i].ToString() == "Á")
                {
                    retorno = retorno + "A";
                    continue;
                }
                if (texto[i].ToString() == "À")
                {
                    retorno = retorno + "A";
                    continue;
                }
                if (texto[i].ToString() == "Â")
                {
                    retorno = retorno + "A";
                    continue;
                }
                if (texto[i].ToString() == "Ä")
                {
                    retorno = retorno + "A";
                    continue;
                }
                if (texto[i].ToString() == "É")
                {
                    retorno = retorno + "E";
                    continue;
                }
                if (texto[i].ToString() == "È")
                {
                    retorno = retorno + "E";
                    continue;
                }
                if (texto[i].ToString() == "Ê")
                {
                    retorno = retorno + "E";
                    continue;
                }
                if (texto[i].ToString() == "Ë")
                {
                    retorno = retorno + "E";
                    continue;
                }
                if (texto[i].ToString() == "Í")
                {
                    retorno = retorno + "I";
                    continue;
                }
                if (texto[i].ToString() == "Ì")
                {
                    retorno = retorno + "I";
                    continue;
                }
                if (texto[i].ToString() == "Ï")
                {
                    retorno = retorno + "I";
                    continue;
                }
                if (texto[i].ToString() == "Õ")
                {
                    retorno = retorno + "O";
                    continue;
                }
                if (texto[i].ToString() == "Ô")
                {
                    retorno = retorno + "O";
                    continue;
                }
                if (texto[i].ToString() == "Ó")
                {
                    retorno = retorno + "O";
                    continue;
                }
                if (texto[i].ToString() == "Ò")
                {
                    retorno = retorno + "O";
                    continue;
                }
                if (texto[i].ToString() == "Ö")
                {
                    retorno = retorno + "O";
                    continue;
                }
                if (texto[i].ToString() == "Ú")
                {
                    retorno = retorno + "U";
                    continue;
                }
                if (texto[i].ToString() == "Ù")
                {
                    retorno = retorno + "U";
                    continue;
                }
                if (texto[i].ToString() == "Ü")
                {
                    retorno = retorno + "U";
                    continue;
                }
                if (texto[i].ToString() == "Ç")
                {
                    retorno = retorno + "C";
                    continue;
                }

                // Any character that matched no case, including plain letters, digits and
                // punctuation, is copied unchanged.
                retorno = retorno + texto[i];
            }
            // Each input character adds exactly one output character, so the result has the same
            // length as texto.
            return retorno;
        }
        #endregion
    }
}
