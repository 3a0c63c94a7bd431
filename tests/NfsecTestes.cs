/*
 * Tests the nfse class against the shared server: validation with its report, e-mail, generating
 * and cancelling a note, refusals and the reply parsers. The constructor points the nfse registry
 * key at a fresh folder and at the server, using the inscription and hash the server was started
 * with. Every test therefore starts with a matching pair, even after another test changed Hash or
 * NFSeTransmissao. Replies are separated by "||" and begin with "processado" or "erro".
 */
using System.IO;
using System.Linq;
using nfsec;
using Xunit;

namespace testes
{
    [Collection("servidor")]
    public class NfsecTestes
    {
        /// <summary>
        /// A one-line note that the local schema validates and the server accepts.
        /// </summary>
        const string Nota = "<NotaFiscal><Tomador>Fulano</Tomador><Valor>10.00</Valor></NotaFiscal>";
        readonly Servidor servidor;
        readonly string pasta = Ambiente.Pasta(@"nfse\arquivos", @"nfse\retornos", "schemas");

        public NfsecTestes(Servidor servidor)
        {
            this.servidor = servidor;
            // inscrMunic and Hash match the server's startup arguments, so the server accepts
            // requests unless a test overwrites them.
            Ambiente.Registro("nfse", ("PathPrincipal", pasta), ("Schemas", @"schemas\"), ("inscrMunic", Servidor.Inscricao),
                ("Hash", Servidor.Hash), ("NFSeTransmissao", servidor.Endereco + "/wsNotaFiscal.asmx"));
        }

        [Fact]
        public void ValidarArquivoXML_valido_e_rejeitado_com_o_relatorio()
        {
            File.Copy(Path.Combine("dados", "nfse.xsd"), Path.Combine(pasta, "schemas", "nfse.xsd"));
            File.WriteAllText(Path.Combine(pasta, "nfse", "arquivos", "valida.xml"), Nota);
            File.WriteAllText(Path.Combine(pasta, "nfse", "arquivos", "invalida.xml"), "<NotaFiscal><Tomador>Fulano</Tomador><Valor>dez</Valor></NotaFiscal>");

            using (var dialogos = new Dialogos())
            {
                // Files are named without their extension; they were written to nfse\arquivos
                // above.
                Assert.True(new nfsecsharp().ValidarArquivoXML("valida", "nfse.xsd"));
                Assert.Empty(dialogos.Textos);
                Assert.False(new nfsecsharp().ValidarArquivoXML("invalida", "nfse.xsd"));
                // A rejection shows an alert with this title and the failing line. Nota is a
                // single line, so the line is 1.
                Assert.Contains("Validação - Alerta", dialogos.Todos);
                Assert.Contains("Linha: 1", dialogos.Todos);
            }
            // The report file names the element that failed.
            Assert.Contains("Valor", File.ReadAllText(Path.Combine(pasta, "nfse", "retornos", "retValidacao.txt")));
        }

        [Fact]
        public void EnviaEmail_entrega_com_dois_anexos()
        {
            string a = Path.Combine(pasta, "a.xml"), b = Path.Combine(pasta, "b.pdf");
            File.WriteAllText(a, Nota);
            File.WriteAllText(b, "PDF");
            using (var smtp = new Smtp())
            using (new Dialogos())
            {
                Ambiente.Registro(@"nfse\eMail", ("Porta", smtp.Porta.ToString()), ("ServidorSMTP", "127.0.0.1"), ("SSL", "0"),
                    ("eMail", "nfse@empresa.com.br"), ("Senha", "segredo"), ("NomeExibicao", "Empresa"));

                // The blank entry between the two separators gives no attachment, so exactly two
                // are expected.
                Assert.True(new nfsecsharp().EnviaEmail("cliente@exemplo.com.br", "NFS-e", "Segue a nota", a + "; ;" + b));

                string mensagem = smtp.Mensagens.Single();
                Assert.Contains("To: \"cliente@exemplo.com.br\" <cliente@exemplo.com.br>", mensagem);
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(mensagem, "content-disposition: attachment", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count);
            }
        }

        [Fact]
        public void EnvioRetornoNFSe_gera_e_EnvioRetornoCancNFSe_cancela_a_nota()
        {
            // The reply has three fields: "processado", the note number, and an eight-digit hex
            // code.
            string[] gerada = new nfsecsharp().EnvioRetornoNFSe(Nota).Split(new[] { "||" }, System.StringSplitOptions.None);
            Assert.Equal("processado", gerada[0]);
            Assert.Matches("^[0-9]+$", gerada[1]);
            Assert.Matches("^[0-9A-F]{8}$", gerada[2]);

            string cancelamento = "<Cancelamento><NumeroNota>" + gerada[1] + "</NumeroNota></Cancelamento>";
            string[] cancelada = new nfsecsharp().EnvioRetornoCancNFSe(cancelamento).Split(new[] { "||" }, System.StringSplitOptions.None);
            // The cancellation returns the same code the generation did.
            Assert.Equal(new[] { "processado", gerada[2] }, cancelada.Take(2));
            Assert.Contains("cancelada", cancelada[2]);

            // Cancelling the same note a second time is refused, and the refusal names the number.
            Assert.StartsWith("erro||Nota fiscal " + gerada[1] + " ja cancelada||", new nfsecsharp().EnvioRetornoCancNFSe(cancelamento));
        }

        [Fact]
        public void EnvioRetornoNFSe_recusado_pela_prefeitura()
        {
            // A hash the server doesn't expect. The refusal repeats the inscription and the key
            // that were sent.
            Ambiente.Registro("nfse", ("Hash", "OUTRO"));
            string retorno = new nfsecsharp().EnvioRetornoNFSe(Nota);
            Assert.StartsWith("erro||", retorno);
            Assert.Contains(" - Inscrição: " + Servidor.Inscricao + " - Chave: OUTRO", retorno);

            // Malformed XML gives a refusal with nothing before " - Mensagem: ".
            Assert.StartsWith("erro|| - Mensagem: ", new nfsecsharp().EnvioRetornoNFSe("<NotaFiscal>"));
            Assert.StartsWith("erro||Validação Inscrição/Chave: inscrição municipal ou chave não confere - Inscrição: ",
                new nfsecsharp().EnvioRetornoCancNFSe("<Cancelamento><NumeroNota>1</NumeroNota></Cancelamento>"));
        }

        [Fact]
        public void EnvioRetornoCancNFSe_de_nota_nunca_emitida()
        {
            Assert.StartsWith("erro||Nota fiscal 99999 nao encontrada||<Erros>",
                new nfsecsharp().EnvioRetornoCancNFSe("<Cancelamento><NumeroNota>99999</NumeroNota></Cancelamento>"));
        }

        [Fact]
        public void StatusServico_e_cancelamento_sem_resposta_da_prefeitura()
        {
            Assert.True(new nfsecsharp().StatusServico());

            // An endpoint the test expects to fail to connect. The constructor of the next test
            // restores the server's endpoint.
            Ambiente.Registro("nfse", ("NFSeTransmissao", "http://127.0.0.1:9/wsNotaFiscal.asmx"));
            using (var dialogos = new Dialogos())
            {
                Assert.False(new nfsecsharp().StatusServico());
                Assert.Contains("Conexão com a Prefeitura - Alerta", dialogos.Todos);
                // When the connection fails, cancellation returns this fixed text and no "||"
                // tail.
                Assert.Equal("erro||Erro na conexão ou no processamento. Tente novamente mais tarde!",
                    new nfsecsharp().EnvioRetornoCancNFSe("<Cancelamento><NumeroNota>1</NumeroNota></Cancelamento>"));
            }
        }

        [Fact]
        public void LerTagXml_com_alertas_e_com_erros()
        {
            const string alertas = "<Retorno><Nota><I/><N>12</N><D/><S/><C>AB12</C></Nota><Mensagem>Gerada</Mensagem>" +
                "<Alertas><Alerta><Codigo>A1</Codigo><Descricao>Sem e-mail</Descricao></Alerta></Alertas></Retorno>";
            const string erros = "<Erros><Erro><Codigo>E1</Codigo><Descricao>Valor</Descricao></Erro><Erro><Codigo>E2</Codigo><Descricao>Data</Descricao></Erro></Erros>";
            var nfse = new nfsecsharp();

            // LerTagXml joins N, C, Mensagem and the alert's Descricao with "||". The cancellation
            // variant leaves out the number.
            Assert.Equal("12||AB12||Gerada||Sem e-mail", nfse.LerTagXml(alertas));
            Assert.Equal("AB12||Gerada||Sem e-mail", nfse.LerTagXmlCancelamento(alertas));
            // Error replies come back as one string with no separators.
            Assert.Equal("E1ValorValorData", nfse.LerTagXml(erros));
            Assert.Equal("ValorData", nfse.LerTagXmlCancelamento(erros));
            // RetornaValorTag finds the tag even when it carries attributes.
            Assert.Equal("12", new util().RetornaValorTag("<Nota><Numero tipo=\"NFS-e\">12</Numero></Nota>", "Numero"));
        }
    }
}
