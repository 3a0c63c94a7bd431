/*
 * Exposes a COM-visible (ProgId "nfec.nfecsharp", AutoDual class interface) entry point for NF-e
 * automation that reads its settings from the HKEY_CURRENT_USER\nfe registry key. DANFE, DPEC and
 * CCe printing and FCI loading are declared as native calls into nfedel.dll. The constructor and
 * the XML signing path both call util.Autentica, and signing reads the certificate serial from the
 * registry before handing the file to util.AssinarXML. ValidaRegistro walks every expected
 * registry value, subkey and working directory independently, collects a numbered list of
 * problems, and shows them in one modal dialog. Small helpers return the certificate expiry text,
 * a fixed version string and a SHA-1/Base64 hash for the CSRT.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace nfec
{
    /// <summary>
    /// CLASSE NFEC#
    /// Utilizando Visual c#.net 
    /// implemetando a Automação da NF-e 
    /// </summary>

    // Interface de expões de serviços
    [ComVisible(true)]
    [ProgId("nfec.nfecsharp")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public partial class nfecsharp : Infecsharp
    {        
        /// <summary>
        /// Static, so a single value is shared by every instance of this partial class and by any
        /// code in its other parts.
        /// </summary>
        static private AegisImplicitMail.MimeMailAddress _senderMail;
        /// <summary>
        /// Per-instance form reference; each COM object created from this class holds its own.
        /// </summary>
        private frmMsgProcessando _frmMsgProcessando;

        /// <summary>
        /// Strings are marshaled as ANSI in the system code page, so characters outside that page
        /// do not reach the native side intact. The bool formSeguranca is marshaled by default as a
        /// 4-byte Win32 BOOL. The library is resolved on the first call, so a missing nfedel.dll
        /// surfaces as DllNotFoundException then, not when the object is created.
        /// </summary>
        [DllImport("nfedel.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int ImprimeDanfe(string pathXML, string pathPDF, int tipoImp, bool formSeguranca, string nProtDpec);

        /// <summary>
        /// Same ANSI/stdcall conventions as ImprimeDanfe, without the security-form flag; the int
        /// result is passed back from the native side unchanged.
        /// </summary>
        [DllImport("nfedel.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int ImprimeDPEC(string pathXML, string pathPDF, int tipoImp, string nProtDpec);

        /// <summary>
        /// The native return is read as a 4-byte BOOL by default, so any nonzero value becomes
        /// true.
        /// </summary>
        [DllImport("nfedel.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern bool ImprimeCCe(string pathCCe, string pathPDF, int imp);

        // Importação da DLL - Carregar Ficha de Conformidade FCI
        [DllImport("nfedel.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern bool CarregaFCI(string pathXml, string pathFile);


        /// <summary>
        /// The result of util.Autentica is discarded here, so construction succeeds even when it
        /// returns false; AssinarArquivoXML checks it again before signing.
        /// </summary>
        public nfecsharp()
        {            
            util.Autentica();
        }


        /// <summary>
        /// Extrai do certificado selecionado a data de expiração
        /// </summary>
        /// <returns></returns>
        public string DataCertificado()
        {
            // A fresh util instance is created for each call; no state is kept between calls.
            util CUtil = new util();
            // A missing nfe key leaves keyQuery null. The GetValue failure is swallowed, and
            // finally closes the key only when it was opened.
            Microsoft.Win32.RegistryKey keyQuery = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("nfe", true);
            // Starts empty so that any failure below leaves the method returning an empty string.
            string validade=string.Empty;

            try
            {
                // Exceptions raised inside NfeDataCert are swallowed by the same empty catch, so a
                // caller cannot tell a missing setting from a failed certificate lookup; both
                // yield "".
                validade = CUtil.NfeDataCert(keyQuery.GetValue("NoSerieCertificado").ToString());
            }
            catch (Exception) { }
            finally 
            {
                keyQuery?.Close();
            }

            // Either the text NfeDataCert produced or the empty string set above.
            return validade;
        }
        
        /// <summary>
        /// Retorna a versão da DLL
        /// </summary>
        /// <returns>string do número da versão</returns>
        public string VersaoDLL()
        {
            // Fixed literal, not read from the assembly's metadata, so a new release has to change
            // this string by hand.
            return "v" + "7.0.6";
        }
        
        /// <summary>
        /// Criptografa o CSRT em SHA-1 e depois converte em Base-64
        /// </summary>
        /// <param name="texto">Conteúdo em texto a ser criptografado</param>
        /// <returns>Hash recebido</returns>
#pragma warning disable
        public string HashCsrt(string texto)
        {
            try
            {
                // Encoding.Default is the ANSI code page on .NET Framework and UTF-8 on .NET Core
                // and later, so the hash of accented text depends on the runtime. A null texto
                // makes GetBytes throw, which the catch below rethrows.
                byte[] encodedbytes = System.Text.Encoding.Default.GetBytes(texto);
                // ComputeHash hashes the whole byte array in one call; the provider is used only
                // for this single hash.
                System.Security.Cryptography.SHA1CryptoServiceProvider hashsha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                // Returns the Base64 of the 20 raw SHA-1 bytes, 28 characters long.
                return Convert.ToBase64String(hashsha1.ComputeHash(encodedbytes));
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception carrying only the message: the original exception
                // type, stack trace and inner exception are not passed on to the caller.
                throw new Exception(e.Message);
            }            
        }
#pragma warning restore

        /// <summary>
        /// Checks the two CNPJ check digits with weights and modulo 11. Worked example:
        /// "11.222.333/0001-81" gives first sum 102, 102 % 11 = 3, expected digit 11 - 3 = 8;
        /// second sum 120, 120 % 11 = 10, expected digit 1, so it returns true. Any error while
        /// parsing returns false instead of throwing.
        /// </summary>
        private static bool validaCnpj(string cnpj)
        {
            // Removes the usual mask characters, so "11.222.333/0001-81" becomes "11222333000181".
            // Spaces or other characters are kept and later make int.Parse fail, which returns
            // false.
            cnpj = cnpj.Replace("/", "");
            cnpj = cnpj.Replace(".", "");
            cnpj = cnpj.Replace("-", "");

            //Multiplicadores
            string mult = "6543298765432";
            // mult holds the weights for both check digits: the first sum reads it from index 1
            // (5,4,3,2,9,8,7,6,5,4,3,2) and the second from index 0 (6,5,4,3,2,9,8,7,6,5,4,3,2).
            int[] digitos = new int[14];
            int[] soma = new int[2]; soma[0] = 0; soma[1] = 0;
            int[] resto = new int[2]; resto[0] = 0; resto[1] = 0;
            bool[] resultValidacao = new bool[2]; resultValidacao[0] = false; resultValidacao[1] = false;

            // Rejected up front because all-zero digits would otherwise pass: both sums are 0,
            // both remainders 0, and 0 is the expected check digit.
            if (cnpj == "00000000000000")
                return false;

            try
            {
                //Documento
                for (int i = 0; i < 14; i++)
                {
                    // A non-digit character, or a string shorter than 14 characters, throws here
                    // and ends in the catch with false; characters after the 14th are never read.
                    digitos[i] = int.Parse(cnpj.Substring(i, 1));
                    // The first check digit covers only the 12 base digits (indexes 0 to 11).
                    if (i <= 11)
                        soma[0] += (digitos[i] * int.Parse(mult.Substring(i + 1, 1)));  //soma das 12 primeiras posições multiplicado por seu aparecimento no documento
                    // The second check digit also covers the first check digit, so 13 positions
                    // (indexes 0 to 12) are summed.
                    if (i <= 12)
                        soma[1] += (digitos[i] * int.Parse(mult.Substring(i, 1)));  //soma das 13 primeiras posições multiplicado por seu aparecimento no documento
                }

                //CÁLCULO P/ VERIFICAÇÃO DE CPF / CGC
                for (int j = 0; j < 2; j++)
                {
                    // Remainder 0 or 1 requires a check digit of 0; otherwise the digit must equal
                    // 11 minus the remainder, e.g. remainder 3 requires 8.
                    resto[j] = soma[j] % 11;
                    if (resto[j] == 0 || resto[j] == 1)
                        resultValidacao[j] = (digitos[12 + j] == 0);
                    else
                        resultValidacao[j] = (digitos[12 + j] == (11 - resto[j]));
                }

                // Both check digits must match; one correct digit is not enough.
                return (resultValidacao[0] && resultValidacao[1]);

            }
            catch
            {
                // Covers parse failures and short strings; a null cnpj already throws at the first
                // Replace, before this try, and reaches the caller.
                return false;
            }
        }

        /// <summary>
        /// Tela de visualização da chave de Registro
        /// </summary>
        /// <returns></returns>
        private bool ValidaRegistro()
        {
            // Starts true and is set false by every failing check, always together with an
            // increment of nErroValidacao, so it is false exactly when at least one error was
            // recorded.
            bool result = true;
            // Numbers each message as "##n." in the order the checks run.
            int nErroValidacao=0;
            // Opened with write access although this method only reads. When the nfe key is absent
            // this is null, each GetValue below then throws NullReferenceException, and every
            // check reports its parameter as not located.
            Microsoft.Win32.RegistryKey keyQuery = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("nfe",true);
            // Collects every message so all problems appear in a single dialog at the end.
            System.Text.StringBuilder strRetorno = new System.Text.StringBuilder();

            // The outer try exists only so the finally can close the key; each check has its own
            // try/catch so one failure never stops the others.
            try
            {
                // **************************************
                // Checagem do parâmetro Ambiente
                // **************************************
                try
                {
                    // GetValue returns null for an absent value name, and ToString on null throws,
                    // which this check's catch reports as "not located".
                    string valor = keyQuery.GetValue("Ambiente").ToString();
                    // The single & evaluates both comparisons but gives the same truth value as
                    // &&. Only exactly "1" or "2" passes; values are not trimmed, so " 1" is an
                    // error.
                    if ((valor != "1") & (valor != "2"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Ambiente configurado inválido. Valores válidos:\r\n1 - Produção;\r\n2 - Homologação.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'Ambiente' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do parâmetro AtivaTrace
                // **************************************
                try
                {
                    // Accepts only "0" or "1", compared as text.
                    string valor = keyQuery.GetValue("AtivaTrace").ToString();
                    if ((valor != "0") & (valor != "1"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor para trace configurado errado. Valores válidos:\r\n0 - Desativado;\r\n1 - Ativado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'AtivaTrace' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; } 

                // **************************************
                // Checagem do parâmetro CNPJ
                // **************************************
                try
                {
                    // An empty value and a bad check digit are reported with different messages;
                    // masked values like "11.222.333/0001-81" pass because validaCnpj strips the
                    // mask.
                    string valor = keyQuery.GetValue("CNPJ").ToString();
                    if (valor == string.Empty)
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Informe um valor válido para o parametro CNPJ.\r\n\r\n");
                        result = false;
                    }
                    else if (!validaCnpj(valor))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". CNPJ (" + valor + ") informado na chave de parametros é inválido.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'CNPJ' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; } 

                // **************************************
                // Checagem do parâmetro DanfeCanhoto
                // **************************************
                try
                {
                    // Accepts "1", "2", "4" and "5"; "3" and any other value are errors.
                    string valor = keyQuery.GetValue("DanfeCanhoto").ToString();
                    if ((valor != "1") && (valor != "2") && (valor != "4") && (valor != "5"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor para o parametro 'DanfeCanhoto' é inválido. Valores válidos: 1 - Canhoto na parte Inferior; 2 - Canhoto na parte inferior.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'DanfeCanhoto' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do parâmetro DanfeLogo
                // **************************************
                try
                {
                    // The logo path must name an existing file; it is not trimmed, so surrounding
                    // spaces make File.Exists return false.
                    string valor = keyQuery.GetValue("DanfeLogo").ToString();
                    if (!System.IO.File.Exists(valor))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Path '" + valor + " para logomarca não localizado.'\r\n\r\n");
                        result = false;
                    }                    
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'DanfeLogo' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do parâmetro DanfeTpDesc
                // **************************************
                try
                {
                    string valor = keyQuery.GetValue("DanfeTpDesc").ToString();
                    // Accepts "0" through "3" as text.
                    if ((valor != "0") & (valor != "1") & (valor != "2") & (valor != "3"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'DanfeTpDesc'. Valores esperados:\r\n0 - Oculta coluna desconto;\r\n1 - Desconto em %;\r\n2 - Desconto em R$.\r\n\r\n");
                        result = false;
                    }

                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'DanfeTpDesc' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do parâmetro DataPacket
                // **************************************
                try
                {
                    // Trimmed before the existence test, so stray spaces around the path are
                    // tolerated here.
                    string valor = keyQuery.GetValue("DataPacket").ToString().Trim();
                    if (!System.IO.File.Exists(valor))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Path '" + valor + "' do arquivo XTR não localizado.'\r\nVerificar parametro 'DataPacket'\r\n\r\n");
                        result = false;
                    }
                    else
                    {
                        // If opening or reading the file throws, for example on access denied, the
                        // error falls to this check's catch and is reported as the parameter not
                        // being located.
                        System.IO.StreamReader sr = new System.IO.StreamReader(valor);
                        bool temCampoVersao = false;
                        try
                        {
                            while (!sr.EndOfStream)
                            {
                                // IndexOf > 0 requires "xTexto" to appear after the first
                                // character of a line; a line starting with it does not count.
                                // Scanning stops at the first match.
                                if (sr.ReadLine().IndexOf("xTexto") > 0)
                                {
                                    temCampoVersao = true;
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            // Closes the reader even if ReadLine throws.
                            sr.Close();
                        }

                        // A file without the marker is reported as an incompatible XTR version
                        // rather than a missing file.
                        if (!temCampoVersao)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Versão do arquivo XTR incompatível. Verificar parametro 'DataPacket'.\r\n\r\n");
                            result = false;
                        }
                    }

                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'DataPacket' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; } 

                // **************************************
                // Checagem do parâmetro DataPacketFormSeg
                // **************************************
                try
                {
                    // Same existence test and "xTexto" scan as DataPacket, but this path is not
                    // trimmed first.
                    string valor = keyQuery.GetValue("DataPacketFormSeg").ToString();
                    if (!System.IO.File.Exists(valor))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Path '" + valor + "' do arquivo XTR não localizado.'\r\nVerificar parametro 'DataPacketFormSeg'\r\n\r\n");
                        result = false;
                    }
                    else
                    {
                        System.IO.StreamReader sr = new System.IO.StreamReader(valor);
                        bool temCampoVersao = false;
                        try
                        {
                            while (!sr.EndOfStream)
                            {
                                if (sr.ReadLine().IndexOf("xTexto") > 0)
                                {
                                    temCampoVersao = true;
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            sr.Close();
                        }

                        if (!temCampoVersao)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Versão do arquivo XTR incompatível. Verificar parametro 'DataPacketFormSeg'.\r\n\r\n");
                            result = false;
                        }
                    }

                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'DataPacketFormSeg' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; } 

                // **************************************
                // Checagem do parâmetro NoSerieCertificado / Pedir Certificado
                // **************************************
                try
                {
                    // Only emptiness is checked; "xxx" and any serial text pass.
                    if (keyQuery.GetValue("NoSerieCertificado").ToString() == string.Empty)
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'NoSerieCertificado'. Valores esperados:\r\nxxx - Solicita a escolha do certificado;\r\n[numero serie] - Utiliza o certificado identificado pelo numero de serie.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'NoSerieCertificado' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem de diretórios e sub-diretórios
                // **************************************
                // Diretório Principal + "\\nfe"
                try
                {
                    // Trimmed base path; with PathPrincipal "C:\app" this tests "C:\app\nfe".
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();
                    
                    if (!System.IO.Directory.Exists(valor + "\\nfe"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\arquivos"
                try
                {
                    // Every directory check re-reads PathPrincipal and tests its own full path
                    // independently, so a missing parent directory also fails each of its
                    // children. A missing PathPrincipal yields 13 separate "not located" messages,
                    // counting the CCe check further down.
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\arquivos"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\arquivos' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\arquivos\\assinado"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\arquivos\\assinado"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\arquivos\\assinado' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\arquivos\\assinado\\cancelamento"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    // Directory.Exists returns false rather than throwing for a malformed path, so
                    // a bad PathPrincipal is reported as a missing directory.
                    if (!System.IO.Directory.Exists(valor + "\\nfe\\arquivos\\assinado\\cancelamento"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\arquivos\\assinado\\cancelamento' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\arquivos\\assinado\\inutilizacao"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\arquivos\\assinado\\inutilizacao"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\arquivos\\assinado\\inutilizacao' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\arquivos\\gerados"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\arquivos\\gerados"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\arquivos\\gerados' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\arquivos\\PDF"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\arquivos\\PDF"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\arquivos\\PDF' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\arquivos\\procNFe"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\arquivos\\procNFe"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\arquivos\\procNFe' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\lotes"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\lotes"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\lotes' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\lotes\\transmitidos"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\lotes\\transmitidos"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\lotes\\transmitidos' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\retornos"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\retornos"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\retornos' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // Diretório Principal + "\\nfe\\schemas"
                try
                {
                    string valor = keyQuery.GetValue("PathPrincipal").ToString().Trim();

                    // Last directory of this block; the CCe directory is tested separately near
                    // the end.
                    if (!System.IO.Directory.Exists(valor + "\\nfe\\schemas"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\schemas' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do parâmetro TipoDanfe
                // **************************************
                try
                {
                    // Accepts only "1" or "2".
                    string valor = keyQuery.GetValue("TipoDanfe").ToString();

                    if ((valor != "1") & (valor != "2"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'TipoDanfe'. Valores esperados:\r\n1 - DANFE Retrato;\r\n2 - DANFE Paisagem.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'TipoDanfe' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do parâmetro TotalizarCfop
                // **************************************
                try
                {
                    // Accepts only "0" or "1".
                    string valor = keyQuery.GetValue("TotalizarCfop").ToString();

                    if ((valor != "0") & (valor != "1"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'TotalizarCfop'. Valores esperados:\r\n0 - Opção desativada;\r\n1 - Opção ativada.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'TotalizarCfop' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }
                
                // **************************************
                // Checagem do parâmetro do VerProc
                // **************************************
                try
                {
                    // Only non-emptiness is checked; the content is not interpreted.
                    if (keyQuery.GetValue("VerProc").ToString() == string.Empty)
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'VerProc'. Contate o administrador de sistemas.\r\n\r\n");
                        result = false;
                    } 
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'VerProc' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do parâmetro do TLS  
                // **************************************
                bool ignoraValidacao = true;
                // ignoraValidacao starts true and only the exact value "1.2" clears it. So the URL
                // checks below are skipped for "1.2" and still run for "1.1", an empty or invalid
                // value, or a missing TLS entry.
                try
                {
                    string valor = keyQuery.GetValue("TLS").ToString();

                    if (valor == string.Empty)
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". O parâmetro 'TLS' não pode estar vazio. Contate o administrador de sistemas.\r\n\r\n");
                        result = false;
                    }
                    else if ((valor != "1.1") & (valor != "1.2"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'TLS'. Contate o administrador de sistemas.\r\n\r\n");
                        result = false;
                    }
                    // This runs after the error checks and independently of them; an empty value
                    // reports an error and leaves the URL checks enabled.
                    if (valor == "1.2")
                    {
                        ignoraValidacao = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'TLS' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem dos parâmetros de URLs 
                // **************************************
                if (ignoraValidacao)
                {
                    // Each of the six service settings must be present and non-empty; their
                    // content is not checked.
                    try
                    {
                        if (keyQuery.GetValue("NFeAutorizacao").ToString() == string.Empty)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'NFeAutorizacao'. Contate o administrador de sistemas.\r\n\r\n");
                            result = false;
                        }
                    }
                    catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'NFeAutorizacao' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                    try
                    {
                        if (keyQuery.GetValue("NfeConsultaProtocolo").ToString() == string.Empty)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'NfeConsultaProtocolo'. Contate o administrador de sistemas.\r\n\r\n");
                            result = false;
                        }
                    }
                    catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'NfeConsultaProtocolo' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                    try
                    {
                        if (keyQuery.GetValue("NFeRecepcaoEvento").ToString() == string.Empty)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'NFeRecepcaoEvento'. Contate o administrador de sistemas.\r\n\r\n");
                            result = false;
                        }
                    }
                    catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'NFeRecepcaoEvento' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                    try
                    {
                        if (keyQuery.GetValue("NFeRetAutorizacao").ToString() == string.Empty)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'NFeRetAutorizacao'. Contate o administrador de sistemas.\r\n\r\n");
                            result = false;
                        }
                    }
                    catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'NFeRetAutorizacao' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }
        
                    try
                    {
                        if (keyQuery.GetValue("NfeStatusServico").ToString() == string.Empty)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'NfeStatusServico'. Contate o administrador de sistemas.\r\n\r\n");
                            result = false;
                        }
                    }
                    catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'NfeStatusServico' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }
                    
                    try
                    {
                        // Last of the six service settings; each missing one adds its own message.
                        if (keyQuery.GetValue("NfeInutilizacao").ToString() == string.Empty)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'NfeInutilizacao'. Contate o administrador de sistemas.\r\n\r\n");
                            result = false;
                        }
                    }
                    catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'NfeInutilizacao' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }
                }

                // **************************************
                // Checagem dos parâmetros de Email 
                // **************************************
                try
                {
                    using Microsoft.Win32.RegistryKey reGroup_email = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"nfe\Email", false);
                    // When nfe\Email is absent the key is null and this line throws, as does a
                    // missing Porta, ServidorSMTP or SSL; all land in the group catch below. The
                    // key is disposed when the try block ends.
                    string porta = reGroup_email.GetValue("Porta").ToString().Trim();
                    string smtp = reGroup_email.GetValue("ServidorSMTP").ToString().Trim();
                    string SSL = reGroup_email.GetValue("SSL").ToString().Trim();

                    // An empty SMTP server means mail is not configured: port and SSL are not
                    // checked and no connection is attempted.
                    if (smtp != string.Empty)
                    {
                        if (porta == string.Empty)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'nfe\\eMail\\Porta'. Contate o administrador de sistemas.\r\n\r\n");
                            result = false;
                        }
                        else
                        {
                            try // identifica se o valor da porta é inteiro
                            {
                                // Parsing only proves the port is an integer; n is discarded and
                                // the range is not checked, so "99999" passes here and then fails
                                // the connection test.
                                int n = int.Parse(porta);
                            }
                            catch
                            {
                                nErroValidacao++;
                                strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'nfe\\eMail\\Porta'. Contate o administrador de sistemas.\r\n\r\n");
                                result = false;
                            }
                        }

                        if (SSL == string.Empty)
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor '" + SSL + "' inválido para o parâmetro 'nfe\\eMail\\SSL'. Valores Válidos:\r\n0 - Inativo\r\n1 - Ativo.\r\n\r\n");
                            result = false;
                        }
                        else
                        {
                            try // identifica se o valor do SSL é inteiro
                            {
                                // Needs both an integer and the exact text "0" or "1": "01" parses
                                // but fails the string test, while "a" fails the parse; both
                                // produce the same message.
                                int n = int.Parse(SSL);
                                if ((SSL != "0") && (SSL != "1"))
                                {
                                    nErroValidacao++;
                                    strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor '" + SSL + "' inválido para o parâmetro 'nfe\\eMail\\SSL'. Valores Válidos:\r\n0 - Inativo\r\n1 - Ativo.\r\n\r\n");
                                    result = false;
                                }
                            }
                            catch
                            {
                                nErroValidacao++;
                                strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor '" + SSL + "' inválido para o parâmetro 'nfe\\eMail\\SSL'. Valores Válidos:\r\n0 - Inativo\r\n1 - Ativo.\r\n\r\n");
                                result = false;
                            }
                        }

                        try
                        {
                            using System.Net.Sockets.TcpClient testeConexao = new System.Net.Sockets.TcpClient();
                            // This makes a live TCP connection to the SMTP host, so validation can
                            // block until the connect times out. The client is closed when the
                            // check ends. A non-numeric port throws and is reported a second time
                            // by this catch.
                            testeConexao.Connect(smtp, Convert.ToInt32(porta));
                        }
                        catch
                        {
                            nErroValidacao++;
                            strRetorno.Append("##" + nErroValidacao.ToString() + ". Não foi possível estabelecer uma conexão com o host " + smtp + "\r\nVerifique a configuração dos parametros: Host e Porta.\r\n\r\n");
                            result = false;
                        }
                    }
                  
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'nfe\\eMail' não foi localizado ou com divergências.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do parâmetro AvisoExpiraCertificado 
                // **************************************
                try
                {
                    // A missing value throws NullReferenceException, and empty, non-numeric or
                    // out-of-range text throws from int.Parse; every case goes to the catch. Any
                    // integer passes, including 0.
                    string valor = keyQuery.GetValue("AvisoExpiraCertificado").ToString();
                    int dias = int.Parse(valor); // Se não for número vai parar direto na exceção

                    if (valor == string.Empty)
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Valor inválido para o parametro 'AvisoExpiraCertificado'. Informe:.\r\n0 - Desativar aviso de expiração de certificado;\r\n> 0 Definir a quantidade de dias para aviso regressivo de expiração do certificado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'AvisoExpiraCertificado' não localizado ou valor inválido. Informe:.\r\n0 - Desativar aviso de expiração de certificado;\r\n> 0 Definir a quantidade de dias para aviso regressivo de expiração do certificado.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem do diretório CCe 
                // **************************************
                // Diretório Principal + "\\nfe\\arquivos\\CCe"
                try
                {
                    // Unlike the earlier directory checks, this value is not trimmed, so
                    // surrounding spaces become part of the tested path.
                    string valor = keyQuery.GetValue("PathPrincipal").ToString();

                    if (!System.IO.Directory.Exists(valor + "\\nfe\\arquivos\\CCe"))
                    {
                        nErroValidacao++;
                        strRetorno.Append("##" + nErroValidacao.ToString() + ". Diretório '" + valor + "\\nfe\\arquivos\\CCe' não localizado.\r\n\r\n");
                        result = false;
                    }
                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Checagem da tela de RespTec 
                // **************************************
                try
                {
                    // OpenSubKey returns null when nfe\RespTec is absent, and Close on null throws
                    // into the catch; only the subkey's presence is checked, not its values.
                    Microsoft.Win32.RegistryKey reGroup_RespTec = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"nfe\RespTec", false);
                    reGroup_RespTec.Close();

                }
                catch { nErroValidacao++; strRetorno.Append("##" + nErroValidacao.ToString() + ". Grupo de parâmetros 'RespTec' não localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n"); result = false; }

                // **************************************
                // Final dos erros de consistência do registro 
                // **************************************
                if (nErroValidacao > 0)
                {
                    // Shown only when at least one check failed; ShowDialog is modal, so the call
                    // blocks until the user closes it.
                    frmMsg telaAlerta = new frmMsg(){Text = "Validação - Alerta"};
                    telaAlerta.txtMsg.Text = "Atenção! " + nErroValidacao.ToString() + " erro(s) identificado(s).\r\n\r\n";
                    telaAlerta.txtMsg.Text += strRetorno.ToString();
                    // Clears any selection so the message text is not shown highlighted when the
                    // dialog opens.
                    telaAlerta.txtMsg.SelectionLength = 0;
                    telaAlerta.ShowDialog();
                }
            }
            finally
            {
                // Runs even if the form throws. A null keyQuery, from an absent nfe key, is not
                // closed, so the validation result still reaches the caller.
                keyQuery?.Close();
            }
            // result is false when any check fails.
            return result;
        }

        /// <summary>
        /// Recupera o certificado digital e assina o arquivo xml informado.
        /// </summary>
        /// <param name="pathArquivo">Caminho do arquivo xml que será assinado.</param>
        /// <returns>Retorna uma string vazia se ocorrer sucesso, ou uma mensagem de erro.</returns>
        public string AssinarArquivoXML(string pathArquivo, string tagURI)
        {
            // When authentication fails, the fixed message is returned and the registry is never
            // read.
            if (util.Autentica() == true)
            {
                util CUtil = new util();
                // A missing nfe key makes this null, and the GetValue below throws to the caller,
                // since these reads sit outside the try.
                Microsoft.Win32.RegistryKey keyQuery = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("nfe", true);
                string resultado = string.Empty;
                // Initial value overwritten in both branches below.
                string numCert = "xxx";
                // The marker "xxx" is passed on unchanged; any other serial has its spaces removed
                // and is uppercased, so "3a 1f 0c" becomes "3A1F0C". The value is read from the
                // registry on each access.
                if (keyQuery.GetValue("NoSerieCertificado").ToString() != "xxx")
                    numCert = keyQuery.GetValue("NoSerieCertificado").ToString().Replace(" ", "").ToUpper();
                else
                    numCert = keyQuery.GetValue("NoSerieCertificado").ToString();
                try
                {
                    // Any exception from AssinarXML is caught below, so signing errors come back
                    // as text instead of propagating.
                    resultado = CUtil.AssinarXML(pathArquivo, numCert, tagURI);
                }
                catch (Exception e)
                {
                    // resultado is still empty here, so the method returns whatever
                    // MostrarMensagem returns for a message made of "Erro 95", the exception text
                    // and the file path.
                    resultado += util.MostrarMensagem("Erro 95 - AssinarXMLNFe.\r\n" + e.Message + "\r\n" + pathArquivo, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                finally 
                {
                    // Closes the key whether signing succeeded or threw.
                    keyQuery.Close();
                }

                return resultado;
            }
            else
                return "Falha na assinatura.";
        }
    }
}
