/*
 * Runs the ABRASF NFS-e class end to end for three municipality codes. It uses the collection's
 * shared server and a folder of its own for each test. The constructor copies the same schema into
 * the Indaiatuba, Fiorilli and Bauru schema folders and records that folder under the nfseAbrasf
 * registry key before any call. The static helpers build the XML bodies that are sent. Gerar and
 * Numero feed the NFS-e number the server returns into the later steps: consultation,
 * substitution, cancellation and printing. Every reply is split on "||", and its first field is
 * "processado" or "erro".
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using nfseAbrasf;
using Xunit;

namespace testes
{
    [Collection("servidor")]
    public class AbrasfTestes
    {
        /// <summary>
        /// A is the namespace every ABRASF body is built in. Cnpj goes into every Prestador and
        /// IdentificacaoNfse, so each request names the same provider.
        /// </summary>
        const string A = "http://www.abrasf.org.br/nfse.xsd", Cnpj = "12345678000195";
        const int Indaiatuba = 3520509, Piratininga = 3539400, Bauru = 3506003;
        readonly string pasta = Ambiente.Pasta();
        /// <summary>
        /// Static, so every test shares it, and each use bumps it with ++ first, so no two calls in
        /// a run send the same RPS number. The mask keeps the low 24 bits: a TickCount of
        /// 0x12345678 starts the count at 0x345678, which is never negative and differs from run to
        /// run.
        /// </summary>
        static int numero = Environment.TickCount & 0xFFFFFF;

        /// <summary>
        /// xUnit builds a new instance for each test, so the folder from Ambiente.Pasta is always
        /// new. File.Copy fails when its target exists, so this matters: in a reused folder the
        /// copies below would throw.
        /// </summary>
        public AbrasfTestes(Servidor servidor)
        {
            foreach (string municipio in new[] { "Indaiatuba", "Fiorilli", "Bauru" })
            {
                Directory.CreateDirectory(Path.Combine(pasta, "nfseAbrasf", "schemas", municipio));
                File.Copy(Path.Combine("dados", "nfse-abrasf.xsd"), Path.Combine(pasta, "nfseAbrasf", "schemas", municipio, "nfse.xsd"));
            }
            Ambiente.Registro("nfseAbrasf", ("PathPrincipal", pasta));
        }

        /// <summary>
        /// Builds one declaration. id becomes the Id attribute, rps becomes the Numero, and
        /// municipio goes into CodigoMunicipio. The same body is used for generation and for
        /// substitution.
        /// </summary>
        static string Declaracao(string id, string rps, int municipio) =>
            "<InfDeclaracaoPrestacaoServico Id=\"" + id + "\"><Rps><IdentificacaoRps><Numero>" + rps + "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>" +
            "<DataEmissao>2026-12-14</DataEmissao><Status>1</Status></Rps><Competencia>2026-12-14</Competencia><Servico><Valores><ValorServicos>100.00</ValorServicos>" +
            "</Valores><ItemListaServico>1.01</ItemListaServico><Discriminacao>Servico de teste</Discriminacao><CodigoMunicipio>" + municipio + "</CodigoMunicipio></Servico>" +
            "<Prestador><CpfCnpj><Cnpj>" + Cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>123456</InscricaoMunicipal></Prestador></InfDeclaracaoPrestacaoServico>";

        /// <summary>
        /// Used inside CancelarNfseEnvio and as the cancellation part of SubstituirNfseEnvio. Its
        /// Id is "canc" followed by the NFS-e number, so a request for note 15 gets Id "canc15".
        /// </summary>
        static string Pedido(string nfse, int municipio) =>
            "<Pedido xmlns=\"" + A + "\"><InfPedidoCancelamento Id=\"canc" + nfse + "\"><IdentificacaoNfse><Numero>" + nfse + "</Numero><CpfCnpj><Cnpj>" + Cnpj +
            "</Cnpj></CpfCnpj><InscricaoMunicipal>123456</InscricaoMunicipal><CodigoMunicipio>" + municipio + "</CodigoMunicipio></IdentificacaoNfse>" +
            "<CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido>";

        static string Consulta(string rps) =>
            "<ConsultarNfseRpsEnvio xmlns=\"" + A + "\"><IdentificacaoRps><Numero>" + rps + "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>" +
            "<Prestador><CpfCnpj><Cnpj>" + Cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>123456</InscricaoMunicipal></Prestador></ConsultarNfseRpsEnvio>";

        /// <summary>
        /// Wraps one declaration, with Id "rps" plus the RPS number, in GerarNfseEnvio and sends it
        /// in environment 2. The RPS number goes both into the XML and into the call's own
        /// argument.
        /// </summary>
        string Gerar(int municipio, string rps) => new Abrasfcsharp().GerarNfseEnvio(2, municipio, pasta, "<GerarNfseEnvio xmlns=\"" + A + "\"><Rps>" +
            Declaracao("rps" + rps, rps, municipio) + "</Rps></GerarNfseEnvio>", Ambiente.Serie, Cnpj, rps, "usuario", "senha");

        /// <summary>The NFS-e number: a field of the Fiorilli reply, the first Numero of the others' reply XML.</summary>
        static string Numero(string retorno, int municipio)
        {
            // For a reply such as "processado||<xml>||x||15", Piratininga takes campos[3], which
            // is "15". The other municipalities read the first Numero tag inside campos[1]. A
            // reply with too few fields throws IndexOutOfRangeException.
            string[] campos = retorno.Split(new[] { "||" }, StringSplitOptions.None);
            return municipio == Piratininga ? campos[3] : nfec.util.RetornaValorTag(campos[1], "Numero");
        }

        [Theory]
        [InlineData(Indaiatuba)]
        [InlineData(Piratininga)]
        [InlineData(Bauru)]
        public void Gera_consulta_substitui_e_cancela(int municipio)
        {
            // Any window the library opens is closed by Dialogos, so a modal form can't stall the
            // theory.
            using (new Dialogos())
            {
                var nfse = new Abrasfcsharp();
                // The service has to answer before anything is sent.
                Assert.True(nfse.StatusServico(2, municipio, Ambiente.Serie));

                string rps = (++numero).ToString();
                string gerada = Gerar(municipio, rps);
                Assert.StartsWith("processado||", gerada);
                string nota = Numero(gerada, municipio);
                Assert.NotEqual("", nota);

                // The second field of the consultation reply is a file path. The test reads that
                // file back to find the number it just generated.
                string consulta = nfse.ConsultarNfseRpsEnvio(2, municipio, Ambiente.Serie, Cnpj, rps, pasta, Consulta(rps), "usuario", "senha");
                Assert.StartsWith("processado||", consulta);
                Assert.Contains(nota, File.ReadAllText(consulta.Split(new[] { "||" }, StringSplitOptions.None)[1]));

                string novoRps = (++numero).ToString();
                // Substitution needs a new RPS number. The Pedido names the note generated above,
                // and novoRps replaces it.
                string substituida = nfse.SubstituirNfseEnvio(2, municipio, pasta, Ambiente.Serie, Cnpj, novoRps, Pedido(nota, municipio),
                    "<Rps xmlns=\"" + A + "\">" + Declaracao("rps" + novoRps, novoRps, municipio) + "</Rps>", "usuario", "senha");
                Assert.StartsWith("processado||", substituida);

                // A fresh note is generated only to be cancelled, so the cancellation acts on a
                // note the substitution did not touch.
                string novaNota = Numero(Gerar(municipio, (++numero).ToString()), municipio);
                string cancelada = nfse.CancelarNfseEnvio(2, municipio, pasta, "<CancelarNfseEnvio xmlns=\"" + A + "\">" + Pedido(novaNota, municipio) + "</CancelarNfseEnvio>",
                    Ambiente.Serie, Cnpj, novoRps, "usuario", "senha");
                Assert.StartsWith("processado||", cancelada);
                // The returned XML must contain a Confirmacao element for the cancellation to
                // count as done.
                Assert.Contains("<Confirmacao>", cancelada.Split(new[] { "||" }, StringSplitOptions.None)[1]);
                // Cancelled already: the refusal has no Correcao.
                Assert.StartsWith("erro||Código: E79 - Mensagem: NFS-e " + novaNota + " já cancelada.", nfse.CancelarNfseEnvio(2, municipio, pasta,
                    "<CancelarNfseEnvio xmlns=\"" + A + "\">" + Pedido(novaNota, municipio) + "</CancelarNfseEnvio>", Ambiente.Serie, Cnpj, novoRps, "usuario", "senha"));
            }
        }

        [Fact]
        public void Producao_de_Piratininga_com_usuario_e_senha_vai_por_https()
        {
            // Enderecos is created before the call, so every URI requested through the default
            // proxy during generation is recorded.
            using (var enderecos = new Enderecos())
            using (new Dialogos())
            {
                string rps = (++numero).ToString();
                Assert.StartsWith("processado||", new Abrasfcsharp().GerarNfseEnvio(1, Piratininga, pasta, "<GerarNfseEnvio xmlns=\"" + A + "\"><Rps>" +
                    Declaracao("rps" + rps, rps, Piratininga) + "</Rps></GerarNfseEnvio>", Ambiente.Serie, Cnpj, rps, "usuario", "senha"));
                // NotEmpty comes first because Assert.All also passes on an empty list.
                Assert.NotEmpty(enderecos.Pedidos);
                Assert.All(enderecos.Pedidos, u => Assert.Equal("https", u.Scheme));
            }
        }

        [Fact]
        public void RPS_recusado_certificado_invalido_e_municipio_desconhecido()
        {
            using (new Dialogos())
            {
                string rps = (++numero).ToString();
                // The same RPS number is sent three times. Only the first send is processed. The
                // repeats come back as "erro||Código: <code> - Mensagem: <text>".
                Assert.StartsWith("processado||", Gerar(Indaiatuba, rps));
                Assert.StartsWith("erro||Código: ", Gerar(Indaiatuba, rps));
                Assert.Contains(" - Mensagem: ", Gerar(Indaiatuba, rps));
                // A municipality code outside the three constants gets an empty string back, not
                // an "erro||" reply.
                Assert.Equal("", Gerar(3550308, (++numero).ToString()));

                // The certificate is added to the CurrentUser My store so it can be chosen by
                // serial number. The finally block removes it even when an assertion fails, so no
                // later test sees it.
                var invalido = new X509Certificate2(Path.Combine("dados", "certificado-invalido.crt"));
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(invalido);
                try
                {
                    string retorno = new Abrasfcsharp().CancelarNfseEnvio(2, Bauru, pasta, "<CancelarNfseEnvio xmlns=\"" + A + "\">" + Pedido("1", Bauru) + "</CancelarNfseEnvio>",
                        invalido.SerialNumber, Cnpj, rps);
                    // This refusal carries no code before " - Mensagem: ".
                    Assert.StartsWith("erro|| - Mensagem: O certificado digital é inválido ou está vencido.", retorno);
                }
                finally
                {
                    store.Remove(invalido);
                    store.Close();
                }
            }
        }

        [Fact]
        public void ValidarArquivoXML_valido_e_invalido()
        {
            // This body is valid against the copied schema. The Replace below breaks only
            // Competencia to make an invalid one.
            string valido = "<GerarNfseEnvio xmlns=\"" + A + "\"><Rps>" + Declaracao("rps1", "1", Bauru) + "</Rps></GerarNfseEnvio>";
            using (var dialogos = new Dialogos())
            {
                // A valid body must return true without opening any window.
                Assert.True(new Abrasfcsharp().ValidarArquivoXML(valido, @"nfseAbrasf\schemas\Bauru\nfse.xsd", "Rps"));
                Assert.Empty(dialogos.Textos);
                // An invalid value makes the method return false and show a window whose texts
                // name the failing element.
                Assert.False(new Abrasfcsharp().ValidarArquivoXML(valido.Replace("<Competencia>2026-12-14", "<Competencia>ontem"), @"nfseAbrasf\schemas\Bauru\nfse.xsd", "Rps"));
                Assert.Contains("Competencia", dialogos.Todos);
            }
        }

        [Fact]
        public void EnviaEmail_com_anexos()
        {
            string a = Path.Combine(pasta, "a.xml"), b = Path.Combine(pasta, "b.xml");
            File.WriteAllText(a, Consulta("1"));
            File.WriteAllText(b, Consulta("2"));
            using (var smtp = new Smtp())
            using (new Dialogos())
            {
                // Points the nfseAbrasf\eMail settings at the port of the local Smtp listener,
                // with SSL off. This is written before the send, so the send finds it.
                Ambiente.Registro(@"nfseAbrasf\eMail", ("Porta", smtp.Porta.ToString()), ("ServidorSMTP", "127.0.0.1"), ("SSL", "0"),
                    ("eMail", "nfse@empresa.com.br"), ("Senha", "segredo"), ("NomeExibicao", "Empresa"));
                // Both paths are passed in one string, joined by ";". The listener must get
                // exactly one message with two attachment parts.
                Assert.True(new Abrasfcsharp().EnviaEmail("cliente@exemplo.com.br", "NFS-e", "Segue a nota", a + ";" + b));
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(smtp.Mensagens.Single(), "content-disposition: attachment",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count);
            }
        }

        [Fact]
        public void ImprimirNFSe_mostra_a_nota()
        {
            // The number and the verification code both come from the same generation reply, so
            // the printout can be checked against them.
            string gerada = Gerar(Bauru, (++numero).ToString()), nota = Numero(gerada, Bauru);
            string codigo = nfec.util.RetornaValorTag(gerada.Split(new[] { "||" }, StringSplitOptions.None)[1], "CodigoVerificacao");
            // Deliberately not inside Dialogos. The frmDanfe form has to stay open so its text can
            // be read, and the finally block closes it.
            new Abrasfcsharp().ImprimirNFSe(2, Bauru, "CHAVE123", Cnpj, int.Parse(nota), codigo);
            // Single fails if no frmDanfe is open or if more than one is.
            var form = Application.OpenForms.OfType<frmDanfe>().Single();
            try
            {
                Assert.True(form.Visible);
                Assert.Contains("Número da NFS-e: " + nota, form.txtNota.Text);
                Assert.Contains("Bauru", form.txtNota.Text);
                Assert.Contains(codigo, form.txtNota.Text);
            }
            finally
            {
                form.Close();
            }
        }
    }
}
