/*
 * Answers the NF-e operations from memory. Registrar runs every handler inside one lock on notas,
 * so all handlers share notas, lotes, documentos, inutilizadas, epecs, eventos and the single
 * sequencia counter. That counter numbers receipts, protocols, NSUs and EPEC registrations alike.
 * A handler builds its ret element with E, Ret, Stat and Amb, and Embrulhar then fits that element
 * into the reply shape the request's SOAP form calls for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace servidor
{
    /// <summary>
    /// The SEFAZ web services of every state, of the contingency authorisers (SVC-AN, SVC-RS) and
    /// of the national environment (AN), NF-e layouts (namespace http://www.portalfiscal.inf.br/nfe).
    /// Each operation is found by its message's root element (consStatServ, enviNFe, ...), wherever
    /// it sits in the SOAP body, and answered from it: signatures are checked (cStat 297 when one
    /// does not verify), and what it authorises (NF-e, events, voided ranges, EPEC) is kept in
    /// memory for the later queries, the DF-e distribution and the download.
    /// </summary>
    class Sefaz
    {
        static readonly XNamespace Nfe = "http://www.portalfiscal.inf.br/nfe";
        const string Wsdl = "http://www.portalfiscal.inf.br/nfe/wsdl/", VerAplic = "SERVIDOR-STANDIN_1.0";

        static readonly Dictionary<int, string> Motivos = new Dictionary<int, string>
        {
            [100] = "Autorizado o uso da NF-e", [101] = "Cancelamento de NF-e homologado", [102] = "Inutilização de número homologado",
            [103] = "Lote recebido com sucesso", [104] = "Lote processado", [106] = "Lote não localizado", [107] = "Serviço em Operação",
            [111] = "Consulta cadastro com uma ocorrência", [124] = "EPEC recebido pelo Sistema de Contingência Eletrônica",
            [125] = "EPEC localizado", [126] = "Rejeição: Inexiste EPEC para o número de registro informado",
            [127] = "Rejeição: Inexiste EPEC para a chave de acesso informada", [128] = "Lote de Evento Processado",
            [135] = "Evento registrado e vinculado a NF-e", [137] = "Nenhum documento localizado", [138] = "Documento localizado",
            [139] = "Pedido de download processado", [140] = "Download disponibilizado", [204] = "Rejeição: Duplicidade de NF-e",
            [215] = "Rejeição: Falha no schema XML", [217] = "Rejeição: NF-e não consta na base de dados da SEFAZ",
            [218] = "Rejeição: NF-e já está cancelada na base de dados da SEFAZ",
            [222] = "Rejeição: Protocolo de Autorização de Uso difere do cadastrado", [241] = "Rejeição: Um número da faixa já foi utilizado",
            [256] = "Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ", [259] = "Rejeição: CNPJ da consulta inválido",
            [297] = "Rejeição: Assinatura difere do calculado", [298] = "Rejeição: Assinatura difere do padrão do Sistema",
            [452] = "Rejeição: Solicitada resposta síncrona para Lote com mais de uma NF-e (indSinc=1)",
            [491] = "Rejeição: O tpEvento informado inválido", [502] = "Rejeição: Erro na Chave de Acesso - Campo Id não corresponde à concatenação dos campos correspondentes",
            [573] = "Rejeição: Duplicidade de Evento",
        };
        const string Ufs = "RO11AC12AM13RR14PA15AP16TO17MA21PI22CE23RN24PB25PE26AL27SE28BA29MG31ES32RJ33SP35PR41SC42RS43MS50MT51GO52DF53";

        /// <summary>An NF-e it authorised.</summary>
        class Nota { public string Chave, Emit, Dest, Manifestacao; public XElement NFe, Prot; public long Nsu; public bool Cancelada; }
        /// <summary>A document of the DF-e distribution: who may have it, its schema and XML.</summary>
        class Documento { public long Nsu; public string Chave, Esquema; public string[] Interessados; public XElement Xml; }

        readonly Dictionary<string, Nota> notas = new Dictionary<string, Nota>();
        readonly Dictionary<string, (string cUF, List<XElement> prots)> lotes = new Dictionary<string, (string, List<XElement>)>();
        readonly List<Documento> documentos = new List<Documento>();
        readonly List<(string[] faixa, long ini, long fin)> inutilizadas = new List<(string[], long, long)>();
        readonly Dictionary<string, (XElement env, XElement ret)> epecs = new Dictionary<string, (XElement, XElement)>();
        readonly HashSet<string> eventos = new HashSet<string>();
        long sequencia = DateTimeOffset.UtcNow.ToUnixTimeSeconds() * 10;

        public void Registrar(Dictionary<string, Func<XElement, XElement>> operacoes)
        {
            foreach (var (nome, servico, tratar) in new (string, string, Func<XElement, XElement>)[] {
                ("consStatServ", "NFeStatusServico4", Status), ("enviNFe", "NFeAutorizacao4", Autorizar),
                ("consReciNFe", "NFeRetAutorizacao4", ConsultarRecibo), ("consSitNFe", "NFeConsultaProtocolo4", ConsultarSituacao),
                ("inutNFe", "NFeInutilizacao4", Inutilizar), ("envEvento", "NFeRecepcaoEvento4", Eventos),
                ("ConsCad", "CadConsultaCadastro4", Cadastro), ("cancNFe", "NfeCancelamento2", Cancelar),
                ("distDFeInt", "NFeDistribuicaoDFe", Distribuir), ("consNFeDest", "NFeConsultaDest", ConsultarDestinatario),
                ("downloadNFe", "NfeDownloadNF", Baixar), ("envEPEC", "SCERecepcaoRFB", Epec), ("consEPEC", "SCEConsultaRFB", ConsultarEpec) })
                operacoes[nome] = pedido => { lock (notas) return Embrulhar(pedido, servico, tratar(pedido)); };
        }

        /// <summary>
        /// Puts the answer where the request's form expects it: nfeResultMsg in the namespace of the
        /// body's element (Mono's WCF sends nfeDadosMsg without one and then reads nfeResultMsg only
        /// without one), or for a bare message the SOAP action's, else the service's WSDL namespace;
        /// consultaCadastro2Result for the cadastro v2 service; XResult for a bare sceDadosMsg whose
        /// SOAP action names operation X (EPEC); XResponse/XResult for a wrapped operation X.
        /// Headers named *CabecMsg are echoed.
        /// </summary>
        static XElement Embrulhar(XElement pedido, string servico, XElement ret)
        {
            var ctx = Soap.Contexto.De(pedido);
            XElement corpo = pedido.AncestorsAndSelf().First(e => e.Parent == null || e.Parent.Name.LocalName == "Body");
            int barra = ctx.Acao.LastIndexOf('/');
            XNamespace ns = corpo != pedido ? corpo.Name.Namespace : barra > 0 ? ctx.Acao.Substring(0, barra) : Wsdl + servico;
            foreach (XElement c in Filhos(Filho(ctx.Envelope, "Header"), null).Where(e => e.Name.LocalName.EndsWith("CabecMsg")))
                ctx.Cabecalhos.Add(new XElement(c));
            string nome = corpo.Name.LocalName;
            if (ns.NamespaceName.EndsWith("CadConsultaCadastro2")) return new XElement(ns + "consultaCadastro2Result", ret);
            if (nome == "sceDadosMsg") return new XElement(ns + (ctx.Acao.Substring(barra + 1) + "Result"), ret);
            if (corpo == pedido || nome.StartsWith("nfeDadosMsg") || nome.StartsWith("nfeResultMsg")) return new XElement(ns + "nfeResultMsg", ret);
            return new XElement(ns + (nome + "Response"), new XElement(ns + (nome + "Result"), ret));
        }

        XElement Status(XElement p)
        {
            string cUF = V(p, "cUF");
            if (cUF == "") cUF = V(Filho(Soap.Contexto.De(p).Envelope, "Header"), "cUF");
            // This always reports cStat 107. The real SEFAZ status service can also report the
            // service as stopped or unavailable, which this stub never does.
            return Ret(p, "retConsStatServ", Amb(p), Stat(107), E("cUF", cUF), E("dhRecbto", Agora()), E("tMed", 1));
        }

        /// <summary>enviNFe (4.00 and the legacy NfeRecepcao2): a receipt, or the protocol at once with indSinc 1.</summary>
        XElement Autorizar(XElement p)
        {
            List<XElement> nfes = Filhos(p, "NFe").ToList();
            string tpAmb = V(nfes.FirstOrDefault(), "tpAmb"), cUF = V(nfes.FirstOrDefault(), "cUF");
            bool sinc = V(p, "indSinc") == "1";
            object[] Cabeca(int cStat) => new object[] { E("tpAmb", tpAmb), E("verAplic", VerAplic), Stat(cStat), E("cUF", cUF), E("dhRecbto", Agora()) };
            if (nfes.Count == 0 || sinc && nfes.Count > 1) return Ret(p, "retEnviNFe", Cabeca(nfes.Count == 0 ? 215 : 452));
            List<XElement> prots = nfes.Select(n => Processar(n, (string)p.Attribute("versao") ?? "4.00")).ToList();
            if (sinc) return Ret(p, "retEnviNFe", Cabeca(104), prots[0]);
            string nRec = cUF.PadLeft(2, '0') + "1" + (++sequencia).ToString("D12");
            // A batch is processed at once, so its protocols are ready the first time the receipt
            // is queried. The real SEFAZ may still answer a receipt query with a batch in
            // processing, which this stub never does.
            lotes[nRec] = (cUF, prots);
            return Ret(p, "retEnviNFe", Cabeca(103), E("infRec", E("nRec", nRec), E("tMed", 1)));
        }

        /// <summary>The protNFe of one NF-e of a batch; an authorised one is kept.</summary>
        XElement Processar(XElement nfe, string versao)
        {
            XElement inf = Filho(nfe, "infNFe");
            string id = (string)inf?.Attribute("Id") ?? "", chave = id.StartsWith("NFe") ? id.Substring(3) : id;
            // Before cStat 100 this checks only that the key has 44 digits, that the signature
            // verifies, and that the key was not authorised already. The real SEFAZ also validates
            // the XML against the schema and its business rules. It also checks that the key
            // matches the note's fields, which this stub does not do.
            int cStat = chave.Length != 44 || !chave.All(char.IsDigit) ? 502 : Verificar(nfe, id);
            string xMotivo = null;
            if (cStat == 0 && notas.TryGetValue(chave, out Nota ja))
            {
                cStat = 204;
                xMotivo = Motivos[204] + " [nProt:" + V(ja.Prot, "nProt") + "]";
            }
            string nProt = cStat == 0 ? Protocolo(chave) : null, digVal = V(Filho(nfe, "Signature"), "DigestValue");
            var prot = E("protNFe", new XAttribute("versao", versao), E("infProt", nProt == null ? null : new XAttribute("Id", "ID" + nProt),
                Amb(inf), E("chNFe", chave), E("dhRecbto", Agora()), nProt == null ? null : E("nProt", nProt),
                digVal == "" ? null : E("digVal", digVal), Stat(cStat == 0 ? 100 : cStat, xMotivo)));
            if (cStat == 0)
            {
                XElement dest = F(inf, "dest");
                var nota = notas[chave] = new Nota { Chave = chave, NFe = new XElement(nfe), Prot = prot, Emit = V(F(inf, "emit"), "CNPJ") + V(F(inf, "emit"), "CPF"), Dest = V(dest, "CNPJ") + V(dest, "CPF") };
                nota.Nsu = Publicar(chave, "procNFe_v" + versao + ".xsd", NfeProc(nota), nota.Emit, nota.Dest);
            }
            return prot;
        }

        XElement ConsultarRecibo(XElement p)
        {
            string nRec = V(p, "nRec");
            bool achou = lotes.TryGetValue(nRec, out var lote);
            return Ret(p, "retConsReciNFe", Amb(p), E("nRec", nRec), Stat(achou ? 104 : 106),
                E("cUF", achou ? lote.cUF : Uf(nRec)), E("dhRecbto", Agora()), achou ? lote.prots : null);
        }

        /// <summary>consSitNFe: exactly six elements, then the protNFe (002 reads it from index 6).</summary>
        XElement ConsultarSituacao(XElement p)
        {
            string chave = V(p, "chNFe");
            notas.TryGetValue(chave, out Nota n);
            return Ret(p, "retConsSitNFe", Amb(p), Stat(n == null ? 217 : n.Cancelada ? 101 : 100),
                E("cUF", Uf(chave)), E("dhRecbto", Agora()), n?.Prot);
        }

        XElement Inutilizar(XElement p)
        {
            XElement inf = Filho(p, "infInut");
            string[] faixa = new[] { "cUF", "CNPJ", "mod", "serie" }.Select(c => V(inf, c).TrimStart('0')).ToArray();
            long.TryParse(V(inf, "nNFIni"), out long ini);
            long.TryParse(V(inf, "nNFFin"), out long fin);
            int cStat = Verificar(p, (string)inf?.Attribute("Id"));
            if (cStat == 0 && inutilizadas.Any(f => f.faixa.SequenceEqual(faixa) && f.ini <= fin && ini <= f.fin)) cStat = 256;
            if (cStat == 0 && notas.Keys.Any(k => new[] { k.Substring(0, 2), k.Substring(6, 14), k.Substring(20, 2), k.Substring(22, 3) }.Select(c => c.TrimStart('0')).SequenceEqual(faixa)
                && long.Parse(k.Substring(25, 9)) is long nNF && nNF >= ini && nNF <= fin)) cStat = 241;
            string nProt = cStat == 0 ? Protocolo(V(inf, "cUF")) : null;
            if (cStat == 0) inutilizadas.Add((faixa, ini, fin));
            return Ret(p, "retInutNFe", E("infInut", nProt == null ? null : new XAttribute("Id", "ID" + nProt), Amb(inf),
                Stat(cStat == 0 ? 102 : cStat), new[] { "cUF", "ano", "CNPJ", "mod", "serie", "nNFIni", "nNFFin" }.Select(c => E(c, V(inf, c))),
                E("dhRecbto", Agora()), nProt == null ? null : E("nProt", nProt)));
        }

        /// <summary>envEvento: idLote, tpAmb, verAplic, cOrgao, cStat 128, xMotivo, then one retEvento per evento.</summary>
        XElement Eventos(XElement p)
        {
            List<XElement> lista = Filhos(p, "evento").ToList();
            return Ret(p, "retEnvEvento", E("idLote", V(p, "idLote")), Amb(lista.FirstOrDefault()),
                E("cOrgao", V(lista.FirstOrDefault(), "cOrgao")), Stat(lista.Count == 0 ? 215 : 128), lista.Select(Evento).ToList());
        }

        XElement Evento(XElement ev)
        {
            XElement inf = Filho(ev, "infEvento");
            string chave = V(inf, "chNFe"), tp = V(inf, "tpEvento"), seq = V(inf, "nSeqEvento");
            notas.TryGetValue(chave, out Nota n);
            int cStat = Verificar(ev, (string)inf?.Attribute("Id"));
            if (cStat == 0 && tp != "110110" && tp != "110111" && !tp.StartsWith("2102")) cStat = 491;
            if (cStat == 0 && eventos.Contains(chave + "|" + tp + "|" + seq)) cStat = 573;
            if (cStat == 0 && n != null && n.Cancelada && tp.StartsWith("1101")) cStat = 218;
            if (cStat == 0 && n != null && tp == "110111" && V(F(inf, "detEvento"), "nProt") != V(n.Prot, "nProt")) cStat = 222;
            string nProt = cStat == 0 ? Protocolo(V(inf, "cOrgao")) : null, desc = V(F(inf, "detEvento"), "descEvento");
            var ret = E("retEvento", new XAttribute("versao", (string)ev.Attribute("versao") ?? "1.00"),
                E("infEvento", Amb(inf),
                    E("cOrgao", V(inf, "cOrgao")), Stat(cStat == 0 ? 135 : cStat), E("chNFe", chave), E("tpEvento", tp),
                    E("xEvento", desc != "" ? desc : tp == "110110" ? "Carta de Correção" : tp == "110111" ? "Cancelamento" : "Manifestação do Destinatário"),
                    E("nSeqEvento", seq), E("dhRegEvento", Agora()), nProt == null ? null : E("nProt", nProt)));
            if (cStat == 0)
            {
                eventos.Add(chave + "|" + tp + "|" + seq);
                if (n != null && tp == "110111") n.Cancelada = true;
                if (n != null && tp.StartsWith("2102")) n.Manifestacao = tp;
                Publicar(chave, "procEventoNFe_v1.00.xsd", E("procEventoNFe", new XAttribute("versao", "1.00"), ev, ret), V(inf, "CNPJ") + V(inf, "CPF"), n?.Emit, n?.Dest);
            }
            return ret;
        }

        /// <summary>ConsCad: one registry entry made up from the identification asked for.</summary>
        XElement Cadastro(XElement p)
        {
            XElement inf = Filho(p, "infCons");
            string uf = V(inf, "UF"), ie = V(inf, "IE"), cnpj = V(inf, "CNPJ"), cpf = V(inf, "CPF"), doc = cnpj + cpf;
            int i = Ufs.IndexOf(uf.ToUpperInvariant());
            string cUF = uf.Length == 2 && i >= 0 && i % 4 == 0 ? Ufs.Substring(i + 2, 2) : "";
            object[] Ids(string inscricao) => new object[] { inscricao == "" ? null : E("IE", inscricao), cnpj == "" ? null : E("CNPJ", cnpj), cpf == "" ? null : E("CPF", cpf) };
            int cStat = cnpj != "" && !CnpjValido(cnpj) ? 259 : 111;
            return Ret(p, "retConsCad", E("infCons", E("verAplic", VerAplic), Stat(cStat), E("UF", uf), Ids(ie), E("dhCons", Agora()), E("cUF", cUF),
                cStat != 111 ? null : E("infCad", Ids(ie != "" ? ie : (doc + "000000000000").Substring(0, 12)), E("UF", uf), E("cSit", 1), E("indCredNFe", 1),
                    E("indCredCTe", 4), E("xNome", "CONTRIBUINTE TESTE " + (doc != "" ? doc : ie)))));
        }

        /// <summary>The legacy cancNFe (before the cancellation event) of an NF-e it authorised.</summary>
        XElement Cancelar(XElement p)
        {
            XElement inf = Filho(p, "infCanc");
            string chave = V(inf, "chNFe");
            notas.TryGetValue(chave, out Nota n);
            int cStat = Verificar(p, (string)inf?.Attribute("Id"));
            if (cStat == 0) cStat = n == null ? 217 : n.Cancelada ? 218 : V(inf, "nProt") != V(n.Prot, "nProt") ? 222 : 0;
            string nProt = cStat == 0 ? Protocolo(chave) : null;
            if (cStat == 0) n.Cancelada = true;
            return Ret(p, "retCancNFe", E("infCanc", nProt == null ? null : new XAttribute("Id", "ID" + nProt), Amb(inf),
                Stat(cStat == 0 ? 101 : cStat), E("cUF", Uf(chave)), E("chNFe", chave), E("dhRecbto", Agora()), nProt == null ? null : E("nProt", nProt)));
        }

        /// <summary>distDFeInt: the documents of that CNPJ/CPF (NF-e it authorised, events) as docZip.</summary>
        XElement Distribuir(XElement p)
        {
            string quem = V(p, "CNPJ") + V(p, "CPF");
            List<Documento> meus = documentos.Where(d => d.Interessados.Contains(quem)).ToList();
            long.TryParse(V(p, "ultNSU"), out long ult);
            XElement cons;
            List<Documento> lista = ((cons = Filho(p, "consNSU")) != null ? meus.Where(d => d.Nsu == long.Parse("0" + V(cons, "NSU")))
                : (cons = Filho(p, "consChNFe")) != null ? meus.Where(d => d.Chave == V(cons, "chNFe") && d.Esquema.StartsWith("procNFe"))
                : meus.Where(d => d.Nsu > ult).Take(50)).ToList();
            long max = Math.Max(ult, meus.Count > 0 ? meus[^1].Nsu : 0);
            return Ret(p, "retDistDFeInt", Amb(p), Stat(lista.Count > 0 ? 138 : 137), E("dhResp", Agora()),
                E("ultNSU", (lista.Count > 0 ? lista[^1].Nsu : max).ToString("D15")), E("maxNSU", max.ToString("D15")),
                lista.Count == 0 ? null : E("loteDistDFeInt", lista.Select(d => E("docZip", new XAttribute("NSU", d.Nsu.ToString("D15")), new XAttribute("schema", d.Esquema), Zip(d.Xml)))));
        }

        /// <summary>consNFeDest: summaries of the NF-e it authorised for that recipient.</summary>
        XElement ConsultarDestinatario(XElement p)
        {
            string cnpj = V(p, "CNPJ"), indNFe = V(p, "indNFe"), indEmi = V(p, "indEmi");
            long.TryParse(V(p, "ultNSU"), out long ult);
            List<Nota> lista = notas.Values.Where(n => n.Dest == cnpj && n.Nsu > ult && !(indEmi == "1" && n.Emit.Length >= 8 && cnpj.StartsWith(n.Emit.Substring(0, 8)))
                && !(indNFe == "1" && n.Manifestacao == "210200") && !(indNFe == "2" && n.Manifestacao != null)).OrderBy(n => n.Nsu).ToList();
            bool mais = lista.Count > 50;
            lista = lista.Take(50).ToList();
            return Ret(p, "retConsNFeDest", Amb(p),
                Stat(lista.Count > 0 ? 138 : 137, lista.Count > 0 ? "Documento localizado para o Destinatário" : "Nenhum documento localizado para o Destinatário"),
                E("dhResp", Agora()), E("indCont", mais ? 1 : 0), E("ultNSU", (lista.Count > 0 ? lista[^1].Nsu : ult).ToString("D15")), lista.Select(n =>
                {
                    XElement emit = F(n.NFe, "emit");
                    return E("ret", E("resNFe", new XAttribute("NSU", n.Nsu.ToString("D15")), E("chNFe", n.Chave), E(V(emit, "CNPJ") != "" ? "CNPJ" : "CPF", n.Emit),
                        E("xNome", V(emit, "xNome")), E("IE", V(emit, "IE")), E("dEmi", (V(n.NFe, "dhEmi") + V(n.NFe, "dEmi") + "          ").Substring(0, 10).Trim()),
                        E("tpNF", V(n.NFe, "tpNF")), E("vNF", V(F(n.NFe, "ICMSTot"), "vNF")), E("digVal", V(n.Prot, "digVal")), E("dhRecbto", V(n.Prot, "dhRecbto")),
                        E("cSitNFe", n.Cancelada ? 3 : 1), E("cSitConf", Array.IndexOf(new[] { null, "210200", "210220", "210240", "210210" }, n.Manifestacao) is int c && c > 0 ? c : 0)));
                }).ToList());
        }

        /// <summary>downloadNFe: the nfeProc of each key it authorised.</summary>
        XElement Baixar(XElement p)
        {
            return Ret(p, "retDownloadNFe", Amb(p), Stat(139), E("dhResp", Agora()),
                Filhos(p, "chNFe").Select(c => notas.TryGetValue(c.Value.Trim(), out Nota n)
                    ? E("retNFe", E("chNFe", n.Chave), Stat(140), E("procNFe", new XAttribute("schema", "procNFe_v4.00.xsd"), NfeProc(n)))
                    : E("retNFe", E("chNFe", c.Value.Trim()), Stat(217))).ToList());
        }

        /// <summary>envEPEC: a registration number for the keys it lists (a signature, if any, is checked).</summary>
        XElement Epec(XElement p)
        {
            XElement inf = Filho(p, "infEPEC");
            int cStat = Filho(p, "Signature") == null ? 0 : Verificar(p, (string)inf?.Attribute("Id"));
            string nReg = cStat == 0 ? (++sequencia).ToString("D15") : null;
            List<string> chaves = p.Descendants().Where(e => e.Name.LocalName == "chNFe").Select(e => e.Value.Trim()).ToList();
            XElement ret = Ret(p, "retEPEC", E("infEPECReg", Amb(inf), Stat(cStat == 0 ? 124 : cStat),
                E("dhRegEPEC", Agora()), nReg == null ? null : E("nRegEPEC", nReg), chaves.Select(c => E("chNFe", c)).ToList()));
            if (nReg != null)
                foreach (string k in chaves.Append(nReg)) epecs[k] = (new XElement(p), ret);
            return ret;
        }

        /// <summary>consEPEC: six elements, then the EPEC found and the protNFe of the key if it authorised it.</summary>
        XElement ConsultarEpec(XElement p)
        {
            string chave = V(p, "chNFe"), nReg = V(p, "nRegEPEC");
            bool achou = epecs.TryGetValue(chave != "" ? chave : nReg, out var reg);
            notas.TryGetValue(chave, out Nota n);
            return Ret(p, "retConsEPEC", Amb(p), Stat(achou ? 125 : chave != "" ? 127 : 126),
                chave != "" ? E("chNFe", chave) : E("nRegEPEC", nReg), E("dhRecbto", Agora()), achou ? new[] { reg.env, reg.ret } : null, n?.Prot);
        }

        /// <summary>0 when the enveloped signature (child of raiz) of the element with that Id verifies, else 297 or 298.</summary>
        static int Verificar(XElement raiz, string id)
        {
            try
            {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(raiz.ToString(SaveOptions.DisableFormatting));
                XmlElement assinatura = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
                if (assinatura == null || string.IsNullOrEmpty(id)) return 298;
                var signed = new SignedXml(doc);
                signed.LoadXml(assinatura);
                if (signed.SignedInfo.References.Count != 1 || ((Reference)signed.SignedInfo.References[0]).Uri != "#" + id) return 298;
                // CheckSignature() with no key argument verifies against the certificate carried
                // in the signature's own KeyInfo, so any signer passes here. The real SEFAZ also
                // requires a valid ICP-Brasil certificate.
                return signed.CheckSignature() ? 0 : 297;
            }
            catch (Exception ex) when (ex is XmlException || ex is System.Security.Cryptography.CryptographicException)
            {
                return 297;
            }
        }

        /// <summary>15 digits: cUF, year, sequence.</summary>
        string Protocolo(string cUF) => Uf(cUF).PadLeft(2, '0') + DateTime.Now.ToString("yy") + (++sequencia).ToString("D11");

        long Publicar(string chave, string esquema, XElement xml, params string[] interessados)
        {
            documentos.Add(new Documento { Nsu = ++sequencia, Chave = chave, Esquema = esquema, Xml = xml, Interessados = interessados.Where(i => !string.IsNullOrEmpty(i)).ToArray() });
            return sequencia;
        }

        static XElement NfeProc(Nota n) => E("nfeProc", new XAttribute("versao", (string)n.Prot.Attribute("versao")), n.NFe, n.Prot);

        static string Zip(XElement xml)
        {
            var saida = new MemoryStream();
            using (var gz = new GZipStream(saida, CompressionLevel.Optimal))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting));
                gz.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(saida.ToArray());
        }

        static bool CnpjValido(string cnpj)
        {
            if (cnpj.Length != 14 || !cnpj.All(char.IsDigit)) return false;
            int Dv(int n) { int s = 0; for (int i = 0; i < n; i++) s += (cnpj[i] - '0') * ("6543298765432"[i + 13 - n] - '0'); return s % 11 < 2 ? 0 : 11 - s % 11; }
            return Dv(12) == cnpj[12] - '0' && Dv(13) == cnpj[13] - '0';
        }

        static string Uf(string chave) => chave.Length >= 2 ? chave.Substring(0, 2) : chave;
        static string Agora() => DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
        static XElement[] Amb(XElement e) => new[] { E("tpAmb", V(e, "tpAmb")), E("verAplic", VerAplic) };
        static XElement E(string nome, params object[] conteudo) => new XElement(Nfe + nome, conteudo);
        static XElement Ret(XElement pedido, string nome, params object[] conteudo) => E(nome, new XAttribute("versao", (string)pedido.Attribute("versao") ?? "4.00"), conteudo);
        static XElement[] Stat(int cStat, string xMotivo = null) => new[] { E("cStat", cStat), E("xMotivo", xMotivo ?? Motivos[cStat]) };
        /// <summary>Text of the first element named nome (local name, any namespace) at or below e; "" when none.</summary>
        static string V(XElement e, string nome) => e?.DescendantsAndSelf().FirstOrDefault(x => x.Name.LocalName == nome)?.Value.Trim() ?? "";
        static XElement F(XElement e, string nome) => e?.Descendants().FirstOrDefault(x => x.Name.LocalName == nome);
        static XElement Filho(XElement e, string nome) => Filhos(e, nome).FirstOrDefault();
        static IEnumerable<XElement> Filhos(XElement e, string nome) => e?.Elements().Where(x => nome == null || x.Name.LocalName == nome) ?? Enumerable.Empty<XElement>();
    }
}
