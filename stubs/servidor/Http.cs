/*
 * Reads one HTTP/1.1 request from a stream and writes replies to it. LerRequisicao reads the
 * request line, then the headers up to a blank line, and answers 100-continue. It then reads a
 * chunked or Content-Length body through LerLinha and Copiar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace servidor
{
    /// <summary>
    /// Just enough HTTP/1.1 for the clients of the four libraries: request line, headers, a body
    /// by Content-Length or chunked, "Expect: 100-continue", and replies with Content-Length. A
    /// request line in proxy form (absolute URI) is taken as its path.
    /// </summary>
    static class Http
    {
        public class Requisicao
        {
            public string Metodo, Caminho;
            public Dictionary<string, string> Cabecalhos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Corpo = new byte[0];

            public string Cabecalho(string nome)
            {
                return Cabecalhos.TryGetValue(nome, out string v) ? v : "";
            }
        }

        public static bool LerRequisicao(Stream fluxo, out Requisicao req)
        {
            req = null;
            string linha = LerLinha(fluxo);
            if (string.IsNullOrEmpty(linha)) return false;
            string[] partes = linha.Split(' ');
            req = new Requisicao { Metodo = partes[0], Caminho = partes.Length > 1 ? partes[1] : "/" };
            if (Uri.TryCreate(req.Caminho, UriKind.Absolute, out Uri uri) && uri.Scheme.StartsWith("http")) req.Caminho = uri.PathAndQuery;
            while (!string.IsNullOrEmpty(linha = LerLinha(fluxo)))
            {
                int i = linha.IndexOf(':');
                if (i > 0) req.Cabecalhos[linha.Substring(0, i).Trim()] = linha.Substring(i + 1).Trim();
            }
            if (req.Cabecalho("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] continua = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                fluxo.Write(continua, 0, continua.Length);
                fluxo.Flush();
            }
            var corpo = new MemoryStream();
            if (req.Cabecalho("Transfer-Encoding").Equals("chunked", StringComparison.OrdinalIgnoreCase))
            {
                int tamanho;
                while ((tamanho = Convert.ToInt32(LerLinha(fluxo).Split(';')[0].Trim(), 16)) > 0)
                {
                    Copiar(fluxo, corpo, tamanho);
                    LerLinha(fluxo);
                }
                while (!string.IsNullOrEmpty(LerLinha(fluxo))) { }
            }
            else if (int.TryParse(req.Cabecalho("Content-Length"), out int tamanho))
            {
                Copiar(fluxo, corpo, tamanho);
            }
            req.Corpo = corpo.ToArray();
            return true;
        }

        public static void Escrever(Stream fluxo, int status, string tipo, byte[] corpo)
        {
            // Every status except 200 is sent as Internal Server Error, so 404 goes out as "404
            // Internal Server Error", unlike HTTP's defined reason phrases.
            string cabecalho = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Internal Server Error") + "\r\n" +
                "Content-Type: " + tipo + "\r\nContent-Length: " + corpo.Length + "\r\n\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(cabecalho);
            fluxo.Write(bytes, 0, bytes.Length);
            fluxo.Write(corpo, 0, corpo.Length);
            fluxo.Flush();
        }

        /// <summary>The answer to CONNECT, before the tunnel's TLS.</summary>
        public static void Conectado(Stream fluxo)
        {
            byte[] bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
            fluxo.Write(bytes, 0, bytes.Length);
            fluxo.Flush();
        }

        static void Copiar(Stream origem, Stream destino, int tamanho)
        {
            byte[] buffer = new byte[8192];
            while (tamanho > 0)
            {
                int lidos = origem.Read(buffer, 0, Math.Min(buffer.Length, tamanho));
                if (lidos <= 0) throw new IOException("conexão encerrada");
                destino.Write(buffer, 0, lidos);
                tamanho -= lidos;
            }
        }

        static string LerLinha(Stream fluxo)
        {
            var linha = new StringBuilder();
            int b;
            while ((b = fluxo.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') linha.Append((char)b);
            return b < 0 && linha.Length == 0 ? null : linha.ToString();
        }
    }
}
