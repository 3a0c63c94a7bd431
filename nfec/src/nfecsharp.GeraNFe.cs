using System;
using System.IO;
using System.Security;
using System.Windows.Forms;
using Microsoft.Win32;

namespace nfec
{
    public partial class nfecsharp : Infecsharp
    {

        #region nfeinterface
		public string GeraNFe(string[] ide, string[] emit, string[] dest, string[,] detProd, string[] total, string[] transp, string[] cobr, string[] pag, string[] infAdic, string[] autXML, bool assinar)
		{
			string result;
			try
			{
				#region validacoes
				// Nothing is generated unless util.Autentica succeeds. The else branch returns a
				// fixed failure text.
				if (util.Autentica())
				{
					bool ativaTraceDados = false;
					string RetornoNFe;
					// Turns nulls from the host into empty strings, and the arrays are changed in
					// place. Later code compares with string.Empty, calls .Length and .Trim, and
					// calls Split. None of these would work on null.
					for (int i = 0; i < ide.Length; i++)
					{
						if (string.IsNullOrEmpty(ide[i]))
						{
							ide[i] = string.Empty;
						}
					}
					for (int i = 0; i < emit.Length; i++)
					{
						if (string.IsNullOrEmpty(emit[i]))
						{
							emit[i] = string.Empty;
						}
					}
					for (int i = 0; i < dest.Length; i++)
					{
						if (string.IsNullOrEmpty(dest[i]))
						{
							dest[i] = string.Empty;
						}
					}
					for (int i = 0; i < total.Length; i++)
					{
						if (string.IsNullOrEmpty(total[i]))
						{
							total[i] = string.Empty;
						}
					}
					for (int i = 0; i < transp.Length; i++)
					{
						if (string.IsNullOrEmpty(transp[i]))
						{
							transp[i] = string.Empty;
						}
					}
					for (int i = 0; i < cobr.Length; i++)
					{
						if (string.IsNullOrEmpty(cobr[i]))
						{
							cobr[i] = string.Empty;
						}
					}
					for (int i = 0; i < infAdic.Length; i++)
					{
						if (string.IsNullOrEmpty(infAdic[i]))
						{
							infAdic[i] = string.Empty;
						}
					}
					for (int i = 0; i < autXML.Length; i++)
					{
						if (string.IsNullOrEmpty(autXML[i]))
						{
							autXML[i] = string.Empty;
						}
					}
					for (int i = 0; i < pag.Length; i++)
					{
						if (string.IsNullOrEmpty(pag[i]))
						{
							pag[i] = string.Empty;
						}
					}

					// Every column of each item row is normalised, including columns 200 to 205
					// read in the med, ICMS60, ICMS500 and ICMSST blocks. The array must have at
					// least 206 columns, or reading those columns throws further down.
					for (int x = 0; x < detProd.GetLength(0); x++)
					{
						for (int y = 0; y < detProd.GetLength(1); ++y)
						{
							if (string.IsNullOrEmpty(detProd[x, y]))
							{
								detProd[x, y] = string.Empty;
							}
						}
					}
					#endregion

					// OpenSubKey returns null when the "nfe" key is absent. GetValue returns null
					// for a missing value. Either case throws on ToString, and the outer catch
					// turns that into the returned message. The key is opened writable and is
					// closed only in the finally below.
					using RegistryKey Registro = Registry.CurrentUser.OpenSubKey("nfe", true);

                    // The access key is built from the same registry UF and CNPJ that are written
                    // to cUF and emit below, and from ide[7], ide[4], ide[5], ide[6], ide[11] and
                    // ide[1]. If any of these inputs differs from the tag written later, Id and
                    // the content disagree. Convert.ToInt32 throws on non-numeric mod, serie, nNF,
                    // tpEmis or cNF; the outer catch handles that, and no file has been created
                    // yet.
                    string IDNfe = "NFe" + this.ChaveAcessoNFe(util.CodUFIBGE(Registro.GetValue("UnidadeFederada").ToString()).ToString(), ide[7], Registro.GetValue("CNPJ").ToString(), Convert.ToInt32(ide[4]), Convert.ToInt32(ide[5]), Convert.ToInt32(ide[6]), Convert.ToInt32(ide[11]), Convert.ToInt32(ide[1]));
					RetornoNFe = IDNfe;
					// An empty PathPrincipal falls back to the executable folder. The file name is
					// the Id, e.g. "NFe" + 44 digits + ".xml", so the same invoice key overwrites
					// the earlier file.
					string PathArqDados = (Registro.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : Registro.GetValue("PathPrincipal").ToString()) + @"\nfe\arquivos\" + IDNfe + ".xml";

					try
					{
						// A missing or unreadable AtivaTrace value is swallowed, and tracing stays
						// off. Only the exact string "1" turns it on.
						ativaTraceDados = (Registro.GetValue("AtivaTrace").ToString() == "1");
					}
					catch
					{
					}
					// The writer is created before the inner try. A missing "nfe\arquivos" folder
					// or a locked file throws here, and the outer catch reports it. In that case
					// the finally that closes Registro is never reached.
					var sw = new StreamWriter(PathArqDados);
					try
					{
						try
						{
							sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
							sw.WriteLine("<NFe xmlns =\"http://www.portalfiscal.inf.br/nfe\" >");
							sw.WriteLine("<infNFe Id=\"" + IDNfe + "\" versao=\"" + Registro.GetValue("VerProc") + "\">");
							sw.WriteLine("\t\t<ide>");
							sw.WriteLine("\t\t    <cUF>" + util.CodUFIBGE(Registro.GetValue("UnidadeFederada").ToString()) + "</cUF>");
							sw.WriteLine("\t\t\t<cNF>" + string.Format("{0:D8}", Convert.ToInt32(ide[1])) + "</cNF>");
							sw.WriteLine("\t\t\t<natOp>" + util.LimpaTexto(ide[2]) + "</natOp>");

                            // indPag sits in ide only for layout 3.10. For 4.00 it moves into each
                            // detPag of the pag group, further down.
                            if (!string.IsNullOrEmpty(ide[3]) && Registro.GetValue("VerProc").ToString() == "3.10")
                            {
                                sw.WriteLine("\t\t\t<indPag>" + ide[3] + "</indPag>");
                            }
							sw.WriteLine("\t\t\t<mod>" + ide[4] + "</mod>");
							sw.WriteLine("\t\t\t<serie>" + ide[5].Trim() + "</serie>");
							sw.WriteLine("\t\t\t<nNF>" + ide[6].Trim() + "</nNF>");

                            sw.WriteLine("\t\t\t<dhEmi>" + ide[7] + "</dhEmi>");
                            if (ide[8] != string.Empty)
                            {
                                sw.WriteLine("\t\t\t<dhSaiEnt>" + ide[8] + "</dhSaiEnt>");
                            }
	

							sw.WriteLine("\t\t\t<tpNF>" + ide[9] + "</tpNF>");
							sw.WriteLine("\t\t\t<idDest>" + ide[25] + "</idDest>");
							sw.WriteLine("\t\t\t<cMunFG>" + ide[10] + "</cMunFG>");
							var strAmbiente = Registro.GetValue("Ambiente").ToString();

							sw.WriteLine("\t\t\t<tpImp>" + Registro.GetValue("TipoDanfe").ToString() + "</tpImp>");
							sw.WriteLine("\t\t\t<tpEmis>" + ide[11] + "</tpEmis>");
							// IDNfe is "NFe" plus the 44-digit access key, so index 46 (3 + 43) is
							// the key's last digit. That digit is the check digit, and cDV must
							// match it.
							sw.WriteLine("\t\t\t<cDV>" + IDNfe[46] + "</cDV>");
							sw.WriteLine("\t\t\t<tpAmb>" + strAmbiente + "</tpAmb>");
							sw.WriteLine("\t\t\t<finNFe>" + ide[12] + "</finNFe>");
							sw.WriteLine("\t\t\t<indFinal>" + ide[14] + "</indFinal>");
							sw.WriteLine("\t\t\t<indPres>" + ide[26] + "</indPres>");
							sw.WriteLine("\t\t\t<procEmi>0</procEmi>");
							sw.WriteLine("          <verProc>" + ide[27] + "</verProc>");
							//Se a nota estiver sendo emitida em contigencia eh preenchida a tag dhCont  
							if (!string.IsNullOrEmpty(ide[15]))
							{
								sw.WriteLine("      <dhCont>" + ide[15] + "</dhCont>");
							}
							//Se o campo xJust estiver preenchido na nota  eh gerado o 
							//arquivo com este campo preenchido
							if (!string.IsNullOrEmpty(ide[16]))
							{
								sw.WriteLine("      <xJust>" + util.LimpaTexto(ide[16].Trim()) + "</xJust>");
							}
							// Referenced documents are chosen by priority. The NF-e/NF key list
							// (ide[24]) comes first, then producer notes (ide[35]), then coupons
							// or NFC-e keys (ide[13]). Only one kind is written per invoice.
							if (!string.IsNullOrEmpty(ide[13]) || !string.IsNullOrEmpty(ide[24]) || !string.IsNullOrEmpty(ide[35]))
							{
                                // These lists are split whenever any reference kind is present,
                                // even when only producer notes or coupons are used.
                                var arrCodUF = ide[19].Split(';');
                                var arrAAMM = ide[20].Split(';');
                                var arrCNPJ = ide[21].Split(';');
                                var arrModDoc = ide[22].Split(';');
                                var arrSerie = ide[23].Split(';');


                                //Se a chave da Nota Fiscal foi preenchida entao eh gerada a tag NfRef 
                                //para poder referenciar 
                                if (!string.IsNullOrEmpty(ide[24]))
                                {
                                    // ide[19] to ide[23] must hold at least as many ";" entries as
                                    // ide[24]. Entry i of each list describes reference i. A
                                    // shorter list throws IndexOutOfRange, which the inner catch
                                    // reports.
                                    var Chave_NF = ide[24].Split(';');

                                    for (int i = 0; i < Chave_NF.Length; i++)
                                    {
                                        sw.WriteLine("<NFref>");
                                        sw.WriteLine("      <refNF>");
                                        sw.WriteLine("       <cUF>" + arrCodUF[i] + "</cUF>");
                                        sw.WriteLine("       <AAMM>" + arrAAMM[i] + "</AAMM>");
                                        sw.WriteLine("       <CNPJ>" + arrCNPJ[i] + "</CNPJ>");
                                        sw.WriteLine("       <mod>" + arrModDoc[i] + "</mod>");
                                        sw.WriteLine("       <serie>" + arrSerie[i] + "</serie>");
                                        sw.WriteLine("       <nNF>" + Chave_NF[i] + "</nNF>");
                                        sw.WriteLine("      </refNF>");
                                        sw.WriteLine("</NFref>");
                                    }
                                }

                                //Se a chave da Nota Fiscal de Produtor foi preenchida entao eh gerada a tag refNFP 
                                //para poder referenciar 
                                else if (!string.IsNullOrEmpty(ide[35]))
                                {
                                    var arrRefNFPUF = ide[28].Split(';');
                                    var arrRefNFPAAMM = ide[29].Split(';');
                                    var arrRefNFPCNPJ = ide[30].Split(';');
                                    var arrRefNFPCPF = ide[31].Split(';');
                                    var arrRefNFPIE = ide[32].Split(';');
                                    var arrRefNFPmodNF = ide[33].Split(';');
                                    var arrRefNFPnNF = ide[34].Split(';');
                                    var arrRefNFPnNFP = ide[35].Split(';');

                                    var arrRefNFPrefCTe = ide[36].Split(';');
                                    // All producer-note lists from ide[28] to ide[36] are indexed
                                    // by the position in ide[35]. Each must have at least that
                                    // many ";" entries, even if the entries are empty.
                                    for (int i = 0; i < arrRefNFPnNFP.Length; i++)
                                    {
                                        sw.WriteLine("<NFref>");
                                        sw.WriteLine("      <refNFP>");
                                        sw.WriteLine("        <cUF>" + arrRefNFPUF[i] + "</cUF>");
                                        sw.WriteLine("        <AAMM>" + arrRefNFPAAMM[i] + "</AAMM>");
                                        if (!string.IsNullOrEmpty(arrRefNFPCNPJ[i]))
                                        {
                                            sw.WriteLine("        <CNPJ>" + arrRefNFPCNPJ[i] + "</CNPJ>");
                                        }
                                        if (!string.IsNullOrEmpty(arrRefNFPCPF[i]))
                                        {
                                            sw.WriteLine("        <CPF>" + arrRefNFPCPF[i] + "</CPF>");
                                        }

                                        sw.WriteLine("        <IE>" + arrRefNFPIE[i] + "</IE>");
                                        sw.WriteLine("        <mod>" + arrRefNFPmodNF[i] + "</mod>");
                                        // The serie tag takes its value from ide[34], and nNF
                                        // takes its value from ide[35].
                                        sw.WriteLine("        <serie>" + arrRefNFPnNF[i] + "</serie>");
                                        sw.WriteLine("        <nNF>" + arrRefNFPnNFP[i] + "</nNF>");

                                        if (!string.IsNullOrEmpty(arrRefNFPrefCTe[i]))
                                        {
                                            sw.WriteLine("        <refCTe>" + arrRefNFPrefCTe[i] + "</refCTe>");
                                        }
                                        sw.WriteLine("      </refNFP>");
                                        sw.WriteLine("</NFref>");
                                    }
                                }

                                //Se o cupom foi preenchido entao eh gerada a tag NfRef	
								//para poder referenciar 	
                                else if (!string.IsNullOrEmpty(ide[13]))
								{
									var Cupom = ide[13].Split(';');
									for (int i = 0; i < Cupom.Length; i++)
									{
										//Verifica se eh NFC-e a partir do tamanho da variavel, pois a NFC-e eh bem maior
										if (Cupom[i].Length > 40)
										{
											sw.WriteLine("<NFref>");
											sw.WriteLine("       <refNFe>" + Cupom[i] + "</refNFe>");
											sw.WriteLine("</NFref>");
										}
										else
										{
											// These lists are split again for every coupon. They
											// must have an entry at each coupon's index, including
											// indexes that belong to key entries.
											var mod = ide[17].Split(';');
											var nECF = ide[18].Split(';');
											sw.WriteLine("<NFref>");
											sw.WriteLine("      <refECF>");
											sw.WriteLine("        <mod>" + mod[i].Trim() + "</mod>");
											sw.WriteLine("        <nECF>" + nECF[i].Trim() + "</nECF>");
											sw.WriteLine("        <nCOO>" + Cupom[i].Trim() + "</nCOO>");
											sw.WriteLine("      </refECF>");
											sw.WriteLine("</NFref>");
										}
									}
								}
							}
							sw.WriteLine("\t\t</ide>");
							sw.WriteLine("\t\t<emit>");
							var cnpj = util.LimpaTexto(Registro.GetValue("CNPJ").ToString());
							// After cleaning, a document longer than 11 characters is treated as a
							// CNPJ (14 digits). An 11-digit one is a CPF. The same rule is applied
							// to dest, retirada, entrega, autXML, transporta and the technical
							// contact.
							if (cnpj.Length > 11)
							{
								sw.WriteLine("          <CNPJ>" + cnpj + "</CNPJ>");
							}
							else
							{
								sw.WriteLine("          <CPF>" + cnpj + "</CPF>");
							}


							sw.WriteLine("\t\t\t<xNome>" + util.CortaTexto(util.LimpaTexto(emit[0]), 60) + "</xNome>");
							sw.WriteLine("\t\t\t<xFant>" + SecurityElement.Escape(util.CortaTexto(emit[1], 60)) + "</xFant>");

							sw.WriteLine("\t\t\t\t<enderEmit>");
							sw.WriteLine("\t\t\t\t\t<xLgr>" + util.CortaTexto(util.LimpaTexto(emit[2]), 60) + "</xLgr>");
							//Se o numero do endereco nao estiver preenchido entao eh preenchido como 0
							if (emit[3] == "")
							{
								sw.WriteLine("\t\t\t\t\t<nro>0</nro>");
								//Se nao eh gerada a tag com o numero preenchido
							}
							else
							{
								sw.WriteLine("\t\t\t\t\t<nro>" + emit[3] + "</nro>");
							}
							if (emit[4] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t\t<xCpl>" + emit[4] + "</xCpl>");
							}
							sw.WriteLine("\t\t\t\t\t<xBairro>" + util.CortaTexto(util.LimpaTexto(emit[5]), 60) + "</xBairro>");
							sw.WriteLine("\t\t\t\t\t<cMun>" + emit[6] + "</cMun>");
							sw.WriteLine("\t\t\t\t\t<xMun>" + util.CortaTexto(util.LimpaTexto(emit[7]), 60) + "</xMun>");
							sw.WriteLine("\t\t\t\t\t<UF>" + Registro.GetValue("UnidadeFederada") + "</UF>");
							// Spaces are removed from the CEP after LimpaTexto, e.g. "01310 100"
							// becomes "01310100".
							sw.WriteLine("\t\t\t\t\t<CEP>" + util.LimpaTexto(emit[8]).Replace(" ", "").Trim() + "</CEP>");
							sw.WriteLine("\t\t\t\t\t<cPais>1058</cPais>");
							sw.WriteLine("\t\t\t\t\t<xPais>BRASIL</xPais>");
							if (emit[9] != string.Empty)
							{
								// Phone numbers keep their last 12 characters, going by the name
								// CortaTextoEsquerda. Spaces are removed afterwards.
								sw.WriteLine("\t\t\t\t\t<fone>" + util.CortaTextoEsquerda(util.LimpaTexto(emit[9]), 12).Replace(" ", "") + "</fone>");
							}
							sw.WriteLine("\t\t\t\t</enderEmit>");
							sw.WriteLine("\t\t\t<IE>" + util.LimpaTexto(emit[10]).Replace(" ", "") + "</IE>");
							if (emit[13] != string.Empty)
							{
								sw.WriteLine("\t\t\t<IEST>" + util.LimpaTexto(emit[13]) + "</IEST>");
							}
							//Se o campo de Inscricao Municipal nao estiver vazio, eh gerada a tag com o numero
							//da inscricao municipal e, se houver, a tag com o CNAE fiscal
							if (emit[11] != string.Empty)
							{
								sw.WriteLine("\t\t\t<IM>" + util.LimpaTexto(emit[11]).Replace(" ", "") + "</IM>");
								if (emit[12] != string.Empty)
								{
                                    sw.WriteLine("\t\t\t<CNAE>" + util.LimpaTexto(emit[12]).Replace(" ", "") + "</CNAE>");
								}
							}
							
						   sw.WriteLine("\t\t\t<CRT>" + util.LimpaTexto(emit[14]) + "</CRT>");
						 

							sw.WriteLine("\t\t</emit>");
							sw.WriteLine("\t\t<dest>");

							//Se a informacao do destinatario que saiu na nota eh uma exportacao entao eh
							//gerada a tag idEstrangeiro em vez da tag CNPJ
							if (dest[8].ToUpper() == "EX")
							{
								sw.WriteLine("          <idEstrangeiro>" + dest[38] + "</idEstrangeiro>");
								//Se nao eh gerada tag CNPJ ou para pessoa fisica a tag CPF
							}
							else
							{
								if (util.LimpaTexto(dest[0]).Length > 11)
								{
									sw.WriteLine("          <CNPJ>" + util.LimpaTexto(dest[0]) + "</CNPJ>");
								}
								else
								{
									sw.WriteLine("          <CPF>" + util.LimpaTexto(dest[0]) + "</CPF>");
								}
							}
							//Se o identificador de emissao de NF-e igual a 2 entao usa esta informacao para gerar o texto alternativo no nome da nota
							if (strAmbiente == "2")
							{
								sw.WriteLine("\t\t\t<xNome>NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xNome>");
								//Em caso de identificador de emissao de NF-e igual a 1 eh gerada com a informacao normal mesmo
							}
							else
							{
								sw.WriteLine("\t\t\t<xNome>" + util.CortaTexto(util.LimpaTexto(dest[1]), 60) + "</xNome>");
							}
							//Monta a tag com o endereco do destinatario

							sw.WriteLine("\t\t\t\t<enderDest>");
							sw.WriteLine("\t\t\t\t\t<xLgr>" + util.CortaTexto(util.LimpaTexto(dest[2]), 60) + "</xLgr>");
							//Se o numero do Endereco do destinatario nao for preenchido eh gerada a tag com o numero preenchido como 0
							if (dest[3] == string.Empty)
							{
								sw.WriteLine("\t\t\t\t\t<nro>0</nro>");
								//Se o numero do Endereco do destinatario foi preenchido entao eh gerada a tag com esta informacao
							}
							else
							{
								sw.WriteLine("\t\t\t\t\t<nro>" + dest[3] + "</nro>");
							}
							if (dest[4].Trim() != string.Empty)
							{
								sw.WriteLine("\t\t\t\t\t<xCpl>" + util.CortaTexto(util.LimpaTexto(dest[4]), 60) + "</xCpl>");
							}
							sw.WriteLine("\t\t\t\t\t<xBairro>" + util.CortaTexto(util.LimpaTexto(dest[5]), 60) + "</xBairro>");
							sw.WriteLine("\t\t\t\t\t<cMun>" + dest[6] + "</cMun>");
							sw.WriteLine("\t\t\t\t\t<xMun>" + dest[7] + "</xMun>");
							sw.WriteLine("\t\t\t\t\t<UF>" + dest[8] + "</UF>");
							//Se o campo com o cep do destinatario nao estiver preenchido entao nao eh gerada a tag com o cep 
							//do destinatario, pois o CEP eh opcional
							if (dest[9] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t\t<CEP>" + util.LimpaTexto(dest[9]).Trim().Replace(" ", "") + "</CEP>");
							}
							sw.WriteLine("\t\t\t\t\t<cPais>" + dest[10] + "</cPais>");
							sw.WriteLine("\t\t\t\t\t<xPais>" + dest[11] + "</xPais>");
							if (util.LimpaTexto(dest[12]) != string.Empty)
							{
								sw.WriteLine("\t\t\t\t\t<fone>" + util.CortaTextoEsquerda(util.LimpaTexto(dest[12]), 12).Replace(" ", "") + "</fone>");
							}

							sw.WriteLine("\t\t\t\t</enderDest>");
							sw.WriteLine("\t\t\t\t\t<indIEDest>" + dest[37] + "</indIEDest>");
							// IE is written only when dest[13] is filled and indIEDest (dest[37])
							// is not "2". The second clause adds no new cases, because "9" already
							// differs from "2".
							if ((!string.IsNullOrEmpty(dest[13]) && dest[37] != "2") || (!string.IsNullOrEmpty(dest[13]) && dest[37] == "9"))
							{
								sw.WriteLine("\t\t\t<IE>" + dest[13] + "</IE>");
							}
							//Se o campo da Inscricao Suframa estiver preenchido na nota, eh gerada a tag 
							//com o campo preenchido
							if (!string.IsNullOrEmpty(dest[14]))
							{
								sw.WriteLine("\t\t\t<ISUF>" + dest[14].Replace(" ", "") + "</ISUF>");
							}
                            if (!string.IsNullOrEmpty(dest[40]))
                            {
                                sw.WriteLine("          <IM>" +  util.LimpaTexto(dest[40]) + "</IM>");
                            }
							//Se o campo do email do cliente estiver preenchido na nota entao eh gerado este campo
							//no arquivo do XML
							if (!string.IsNullOrEmpty(dest[20]))
							{
								sw.WriteLine("\t\t\t<email>" + util.CortaTexto(dest[20], 60) + "</email>");
							}

							sw.WriteLine("\t\t</dest>");

							//Informacoes do Local de Retirada
							if (!string.IsNullOrEmpty(dest[23]))
							{
                                sw.WriteLine("\t\t<retirada>");
                                if (util.LimpaTexto(dest[21]).Length > 11)
                                {
                                    sw.WriteLine("\t\t\t<CNPJ>" + util.LimpaTexto(dest[21]) + "</CNPJ>");
                                }
                                else
                                {
                                    sw.WriteLine("\t\t\t<CPF>" + util.LimpaTexto(dest[21]) + "</CPF>");
                                }
                                if (!string.IsNullOrEmpty(dest[42]))
                                {
                                    sw.WriteLine("\t\t\t\t\t<xNome>" + util.CortaTexto(util.LimpaTexto(dest[42]), 60) + "</xNome>");
                                }
                                    
                                    sw.WriteLine("\t\t\t\t\t<xLgr>" + util.CortaTexto(util.LimpaTexto(dest[22]), 60) + "</xLgr>");
									//Se nao for preenchido o numero da rua eh gerada a tag com preenchimento de 0
									if (string.IsNullOrEmpty(dest[23]))
									{
										sw.WriteLine("\t\t\t\t\t<nro>0</nro>");
									}
									//Se o campo com o numero da rua estiver preenchido entao eh gerado o mesmo
									else
									{
										sw.WriteLine("\t\t\t\t\t<nro>" + dest[23] + "</nro>");
									}
									if (!string.IsNullOrEmpty(dest[24]))
									{
										sw.WriteLine("\t\t\t\t\t<xCpl>" + util.CortaTexto(util.LimpaTexto(dest[24]), 60) + "</xCpl>");
									}
									sw.WriteLine("\t\t\t\t\t<xBairro>" + util.CortaTexto(util.LimpaTexto(dest[25]), 60) + "</xBairro>");
									sw.WriteLine("\t\t\t\t\t<cMun>" + dest[26] + "</cMun>");
									sw.WriteLine("\t\t\t\t\t<xMun>" + dest[27] + "</xMun>");
									sw.WriteLine("\t\t\t\t\t<UF>" + dest[28] + "</UF>");
									
                                if (!string.IsNullOrEmpty(dest[43]))
                                {
                                    sw.WriteLine("\t\t\t\t\t<CEP>" + util.LimpaTexto(dest[43]) + "</CEP>");
                                }
                                if (!string.IsNullOrEmpty(dest[44]))
                                {
                                    sw.WriteLine("\t\t\t\t\t<cPais>" + dest[44] + "</cPais>");
                                }
                                if (!string.IsNullOrEmpty(dest[45]))
                                {
                                    sw.WriteLine("\t\t\t\t\t<xPais>" + dest[45] + "</xPais>");
								}
								
								if (!string.IsNullOrEmpty(dest[46]))
								{
									sw.WriteLine("\t\t\t\t\t<fone>" + util.LimpaTexto(dest[46]) + "</fone>");
								}
								if (!string.IsNullOrEmpty(dest[47]))
								{
									sw.WriteLine("\t\t\t\t\t<email>" + dest[47].Trim() + "</email>");
								}
								if (!string.IsNullOrEmpty(dest[48]))
								{
									sw.WriteLine("\t\t\t\t\t<IE>" + util.LimpaTexto(dest[48]) + "</IE>");
								}
                                sw.WriteLine("\t\t</retirada>");
                            }

					// The delivery group is triggered by the street dest[30]. An empty street
					// drops the whole group, even if the other delivery fields are filled.
					if (!string.IsNullOrEmpty(dest[30]))
                     {
							//Informacoes do local de Entrega
							sw.WriteLine("\t\t<entrega>");

                            if (util.LimpaTexto(dest[29]).Length > 11)
                            {
                                sw.WriteLine("\t\t\t<CNPJ>" + util.LimpaTexto(dest[29]) + "</CNPJ>");
                            }
                            else
                            {
                                sw.WriteLine("\t\t\t<CPF>" + util.LimpaTexto(dest[29]) + "</CPF>");
                            }
                                
							if (!string.IsNullOrEmpty(dest[49]))
							{
                                sw.WriteLine("\t\t\t\t\t<xNome>" + util.CortaTexto(util.LimpaTexto(dest[49]), 60) + "</xNome>");
							}
							sw.WriteLine("\t\t\t\t\t<xLgr>" + util.CortaTexto(util.LimpaTexto(dest[30]), 60) + "</xLgr>");
							if (string.IsNullOrEmpty(dest[31]))
							{
								sw.WriteLine("\t\t\t\t\t<nro>0</nro>");
							}
							else
							{
								sw.WriteLine("\t\t\t\t\t<nro>" + dest[31] + "</nro>");
							}
							//Se o campo com dados adicionais do local de entrega estiver preenchido eh gerada a tag com este campo
							if (!string.IsNullOrEmpty(dest[32]))
							{
								sw.WriteLine("\t\t\t\t\t<xCpl>" + util.CortaTexto(util.LimpaTexto(dest[32]), 60) + "</xCpl>");
							}
							sw.WriteLine("\t\t\t\t\t<xBairro>" + util.CortaTexto(util.LimpaTexto(dest[33]), 60) + "</xBairro>");
							sw.WriteLine("\t\t\t\t\t<cMun>" + dest[34] + "</cMun>");
							sw.WriteLine("\t\t\t\t\t<xMun>" + dest[35] + "</xMun>");
							sw.WriteLine("\t\t\t\t\t<UF>" + dest[36] + "</UF>");
							//Se o campo de CEP do local de entrega estiver preenchido entao eh gerado este campo
							//no arquivo do XML para o local de entrega
							if (!string.IsNullOrEmpty(dest[50]))
							{
								sw.WriteLine("\t\t\t\t\t<CEP>" + util.LimpaTexto(dest[50]) + "</CEP>");
							}
							//Se o campo de codigo do pais estiver preenchido entao eh gerado este campo
							//no arquivo do XML para o local de entrega
							if (!string.IsNullOrEmpty(dest[51]))
							{
								sw.WriteLine("\t\t\t\t\t<cPais>" + dest[51] + "</cPais>");
							}
							//Se o campo de nome do pais estiver preenchido entao eh gerado este campo
							//no arquivo do XML para o local de entrega
							if (!string.IsNullOrEmpty(dest[52]))
							{
								sw.WriteLine("\t\t\t\t\t<xPais>" + dest[52] + "</xPais>");
							}
							//Se o campo de telefone estiver preenchido entao eh gerado este campo
							//no arquivo do XML para o local de entrega
							if (!string.IsNullOrEmpty(dest[53]))
							{
								sw.WriteLine("\t\t\t\t\t<fone>" + util.LimpaTexto(dest[53]) + "</fone>");
							}
							//Se o campo de email estiver preenchido entao eh gerado este campo
							//no arquivo do XML para o local de entrega
							if (!string.IsNullOrEmpty(dest[54]))
							{
								sw.WriteLine("\t\t\t\t\t<email>" + dest[54].Trim() + "</email>");
							}
							//Se o campo de inscricao estadual do local de entrega estiver preenchido entao eh gerado este campo
							//no arquivo do XML para o local de entrega
							if (!string.IsNullOrEmpty(dest[55]))
							{
								sw.WriteLine("\t\t\t\t\t<IE>" + util.LimpaTexto(dest[55]) + "</IE>");
							}
							sw.WriteLine("\t\t</entrega>");
						}
						// autXML[0] is a ";" list of CNPJ/CPF numbers, each becoming its own
						// autXML entry. An empty entry between two ";" writes an empty CPF tag.
						if (!string.IsNullOrEmpty(autXML[0]))
						{
							//Separa os CNPJs dos clientes colocando em um array para verificacao
							string[] DocumentosAutorizados = autXML[0].Split(';');
							//Loop para verificacao de cada informacao do array
							for (int i = 0; i < DocumentosAutorizados.Length; i++)
							{
								//Eh gerada a tag autXML para poder enviar o CNPJ/CPF dos clientes para verificacao 
								//pela SEFAZ se eh permitido visualizar a nota fiscal
								sw.WriteLine("\t\t<autXML>");
								if (util.LimpaTexto(DocumentosAutorizados[i]).Length > 11)
								{
									sw.WriteLine("\t\t\t<CNPJ>" + util.LimpaTexto(DocumentosAutorizados[i]) + "</CNPJ>");
								}
								else
								{
									sw.WriteLine("\t\t\t<CPF>" + util.LimpaTexto(DocumentosAutorizados[i]) + "</CPF>");
								}
								sw.WriteLine("\t\t</autXML>");
							}
						}
						for (int i = 0; i < detProd.GetLength(0); i++)
						{
							// nItem is 1-based, so row 0 of detProd becomes nItem="1".
							sw.WriteLine("\t\t<det nItem=\"" + (i + 1) + "\">");
							sw.WriteLine("\t\t\t<prod>");
                            
							sw.WriteLine("\t\t\t\t<cProd>" + detProd[i, 0] + "</cProd>");

							//Se o codigo de barras do produto tiver o tamanho de 8, 12, 13 ou 14 digitos, eh gerada a tag
							//de codigo de barras normalmente, caso nao seja preenchida, nao eh gerada a tag para que assim nao
							//ocorra o codigo 468-Rejeicao: O campo cEAN do Produto deve ser em branco
							if (detProd[i, 1].Length == 8 || detProd[i, 1].Length == 12 || detProd[i, 1].Length == 13 || detProd[i, 1].Length == 14)
							{
								sw.WriteLine("\t\t\t\t<cEAN>" + detProd[i, 1] + "</cEAN>");
							}
							else
							{
								sw.WriteLine("\t\t\t\t<cEAN></cEAN>");
							}
							sw.WriteLine("\t\t\t\t<xProd>" + util.CortaTexto(detProd[i, 2], 120).Trim() + "</xProd>");
							// NCM is cleaned and cut to 8 characters. A longer code loses its tail
							// silently.
							sw.WriteLine("\t\t\t\t<NCM>" + util.CortaTexto(util.LimpaTexto(detProd[i, 3]), 8) + "</NCM>");

							if (!string.IsNullOrEmpty(detProd[i, 109]))
							{
								sw.WriteLine("\t\t\t\t<NVE>" + util.LimpaTexto(detProd[i, 109]) + "</NVE>");
							}
                            if (!string.IsNullOrEmpty(detProd[i, 146]))
                            {
                                sw.WriteLine("\t\t\t\t<CEST>" + detProd[i, 146] + "</CEST>");
                            }
                            if (!string.IsNullOrEmpty(detProd[i, 186]))
                            {
                                sw.WriteLine("\t\t\t\t<indEscala>" + detProd[i, 186] + "</indEscala>");
                            }
                            if (!string.IsNullOrEmpty(detProd[i, 187]))
                            {
                                sw.WriteLine("\t\t\t\t<CNPJFab>" + detProd[i, 187] + "</CNPJFab>");
                            }
                            if (!string.IsNullOrEmpty(detProd[i, 188]))
                            {
                                sw.WriteLine("\t\t\t\t<cBenef>" + detProd[i, 188] + "</cBenef>");
                            }
							//Se o campo para EXTipi estiver preenchido entao gera a tag com o campo EXTipi
							if (!string.IsNullOrEmpty(detProd[i, 4]))
							{
								sw.WriteLine("\t\t\t\t<EXTIPI>" + detProd[i, 4] + "</EXTIPI>");
							}
							sw.WriteLine("\t\t\t\t<CFOP>" + detProd[i, 5].Trim() + "</CFOP>");
							sw.WriteLine("\t\t\t\t<uCom>" + detProd[i, 6] + "</uCom>");
							// The FormataValor precisions follow the layout: 4 decimals for
							// quantities, 10 for unit prices and 2 for money. For example qCom "3"
							// would become "3.0000" if FormataValor pads the decimals.
							sw.WriteLine("\t\t\t\t<qCom>" + util.FormataValor(detProd[i, 7], 4) + "</qCom>");
							sw.WriteLine("\t\t\t\t<vUnCom>" + util.FormataValor(detProd[i, 8], 10) + "</vUnCom>");

							//Gera a tag com os campos que sao preenchidos na nota
							sw.WriteLine("\t\t\t\t<vProd>" + util.FormataValor(detProd[i, 9], 2) + "</vProd>");
							if (detProd[i, 10].Length == 8 || detProd[i,10].Length == 12 ||detProd[i, 10].Length == 13 || detProd[i,10].Length == 14)
							{
								sw.WriteLine("\t\t\t\t<cEANTrib>" + detProd[i,10] + "</cEANTrib>");
							}
							else
							{
								sw.WriteLine("\t\t\t\t<cEANTrib></cEANTrib>");
							}
							sw.WriteLine("\t\t\t\t<uTrib>" + detProd[i, 11].ToUpper() + "</uTrib>");
							sw.WriteLine("\t\t\t\t<qTrib>" + util.FormataValor(detProd[i, 12], 4) + "</qTrib>");
							sw.WriteLine("\t\t\t\t<vUnTrib>" + util.FormataValor(detProd[i, 13], 10) + "</vUnTrib>");
							//Se o campo estiver preenchido eh gerada esta tag no arquivo
							if (!string.IsNullOrEmpty(detProd[i, 14]) && Convert.ToDouble(detProd[i, 14]) > 0)
							{
								sw.WriteLine("\t\t\t\t<vFrete>" + util.FormataValor(detProd[i, 14], 2) + "</vFrete>");
							}
							//Se o campo estiver preenchido eh gerada esta tag no arquivo
							if (!string.IsNullOrEmpty(detProd[i, 15]) && Convert.ToDouble(detProd[i, 15]) > 0)
							{
								sw.WriteLine("\t\t\t\t<vSeg>" + util.FormataValor(detProd[i, 15], 2) + "</vSeg>");
							}
							//Se o campo estiver preenchido eh gerada esta tag no arquivo
							if (!string.IsNullOrEmpty(detProd[i, 16]) && Convert.ToDouble(detProd[i, 16]) > 0)
							{
								sw.WriteLine("\t\t\t\t<vDesc>" + util.FormataValor(detProd[i, 16], 2) + "</vDesc>");
							}
                            //Se o campo estiver preenchido eh gerada esta tag no arquivo
                            if (!string.IsNullOrEmpty(detProd[i, 86]) && Convert.ToDouble(detProd[i, 86]) > 0)
                            {
                                sw.WriteLine("\t\t\t\t<vOutro>" + util.FormataValor(detProd[i, 86], 2) + "</vOutro>");
                            }
							sw.WriteLine("\t\t\t\t<indTot>" + detProd[i, 76] + "</indTot>");
							//Se os campo do numero DI estiver preenchido eh gerado este campo no arquivo do XML
							if (!string.IsNullOrEmpty(detProd[i,60]))
							{
								sw.WriteLine("           <DI>");
								sw.WriteLine("             <nDI>" + detProd[i,60] + "</nDI>");
								sw.WriteLine("             <dDI>" + detProd[i, 61] + "</dDI>");
								sw.WriteLine("             <xLocDesemb>" + detProd[i, 62] + "</xLocDesemb>");
								sw.WriteLine("             <UFDesemb>" + detProd[i, 63] + "</UFDesemb>");
								sw.WriteLine("             <dDesemb>" + detProd[i, 64] + "</dDesemb>");
                                sw.WriteLine("             <tpViaTransp>" + detProd[i, 107] + "</tpViaTransp>");
                                // vAFRMM is written only for transport mode "1". For any
                                // tpIntermedio other than "1", the third party's CNPJ and
                                // UFTerceiro are also required.
                                if (detProd[i, 107] == "1")
                                {
                                    sw.WriteLine("             <vAFRMM>" + detProd[i, 133] + "</vAFRMM>");
                                } 
								sw.WriteLine("             <tpIntermedio>" + detProd[i, 108] + "</tpIntermedio>");
                                if (detProd[i,108] != "1")
                                {
                                    sw.WriteLine("             <CNPJ>" + detProd[i, 135] + "</CNPJ>");
                                    sw.WriteLine("             <UFTerceiro>" + detProd[i, 136] + "</UFTerceiro>");
                                }
								sw.WriteLine("             <cExportador>" + detProd[i, 65] + "</cExportador>");
								//Separa as informacoes digitadas referente a Tag Adicoes na nota fiscal
								string[] strAdicao_DI = detProd[i,66].Split(';');
								string[] strSeqAdicao_DI = detProd[i,67].Split(';');
								string[] strCodFabricante_DI = detProd[i,68].Split(';');
								string[] strValorDesconto_DI = detProd[i,69].Split(';');
								for (int iCont = 0; iCont < strAdicao_DI.Length; iCont++)
								{
									//Se os campos estiverem preenchidos eh gerado este campo no arquivo XML
									if (strAdicao_DI[iCont] != string.Empty)
									{
										sw.WriteLine("             \t<adi>");
										sw.WriteLine("               <nAdicao>" + strAdicao_DI[iCont] + "</nAdicao>");
										sw.WriteLine("               <nSeqAdic>" + strSeqAdicao_DI[iCont] + "</nSeqAdic>");
										sw.WriteLine("               <cFabricante>" + strCodFabricante_DI[iCont] + "</cFabricante>");
										//Se os campos estiverem preenchidos eh gerado este campo no arquivo XML
										if (strValorDesconto_DI[iCont] != string.Empty)
										{
											sw.WriteLine("               <vDescDI>" + strValorDesconto_DI[iCont] + "</vDescDI>");
										}
										sw.WriteLine("             \t</adi>");
									}
								}

                                sw.WriteLine("           </DI>");
							}
                            // The detExport group follows the DI groups inside prod, so it is
                            // written for export items with or without a DI number.
                            if (!string.IsNullOrEmpty(detProd[i, 110]))
                            {
                                sw.WriteLine("             \t<detExport>");
                                sw.WriteLine("               <nDraw>" + detProd[i, 110] + "</nDraw>");
                                if (!string.IsNullOrEmpty(detProd[i, 111]))
                                {
                                    sw.WriteLine("               <exportInd>");
                                    sw.WriteLine("                <nRE>" + detProd[i, 112] + "</nRE>");
                                    sw.WriteLine("                <chNFe>" + detProd[i, 111] + "</chNFe>");
                                    sw.WriteLine("                <qExport>" + detProd[i, 113] + "</qExport>");
                                    sw.WriteLine("               </exportInd>");
                                }
                                sw.WriteLine("             \t</detExport>");
                            }
							//Se o numero do pedido de compra estiver preenchido entao eh gerado a tag com este campo
							if (!string.IsNullOrEmpty(detProd[i,83]))
							{
								sw.WriteLine("            <xPed>" + detProd[i, 83] + "</xPed>");
							}
							//Se o numero do item do pedido de compra estiver preenchido entao eh gerado a tag com este campo
							if (!string.IsNullOrEmpty(detProd[i,84]))
							{
								sw.WriteLine("            <nItemPed>" + detProd[i, 84] + "</nItemPed>");
							}

							if (!string.IsNullOrEmpty(detProd[i,105]))
							{
								sw.WriteLine("             <nFCI>" + detProd[i, 105] + "</nFCI>");
							}
							//Novas Tags da versao 4.0
							if (Registro.GetValue("VerProc").ToString() == "4.00")
							{
								if (!string.IsNullOrEmpty(detProd[i, 71]))
								{
									string[] arr_nLote = detProd[i, 71].Split(';');
									string[] arr_qLote = detProd[i, 72].Split(';');
									string[] arr_dFab = detProd[i, 73].Split(';');
									string[] arr_dVal = detProd[i, 74].Split(';');
									string[] arr_cAgreg = detProd[i, 189].Split(';');
									// Batch lists in columns 71 to 74 are parallel and counted by
									// nLote. cAgreg (column 189) may be shorter, because missing
									// entries are skipped by the bound check below.
									for (int f = 0; f < arr_nLote.Length; f++)
									{
										sw.WriteLine("           <rastro>");
										sw.WriteLine("              <nLote>" + arr_nLote[f] + "</nLote>");
										sw.WriteLine("              <qLote>" + arr_qLote[f] + "</qLote>");
										sw.WriteLine("              <dFab>" + arr_dFab[f] + "</dFab>");
										sw.WriteLine("              <dVal>" + arr_dVal[f] + "</dVal>");
										if (f <= arr_cAgreg.Length - 1)
										{
											if (arr_cAgreg[f] != string.Empty)
											{
												sw.WriteLine("              <cAgreg>" + arr_cAgreg[f] + "</cAgreg>");
											}
										}
										sw.WriteLine("           </rastro>");
									}
								}
							}

							// The med group is written for an ANVISA code (column 185), and for
							// 3.10, which keeps the batch data inside med, for an expiry list
							// (column 74). It iterates over the ANVISA code list in column 185.
							// Every list here but the exemption reasons (column 205) needs at
							// least as many entries as that list.
							if (!string.IsNullOrEmpty(detProd[i,185]) || (!string.IsNullOrEmpty(detProd[i,74]) && Registro.GetValue("VerProc").ToString() == "3.10"))
							{
								string[] arr_nLote = detProd[i, 71].Split(';');
								string[] arr_qLote = detProd[i, 72].Split(';');
								string[] arr_dFab = detProd[i, 73].Split(';');
								string[] arr_dVal = detProd[i, 74].Split(';');
								string[] arr_cProdANVISA = detProd[i, 185].Split(';');
								string[] arr_xMotivoIsencao = detProd[i, 205].Split(';');
								string[] arr_vPMC = detProd[i, 75].Split(';');

								for (int f = 0; f < arr_cProdANVISA.Length; f++)
								{
									sw.WriteLine("           <med>");
									if (!string.IsNullOrEmpty(arr_cProdANVISA[f]))
									{
										sw.WriteLine("            <cProdANVISA>" + arr_cProdANVISA[f] + "</cProdANVISA>");
									}
									if (f <= arr_xMotivoIsencao.Length - 1 && !string.IsNullOrEmpty(arr_xMotivoIsencao[f]))
									{
										sw.WriteLine("            <xMotivoIsencao>" + arr_xMotivoIsencao[f] + "</xMotivoIsencao>");
									}
									// For 3.10, batch data is written inside med. For 4.00 it was
									// already written as rastro, so it is left out here.
									if (!string.IsNullOrEmpty(arr_nLote[f]) && Registro.GetValue("VerProc").ToString() == "3.10")
									{
										sw.WriteLine("            <nLote>" + arr_nLote[f] + "</nLote>");
									}
									if (!string.IsNullOrEmpty(arr_qLote[f]) && Registro.GetValue("VerProc").ToString() == "3.10")
									{
										sw.WriteLine("            <qLote>" + arr_qLote[f] + "</qLote>");
									}
									if (!string.IsNullOrEmpty(arr_dFab[f]) && Registro.GetValue("VerProc").ToString() == "3.10")
									{
										sw.WriteLine("            <dFab>" + arr_dFab[f] + "</dFab>");
									}
									if (!string.IsNullOrEmpty(arr_dVal[f]) && Registro.GetValue("VerProc").ToString() == "3.10")
									{
										sw.WriteLine("            <dVal>" + arr_dVal[f] + "</dVal>");
									}
									sw.WriteLine("            <vPMC>" + arr_vPMC[f] + "</vPMC>");
									sw.WriteLine("           </med>");
								}
							}

							if (!string.IsNullOrEmpty(detProd[i,115]))
							{
								sw.WriteLine("           <arma>");
								sw.WriteLine("            <tpArma>" + detProd[i, 115] + "</tpArma>");
								sw.WriteLine("            <nSerie>" + detProd[i, 116] + "</nSerie>");
								sw.WriteLine("            <nCano>" + detProd[i, 117] + "</nCano>");
								sw.WriteLine("            <desc>" + detProd[i, 118] + "</desc>");
								sw.WriteLine("           </arma>");
							}
							if (!string.IsNullOrEmpty(detProd[i, 92]))
							{
								sw.WriteLine("           <comb>");
								sw.WriteLine("            <cProdANP>" + detProd[i, 92] + "</cProdANP>");
								// pMixGN exists only in 3.10. The first branch writes it for
								// product code 210203001 even when column 132 is empty. The second
								// writes it for any other product that has a value.
								if (detProd[i, 92] == "210203001" && Registro.GetValue("VerProc").ToString() == "3.10")
								{
									sw.WriteLine("            <pMixGN>" + detProd[i, 132] + "</pMixGN>");
								}
								else if (!string.IsNullOrEmpty(detProd[i, 132]) && Registro.GetValue("VerProc").ToString() == "3.10")
								{
									sw.WriteLine("            <pMixGN>" + detProd[i, 132] + "</pMixGN>");
								}

                                //Descricao do produto conforme ANP
                                if (!string.IsNullOrEmpty(detProd[i, 180]))
                                {
                                    sw.WriteLine("            <descANP>" + detProd[i, 180] + "</descANP>");
                                }

								if (!string.IsNullOrEmpty(detProd[i, 181]))
								{
									sw.WriteLine("            <pGLP>" + detProd[i, 181] + "</pGLP>");
								}
								if (!string.IsNullOrEmpty(detProd[i, 182]))
								{
									sw.WriteLine("            <pGNn>" + detProd[i, 182] + "</pGNn>");
								}
								if (!string.IsNullOrEmpty(detProd[i, 183]))
								{
									sw.WriteLine("            <pGNi>" + detProd[i, 183] + "</pGNi>");
								}
								if (!string.IsNullOrEmpty(detProd[i, 184]))
								{
									sw.WriteLine("            <vPart>" + detProd[i, 184] + "</vPart>");
								}
                                //Se o campo da codigo da informacao do combustivel estiver preenchido na nota eh gerado este campo
                                if (detProd[i, 93] != string.Empty)
                                {
                                    sw.WriteLine("            <CODIF>" + detProd[i, 93] + "</CODIF>");
                                }
								//Se o campo da quantidade da temperatura estiver preenchido na nota eh gerado este campo
								if (detProd[i,94] != string.Empty)
								{
									sw.WriteLine("            <qTemp>" + detProd[i, 94] + "</qTemp>");
								}
								sw.WriteLine("            <UFCons>" + detProd[i, 95] + "</UFCons>");
								sw.WriteLine("           </comb>");
							}
							//------ Veiculos Novos
							if (!string.IsNullOrEmpty(detProd[i,155]))
							{
								sw.WriteLine("            <veicProd>");
								sw.WriteLine("            <tpOp>" + detProd[i, 155] + "</tpOp>");
								sw.WriteLine("            <chassi>" + detProd[i, 156] + "</chassi>");
								sw.WriteLine("            <cCor>" + detProd[i, 157] + "</cCor>");
								sw.WriteLine("            <xCor>" + detProd[i, 158] + "</xCor>");
								sw.WriteLine("            <pot>" + detProd[i, 159] + "</pot>");
								sw.WriteLine("            <cilin>" + detProd[i, 160] + "</cilin>");
								sw.WriteLine("            <pesoL>" + detProd[i, 161] + "</pesoL>");
								sw.WriteLine("            <pesoB>" + detProd[i, 162] + "</pesoB>");
								sw.WriteLine("            <nSerie>" + detProd[i, 163] + "</nSerie>");
								sw.WriteLine("            <tpComb>" + detProd[i, 164] + "</tpComb>");
								sw.WriteLine("            <nMotor>" + detProd[i, 165] + "</nMotor>");
								sw.WriteLine("            <CMT>" + detProd[i, 166] + "</CMT>");
								sw.WriteLine("            <dist>" + detProd[i, 167] + "</dist>");
								sw.WriteLine("            <anoMod>" + detProd[i, 168] + "</anoMod>");
								sw.WriteLine("            <anoFab>" + detProd[i, 169] + "</anoFab>");
								sw.WriteLine("            <tpPint>" + detProd[i, 170] + "</tpPint>");
								sw.WriteLine("            <tpVeic>" + detProd[i, 171] + "</tpVeic>");
								sw.WriteLine("            <espVeic>" + detProd[i, 172] + "</espVeic>");
								sw.WriteLine("            <VIN>" + detProd[i, 173] + "</VIN>");
								sw.WriteLine("            <condVeic>" + detProd[i, 174] + "</condVeic>");
								sw.WriteLine("            <cMod>" + detProd[i, 175] + "</cMod>");
								sw.WriteLine("            <cCorDENATRAN>" + detProd[i, 176] + "</cCorDENATRAN>");
								sw.WriteLine("            <lota>" + detProd[i, 177] + "</lota>");
								sw.WriteLine("            <tpRest>" + detProd[i, 178] + "</tpRest>");
								sw.WriteLine("            </veicProd>");
							}

                            //------ RECOPI
                            if (!string.IsNullOrEmpty(detProd[i, 114]))
                            {
                                sw.WriteLine("             <nRECOPI>" + detProd[i, 114] + "</nRECOPI>");
                            }
                            
                            sw.WriteLine("\t\t\t</prod>");
							sw.WriteLine("\t\t\t<imposto>");
                            //Novo Campo da reforma Tributaria// 132
                            if (!string.IsNullOrEmpty(detProd[i, 96]))
                            {
                                sw.WriteLine("\t\t\t<vTotTrib>" + util.FormataValor(detProd[i, 96], 2) + "</vTotTrib>");
                            }

                            //Se o codigo do servico estiver preenchido na nota eh gerada a tag do ISSQN,
                            //caso contrario eh gerada a tag do ICMS
                            if (!string.IsNullOrEmpty(detProd[i, 43]))//-----------------------ISSQN
							{
							    sw.WriteLine("     <ISSQN>");
							    sw.WriteLine("      <vBC>" + util.FormataValor(detProd[i, 39], 2) + "</vBC>");
							    sw.WriteLine("      <vAliq>" + util.FormataValor(detProd[i, 40], 2) + "</vAliq>");
							    sw.WriteLine("      <vISSQN>" + util.FormataValor(detProd[i, 41], 2) + "</vISSQN>");
							    sw.WriteLine("      <cMunFG>" + detProd[i, 42] + "</cMunFG>");
							    sw.WriteLine("      <cListServ>" + detProd[i, 43] + "</cListServ>");
							    //Se os campos estiverem preenchidos na nota eh gerado este campo no arquivo XML
							    if (detProd[i, 119] != string.Empty)
							    {
							        sw.WriteLine("      <vDeducao>" + detProd[i, 119] + "</vDeducao>");
							    }
							    if (detProd[i, 120] != string.Empty)
							    {
							        sw.WriteLine("      <vOutro>" + detProd[i, 120] + "</vOutro>");
							    }
							    if (detProd[i, 121] != string.Empty)
							    {
							        sw.WriteLine("      <vDescIncond>" + detProd[i, 121] + "</vDescIncond>");
							    }
							    if (detProd[i, 122] != string.Empty)
							    {
							        sw.WriteLine("      <vDescCond>" + detProd[i, 122] + "</vDescCond>");
							    }
							    if (detProd[i, 123] != string.Empty)
							    {
							        sw.WriteLine("      <vISSRet>" + detProd[i, 123] + "</vISSRet>");
							    }
							    sw.WriteLine("      <indISS>" + detProd[i, 124] + "</indISS>");
							    //Se o campo preenchido na nota, eh gerado este campo no arquivo XML
							    if (detProd[i, 134] != string.Empty)
							    {
							        sw.WriteLine("      <cServico>" + detProd[i, 134] + "</cServico>");
							    }
							    if (detProd[i, 125] != string.Empty)
							    {
							        sw.WriteLine("      <cMun>" + detProd[i, 125] + "</cMun>");
							    }
							    if (detProd[i, 126] != string.Empty)
							    {
							        sw.WriteLine("      <cPais>" + detProd[i, 126] + "</cPais>");
							    }
							    if (detProd[i, 127] != string.Empty)
							    {
							        sw.WriteLine("      <nProcesso>" + detProd[i, 127] + "</nProcesso>");
							    }
							    sw.WriteLine("      <indIncentivo>" + detProd[i, 128] + "</indIncentivo>");
							    sw.WriteLine("     </ISSQN>");
							}
							else
							{
                                //Eh gerada a tag de grupo de informacoes do
                                //Imposto sobre Circulacao de Mercadorias e outros produtos

								sw.WriteLine("\t\t\t\t<ICMS>");
								// Column 18 holds the regular CST ("00" to "90") or the Simples
								// Nacional CSOSN ("101" to "900"). It selects which ICMS group is
								// written. An unknown code falls through to ICMSSN102 at the end.
								if (detProd[i, 18] == "00")
								{
									sw.WriteLine("\t\t\t\t\t<ICMS00>");
									sw.WriteLine("\t\t\t\t\t\t<orig>" + detProd[i, 17] + "</orig>");
									sw.WriteLine("\t\t\t\t\t\t<CST>" + detProd[i, 18] + "</CST>");
									sw.WriteLine("\t\t\t\t\t\t<modBC>" + detProd[i, 19] + "</modBC>");
									sw.WriteLine("\t\t\t\t\t\t<vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
									sw.WriteLine("\t\t\t\t\t\t<pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
									sw.WriteLine("\t\t\t\t\t\t<vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
									//Se o campo estiver preenchido na nota, eh gerado este campo no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 195]))
									{
										sw.WriteLine("       <vBCFCP>" + util.FormataValor(detProd[i, 195], 2) + "</vBCFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 190]))
									{
										sw.WriteLine("       <pFCP>" + util.FormataValor(detProd[i, 190], 2) + "</pFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 191]))
									{
										sw.WriteLine("       <vFCP>" + util.FormataValor(detProd[i, 191], 2) + "</vFCP>");
									}
									sw.WriteLine("\t\t\t\t\t</ICMS00>");
								}
								else if (detProd[i, 18] == "10")
								{
									sw.WriteLine("      <ICMS10>");
									sw.WriteLine("\t\t\t<orig>" + detProd[i, 17] + "</orig>");
									sw.WriteLine("\t\t\t<CST>" + detProd[i, 18] + "</CST>");
									sw.WriteLine("\t\t\t<modBC>" + detProd[i, 19] + "</modBC>");
									sw.WriteLine("\t\t\t<vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
									sw.WriteLine("\t\t\t<pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
									sw.WriteLine("\t\t\t<vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
									if (!string.IsNullOrEmpty(detProd[i, 195]))
									{
										sw.WriteLine("       <vBCFCP>" + util.FormataValor(detProd[i, 195], 2) + "</vBCFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 190]))
									{
										sw.WriteLine("       <pFCP>" + util.FormataValor(detProd[i, 190], 2) + "</pFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 191]))
									{
										sw.WriteLine("       <vFCP>" + util.FormataValor(detProd[i, 191], 2) + "</vFCP>");
									}
									sw.WriteLine("\t\t\t<modBCST>" + detProd[i, 46] + "</modBCST>");
                                    // pMVAST and pRedBCST are optional in every ST group. They are
                                    // omitted when empty or zero, while vBCST, pICMSST and vICMSST
                                    // are always written.
                                    if (!string.IsNullOrEmpty(detProd[i, 47]) && Convert.ToDouble(detProd[i, 47]) > 0)
									{
										sw.WriteLine("\t\t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 48]) && Convert.ToDouble(detProd[i, 48]) > 0)
									{
										sw.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
									}
									sw.WriteLine("\t\t\t<vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
									sw.WriteLine("\t\t\t<pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
									sw.WriteLine("\t\t\t<vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
									
									if (!string.IsNullOrEmpty(detProd[i, 192]))
									{
									sw.WriteLine("\t\t\t<vBCFCPST>" + util.FormataValor(detProd[i, 192], 2) + "</vBCFCPST>");
									}
									
									if (!string.IsNullOrEmpty(detProd[i, 193]))
									{
									sw.WriteLine("\t\t\t<pFCPST>" + util.FormataValor(detProd[i, 193], 2) + "</pFCPST>");
									}
									
									if (!string.IsNullOrEmpty(detProd[i, 194]))
									{
									sw.WriteLine("\t\t\t<vFCPST>" + util.FormataValor(detProd[i, 194], 2) + "</vFCPST>");
									}
                                    
                                    sw.WriteLine("      </ICMS10>");
								}									
							   	else if (detProd[i, 18] == "20")
								{
                                    sw.WriteLine("      <ICMS20>");
                                    sw.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
                                    sw.WriteLine("       <modBC>" + detProd[i, 19] + "</modBC>");
                                    sw.WriteLine("       <pRedBC>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBC>");
                                    sw.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                                    sw.WriteLine("       <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                                    sw.WriteLine("       <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                                    //Se os campos estiverem preenchidos entao eh gerada esta tag no arquivo XML
                                    if (!string.IsNullOrEmpty(detProd[i, 195]))
									{
										sw.WriteLine("       <vBCFCP>" + util.FormataValor(detProd[i, 195], 2) + "</vBCFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 190]))
									{
										sw.WriteLine("       <pFCP>" + util.FormataValor(detProd[i, 190], 2) + "</pFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 191]))
									{
										sw.WriteLine("       <vFCP>" + util.FormataValor(detProd[i, 191], 2) + "</vFCP>");
									}
                                    // vICMSDeson and motDesICMS are written as a pair. A relief
                                    // value in column 106 requires a reason code in column 85.
                                    if (!string.IsNullOrEmpty(detProd[i, 106]))
                                    {
                                        sw.WriteLine("       <vICMSDeson>" + util.FormataValor(detProd[i, 106], 2) + "</vICMSDeson>");
                                        sw.WriteLine("       <motDesICMS>" + detProd[i, 85] + "</motDesICMS>");
                                    }

									
                                    sw.WriteLine("      </ICMS20>");
								}
								else if (detProd[i, 18] == "30")
								{
									sw.WriteLine("      <ICMS30>");
                                    sw.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
									sw.WriteLine("       <modBCST>" + detProd[i, 46] + "</modBCST>");
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 47]) && Convert.ToDouble(detProd[i, 47]) > 0)
									{
										sw.WriteLine("\t\t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 48]) && Convert.ToDouble(detProd[i, 48]) > 0)
									{
										sw.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
									}


									sw.WriteLine("       <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
									sw.WriteLine("       <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
									sw.WriteLine("       <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 195]))
									{
										sw.WriteLine("       <vBCFCP>" + util.FormataValor(detProd[i, 195], 2) + "</vBCFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 190]))
									{
										sw.WriteLine("       <pFCP>" + util.FormataValor(detProd[i, 190], 2) + "</pFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 191]))
									{
										sw.WriteLine("       <vFCP>" + util.FormataValor(detProd[i, 191], 2) + "</vFCP>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 106] != string.Empty)
									{
										sw.WriteLine("       <vICMSDeson>" + util.FormataValor(detProd[i, 106], 2) + "</vICMSDeson>");
										sw.WriteLine("       <motDesICMS>" + detProd[i, 85] + "</motDesICMS>");
									}


									sw.WriteLine("      </ICMS30>");
								}
                                else if (detProd[i, 18] == "40" || detProd[i, 18] == "41" || detProd[i, 18] == "50")
                                {
									sw.WriteLine("      <ICMS40>");
                                    sw.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
									if (detProd[i, 106] != string.Empty)
									{
										sw.WriteLine("       <vICMSDeson>" + util.FormataValor(detProd[i, 106], 2) + "</vICMSDeson>");
										sw.WriteLine("       <motDesICMS>" + detProd[i, 85] + "</motDesICMS>");
									}
									sw.WriteLine("      </ICMS40>");
								}
								else if (detProd[i, 18] == "51")
								{
									sw.WriteLine("      <ICMS51>");
                                    sw.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
									if (detProd[i, 19] != string.Empty)
									{
										sw.WriteLine("       <modBC>" + detProd[i, 19] + "</modBC>");
									}
                                    // Every CST 51 field is optional here, so deferred-tax items
                                    // can carry only orig and CST.
                                    if (detProd[i, 52] != string.Empty)
									{
										sw.WriteLine("       <pRedBC>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBC>");
									}
                                    if (detProd[i, 20] != string.Empty)
									{
										sw.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
									}
                                    if (detProd[i, 21] != string.Empty)
									{
										sw.WriteLine("       <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 137] != string.Empty)
									{
										sw.WriteLine("       <vICMSOp>" + util.FormataValor(detProd[i, 137], 2) + "</vICMSOp>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 138] != string.Empty)
									{
										sw.WriteLine("       <pDif>" + util.FormataValor(detProd[i, 138], 2) + "</pDif>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 139] != string.Empty)
									{
										// The spaces inside the tag names here change the element
										// name that is produced.
										sw.WriteLine("       <vICMSDif >" + util.FormataValor(detProd[i, 139], 2) + "</vICMSDif >");
									}
                                    if (detProd[i, 22] != string.Empty)
									{
										sw.WriteLine("       <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 195]))
									{
										sw.WriteLine("       <vBCFCP>" + util.FormataValor(detProd[i, 195], 2) + "</vBCFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 190]))
									{
										sw.WriteLine("       <pFCP>" + util.FormataValor(detProd[i, 190], 2) + "</pFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 191]))
									{
										sw.WriteLine("       <vFCP>" + util.FormataValor(detProd[i, 191], 2) + "</vFCP>");
									}
									sw.WriteLine("      </ICMS51>");
								}
								else if (detProd[i, 18] == "60")
								{
									sw.WriteLine("      <ICMS60>");
                                    sw.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 49]))
									{
										sw.WriteLine("       <vBCSTRet>" + util.FormataValor(detProd[i, 49], 2) + "</vBCSTRet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 198]))
									{
										sw.WriteLine("       <pST>" + util.FormataValor(detProd[i, 198], 2) + "</pST>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 204]))
									{
										sw.WriteLine("       <vICMSSubstituto>" + util.FormataValor(detProd[i, 204], 2) + "</vICMSSubstituto>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 51]))
									{
										sw.WriteLine("       <vICMSSTRet>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSSTRet>");
									}
                                    //Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 199] != string.Empty)
									{
										sw.WriteLine("       <vBCFCPSTRet>" + util.FormataValor(detProd[i, 199], 2) + "</vBCFCPSTRet>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 196] != string.Empty)
									{
										sw.WriteLine("       <pFCPSTRet>" + util.FormataValor(detProd[i, 196], 2) + "</pFCPSTRet>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 197] != string.Empty)
									{
										sw.WriteLine("       <vFCPSTRet>" + util.FormataValor(detProd[i, 197], 2) + "</vFCPSTRet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 200] != string.Empty)
									{
										sw.WriteLine("       <pRedBCEfet>" + util.FormataValor(detProd[i, 200], 2) + "</pRedBCEfet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 201] != string.Empty)
									{
										sw.WriteLine("       <vBCEfet>" + util.FormataValor(detProd[i, 201], 2) + "</vBCEfet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 202] != string.Empty)
									{
										sw.WriteLine("       <pICMSEfet>" + util.FormataValor(detProd[i, 202], 2) + "</pICMSEfet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 203] != string.Empty)
									{
										sw.WriteLine("       <vICMSEfet>" + util.FormataValor(detProd[i, 203], 2) + "</vICMSEfet>");
									}
									sw.WriteLine("      </ICMS60>");
								}
                                else if (detProd[i, 18] == "70")
                                {
									sw.WriteLine("      <ICMS70>");
                                    sw.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
									sw.WriteLine("       <modBC>" + detProd[i, 19] + "</modBC>");
                                    sw.WriteLine("       <pRedBC>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBC>");
                                    sw.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                                    sw.WriteLine("       <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                                    sw.WriteLine("       <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                                    //Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
                                    if (!string.IsNullOrEmpty(detProd[i, 195]))
									{
										sw.WriteLine("       <vBCFCP>" + util.FormataValor(detProd[i, 195], 2) + "</vBCFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 190]))
									{
										sw.WriteLine("       <pFCP>" + util.FormataValor(detProd[i, 190], 2) + "</pFCP>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 191]))
									{
										sw.WriteLine("       <vFCP>" + util.FormataValor(detProd[i, 191], 2) + "</vFCP>");
									}
									sw.WriteLine("       <modBCST>" + detProd[i, 46] + "</modBCST>");
									if (detProd[i, 47] != string.Empty && Convert.ToDouble(detProd[i, 47]) > 0)
									{
										sw.WriteLine("\t\t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 48] != string.Empty && Convert.ToDouble(detProd[i, 48]) > 0)
									{
										sw.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
									}
									sw.WriteLine("       <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
									sw.WriteLine("       <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
									sw.WriteLine("       <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 192]))
									{
										sw.WriteLine("\t\t\t<vBCFCPST>" + util.FormataValor(detProd[i,192] , 2) + "</vBCFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 193]))
									{
										sw.WriteLine("\t\t\t<pFCPST>" + util.FormataValor(detProd[i,193] , 2) + "</pFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 194]))
									{
										sw.WriteLine("\t\t\t<vFCPST>" + util.FormataValor(detProd[i,194] , 2) + "</vFCPST>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 106] != string.Empty)
									{
										sw.WriteLine("       <vICMSDeson>" + util.FormataValor(detProd[i, 106], 2) + "</vICMSDeson>");
										sw.WriteLine("       <motDesICMS>" + detProd[i, 85] + "</motDesICMS>");
									}
									sw.WriteLine("      </ICMS70>");
								}
								else if (detProd[i, 18] == "90")
								{
									sw.WriteLine("      <ICMS90>");
                                    sw.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
									if (detProd[i, 19] != string.Empty)
									{
										sw.WriteLine("       <modBC>" + detProd[i, 19] + "</modBC>");
									}
									if (detProd[i, 20] != string.Empty)
									{
										sw.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
									}
									if (detProd[i, 21] != string.Empty)
									{
										sw.WriteLine("       <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
									}
									if (detProd[i, 22] != string.Empty)
									{
										sw.WriteLine("       <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 195]))
									{
										sw.WriteLine("       <vBCFCP>" + util.FormataValor(detProd[i, 195], 2) + "</vBCFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 190]))
									{
										sw.WriteLine("       <pFCP>" + util.FormataValor(detProd[i, 190], 2) + "</pFCP>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 191]))
									{
										sw.WriteLine("       <vFCP>" + util.FormataValor(detProd[i, 191], 2) + "</vFCP>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 46] != string.Empty)
									{
										sw.WriteLine("       <modBCST>" + detProd[i, 46] + "</modBCST>");
									}
									if (detProd[i, 47] != string.Empty && Convert.ToDouble(detProd[i, 47]) > 0)
									{
										sw.WriteLine("\t\t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
									}
									if (detProd[i, 48] != string.Empty && Convert.ToDouble(detProd[i, 48]) > 0)
									{
										sw.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
									}
									if (detProd[i, 49] != string.Empty)
									{
										sw.WriteLine("       <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
									}
									if (detProd[i, 50] != string.Empty)
									{
										sw.WriteLine("       <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
									}
									if (detProd[i, 51] != string.Empty)
									{
										sw.WriteLine("       <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
									}

									if (!string.IsNullOrEmpty(detProd[i, 192]))
									{
										sw.WriteLine("\t\t\t<vBCFCPST>" + util.FormataValor(detProd[i,192] , 2) + "</vBCFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 193]))
									{
										sw.WriteLine("\t\t\t<pFCPST>" + util.FormataValor(detProd[i,193] , 2) + "</pFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 194]))
									{
										sw.WriteLine("\t\t\t<vFCPST>" + util.FormataValor(detProd[i,194] , 2) + "</vFCPST>");
									}
									if (detProd[i, 52] != string.Empty)
									{
										sw.WriteLine("       <pRedBC>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBC>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 106] != string.Empty)
									{
										sw.WriteLine("       <vICMSDeson>" + util.FormataValor(detProd[i, 106], 2) + "</vICMSDeson>");
										sw.WriteLine("       <motDesICMS>" + detProd[i, 85] + "</motDesICMS>");
									}
									sw.WriteLine("      </ICMS90>");
								}
								else if (detProd[i, 18] == "101")
								{
									sw.WriteLine("      <ICMSSN101>");
                                    sw.WriteLine("      <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("      <CSOSN>101</CSOSN>");
									sw.WriteLine("      <pCredSN>" + util.FormataValor(detProd[i, 80], 2) + "</pCredSN>");
									sw.WriteLine("      <vCredICMSSN>" + util.FormataValor(detProd[i, 81], 2) + "</vCredICMSSN>");
									sw.WriteLine("      </ICMSSN101>");
								}
								else if (detProd[i, 18] == "101" || detProd[i, 18] == "103" || detProd[i, 18] == "300" || detProd[i, 18] == "400")
								{
									sw.WriteLine("      <ICMSSN102>");
                                    sw.WriteLine("      <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("      <CSOSN>" + detProd[i, 18] + "</CSOSN>");
									sw.WriteLine("      </ICMSSN102>");
								}
								else if (detProd[i, 18] == "201")
								{
									sw.WriteLine("      <ICMSSN201>");
                                    sw.WriteLine("      <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("      <CSOSN>201</CSOSN>");
									sw.WriteLine("      <modBCST>" + detProd[i, 46] + "</modBCST>");
									if (detProd[i, 47] != string.Empty && Convert.ToDouble(detProd[i, 47]) > 0)
									{
										sw.WriteLine("\t\t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
									}
									if (detProd[i, 48] != string.Empty && Convert.ToDouble(detProd[i, 48]) > 0)
									{
										sw.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
									}
									sw.WriteLine("      <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
									sw.WriteLine("      <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
									sw.WriteLine("      <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
									if (!string.IsNullOrEmpty(detProd[i, 192]))
									{
										sw.WriteLine("\t\t\t<vBCFCPST>" + util.FormataValor(detProd[i,192] , 2) + "</vBCFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 193]))
									{
										sw.WriteLine("\t\t\t<pFCPST>" + util.FormataValor(detProd[i,193] , 2) + "</pFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 194]))
									{
										sw.WriteLine("\t\t\t<vFCPST>" + util.FormataValor(detProd[i,194] , 2) + "</vFCPST>");
									}
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 80] != string.Empty)
									{
										sw.WriteLine("      <pCredSN>" + util.FormataValor(detProd[i, 80], 2) + "</pCredSN>");
									}
									if (detProd[i, 81] != string.Empty)
									{
										sw.WriteLine("      <vCredICMSSN>" + util.FormataValor(detProd[i, 81], 2) + "</vCredICMSSN>");
									}
									sw.WriteLine("      </ICMSSN201>");
								}
								else if (detProd[i, 18] == "202" || detProd[i, 18] == "203")
								{
									sw.WriteLine("      <ICMSSN202>");
                                    sw.WriteLine("        <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("        <CSOSN>" + detProd[i, 18] + "</CSOSN>");
									sw.WriteLine("        <modBCST>" + detProd[i, 46] + "</modBCST>");
									if (detProd[i, 47] != string.Empty && Convert.ToDouble(detProd[i, 47]) > 0)
									{
										sw.WriteLine("\t\t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
									}
									if (detProd[i, 48] != string.Empty && Convert.ToDouble(detProd[i, 48]) > 0)
									{
										sw.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
									}
									sw.WriteLine("        <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
									sw.WriteLine("        <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
									sw.WriteLine("        <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
									if (!string.IsNullOrEmpty(detProd[i, 192]))
									{
										sw.WriteLine("\t\t\t<vBCFCPST>" + util.FormataValor(detProd[i,192] , 2) + "</vBCFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 193]))
									{
										sw.WriteLine("\t\t\t<pFCPST>" + util.FormataValor(detProd[i,193] , 2) + "</pFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 194]))
									{
										sw.WriteLine("\t\t\t<vFCPST>" + util.FormataValor(detProd[i,194] , 2) + "</vFCPST>");
									}
									sw.WriteLine("      </ICMSSN202>");
								}
								else if (detProd[i, 18] == "500")
								{
									sw.WriteLine("      <ICMSSN500>");
                                    sw.WriteLine("        <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("        <CSOSN>500</CSOSN>");
									if (!string.IsNullOrEmpty(detProd[i, 49]))
									{
										sw.WriteLine("        <vBCSTRet>" + util.FormataValor(detProd[i, 49], 2) + "</vBCSTRet>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 198]))
									{
										sw.WriteLine("        <pST>" + util.FormataValor(detProd[i, 198], 2) + "</pST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 204]))
									{
										sw.WriteLine("       <vICMSSubstituto>" + util.FormataValor(detProd[i, 204], 2) + "</vICMSSubstituto>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 51]))
									{
										sw.WriteLine("        <vICMSSTRet>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSSTRet>");
									}
									if (detProd[i, 199] + detProd[i, 196] + detProd[i, 197] != string.Empty)
									{
										sw.WriteLine("       <vBCFCPSTRet>" + util.FormataValor(detProd[i, 199], 2) + "</vBCFCPSTRet>");
										sw.WriteLine("       <pFCPSTRet>" + util.FormataValor(detProd[i, 196], 2) + "</pFCPSTRet>");
										sw.WriteLine("       <vFCPSTRet>" + util.FormataValor(detProd[i, 197], 2) + "</vFCPSTRet>");
									}
									sw.WriteLine("      </ICMSSN500>");
								}
								else if (detProd[i, 18] == "900")
								{
									sw.WriteLine("      <ICMSSN900>");
                                    sw.WriteLine("        <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("        <CSOSN>" + detProd[i, 18] + "</CSOSN>");
									if (detProd[i, 19] != string.Empty)
									{
										sw.WriteLine("         <modBC>" + detProd[i, 19] + "</modBC>");
									}
									if (detProd[i, 20] != string.Empty)
									{
										sw.WriteLine("         <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
									}
									if (detProd[i, 52] != string.Empty)
									{
										sw.WriteLine("       <pRedBC>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBC>");
									}
									if (detProd[i, 21] != string.Empty)
									{
										sw.WriteLine("          <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
									}
									if (detProd[i, 22] != string.Empty)
									{
										sw.WriteLine("          <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
									}
									if (detProd[i, 46] != string.Empty)
									{
										sw.WriteLine("\t  \t\t<modBCST>" + detProd[i, 46] + "</modBCST>");
									}
									if (detProd[i, 47] != string.Empty && Convert.ToDouble(detProd[i, 47]) > 0)
									{
										sw.WriteLine("\t\t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
									}
									if (detProd[i, 48] != string.Empty && Convert.ToDouble(detProd[i, 48]) > 0)
									{
										sw.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
									}
									if (detProd[i, 49] != string.Empty)
									{
										sw.WriteLine("        <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
									}
									if (detProd[i, 50] != string.Empty)
									{
										sw.WriteLine("          <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
									}
									if (detProd[i, 51] != string.Empty)
									{
										sw.WriteLine("          <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 192]))
									{
										sw.WriteLine("\t\t\t<vBCFCPST>" + util.FormataValor(detProd[i,192] , 2) + "</vBCFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 193]))
									{
										sw.WriteLine("\t\t\t<pFCPST>" + util.FormataValor(detProd[i,193] , 2) + "</pFCPST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 194]))
									{
										sw.WriteLine("\t\t\t<vFCPST>" + util.FormataValor(detProd[i,194] , 2) + "</vFCPST>");
									}
									if (detProd[i, 80] != string.Empty)
									{
										sw.WriteLine("          <pCredSN>" + detProd[i, 80] + "</pCredSN>");
									}
									if (detProd[i, 81] != string.Empty)
									{
										sw.WriteLine("          <vCredICMSSN>" + detProd[i, 81] + "</vCredICMSSN>");
									}
									sw.WriteLine("      </ICMSSN900>");
								}
								else
								{
									sw.WriteLine("      <ICMSSN102>");
                                    sw.WriteLine("      <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("      <CSOSN>" + detProd[i, 18] + "</CSOSN>");
									sw.WriteLine("      </ICMSSN102>");
								}
								// The ICMSST group (ST repass) is written only when columns 49, 51
								// and 142 to 145 are all filled, whatever the CST was above. It
								// reuses the retained-ST values from columns 49 and 51.
								if (!string.IsNullOrEmpty(detProd[i, 49]) && !string.IsNullOrEmpty(detProd[i, 51]) && !string.IsNullOrEmpty(detProd[i, 142]) && !string.IsNullOrEmpty(detProd[i, 143]) && !string.IsNullOrEmpty(detProd[i, 144]) && !string.IsNullOrEmpty(detProd[i, 145]))
								{
									sw.WriteLine("                  <ICMSST>");
                                    sw.WriteLine("                      <orig>" + detProd[i, 17] + "</orig>");
                                    sw.WriteLine("                      <CST>" + detProd[i, 18] + "</CST>");
									sw.WriteLine("                      <vBCSTRet>" + util.FormataValor(detProd[i, 49], 2) + "</vBCSTRet>");
									if (!string.IsNullOrEmpty(detProd[i, 198]))
									{
										sw.WriteLine("        <pST>" + util.FormataValor(detProd[i, 198], 2) + "</pST>");
									}
									if (!string.IsNullOrEmpty(detProd[i, 204]))
									{
										sw.WriteLine("       <vICMSSubstituto>" + util.FormataValor(detProd[i, 204], 2) + "</vICMSSubstituto>");
									}
									sw.WriteLine("                      <vICMSSTRet>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSSTRet>");
									//Se o campo estiver preenchido entao eh gerada esta tag no arquivo XML
									if (detProd[i, 199] != string.Empty)
									{
										sw.WriteLine("       <vBCFCPSTRet>" + util.FormataValor(detProd[i, 199], 2) + "</vBCFCPSTRet>");
									}
									if (detProd[i, 196] != string.Empty)
									{
										sw.WriteLine("       <pFCPSTRet>" + util.FormataValor(detProd[i, 196], 2) + "</pFCPSTRet>");
									}
									if (detProd[i, 197] != string.Empty)
									{
										sw.WriteLine("       <vFCPSTRet>" + util.FormataValor(detProd[i, 197], 2) + "</vFCPSTRet>");
									}
									sw.WriteLine("                      <vBCSTDest>" + util.FormataValor(detProd[i, 142], 2) + "</vBCSTDest>");
									sw.WriteLine("                      <vICMSSTDest>" + util.FormataValor(detProd[i, 143], 2) + "</vICMSSTDest>");
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 200] != string.Empty)
									{
										sw.WriteLine("       <pRedBCEfet>" + util.FormataValor(detProd[i, 200], 2) + "</pRedBCEfet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 201] != string.Empty)
									{
										sw.WriteLine("       <vBCEfet>" + util.FormataValor(detProd[i, 201], 2) + "</vBCEfet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 202] != string.Empty)
									{
										sw.WriteLine("       <pICMSEfet>" + util.FormataValor(detProd[i, 202], 2) + "</pICMSEfet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 203] != string.Empty)
									{
										sw.WriteLine("       <vICMSEfet>" + util.FormataValor(detProd[i, 203], 2) + "</vICMSEfet>");
									}
									//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (detProd[i, 144] != string.Empty)
									{
										sw.WriteLine("                      <vICMSUFDest>" + util.FormataValor(detProd[i, 144], 2) + "</vICMSUFDest>");
									}
									if (detProd[i, 145] != string.Empty)
									{
										sw.WriteLine("                      <vICMSUFRemet>" + util.FormataValor(detProd[i, 145], 2) + "</vICMSUFRemet>");
									}
									sw.WriteLine("                  </ICMSST>");
								}
								sw.WriteLine("\t\t\t\t</ICMS>");
								//Se o campo estiver preenchido entao esta tag eh gerada no arquivo XML
								if (!string.IsNullOrEmpty(detProd[i, 25]) && !string.IsNullOrEmpty(detProd[i, 26]) && detProd[i, 25] != "0" && detProd[i, 26] != "0")
								{
									sw.WriteLine("\t <IPI>");
									// clEnq exists only in layout 3.10.
									if (Registro.GetValue("VerProc").ToString() == "3.10")
									{
										sw.WriteLine("      <clEnq>" + detProd[i, 87] + "</clEnq>");
									}
                                    if (!string.IsNullOrEmpty(detProd[i, 88]))
                                    {
                                        sw.WriteLine("      <CNPJProd>" + detProd[i, 88] + "</CNPJProd>");
                                    }
                                    if (!string.IsNullOrEmpty(detProd[i, 89]))
                                    {
                                        sw.WriteLine("      <cSelo>" + detProd[i, 89] + "</cSelo>");
                                    }
                                    if (!string.IsNullOrEmpty(detProd[i, 90]))
                                    {
                                        sw.WriteLine("      <qSelo>" + detProd[i, 90] + "</qSelo>");
                                    }
                                    //Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
									if (!string.IsNullOrEmpty(detProd[i, 91]))
									{
										sw.WriteLine("      <cEnq>" + detProd[i, 91] + "</cEnq>");
									}
									// CST 00, 49, 50 and 99 are taxed IPI. If a unit quantity is
									// given (column 78), the value is per unit (qUnid × vUnid).
									// Otherwise it is base × rate (columns 24 and 25). All other
									// CSTs get IPINT with the CST only.
									if (detProd[i, 23] == "00" || detProd[i, 23] == "49" || detProd[i, 23] == "50" || detProd[i, 23] == "99")
									{
										sw.WriteLine("       <IPITrib>");
										sw.WriteLine("        <CST>" + detProd[i, 23] + "</CST>");
										if (!string.IsNullOrEmpty(detProd[i, 78]))
										{
											sw.WriteLine("        <qUnid>" + util.FormataValor(detProd[i, 78], 4) + "</qUnid>");
											sw.WriteLine("        <vUnid>" + util.FormataValor(detProd[i, 79], 4) + "</vUnid>");
										}
										else
										{
											sw.WriteLine("        <vBC>" + util.FormataValor(detProd[i, 24], 2) + "</vBC>");
											sw.WriteLine("        <pIPI>" + util.FormataValor(detProd[i, 25], 2) + "</pIPI>");
										}
										sw.WriteLine("        <vIPI>" + util.FormataValor(detProd[i, 26], 2) + "</vIPI>");
										sw.WriteLine("       </IPITrib>");
									}
									else
									{
										sw.WriteLine("       <IPINT>");
										sw.WriteLine("        <CST>" + detProd[i, 23] + "</CST>");
										sw.WriteLine("       </IPINT>");
									}
									sw.WriteLine("\t\t\t</IPI>");
								}
								// II (import tax) is written only when its value, column 29, is
								// present and not "0".
								if (!string.IsNullOrEmpty(detProd[i, 29]) && detProd[i, 29] != "0")
                                {
                                    sw.WriteLine("     <II>");
                                    sw.WriteLine("      <vBC>" + util.FormataValor(detProd[i, 27], 2) + "</vBC>");
                                    sw.WriteLine("      <vDespAdu>" + util.FormataValor(detProd[i, 28], 2) + "</vDespAdu>");
                                    sw.WriteLine("      <vII>" + util.FormataValor(detProd[i, 29], 2) + "</vII>");
                                    sw.WriteLine("      <vIOF>" + util.FormataValor(detProd[i, 30], 2) + "</vIOF>");
                                    sw.WriteLine("     </II>");
                                }
                            }
							
								sw.WriteLine("     <PIS>");
								// PIS CST 01/02 uses base × rate. 03 uses quantity × unit rate
								// (columns 77 and 45). 04 to 09 are non-taxed with the CST only.
								// Any other CST, including empty, goes to PISOutr.
								if (detProd[i, 31] == "01" || detProd[i, 31] == "02")
								{
									//Se o CST for igual a 01 ou 02 entao eh usado o formato PISAliq que tem aliquota
									//para o calculo do PIS													
									sw.WriteLine("      <PISAliq>");
									sw.WriteLine("       <CST>" + detProd[i, 31] + "</CST>");
									sw.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 32], 2) + "</vBC>");
									sw.WriteLine("       <pPIS>" + util.FormataValor(detProd[i, 33], 2) + "</pPIS>");
									sw.WriteLine("       <vPIS>" + util.FormataValor(detProd[i, 34], 2) + "</vPIS>");
									sw.WriteLine("      </PISAliq>");
								}
								else if (detProd[i, 31] == "03")
								{
									sw.WriteLine("      <PISQtde>");
									sw.WriteLine("          <CST>" + detProd[i,31] + "</CST>");
									sw.WriteLine("          <qBCProd>" + util.FormataValor(detProd[i,77],4) + "</qBCProd>");
									sw.WriteLine("          <vAliqProd>"+util.FormataValor(detProd[i,45],4)+"</vAliqProd>");
									sw.WriteLine("          <vPIS>" + util.FormataValor(detProd[i,34],2) + "</vPIS>");
									sw.WriteLine("      </PISQtde>");
								}
								else if (detProd[i, 31] == "04" || detProd[i, 31] == "05" || detProd[i, 31] == "06" || detProd[i, 31] == "07" || detProd[i, 31] == "08" || detProd[i, 31] == "09")
								{
									//Se o CST for de 04 a 09 entao eh gerada a tag PISNT que serve para informacoes 
									//acerta de pessoa juridica nao tributada										
									sw.WriteLine("      <PISNT>");
									sw.WriteLine("       <CST>" + detProd[i, 31] + "</CST>");
									sw.WriteLine("      </PISNT>");
								}
								else
								{
									sw.WriteLine("      <PISOutr>");
									sw.WriteLine("          <CST>" + detProd[i,31] + "</CST>");
									// In PISOutr a filled base (column 32) selects the rate form.
									// Otherwise a filled quantity (column 7) selects the quantity
									// form. If both are empty, only CST and vPIS are written.
									if (detProd[i,32] != string.Empty)
									{
										sw.WriteLine("          <vBC>" + util.FormataValor(detProd[i, 32], 2) + "</vBC>");
										sw.WriteLine("          <pPIS>" + util.FormataValor(detProd[i, 33], 2) + "</pPIS>");
									}
									else if (detProd[i,7] != string.Empty)
									{
										sw.WriteLine("          <qBCProd>" + util.FormataValor(detProd[i,77],4) + "</qBCProd>");
										sw.WriteLine("          <vAliqProd>" + util.FormataValor(detProd[i, 45], 4) + "</vAliqProd>");
									}
									sw.WriteLine("          <vPIS>" + util.FormataValor(detProd[i,34],2) + "</vPIS>");
									sw.WriteLine("      </PISOutr>");
								}
								sw.WriteLine("     </PIS>");
							//Se o campo estiver preenchido na nota entao esta tag eh gerada
							if (detProd[i,56] != string.Empty && Convert.ToDouble(detProd[i,56]) > 0)
							{
								sw.WriteLine("     <PISST>");
								// A filled base (column 54) selects the rate form, else the quantity form.
								if (detProd[i,54] != string.Empty)
								{
									sw.WriteLine("\t\t\t<vBC>" + util.FormataValor(detProd[i,54],2) + "</vBC>");
									sw.WriteLine("\t\t\t<pPIS>" + util.FormataValor(detProd[i,55],2) + "</pPIS>");
								}
								else
								{
									sw.WriteLine("          <qBCProd>" + util.FormataValor(detProd[i,77],4) + "</qBCProd>");
									sw.WriteLine("          <vAliqProd>" + util.FormataValor(detProd[i,45],4) + "</vAliqProd>");
								}
								sw.WriteLine("\t\t\t<vPIS>" + util.FormataValor(detProd[i,56],2) + "</vPIS>");
								sw.WriteLine("     </PISST>");
							}
								sw.WriteLine("     <COFINS>");
								//Se o CST for 01 ou 02 entao usa o formato COFINSAliq que tem Aliquota como base para o calculo do cofins
								if (detProd[i,35] == "01" || detProd[i,35] == "02")
								{
									sw.WriteLine("      <COFINSAliq>");
									sw.WriteLine("       <CST>" + detProd[i, 35] + "</CST>");
									sw.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 36], 2) + "</vBC>");
									sw.WriteLine("       <pCOFINS>" + util.FormataValor(detProd[i, 37], 2) + "</pCOFINS>");
									sw.WriteLine("       <vCOFINS>" + util.FormataValor(detProd[i, 38], 2) + "</vCOFINS>");
									sw.WriteLine("      </COFINSAliq>");
								}
								//Se o CST for 03 entao usa o formato COFINSQtde que tem o valor efetivo de operacao como base para o calculo
								else if (detProd[i,35] == "03")
								{
									sw.WriteLine("      <COFINSQtde>");
									sw.WriteLine("       <CST>" + detProd[i, 35] + "</CST>");
									sw.WriteLine("       <qBCProd>" + util.FormataValor(detProd[i,97],4) + "</qBCProd>");
									sw.WriteLine("       <vAliqProd>" + util.FormataValor(detProd[i,44],4) + "</vAliqProd>");
									sw.WriteLine("       <vCOFINS>" + util.FormataValor(detProd[i, 38], 2) + "</vCOFINS>");
									sw.WriteLine("      </COFINSQtde>");
								}
								//Se o CST for 04 05 06 ou 07, 08 ou 09 entao gera a tag COFINSNT que serve para informacoes de pessoas juridicas nao tributadas
								else if (detProd[i,35] == "04" || detProd[i,35] == "05" || detProd[i,35] == "06" || detProd[i,35] == "07" || detProd[i,35] == "08" || detProd[i,35] == "09")
								{
									sw.WriteLine("      <COFINSNT>");
									sw.WriteLine("       <CST>" + detProd[i, 35] + "</CST>");
									sw.WriteLine("      </COFINSNT>");
								}
								else
								{
									sw.WriteLine("      <COFINSOutr>");
									sw.WriteLine("       <CST>" + detProd[i,35] + "</CST>");
									if (detProd[i,36] != "")
									{
										sw.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 36], 2) + "</vBC>");
										sw.WriteLine("       <pCOFINS>" + util.FormataValor(detProd[i, 37], 2) + "</pCOFINS>");
									}
									else if (detProd[i,7] != "")
									{
										sw.WriteLine("       <qBCProd>" + util.FormataValor(detProd[i,97],4) + "</qBCProd>");
										sw.WriteLine("       <vAliqProd>" + util.FormataValor(detProd[i,44],4) + "</vAliqProd>");
									}
									sw.WriteLine("       <vCOFINS>" + util.FormataValor(detProd[i,38],2) + "</vCOFINS>");
									sw.WriteLine("      </COFINSOutr>");
								}
								sw.WriteLine("     </COFINS>");
							//Se o campo estiver preenchido entao esta tag eh gerada no arquivo XML
							if (detProd[i,59] != string.Empty && Convert.ToDouble(detProd[i,59]) > 0)
							{
								sw.WriteLine("     <COFINSST>");
								// A filled base (column 57) selects the rate form, else the quantity form.
								if (detProd[i,57] != string.Empty)
								{
									sw.WriteLine("\t\t     <vBC>" + util.FormataValor(detProd[i,57],2) + "</vBC>");
									sw.WriteLine("\t\t     <pCOFINS>" + util.FormataValor(detProd[i,58],2) + "</pCOFINS>");
								}
								else
								{
									sw.WriteLine("           <qBCProd>" +util.FormataValor(detProd[i,97],4)+ "</qBCProd>");
									sw.WriteLine("           <vAliqProd>" + util.FormataValor(detProd[i,44],4) + "</vAliqProd>");
								}
								sw.WriteLine("\t\t     <vCOFINS>" + util.FormataValor(detProd[i,59],2) + "</vCOFINS>");
								sw.WriteLine("     </COFINSST>");
							}
							//'Se as informacoes estiverem preenchidas na nota entao gera a tag referente ao ICMS para produtos destinatario
							if (!string.IsNullOrEmpty(detProd[i, 147]) && !string.IsNullOrEmpty(detProd[i, 149]) && !string.IsNullOrEmpty(detProd[i, 150]) && !string.IsNullOrEmpty(detProd[i, 151]) && !string.IsNullOrEmpty(detProd[i, 153]) && !string.IsNullOrEmpty(detProd[i, 154]))
							{
								sw.WriteLine("          <ICMSUFDest>");
								sw.WriteLine("              <vBCUFDest>" + util.FormataValor(detProd[i, 147], 2) + "</vBCUFDest>");
								if (!string.IsNullOrEmpty(detProd[i, 179]))
								{
									sw.WriteLine("              <vBCFCPUFDest>" + util.FormataValor(detProd[i, 179], 2) + "</vBCFCPUFDest>");
								}
								if (!string.IsNullOrEmpty(detProd[i, 148]))
								{
									sw.WriteLine("              <pFCPUFDest>" + util.FormataValor(detProd[i, 148], 2) + "</pFCPUFDest>");
								}
								sw.WriteLine("              <pICMSUFDest>" + util.FormataValor(detProd[i, 149], 2) + "</pICMSUFDest>");
								sw.WriteLine("              <pICMSInter>" + util.FormataValor(detProd[i, 150], 2) + "</pICMSInter>");
								sw.WriteLine("              <pICMSInterPart>" + util.FormataValor(detProd[i, 151], 2) + "</pICMSInterPart>");
								if (!string.IsNullOrEmpty(detProd[i, 152]))
								{
									sw.WriteLine("              <vFCPUFDest>" + util.FormataValor(detProd[i, 152], 2) + "</vFCPUFDest>");
								}
								sw.WriteLine("              <vICMSUFDest>" + util.FormataValor(detProd[i, 153], 2) + "</vICMSUFDest>");
								sw.WriteLine("              <vICMSUFRemet>" + util.FormataValor(detProd[i, 154], 2) + "</vICMSUFRemet>");
								sw.WriteLine("          </ICMSUFDest>");
							}
							sw.WriteLine("\t\t\t</imposto>");
							//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
							if (ide[12] == "4" && detProd[i, 129] != string.Empty)
							{
								sw.WriteLine("     <impostoDevol>");
								sw.WriteLine("      <pDevol>" + detProd[i, 129] + "</pDevol>");
								sw.WriteLine("      <IPI>");
								sw.WriteLine("      <vIPIDevol>" + detProd[i, 131] + "</vIPIDevol></IPI>");
								sw.WriteLine("     </impostoDevol>");
							}
							//Se o campo estiver preenchido na nota entao eh gerada esta tag no arquivo XML
							if (detProd[i,53] != string.Empty)
							{
								sw.WriteLine("<infAdProd>" + detProd[i, 53] + "</infAdProd>");
							}
							sw.WriteLine("\t\t</det>");
						}
						sw.WriteLine("\t\t<total>");
						sw.WriteLine("\t\t\t<ICMSTot>");
						sw.WriteLine("\t\t\t\t<vBC>" + util.FormataValor(total[0], 2) + "</vBC>");
						sw.WriteLine("\t\t\t\t<vICMS>" + util.FormataValor(total[1], 2) + "</vICMS>");
                        // The optional totals sit between fixed tags so the element order matches
                        // the layout. Moving a block changes the order in the XML.
                        if (!string.IsNullOrEmpty(total[27]))
                        {
                            sw.WriteLine("\t\t\t\t<vICMSDeson>" + util.FormataValor(total[27], 2) + "</vICMSDeson>");
                        }
						if (!string.IsNullOrEmpty(total[37]))
						{
							sw.WriteLine("\t\t\t\t<vFCPUFDest>" + util.FormataValor(total[37], 2) + "</vFCPUFDest>");
						}
						if (!string.IsNullOrEmpty(total[35]))
						{
							sw.WriteLine("              <vICMSUFDest>" + util.FormataValor(total[35], 2) + "</vICMSUFDest>");
						}
						if (!string.IsNullOrEmpty(total[36]))
						{
							sw.WriteLine("              <vICMSUFRemet>" + util.FormataValor(total[36], 2) + "</vICMSUFRemet>");
						}
						if (!string.IsNullOrEmpty(total[38]))
						{
							sw.WriteLine("\t\t\t\t<vFCP>" + util.FormataValor(total[38], 2) + "</vFCP>");
						}

						sw.WriteLine("\t\t\t\t<vBCST>" + util.FormataValor(total[2], 2) + "</vBCST>");
                        sw.WriteLine("\t\t\t\t<vST>" + util.FormataValor(total[3], 2) + "</vST>");
						if (!string.IsNullOrEmpty(total[39]))
						{
							sw.WriteLine("\t\t\t\t<vFCPST>" + util.FormataValor(total[39], 2) + "</vFCPST>");
						}
						if (!string.IsNullOrEmpty(total[40]))
						{
							sw.WriteLine("\t\t\t\t<vFCPSTRet>" + util.FormataValor(total[40], 2) + "</vFCPSTRet>");
						}
						sw.WriteLine("\t\t\t\t<vProd>" + util.FormataValor(total[4], 2) + "</vProd>");
						sw.WriteLine("\t\t\t\t<vFrete>" + util.FormataValor(total[5], 2) + "</vFrete>");
						sw.WriteLine("\t\t\t\t<vSeg>" + util.FormataValor(total[6], 2) + "</vSeg>");
						sw.WriteLine("\t\t\t\t<vDesc>" + util.FormataValor(total[7], 2) + "</vDesc>");
						sw.WriteLine("\t\t\t\t<vII>" + util.FormataValor(total[8], 2) + "</vII>");
						sw.WriteLine("\t\t\t\t<vIPI>" + util.FormataValor(total[9], 2) + "</vIPI>");
						if (!string.IsNullOrEmpty(total[41]))
						{
							sw.WriteLine("\t\t\t\t<vIPIDevol>" + util.FormataValor(total[41], 2) + "</vIPIDevol>");
						}
						sw.WriteLine("\t\t\t\t<vPIS>" + util.FormataValor(total[10], 2) + "</vPIS>");
						sw.WriteLine("\t\t\t\t<vCOFINS>" + util.FormataValor(total[11], 2) + "</vCOFINS>");
						sw.WriteLine("\t\t\t\t<vOutro>" + util.FormataValor(total[12], 2) + "</vOutro>");
						sw.WriteLine("\t\t\t\t<vNF>" + util.FormataValor(total[13], 2) + "</vNF>");
						if (!string.IsNullOrEmpty(total[26]))
						{
                            //Novo Campo da reforma Tributaria// 132
							sw.WriteLine("\t\t\t\t<vTotTrib>" + util.FormataValor(total[26], 2) + "</vTotTrib>");
						}
						sw.WriteLine("\t\t\t</ICMSTot>");
						//Se os campos estiverem preenchidos na nota entao eh gerada esta tag no arquivo XML
						if (total[14] != string.Empty && Convert.ToDouble(total[14]) > 0)
						{
							sw.WriteLine("\t\t\t<ISSQNtot>");
							if (total[14] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<vServ>" + util.FormataValor(total[14], 2) + "</vServ>");
							}
							if (total[15] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<vBC>" + util.FormataValor(total[15], 2) + "</vBC>");
							}
							if (total[16] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<vISS>" + util.FormataValor(total[16], 2) + "</vISS>");
							}
							if (total[17] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<vPIS>" + util.FormataValor(total[17], 2) + "</vPIS>");
							}
							if (total[18] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<vCOFINS>" + util.FormataValor(total[18], 2) + "</vCOFINS>");
							}
							// dCompet is always written inside ISSQNtot, even when total[28] is
							// empty.
							sw.WriteLine("<dCompet>" + total[28] + "</dCompet>");
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (total[29] != string.Empty)
							{
								sw.WriteLine("<vDeducao>" + util.FormataValor(total[29], 2) + "</vDeducao>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (total[30] != string.Empty)
							{
								sw.WriteLine("<vOutro>" + util.FormataValor(total[30], 2) + "</vOutro>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (total[31] != string.Empty)
							{
								sw.WriteLine("<vDescIncond>" + util.FormataValor(total[31], 2) + "</vDescIncond>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (total[32] != string.Empty)
							{
								sw.WriteLine("<vDescCond>" + util.FormataValor(total[32], 2) + "</vDescCond>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (total[33] != string.Empty)
							{
								sw.WriteLine("<vISSRet>" + util.FormataValor(total[33], 2) + "</vISSRet>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (total[34] != string.Empty)
							{
								sw.WriteLine("<cRegTrib>" + total[34] + "</cRegTrib>");
							}
							sw.WriteLine("\t\t\t</ISSQNtot>");
						}
						//Geracao do campo PIS/COFINS... retencoes
						if (total[19] + total[20] + total[21] + total[22] + total[23] + total[24] + total[25] != "")
						{
							sw.WriteLine("    <retTrib>");
							if (total[19] != string.Empty)
							{
								sw.WriteLine("     <vRetPIS>" + util.FormataValor(total[19], 2) + "</vRetPIS>");
							}
							if (total[20] != string.Empty)
							{
								sw.WriteLine("     <vRetCOFINS>" + util.FormataValor(total[20], 2) + "</vRetCOFINS>");
							}
							if (total[21] != string.Empty)
							{
								sw.WriteLine("     <vRetCSLL>" + util.FormataValor(total[21], 2) + "</vRetCSLL>");
							}
							if (total[22] != string.Empty)
							{
								sw.WriteLine("     <vBCIRRF>" + util.FormataValor(total[22], 2) + "</vBCIRRF>");
							}
							if (total[23] != string.Empty)
							{
								sw.WriteLine("     <vIRRF>" + util.FormataValor(total[23], 2) + "</vIRRF>");
							}
							if (total[24] != string.Empty)
							{
								sw.WriteLine("     <vBCRetPrev>" + util.FormataValor(total[24], 2) + "</vBCRetPrev>");
							}
							if (total[25] != string.Empty)
							{
								sw.WriteLine("     <vRetPrev>" + util.FormataValor(total[25], 2) + "</vRetPrev>");
							}
							sw.WriteLine("    </retTrib>");
						}
						sw.WriteLine("\t\t</total>");
						sw.WriteLine("\t\t<transp>");
						//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML caso contrario eh gerado o campo preenchido como 0
						if (transp[0] == string.Empty)
						{
							sw.WriteLine("\t\t\t<modFrete>0</modFrete>");
						}
						else
						{
							sw.WriteLine("\t\t\t<modFrete>" + transp[0] + "</modFrete>");
						}
						// Carrier data is written when the five fields together are longer than 5
						// characters. For example "SP" alone (length 2) is not enough.
						if (transp[1].Length + transp[2].Length + transp[3].Length + transp[4].Length + transp[5].Length > 5)
						{
							sw.WriteLine("\t\t\t<transporta>");
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (transp[1] != string.Empty)
							{
								if (util.LimpaTexto(transp[1]).Length > 11)
								{
									sw.WriteLine("\t\t\t\t<CNPJ>" + util.LimpaTexto(transp[1]) + "</CNPJ>");
								}
								else
								{
									sw.WriteLine("\t\t\t\t<CPF>" + util.LimpaTexto(transp[1]) + "</CPF>");
								}
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (transp[2] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<xNome>" + util.CortaTexto(util.LimpaTexto(transp[2]), 60) + "</xNome>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (transp[3] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<IE>" + util.LimpaTexto(transp[3]) + "</IE>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (transp[4] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<xEnder>" + util.LimpaTexto(transp[4]) + "</xEnder>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (transp[5] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<xMun>" + util.LimpaTexto(transp[5]) + "</xMun>");
							}
							//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
							if (transp[6] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<UF>" + transp[6] + "</UF>");
							}

							sw.WriteLine("\t\t\t</transporta>");
						}
						//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
						if (transp[16] + transp[17] + transp[18] != string.Empty)
						{

							sw.WriteLine("\t\t\t<retTransp>");
							sw.WriteLine("\t\t\t\t<vServ>" + transp[16] + "</vServ>");
							sw.WriteLine("\t\t\t\t<vBCRet>" + transp[17] + "</vBCRet>");
							sw.WriteLine("\t\t\t\t<pICMSRet>" + transp[18] + "</pICMSRet>");
							sw.WriteLine("\t\t\t\t<vICMSRet>" + transp[19] + "</vICMSRet>");
							sw.WriteLine("\t\t\t\t<CFOP>" + transp[20] + "</CFOP>");
							sw.WriteLine("\t\t\t\t<cMunFG>" + transp[21] + "</cMunFG>");
							sw.WriteLine("\t\t\t</retTransp>");
						}
						//Se os campos da balsa estiverem preenchidos na nota entao eh gerado este campo no arquivo XML
						if (transp[25] != string.Empty)
						{
							sw.WriteLine("\t\t\t\t<balsa>" + transp[25] + "</balsa>");
							//Se os campos do vagao estiverem preenchidos na nota entao eh gerado este campo no arquivo XML
						}
						else if (transp[26] != string.Empty)
						{
							sw.WriteLine("\t\t\t\t<vagao>" + transp[26] + "</vagao>");
							//Se os campos da placa do veiculo estiverem preenchidos na  nota entao eh gerado este campo no arquivo XML
						}
						else if (util.LimpaTexto(transp[7]) != string.Empty)
						{
							sw.WriteLine("\t\t\t<veicTransp>");
							sw.WriteLine("\t\t\t\t<placa>" + util.LimpaTexto(transp[7]) + "</placa>");
							sw.WriteLine("\t\t\t\t<UF>" + transp[8] + "</UF>");
							if (transp[15] != string.Empty)
							{
								sw.WriteLine("\t\t\t\t<RNTC>" + transp[15].Trim() + "</RNTC>");
							}
							sw.WriteLine("\t\t\t</veicTransp>");
						}
						// Volume lists are parallel ";" lists in transp[9] to transp[14] and
						// transp[27]. The loop counts entries in the gross-weight list, so every
						// other list needs at least as many entries. A slot where everything is
						// empty is skipped.
						if (transp[9] + transp[10] + transp[11] + transp[12] + transp[13] + transp[14] + transp[27] != string.Empty)
						{
							//'Verifica se o campo foi preenchido na nota, eh gerado este campo no arquivo XML
							string[] arrquantidade = transp[9].Split(';');
							string[] arrespecie = transp[10].Split(';');
							string[] arrmarca = transp[11].Split(';');
							string[] arrvolume = transp[12].Split(';');
							string[] arrPesoLiquido = transp[13].Split(';');
							string[] arrPesoBruto = transp[14].Split(';');
							string[] arrLacreVol = transp[27].Split(';');

							for (int an = 0; an < arrPesoBruto.Length; an++)
							{
								if (arrquantidade[an] + arrespecie[an] + arrmarca[an] + arrvolume[an] + arrPesoLiquido[an] + arrPesoBruto[an] + arrLacreVol[an] != string.Empty)
								{
									sw.WriteLine("\t\t\t<vol>");
									//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
									if (arrquantidade[an] != string.Empty)
									{
										sw.WriteLine("\t\t\t\t<qVol>" + arrquantidade[an] + "</qVol>");
									}
									//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
									if (arrespecie[an] != string.Empty)
									{
										sw.WriteLine("\t\t\t\t<esp>" + util.CortaTexto(arrespecie[an], 60) + "</esp>");
									}
									//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
									if (arrmarca[an] != string.Empty)
									{
										sw.WriteLine("\t\t\t\t<marca>" + util.CortaTexto(arrmarca[an], 60) + "</marca>");
									}
									//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
									if (arrvolume[an] != string.Empty)
									{
										sw.WriteLine("\t\t\t\t<nVol>" + arrvolume[an] + "</nVol>");
									}
									//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
									if (arrPesoLiquido[an] != string.Empty)
									{
										// Weights use 3 decimals, e.g. "12.5" → "12.500".
										sw.WriteLine("\t\t\t\t<pesoL>" + util.FormataValor(arrPesoLiquido[an], 3) + "</pesoL>");
									}
									//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
									if (arrPesoBruto[an] != string.Empty)
									{
										sw.WriteLine("\t\t\t\t<pesoB>" + util.FormataValor(arrPesoBruto[an], 3) + "</pesoB>");
									}
									//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
									if (arrLacreVol[an] != string.Empty)
									{
										sw.WriteLine("<lacres>");
										sw.WriteLine("\t<nLacre>" + arrLacreVol[an] + "</nLacre>");
										sw.WriteLine("</lacres>");
									}
									sw.WriteLine("\t\t\t</vol>");
								}
							}
						}
						sw.WriteLine("\t\t</transp>");

						// Billing is written only for a net value other than empty or "0". fat
						// additionally needs nFat and vOrig.
						if (cobr[2] != string.Empty && cobr[2] != "0")
						{
							sw.WriteLine("\t\t<cobr>");
							//Se o campo estiver preenchido entao eh gerado este camp da tag fat
							if (!string.IsNullOrEmpty(cobr[0]) && !string.IsNullOrEmpty(cobr[1]) && !string.IsNullOrEmpty(cobr[2]))
							{
								sw.WriteLine("\t\t\t<fat>");
								//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
								if (!string.IsNullOrEmpty(cobr[0]))
								{
									sw.WriteLine("\t\t\t\t<nFat>" + cobr[0] + "</nFat>");
								}
								//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
								if (!string.IsNullOrEmpty(cobr[1]))
								{
									sw.WriteLine("\t\t\t\t<vOrig>" + util.FormataValor(cobr[1], 2) + "</vOrig>");
								}
								//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
								if (!string.IsNullOrEmpty(cobr[6]))
								{
									sw.WriteLine("\t\t\t\t<vDesc>" + util.FormataValor(cobr[6], 2) + "</vDesc>");
								}
								//Se o campo estiver preenchido na nota entao eh gerado este campo no arquivo XML
								if (!string.IsNullOrEmpty(cobr[2]))
								{
									sw.WriteLine("\t\t\t\t<vLiq>" + util.FormataValor(cobr[2], 2) + "</vLiq>");
								}
								sw.WriteLine("\t\t\t</fat>");
							}
							// Installments are parallel lists in cobr[3] to cobr[5]. Entry i of
							// nDup pairs with entry i of dVenc and vDup, and empty numbers are
							// skipped.
							string[] arr_nDup = cobr[3].Split(';');
							string[] arr_dVenc = cobr[4].Split(';');
							string[] arr_vDup = cobr[5].Split(';');

							//Se o campo estiver preenchido na nota entao essas informacoes sao geradas no arquivo XML
							for (int i = 0; i < arr_nDup.Length; i++)
							{
								if (arr_nDup[i] != "")
								{
									sw.WriteLine("\t\t\t<dup>");
									sw.WriteLine("\t\t\t\t<nDup>" + arr_nDup[i] + "</nDup>");
									sw.WriteLine("\t\t\t\t<dVenc>" + arr_dVenc[i] + "</dVenc>");
									sw.WriteLine("\t\t\t\t<vDup>" + util.FormataValor(arr_vDup[i], 2) + "</vDup>");
									sw.WriteLine("\t\t\t</dup>");
								}
							}
							sw.WriteLine("\t\t</cobr>");
						}

						// Pag.
                        string[] arr_tPag = pag[0].Split(';');
						string[] arr_vPag = pag[1].Split(';');
						string[] arr_tpIntegracao_CARD = pag[2].Split(';');
						string[] arr_CNPJ_CARD = pag[3].Split(';');
						string[] arr_tBand_CARD = pag[4].Split(';');
						string[] arr_cAut_CARD = pag[5].Split(';');
                        // Each pag field is a ";" list with one entry per payment, at the same
                        // positions. For example pag[0]="01;03" and pag[1]="50.00;120.00" give two
                        // detPag entries. arr_indPag is indexed without a length check, so pag[7]
                        // needs at least as many entries as pag[0].
                        string[] arr_indPag = pag[7].Split(';');


						// An empty pag[0] leaves out the whole pag group. The Split calls above
						// still run, and splitting an empty string gives one empty entry.
						if (!string.IsNullOrEmpty(pag[0]))
						{
							sw.WriteLine("\t\t<pag>");
							for (int i = 0; i < arr_tPag.Length; i++)
							{
								if (!string.IsNullOrEmpty(arr_tPag[i]))
								{
									sw.WriteLine("\t\t    <detPag>");

									if (arr_indPag[i] != string.Empty)
									{
										sw.WriteLine("\t\t\t<indPag>" + arr_indPag[i] + "</indPag>");
									}
                                    else if (!string.IsNullOrEmpty(ide[3]) && Registro.GetValue("VerProc").ToString() == "4.00")
                                    {
                                        sw.WriteLine("\t\t\t<indPag>" + ide[3] + "</indPag>");
                                    }
                                    

									// These length checks let vPag and the card lists be shorter
									// than tPag. A missing entry just omits the tag.
									if (i <= arr_tPag.Length - 1)
									{
										sw.WriteLine("\t\t\t\t<tPag>" + arr_tPag[i] + "</tPag>");
									}
									if (i <= arr_vPag.Length - 1)
									{
										sw.WriteLine("\t\t\t\t<vPag>" + arr_vPag[i] + "</vPag>");
									}
									// Only tPag "03" and "04" get a card group. Every other type
									// gets tPag and vPag only.
									if (arr_tPag[i] == "03" || arr_tPag[i] == "04")
									{
										sw.WriteLine("  <card>");
										if (i <= arr_tpIntegracao_CARD.Length - 1)
										{
											sw.WriteLine("      <tpIntegra>" + arr_tpIntegracao_CARD[i] + "</tpIntegra>");
										}
										if (i <= arr_CNPJ_CARD.Length - 1)
										{
											sw.WriteLine("      <CNPJ>" + arr_CNPJ_CARD[i] + "</CNPJ>");
										}
										if (i <= arr_tBand_CARD.Length - 1)
										{
											sw.WriteLine("      <tBand>" + arr_tBand_CARD[i] + "</tBand>");
										}
										if (i <= arr_cAut_CARD.Length - 1)
										{
											sw.WriteLine("      <cAut>" + arr_cAut_CARD[i] + "</cAut>");
										}
										sw.WriteLine("  </card>");
									}
									sw.WriteLine("\t\t    </detPag>");
								}
							}
							// vTroco is written once per pag group, after every detPag.
							if (!string.IsNullOrEmpty(pag[6]))
							{
								sw.WriteLine("      <vTroco>" + pag[6] + "</vTroco>");
							}
							sw.WriteLine("\t\t</pag>");
						}
						//Se o campo estiver preenchido entao essa informacao eh gerada no arquivo XML
						sw.WriteLine("\t\t<infAdic>");
						if (!string.IsNullOrEmpty(infAdic[0]))
						{
							// infAdFisco is cut to 250 characters after trimming.
							sw.WriteLine("\t\t\t<infAdFisco>" + SecurityElement.Escape(util.CortaTexto(infAdic[0].Trim(), 250)) + "</infAdFisco>");
						}
						//Se o campo estiver preenchido entao essa informacao eh gerada no arquivo XML
						if (!string.IsNullOrEmpty(infAdic[1]))
						{
							// Caso foi passado como informacao adicional varias linhas, eh gerado cada campo separado e com a
							// mesma tag
							if (infAdic[1].Contains("|"))
							{
								string[] infAdicional = infAdic[1].Split('|');
								for (int i = 0; i < infAdicional.Length; i++)
								{
									sw.WriteLine("\t\t\t<infCpl>" + SecurityElement.Escape(util.CortaTexto(infAdicional[i].Trim(), 5000)) + "</infCpl>");
								}
							}
							else
							{
								sw.WriteLine("\t\t\t<infCpl>" + SecurityElement.Escape(util.CortaTexto(infAdic[1].Trim(), 5000)) + "</infCpl>");
							}
						}
						//Se o campo estiver preenchido entao essa informacao eh gerada no arquivo XML
						if (infAdic[2].Trim() != string.Empty)
						{
							sw.WriteLine("<obsCont xCampo=\"Vendedor\">");
							sw.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[2].Trim()) + "</xTexto>");
							sw.WriteLine("</obsCont>");
						}
						//Se o campo estiver preenchido entao essa informacao eh gerada no arquivo XML
						if (infAdic[3].Trim() != string.Empty)
						{
							sw.WriteLine("<obsCont xCampo=\"Pedido\">");
							sw.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[3].Trim()) + "</xTexto>");
							sw.WriteLine("</obsCont>");
						}
						//Se o campo estiver preenchido entao essa informacao eh gerada no arquivo XML
						if (infAdic[4].Trim() != string.Empty)
						{
							sw.WriteLine("<obsCont xCampo=\"Outros\">");
							sw.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[4].Trim()) + "</xTexto>");
							sw.WriteLine("</obsCont>");
						}
						//Se os campos estiverem preenchidos entao essa informacao eh gerada no arquivo XML
						if (!string.IsNullOrEmpty(infAdic[5]) && !string.IsNullOrEmpty(infAdic[6]))
						{
							string[] arrProc = infAdic[5].Split(';');
							string[] arrIndProc = infAdic[6].Split(';');
                            //Menor tamanho para evitar erro
                            int tam = (arrProc.Length < arrIndProc.Length ? arrProc.Length : arrIndProc.Length);
                           
							for (int i = 0; i < tam; i++)
							{
								if (!string.IsNullOrEmpty(arrProc[i]))
								{
									sw.WriteLine("<ProcRef>");
									sw.WriteLine("  <nProc>" + arrProc[i].Trim() + "</nProc>");
									sw.WriteLine("  <indProc>" + arrIndProc[i].Trim() + "</indProc>");
									sw.WriteLine("</ProcRef>");
								}
							}
						}
						sw.WriteLine("\t\t</infAdic>");
						//Se o campo estiver preenchido entao essa informacao eh gerada no arquivo XML
						if (dest[15].Trim() != string.Empty)
						{
							sw.WriteLine("<exporta>");
							sw.WriteLine("  <UFSaidaPais>" + dest[15] + "</UFSaidaPais>");
							sw.WriteLine("  <xLocExporta>" + dest[16] + "</xLocExporta>");
							if (dest[39].Trim() != string.Empty)
							{
								sw.WriteLine("  <xLocDespacho>" + dest[39] + "</xLocDespacho>");
							}
							sw.WriteLine("</exporta>");
						}
						//Se os campos estiverem preenchidos entao essa informacao eh gerada no arquivo XML
						if (!string.IsNullOrEmpty(dest[17]) || !string.IsNullOrEmpty(dest[18]) || !string.IsNullOrEmpty(dest[19]))
						{
							sw.WriteLine("<compra>");
							//Se o campo estiver preenchido entao essa informacao eh gerada no arquivo XML
							if (dest[17] != string.Empty)
							{
								sw.WriteLine("   <xNEmp>" + dest[17] + "</xNEmp>");
							}
							//Se o campo estiver preenchido na nota entao essa informacao eh gerada no arquivo XML
							if (dest[18] != string.Empty)
							{
								sw.WriteLine("   <xPed>" + dest[18] + "</xPed>");
							}
							//Se o campo estiver preenchido na nota entao essa informacao eh gerada no arquivo XML
							if (dest[19] != string.Empty)
							{
								sw.WriteLine("   <xCont>" + dest[19] + "</xCont>");
							}
							sw.WriteLine("</compra>");
						}

						//Informacoes do Responsavel Tecnico
						var strResponsavelTecnicoCNPJ = util.ParametroConfig("CNPJ", "", @"nfe\RespTec");
						var strResponsavelTecnicoContato = util.ParametroConfig("xContato", "", @"nfe\RespTec");
						var strResponsavelTecnicoEmail = util.ParametroConfig("email", "", @"nfe\RespTec");

						if (strResponsavelTecnicoCNPJ != "" || strResponsavelTecnicoContato != "" || strResponsavelTecnicoEmail != "")
						{
							var strResponsavelTecnicoCSRT = util.ParametroConfig("CSRT", "", @"nfe\RespTec");
							var strResponsavelTecnicoFone = util.ParametroConfig("fone", "", @"nfe\RespTec");
							var strCSRTid = util.ParametroConfig("CSRTid", "", @"nfe\RespTec");

							// With tracing on, the contact's CNPJ is shown in a message box while
							// the file is still open.
							if (ativaTraceDados) { util.MostrarMensagem("CNPJ do Responsável Técnico:\r\n" + strResponsavelTecnicoCNPJ, "API NFeDLL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }

							sw.WriteLine("<infRespTec>");
							if (strResponsavelTecnicoCNPJ.Length > 11)
							{
								sw.WriteLine("          <CNPJ>" + strResponsavelTecnicoCNPJ + "</CNPJ>");
							}
							else if (strResponsavelTecnicoCNPJ.Length > 0)
							{
								sw.WriteLine("          <CPF>" + strResponsavelTecnicoCNPJ + "</CPF>");
							}
							if (strResponsavelTecnicoContato != "")
							{
								sw.WriteLine("          <xContato>" + strResponsavelTecnicoContato + "</xContato>");
							}
							if (strResponsavelTecnicoEmail != "")
							{
								sw.WriteLine("          <email>" + strResponsavelTecnicoEmail + "</email>");
							}
							if (strResponsavelTecnicoFone != "")
							{
								sw.WriteLine("          <fone>" + strResponsavelTecnicoFone + "</fone>");
							}
							if (strCSRTid != "")
							{
								// Reads CSRTid from the settings again instead of using strCSRTid,
								// so both reads must return the same value.
								sw.WriteLine("          <idCSRT>" + util.ParametroConfig("CSRTid", "", @"nfe\RespTec") + "</idCSRT>");
							}
							if (strResponsavelTecnicoCSRT != "")
							{
								// The hash input is the CSRT followed by the 44-digit access key.
								// Replace strips the "NFe" prefix, so "NFe3519…" contributes
								// "3519…". Changing the order or keeping the prefix changes
								// hashCSRT.
								sw.WriteLine("          <hashCSRT>" + HashCsrt(strResponsavelTecnicoCSRT + IDNfe.Replace("NFe", string.Empty)) + "</hashCSRT>");
							}
							sw.WriteLine("</infRespTec>");
						}

						sw.WriteLine("\t</infNFe>");
						sw.WriteLine("</NFe>");
					}
					catch (Exception erro)
					{
						//O programa entra neste trecho de codigo caso esteja faltando alguma informacao na hora de gerar o XML da NF-e
						//o motivo da falta de informacao eh mostrado na mensagem
						RetornoNFe = RetornoNFe + util.MostrarMensagem("Erro inesperado ao gerar NF-e" + "\r\n" + erro.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					}
					finally
					{
						//Fecha o arquivo no qual eh gerado os dados do XML
						sw.Close();
						sw.Dispose();
						Registro.Close();
					}
					//Se o campo assinar estiver preenchido entao efetua a assinatura da NF-e no arquivo
					if (assinar && File.Exists(PathArqDados))
					{
						AssinarArquivoXML(PathArqDados, "infNFe");
					}
					// On success the Id ("NFe" + key) is returned. After an error in the inner
					// block, the message text is appended to the Id, so callers see the Id either
					// way.
					result = RetornoNFe;
				}
				else
				{
					// The returned text is the only sign of failed authentication. No file is
					// written in that case.
					result = "Falha na geração do arquivo";
				}
			}
			catch (Exception ex)
			{
				// Covers authentication errors, registry and key-building errors, and
				// file-creation errors. The returned value is whatever MostrarMensagem returns,
				// not an Id.
				result = util.MostrarMensagem("Erro inesperado ao gerar NF-e" + "\r\n" + ex.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			return result;
		}		
        #endregion nfeinterface
    }

}
