// Stand-in for the web services of the tax authorities and municipalities: it is not the real
// service. A small HTTP server on this machine that answers each SOAP operation from the request
// it gets. Clients reach it directly or as their http_proxy: plain http (also in proxy form) and
// CONNECT host:port, after which it speaks TLS as that host with a certificate from the test CA.
// Usage: servidor [--porta N] [--inscricao X] [--hash Y] [--ca DIR]
//   --ca DIR: the folder with ca.crt and ca.key (or ca.pfx) that stubs/certificados.sh writes;
//   default stubs/certificados/out, looked up from the current folder and the program's upwards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace servidor
{
    static class Program
    {
        static readonly Dictionary<string, Func<XElement, XElement>> Operacoes = new Dictionary<string, Func<XElement, XElement>>();

        static int Main(string[] args)
        {
            int porta = 8089;
            var config = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                config[args[i].TrimStart('-')] = args[i + 1];
            if (config.TryGetValue("porta", out string p)) porta = int.Parse(p);

            new NfseTransmissao(config.GetValueOrDefault("inscricao", "123456"), config.GetValueOrDefault("hash", "HASH")).Registrar(Operacoes);
            new Sefaz().Registrar(Operacoes);
            new Abrasf().Registrar(Operacoes);
            string ca = config.GetValueOrDefault("ca") ?? PastaCa();
            if (ca == null || !Tls.Carregar(ca)) Console.Error.WriteLine("servidor: sem a AC de teste (--ca), CONNECT recusado");

            var ouvinte = new TcpListener(IPAddress.Loopback, porta);
            ouvinte.Start();
            Console.WriteLine("servidor em http://127.0.0.1:" + ((IPEndPoint)ouvinte.LocalEndpoint).Port);
            while (true)
            {
                TcpClient cliente = ouvinte.AcceptTcpClient();
                Task.Run(() => Atender(cliente));
            }
        }

        static void Atender(TcpClient cliente)
        {
            using (cliente)
            {
                try
                {
                    Stream fluxo = cliente.GetStream();
                    while (Http.LerRequisicao(fluxo, out Http.Requisicao req))
                    {
                        if (req.Metodo == "CONNECT")
                        {
                            if (!Tls.Pronto) { Http.Escrever(fluxo, 502, "text/plain", Encoding.ASCII.GetBytes("sem AC")); break; }
                            Http.Conectado(fluxo);
                            fluxo = Tls.Abrir(fluxo, req.Caminho);
                            continue;
                        }
                        byte[] corpo;
                        string tipo = "text/xml; charset=utf-8";
                        int status = 200;
                        if (req.Metodo == "GET")
                        {
                            corpo = Encoding.UTF8.GetBytes("<html><body>" + req.Caminho + "</body></html>");
                            tipo = "text/html";
                        }
                        else
                        {
                            corpo = Soap.Responder(req.Corpo, Operacoes, req.Cabecalho("Content-Type"), req.Cabecalho("SOAPAction"), ref tipo, ref status);
                        }
                        Http.Escrever(fluxo, status, tipo, corpo);
                        if (req.Cabecalho("Connection").Equals("close", StringComparison.OrdinalIgnoreCase)) break;
                    }
                }
                catch (IOException) { }
                catch (System.Security.Authentication.AuthenticationException) { }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
        }

        static string PastaCa()
        {
            foreach (string inicio in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (string pasta = inicio; pasta != null; pasta = Path.GetDirectoryName(pasta))
                    if (File.Exists(Path.Combine(pasta, "stubs", "certificados", "out", "ca.crt")))
                        return Path.Combine(pasta, "stubs", "certificados", "out");
            return null;
        }
    }
}
