using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Win32;

namespace nfec
{
    /// <summary>
    /// Rotinas de apoio da NF-e: parâmetros do registro (HKCU\nfe), mensagens, textos e valores
    /// do leiaute, assinatura e validação de XML e o acesso aos web services da SEFAZ.
    /// </summary>
    public partial class util
    {
        static readonly string[] UFs = { "RO", "AC", "AM", "RR", "PA", "AP", "TO", "MA", "PI", "CE", "RN", "PB", "PE", "AL", "SE", "BA",
                                          "MG", "ES", "RJ", "SP", "PR", "SC", "RS", "MS", "MT", "GO", "DF" };
        static readonly int[] CodigosUF = { 11, 12, 13, 14, 15, 16, 17, 21, 22, 23, 24, 25, 26, 27, 28, 29,
                                            31, 32, 33, 35, 41, 42, 43, 50, 51, 52, 53 };

        /// <summary>Validação da licença de uso da DLL.</summary>
        public static bool Autentica()
        {
            return licenca.ServidorLicenca.Consultar("nfec", Environment.MachineName);
        }

        /// <summary>
        /// Valor de HKCU\&lt;subKey&gt;, ou o padrão quando a chave ou o valor não existem; o nome
        /// do valor não distingue maiúsculas, como no registro do Windows.
        /// </summary>
        public static string ParametroConfig(string nome, string padrao, string subKey)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                if (key == null)
                    return padrao;
                nome = Array.Find(key.GetValueNames(), n => string.Equals(n, nome, StringComparison.OrdinalIgnoreCase)) ?? nome;
                object valor = key.GetValue(nome);
                return valor == null ? padrao : valor.ToString();
            }
        }

        public static string MostrarMensagem(string msg)
        {
            return MostrarMensagem(msg, "NF-e");
        }

        public static string MostrarMensagem(string msg, string titulo)
        {
            return MostrarMensagem(msg, titulo, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Mostra a mensagem e a devolve, para que o chamador a junte ao seu retorno.</summary>
        public static string MostrarMensagem(string msg, string titulo, MessageBoxButtons botoes, MessageBoxIcon icone)
        {
            MessageBox.Show(msg, titulo, botoes, icone);
            return msg;
        }

        /// <summary>Código IBGE da UF ("SP" = 35); 0 para uma sigla desconhecida.</summary>
        public static int CodUFIBGE(string uf)
        {
            int i = Array.IndexOf(UFs, (uf ?? "").Trim().ToUpper());
            return i < 0 ? 0 : CodigosUF[i];
        }

        /// <summary>Remove a pontuação e os símbolos, mantendo letras, dígitos e espaços.</summary>
        public static string LimpaTexto(string texto)
        {
            return Regex.Replace(texto ?? "", @"[^\p{L}\p{N} ]", "").Trim();
        }

        /// <summary>Os primeiros max caracteres do texto.</summary>
        public static string CortaTexto(string texto, int max)
        {
            texto = texto ?? "";
            return texto.Length > max ? texto.Substring(0, max) : texto;
        }

        /// <summary>Os últimos n caracteres do texto.</summary>
        public static string CortaTextoEsquerda(string texto, int n)
        {
            texto = texto ?? "";
            return texto.Length > n ? texto.Substring(texto.Length - n) : texto;
        }

        /// <summary>
        /// Valor com ponto decimal e as casas pedidas, como no leiaute ("1.234,5" ou "1234.5" com
        /// 2 casas dá "1234.50"); vazio vale zero.
        /// </summary>
        public static string FormataValor(string valor, int casas)
        {
            valor = (valor ?? "").Trim();
            if (valor.Contains(","))
                valor = valor.Replace(".", "").Replace(",", ".");
            decimal numero = valor == "" ? 0 : decimal.Parse(valor, NumberStyles.Number, CultureInfo.InvariantCulture);
            return numero.ToString("F" + casas, CultureInfo.InvariantCulture);
        }

        public static string RetornaValorTag(string xml, string tag)
        {
            Match m = new Regex("<" + tag + @"\b[^>]*>(.*?)</" + tag + ">").Match(xml);
            return m.Value.Replace("</" + tag + ">", string.Empty).Replace("<" + tag + ">", string.Empty).Trim();
        }

        static string PathPrincipal()
        {
            string path = ParametroConfig("PathPrincipal", "", "nfe");
            return path == string.Empty ? Application.StartupPath : path;
        }

        /// <summary>
        /// Valida o XML pelo schema; cada erro acrescenta a retornos\retValidacao.txt uma linha com
        /// o elemento ('…/nfe:elemento'), a posição e a linha.
        /// </summary>
        public static bool ValidarXML(string xmlPath, string xsdPath)
        {
            return ValidarXML(xmlPath, xsdPath, PathPrincipal() + @"\nfe\retornos\retValidacao.txt");
        }

        /// <summary>Valida o XML (arquivo, ou o próprio texto) e grava os erros no relatório dado.</summary>
        public static bool ValidarXML(string xml, string xsdPath, string relatorio)
        {
            bool valido = true;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas.Add(null, xsdPath);
            settings.ValidationEventHandler += (sender, args) =>
            {
                valido = false;
                XmlReader leitor = sender as XmlReader;
                using (StreamWriter linhas = new StreamWriter(relatorio, true))
                {
                    linhas.WriteLine("* '" + (leitor == null ? "" : leitor.NamespaceURI + ":" + leitor.LocalName) + "' - " + args.Message.Replace("'", "\""));
                    linhas.WriteLine("Posicao: " + args.Exception.LinePosition);
                    linhas.WriteLine("Linha: " + args.Exception.LineNumber);
                }
            };
            using (XmlReader reader = xml.TrimStart().StartsWith("<") ? XmlReader.Create(new StringReader(xml), settings) : XmlReader.Create(xml, settings))
                while (reader.Read()) ;
            return valido;
        }

        /// <summary>Data de validade do certificado digital da série informada.</summary>
        public string NfeDataCert(string serie)
        {
            return new Certificado().BuscaNroSerie(serie, false, false).NotAfter.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Assina (XML-DSig envelopado, RSA-SHA1) o elemento tagURI do arquivo com o certificado da
        /// série e grava arquivos\assinado\&lt;nome&gt;-assinado.xml numa linha só, com a
        /// declaração XML quando o original a tinha.
        /// </summary>
        public string AssinarXML(string pathArquivo, string serie, string tagURI)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(pathArquivo);

            XmlElement elemento = (XmlElement)doc.GetElementsByTagName(tagURI)[0];
            if (elemento == null)
                return "A tag " + tagURI + " não foi encontrada no arquivo " + pathArquivo;
            Assinar(elemento, (XmlElement)elemento.ParentNode, new Certificado().BuscaNroSerie(serie, false, false));

            string destino = PathPrincipal() + @"\nfe\arquivos\assinado\" + Path.GetFileNameWithoutExtension(pathArquivo) + "-assinado.xml";
            File.WriteAllText(destino, (doc.FirstChild is XmlDeclaration ? "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" : "") +
                doc.DocumentElement.OuterXml);
            return "Arquivo assinado com sucesso.\r\n" + destino;
        }

        /// <summary>
        /// Assina o elemento pelo seu Id (RSA-SHA1, envelopada, C14N, com o certificado em
        /// KeyInfo) e acrescenta a assinatura ao elemento pai dado.
        /// </summary>
        public static void Assinar(XmlElement elemento, XmlElement pai, X509Certificate2 certificado)
        {
            XmlDocument doc = elemento.OwnerDocument;
            SignedXml signedXml = new SignedXml(doc);
            signedXml.SigningKey = certificado.PrivateKey;
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            Reference reference = new Reference("#" + elemento.GetAttribute("Id"));
            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();
            pai.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
        }

        /// <summary>Confere cada assinatura do arquivo com o certificado que ela traz.</summary>
        public static bool ValidaAssinatura(string path, int modo)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.Load(path);
            XmlNodeList assinaturas = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (assinaturas.Count == 0)
                return false;
            foreach (XmlElement assinatura in assinaturas)
            {
                SignedXml signedXml = new SignedXml((XmlElement)assinatura.ParentNode);
                signedXml.LoadXml(assinatura);
                if (!signedXml.CheckSignature())
                    return false;
            }
            return true;
        }

        /// <summary>Endereço base (até "?p=") da consulta do QR Code da NFC-e na UF.</summary>
        public static string ObterUrlQrCode2ComParametro(Int16 tipoAmbiente, string uf, int opcao)
        {
            string[] urls;
            return UrlsQrCode.TryGetValue((uf ?? "").ToUpper(), out urls) ? urls[tipoAmbiente == 1 ? 0 : 1] : string.Empty;
        }

        /// <summary>Os bytes do texto em hexadecimal.</summary>
        public static string ObterHexDeString(string texto)
        {
            StringBuilder hex = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(texto))
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }

        /// <summary>SHA-1 do texto, em hexadecimal maiúsculo.</summary>
        public static string ObterHexSha1DeString(string texto)
        {
            StringBuilder hex = new StringBuilder();
            using (SHA1 sha1 = SHA1.Create())
                foreach (byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(texto)))
                    hex.Append(b.ToString("X2"));
            return hex.ToString();
        }

        /// <summary>Consulta pública do QR Code da NFC-e: produção e homologação, por UF.</summary>
        static readonly Dictionary<string, string[]> UrlsQrCode = new Dictionary<string, string[]>
        {
            { "AC", new[] { "http://www.sefaznet.ac.gov.br/nfce/qrcode?p=", "http://www.hml.sefaznet.ac.gov.br/nfce/qrcode?p=" } },
            { "AL", new[] { "http://nfce.sefaz.al.gov.br/QRCode/consultarNFCe.jsp?p=", "http://nfce.sefaz.al.gov.br/QRCode/consultarNFCe.jsp?p=" } },
            { "AM", new[] { "http://sistemas.sefaz.am.gov.br/nfceweb/consultarNFCe.jsp?p=", "http://homnfce.sefaz.am.gov.br/nfceweb/consultarNFCe.jsp?p=" } },
            { "AP", new[] { "https://www.sefaz.ap.gov.br/nfce/nfcep.php?p=", "https://www.sefaz.ap.gov.br/nfcehml/nfce.php?p=" } },
            { "BA", new[] { "http://nfe.sefaz.ba.gov.br/servicos/nfce/qrcode.aspx?p=", "http://hnfe.sefaz.ba.gov.br/servicos/nfce/qrcode.aspx?p=" } },
            { "CE", new[] { "http://nfce.sefaz.ce.gov.br/pages/ShowNFCe.html?p=", "http://nfceh.sefaz.ce.gov.br/pages/ShowNFCe.html?p=" } },
            { "DF", new[] { "http://www.fazenda.df.gov.br/nfce/qrcode?p=", "http://www.fazenda.df.gov.br/nfce/qrcode?p=" } },
            { "ES", new[] { "http://app.sefaz.es.gov.br/ConsultaNFCe/qrcode.aspx?p=", "http://homologacao.sefaz.es.gov.br/ConsultaNFCe/qrcode.aspx?p=" } },
            { "GO", new[] { "http://nfe.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe?p=", "http://homolog.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe?p=" } },
            { "MA", new[] { "http://www.nfce.sefaz.ma.gov.br/portal/consultarNFCe.jsp?p=", "http://www.hom.nfce.sefaz.ma.gov.br/portal/consultarNFCe.jsp?p=" } },
            { "MG", new[] { "https://portalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml?p=", "https://hportalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml?p=" } },
            { "MS", new[] { "http://www.dfe.ms.gov.br/nfce/qrcode?p=", "http://www.dfe.ms.gov.br/nfce/qrcode?p=" } },
            { "MT", new[] { "http://www.sefaz.mt.gov.br/nfce/consultanfce?p=", "http://homologacao.sefaz.mt.gov.br/nfce/consultanfce?p=" } },
            { "PA", new[] { "https://appnfc.sefa.pa.gov.br/portal/view/consultas/nfce/nfceForm.seam?p=", "https://appnfc.sefa.pa.gov.br/portal-homologacao/view/consultas/nfce/nfceForm.seam?p=" } },
            { "PB", new[] { "http://www.sefaz.pb.gov.br/nfce?p=", "http://www.sefaz.pb.gov.br/nfcehom?p=" } },
            { "PE", new[] { "http://nfce.sefaz.pe.gov.br/nfce/consulta?p=", "http://nfcehomolog.sefaz.pe.gov.br/nfce/consulta?p=" } },
            { "PI", new[] { "http://www.sefaz.pi.gov.br/nfce/qrcode?p=", "http://www.sefaz.pi.gov.br/nfce/qrcode?p=" } },
            { "PR", new[] { "http://www.fazenda.pr.gov.br/nfce/qrcode?p=", "http://www.fazenda.pr.gov.br/nfce/qrcode?p=" } },
            { "RJ", new[] { "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode?p=", "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode?p=" } },
            { "RN", new[] { "http://nfce.set.rn.gov.br/consultarNFCe.aspx?p=", "http://hom.nfce.set.rn.gov.br/consultarNFCe.aspx?p=" } },
            { "RO", new[] { "http://www.nfce.sefin.ro.gov.br/consultanfce/consulta.jsp?p=", "http://www.nfce.sefin.ro.gov.br/consultanfce/consulta.jsp?p=" } },
            { "RR", new[] { "https://www.sefaz.rr.gov.br/nfce/servlet/qrcode?p=", "https://www.sefaz.rr.gov.br/nfce/servlet/qrcode?p=" } },
            { "RS", new[] { "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx?p=", "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx?p=" } },
            { "SC", new[] { "https://sat.sef.sc.gov.br/nfce/consulta?p=", "https://hom.sat.sef.sc.gov.br/nfce/consulta?p=" } },
            { "SE", new[] { "http://www.nfce.se.gov.br/nfce/qrcode?p=", "http://www.hom.nfe.se.gov.br/nfce/qrcode?p=" } },
            { "SP", new[] { "https://www.nfce.fazenda.sp.gov.br/NFCeConsultaPublica/Paginas/ConsultaQRCode.aspx?p=", "https://www.homologacao.nfce.fazenda.sp.gov.br/NFCeConsultaPublica/Paginas/ConsultaQRCode.aspx?p=" } },
            { "TO", new[] { "http://www.sefaz.to.gov.br/nfce/qrcode?p=", "http://homologacao.sefaz.to.gov.br/nfce/qrcode.jsf?p=" } },
        };
    }
}
