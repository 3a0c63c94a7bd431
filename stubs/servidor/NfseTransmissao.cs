/*
 * Answers the municipal note operations from memory. Registrar puts Gerar and Cancelar into the
 * shared operation table. Each request passes through Validar first. Gerar and Cancelar share the
 * note table and the cancelled set under one lock on notas, so note numbers run from 1 in call
 * order and last only as long as this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace servidor
{
    /// <summary>
    /// The municipal NFS-e transmission service (wsNotaFiscal) that nfsec calls: it checks the
    /// inscription and hash it was started with, numbers each note it generates, gives it a
    /// verification code, remembers it, and cancels a note it issued (the request names it in
    /// NumeroNota). What it refuses is answered with &lt;Erros&gt;.
    /// </summary>
    class NfseTransmissao
    {
        static readonly XNamespace Ns = "http://tempuri.org/";
        readonly string inscricao, hash;
        readonly Dictionary<int, string> notas = new Dictionary<int, string>();
        readonly HashSet<int> canceladas = new HashSet<int>();
        int ultimaNota;

        public NfseTransmissao(string inscricao, string hash)
        {
            this.inscricao = inscricao;
            this.hash = hash;
        }

        public void Registrar(Dictionary<string, Func<XElement, XElement>> operacoes)
        {
            operacoes["GerarNotaFiscal"] = Gerar;
            operacoes["CancelarNotaFiscal"] = Cancelar;
        }

        XElement Gerar(XElement pedido)
        {
            string erro = Validar(pedido, out XElement nfse);
            string retorno;
            if (erro != null)
                retorno = Erros(erro);
            else
            {
                string codigo = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
                int numero;
                lock (notas)
                {
                    numero = ++ultimaNota;
                    notas[numero] = codigo;
                }
                retorno = Retorno(numero, "DataEmissao", "Normal", codigo, "gerada");
            }
            return new XElement(Ns + "GerarNotaFiscalResponse",
                new XElement(Ns + "GerarNotaFiscalResult", retorno),
                new XElement(Ns + "inscricaoMunicipal", (string)pedido.Element(Ns + "inscricaoMunicipal")),
                new XElement(Ns + "hash", (string)pedido.Element(Ns + "hash")),
                new XElement(Ns + "xml", (string)pedido.Element(Ns + "xml")));
        }

        XElement Cancelar(XElement pedido)
        {
            string erro = Validar(pedido, out XElement nfse);
            string retorno = null;
            if (erro == null)
            {
                XElement elemento = nfse.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "NumeroNota");
                int.TryParse((string)elemento, out int numero);
                lock (notas)
                {
                    if (!notas.TryGetValue(numero, out string codigo))
                        erro = "Nota fiscal " + (string)elemento + " nao encontrada";
                    else if (!canceladas.Add(numero))
                        erro = "Nota fiscal " + numero + " ja cancelada";
                    else
                        retorno = Retorno(numero, "DataCancelamento", "Cancelada", codigo, "cancelada");
                }
            }
            return new XElement(Ns + "CancelarNotaFiscalResponse",
                new XElement(Ns + "CancelarNotaFiscalResult", retorno ?? Erros(erro)));
        }

        /// <summary>The reply for a note: Nota (read by position) and Mensagem.</summary>
        string Retorno(int numero, string data, string situacao, string codigo, string feito)
        {
            return new XElement("Retorno",
                new XElement("Nota",
                    new XElement("InscricaoMunicipal", inscricao),
                    new XElement("NumeroNota", numero),
                    new XElement(data, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")),
                    new XElement("Situacao", situacao),
                    new XElement("CodigoVerificacao", codigo)),
                new XElement("Mensagem", "Nota fiscal " + numero + " " + feito + " com sucesso")).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Checks the credentials and that the note's XML is well formed.</summary>
        string Validar(XElement pedido, out XElement nfse)
        {
            nfse = null;
            if ((string)pedido.Element(Ns + "inscricaoMunicipal") != inscricao || (string)pedido.Element(Ns + "hash") != hash)
                return "Validação Inscrição/Chave: inscrição municipal ou chave não confere";
            try
            {
                nfse = XElement.Parse((string)pedido.Element(Ns + "xml") ?? "");
                return null;
            }
            catch (Exception ex)
            {
                return "XML da nota mal formado: " + ex.Message;
            }
        }

        static string Erros(string descricao)
        {
            return new XElement("Erros", new XElement("Erro", new XElement("Codigo", "E1"), new XElement("Descricao", descricao))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
