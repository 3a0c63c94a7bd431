using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace servidor
{
    /// <summary>
    /// The ABRASF 2.x NFS-e web services that nfseAbrasf calls (Indaiatuba, Bauru, Piratininga
    /// by Fiorilli; messages in http://www.abrasf.org.br/nfse.xsd). Each operation (GerarNfse,
    /// CancelarNfse, SubstituirNfse, ConsultarNfsePorRps, the local name in either case) takes its
    /// message as escaped text in nfseDadosMsg or as the element itself, and answers the same way in
    /// XResponse (text in outputXML, or the element). Every signature is checked; the notes it
    /// issues are kept in memory, one store for the three, for cancellation, substitution and the
    /// query by RPS. What it refuses is answered with ListaMensagemRetorno (the codes are its own).
    /// </summary>
    class Abrasf
    {
        static readonly XNamespace A = "http://www.abrasf.org.br/nfse.xsd";
        const string Ufs = "RO11AC12AM13RR14PA15AP16TO17MA21PI22CE23RN24PB25PE26AL27SE28BA29MG31ES32RJ33SP35PR41SC42RS43MS50MT51GO52DF53";

        /// <summary>An NFS-e it issued; Confirmacao once cancelled, Substituidora once substituted.</summary>
        class Nota { public long Numero, Substituidora; public string Prestador; public XElement Nfse, Confirmacao; }

        /// <summary>A refusal: one MensagemRetorno, with no Correcao where there is nothing to correct.</summary>
        class Recusa : Exception
        {
            public readonly string Codigo, Correcao;
            public Recusa(string codigo, string mensagem, string correcao) : base(mensagem) { Codigo = codigo; Correcao = correcao; }
        }

        /// <summary>SignedXml that also finds an Id that is not an NCName (Bauru's substitution Id is digits), as long as it is unique.</summary>
        class Assinatura : SignedXml
        {
            public Assinatura(XmlDocument doc) : base(doc) { }
            public override XmlElement GetIdElement(XmlDocument doc, string id)
            {
                List<XmlElement> achados = doc?.SelectNodes("//*[@Id]").OfType<XmlElement>().Where(e => e.GetAttribute("Id") == id).Take(2).ToList();
                return base.GetIdElement(doc, id) ?? (achados?.Count == 1 ? achados[0] : null);
            }
        }

        readonly Dictionary<string, Nota> porRps = new Dictionary<string, Nota>();
        readonly Dictionary<long, Nota> porNumero = new Dictionary<long, Nota>();
        /// <summary>The Ids that a verified signature of the current message covers, with its certificate.</summary>
        readonly Dictionary<string, X509Certificate2> assinados = new Dictionary<string, X509Certificate2>();
        /// <summary>The last note's number: a running number, as ImprimirNFSe takes it as an int.</summary>
        long ultima;

        public void Registrar(Dictionary<string, Func<XElement, XElement>> operacoes)
        {
            foreach (var (nome, raiz, tratar) in new (string, string, Func<XElement, object>)[] {
                ("GerarNfse", "GerarNfseResposta", Gerar), ("CancelarNfse", "CancelarNfseResposta", Cancelar),
                ("SubstituirNfse", "SubstituirNfseResposta", Substituir), ("ConsultarNfsePorRps", "ConsultarNfseRpsResposta", Consultar) })
                operacoes[nome] = operacoes[char.ToLowerInvariant(nome[0]) + nome.Substring(1)] = pedido => { lock (porRps) return Responder(pedido, raiz, tratar); };
        }

        /// <summary>
        /// The message is the first child that holds elements or is in the ABRASF namespace (typed,
        /// Fiorilli), else the text of nfseDadosMsg (Indaiatuba, Bauru; nfseCabecMsg is not read).
        /// The answer goes back in XResponse, in the request element's namespace, in the same form.
        /// </summary>
        XElement Responder(XElement pedido, string raiz, Func<XElement, object> tratar)
        {
            XElement tipado = pedido.Elements().FirstOrDefault(e => e.HasElements || e.Name.Namespace == A);
            XElement texto = tipado == null ? pedido.Elements().FirstOrDefault(e => e.Name.LocalName == "nfseDadosMsg") : null;
            XElement resposta;
            try
            {
                XElement msg = tipado;
                if (msg == null)
                    try { msg = XElement.Parse(texto?.Value ?? "", LoadOptions.PreserveWhitespace); }
                    catch (XmlException ex) { throw new Recusa("E160", "Arquivo em desacordo com o XML Schema: " + ex.Message, "Envie em nfseDadosMsg um XML bem formado."); }
                Verificar(msg);
                resposta = E(raiz, tratar(msg));
            }
            catch (Recusa r)
            {
                resposta = E(raiz, E("ListaMensagemRetorno", E("MensagemRetorno", E("Codigo", r.Codigo), E("Mensagem", r.Message), r.Correcao == null ? null : E("Correcao", r.Correcao))));
            }
            XNamespace ns = pedido.Name.Namespace;
            return new XElement(ns + (pedido.Name.LocalName + "Response"), tipado != null ? resposta
                : new XElement((texto?.Name.Namespace ?? ns) + "outputXML", resposta.ToString(SaveOptions.DisableFormatting)));
        }

        object Gerar(XElement msg) => E("ListaNfse", Comp(Emitir(msg, null)));

        object Cancelar(XElement msg)
        {
            XElement pedido = F(msg, "Pedido") ?? throw Esquema("Pedido");
            Nota n = Cancelavel(pedido);
            Anular(n, pedido, 0);
            return E("RetCancelamento", E("NfseCancelamento", new XElement(n.Confirmacao)));
        }

        /// <summary>Cancels the note the Pedido names and issues one for the Rps in its place.</summary>
        object Substituir(XElement msg)
        {
            XElement sub = F(msg, "SubstituicaoNfse") ?? throw Esquema("SubstituicaoNfse"), pedido = F(sub, "Pedido") ?? throw Esquema("Pedido");
            Nota velha = Cancelavel(pedido), nova = Emitir(sub, velha);
            Anular(velha, pedido, nova.Numero);
            return E("RetSubstituicao", E("NfseSubstituida", Comp(velha)), E("NfseSubstituidora", Comp(nova)));
        }

        object Consultar(XElement msg)
        {
            XElement id = F(msg, "IdentificacaoRps") ?? throw Esquema("IdentificacaoRps");
            string chave = Chave(F(F(msg, "Prestador"), "CpfCnpj"), id);
            return porRps.TryGetValue(chave, out Nota n) ? Comp(n) : throw new Recusa("E4", "RPS " + V(id, "Numero") + " série " + V(id, "Serie") +
                " tipo " + V(id, "Tipo") + " não convertido em NFS-e para esse prestador.", "Confira número, série e tipo do RPS e o CNPJ/CPF do prestador.");
        }

        /// <summary>Issues the NFS-e of the signed RPS in msg (for a substitution, in place of velha) and keeps it.</summary>
        Nota Emitir(XElement msg, Nota velha)
        {
            XElement inf = F(msg, "InfDeclaracaoPrestacaoServico") ?? throw Esquema("InfDeclaracaoPrestacaoServico");
            XElement id = F(inf, "IdentificacaoRps") ?? throw Esquema("IdentificacaoRps"), cpfCnpj = F(F(inf, "Prestador"), "CpfCnpj");
            X509Certificate2 cert = Assinado(inf);
            string chave = Chave(cpfCnpj, id), prestador = chave.Split('|')[0];
            if (prestador == "") throw Esquema("Prestador/CpfCnpj");
            if (porRps.TryGetValue(chave, out Nota ja))
                throw new Recusa("E10", "RPS já informado: convertido na NFS-e " + ja.Numero + ".", "Para esse prestador já existe RPS com o mesmo número, série e tipo; use outro número.");
            if (velha != null && velha.Prestador != prestador)
                throw new Recusa("E80", "O prestador do RPS difere do da NFS-e " + velha.Numero + ".", "Substitua apenas NFS-e do mesmo prestador.");
            XElement servico = F(inf, "Servico"), v = F(servico, "Valores");
            decimal servicos = D(v, "ValorServicos"), aliquota = D(v, "Aliquota"), bc = servicos - D(v, "ValorDeducoes") - D(v, "DescontoIncondicionado");
            if (servicos <= 0) throw new Recusa("E18", "Valor dos serviços deve ser maior que zero.", "Informe Servico/Valores/ValorServicos maior que zero.");
            decimal iss = V(v, "ValorIss") != "" ? D(v, "ValorIss") : Math.Round(bc * (aliquota > 1 ? aliquota / 100 : aliquota), 2);
            decimal liquido = servicos - new[] { "ValorPis", "ValorCofins", "ValorInss", "ValorIr", "ValorCsll", "OutrasRetencoes", "DescontoIncondicionado", "DescontoCondicionado" }
                .Sum(c => D(v, c)) - (V(servico, "IssRetido") == "1" ? iss : 0);
            string municipio = V(servico, "CodigoMunicipio"), im = V(F(inf, "Prestador"), "InscricaoMunicipal");
            var n = new Nota { Numero = ++ultima, Prestador = prestador };
            n.Nfse = E("Nfse", new XAttribute("versao", (string)msg.DescendantsAndSelf().Attributes("versao").FirstOrDefault() ?? "2.02"),
                E("InfNfse", new XAttribute("Id", "Nfse" + n.Numero), E("Numero", n.Numero), E("CodigoVerificacao", Convert.ToHexString(RandomNumberGenerator.GetBytes(5))),
                    E("DataEmissao", Agora()), velha == null ? null : E("NfseSubstituida", velha.Numero),
                    E("ValoresNfse", E("BaseCalculo", Valor(bc)), aliquota > 0 ? E("Aliquota", V(v, "Aliquota")) : null, E("ValorIss", Valor(iss)), E("ValorLiquidoNfse", Valor(liquido))),
                    E("PrestadorServico", E("IdentificacaoPrestador", E("CpfCnpj", cpfCnpj.Elements()), im == "" ? null : E("InscricaoMunicipal", im)),
                        E("RazaoSocial", cert.GetNameInfo(X509NameType.SimpleName, false).Split(':')[0]), E("Endereco", E("CodigoMunicipio", municipio), E("Uf", Uf(municipio)))),
                    E("OrgaoGerador", E("CodigoMunicipio", municipio), E("Uf", Uf(municipio))),
                    E("DeclaracaoPrestacaoServico", inf.Parent.Nodes())));
            porRps[chave] = porNumero[n.Numero] = n;
            return n;
        }

        /// <summary>The note the signed Pedido names, if this prestador may cancel it.</summary>
        Nota Cancelavel(XElement pedido)
        {
            XElement inf = F(pedido, "InfPedidoCancelamento") ?? throw Esquema("InfPedidoCancelamento"), id = F(inf, "IdentificacaoNfse") ?? throw Esquema("IdentificacaoNfse");
            Assinado(inf);
            if (V(inf, "CodigoCancelamento") == "") throw Esquema("CodigoCancelamento");
            long.TryParse(V(id, "Numero"), out long numero);
            if (!porNumero.TryGetValue(numero, out Nota n) || n.Prestador != V(id, "Cnpj") + V(id, "Cpf"))
                throw new Recusa("E78", "NFS-e " + V(id, "Numero") + " inexistente para o prestador " + V(id, "Cnpj") + V(id, "Cpf") + ".", "Informe o número de uma NFS-e emitida para esse CNPJ/CPF.");
            if (n.Confirmacao != null)
                throw new Recusa("E79", "NFS-e " + numero + (n.Substituidora > 0 ? " já substituída pela NFS-e " + n.Substituidora : " já cancelada") + ".", null);
            return n;
        }

        static void Anular(Nota n, XElement pedido, long substituidora)
        {
            n.Confirmacao = E("Confirmacao", E("Pedido", pedido.Nodes()), E("DataHora", Agora()));
            n.Substituidora = substituidora;
        }

        static XElement Comp(Nota n) => E("CompNfse", new XElement(n.Nfse), n.Confirmacao == null ? null : E("NfseCancelamento", new XElement(n.Confirmacao)),
            n.Substituidora == 0 ? null : E("NfseSubstituicao", E("SubstituicaoNfse", new XAttribute("Id", "Subst" + n.Numero), E("NfseSubstituidora", n.Substituidora))));

        /// <summary>
        /// Checks each xmldsig Signature of the message on a document of its own (so the SOAP
        /// envelope's namespaces stay out of the canonical form), with the certificate of its KeyInfo,
        /// and notes the Ids it covers; one that does not verify refuses the whole message.
        /// </summary>
        void Verificar(XElement msg)
        {
            assinados.Clear();
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(msg.ToString(SaveOptions.DisableFormatting));
            foreach (XmlElement s in doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().ToList())
            {
                var assinatura = new Assinatura(doc);
                X509Certificate2 cert = null;
                bool valida;
                try
                {
                    assinatura.LoadXml(s);
                    cert = assinatura.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.OfType<X509Certificate2>()).FirstOrDefault();
                    valida = cert != null && assinatura.CheckSignature(cert, true);
                }
                catch (CryptographicException) { valida = false; }
                if (!valida)
                    throw new Recusa("E172", "Assinatura de " + s.ParentNode.LocalName + " não confere.", "Assine com o certificado do prestador (X509Data no KeyInfo) e não altere o conteúdo assinado.");
                foreach (Reference r in assinatura.SignedInfo.References)
                    if (r.Uri != null && r.Uri.StartsWith("#")) assinados[r.Uri.Substring(1)] = cert;
            }
        }

        /// <summary>The certificate of the verified signature that covers e (by its Id).</summary>
        X509Certificate2 Assinado(XElement e) => assinados.TryGetValue((string)e.Attribute("Id") ?? "", out X509Certificate2 c) ? c
            : throw new Recusa("E172", e.Name.LocalName + " sem assinatura.", "Assine " + e.Name.LocalName + " (referência #Id) e junte a Signature a " + e.Parent?.Name.LocalName + ".");

        static Recusa Esquema(string falta) => new Recusa("E160", "Arquivo em desacordo com o XML Schema: falta " + falta + ".", "Confira a mensagem com o nfse.xsd do município.");
        static string Chave(XElement cpfCnpj, XElement id) => V(cpfCnpj, "Cnpj") + V(cpfCnpj, "Cpf") + "|" + V(id, "Numero").TrimStart('0') + "|" + V(id, "Serie") + "|" + V(id, "Tipo");
        static string Uf(string municipio) => municipio.Length < 2 || Ufs.IndexOf(municipio.Substring(0, 2)) < 2 ? "" : Ufs.Substring(Ufs.IndexOf(municipio.Substring(0, 2)) - 2, 2);
        static string Agora() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        static string Valor(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);
        static decimal D(XElement e, string nome) => decimal.TryParse(V(e, nome), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d) ? d : 0;
        static XElement E(string nome, params object[] conteudo) => new XElement(A + nome, conteudo);
        /// <summary>Text of the first element named nome (local name) at or below e; "" when none.</summary>
        static string V(XElement e, string nome) => e?.DescendantsAndSelf().FirstOrDefault(x => x.Name.LocalName == nome)?.Value.Trim() ?? "";
        static XElement F(XElement e, string nome) => e?.DescendantsAndSelf().FirstOrDefault(x => x.Name.LocalName == nome);
    }
}
