/*
 * Runs a loopback SMTP server on a background thread and records the text of each message sent to
 * it. The constructor starts the listener and the thread, so Porta can be used once construction
 * returns. Clients are served one at a time, and each DATA block is added to Mensagens under a
 * lock on that list. Dispose stops the listener, and the serving loop then ends through a caught
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace testes
{
    /// <summary>
    /// An SMTP server on this machine that accepts every message (advertising no AUTH, as the
    /// libraries only log in where the server asks) and keeps each one's raw text.
    /// </summary>
    sealed class Smtp : IDisposable
    {
        public readonly List<string> Mensagens = new List<string>();
        public readonly int Porta;
        readonly TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 0);

        public Smtp()
        {
            ouvinte.Start();
            // Port 0 lets the system choose a free port, which is known only after Start.
            Porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            new Thread(Atender) { IsBackground = true }.Start();
        }

        void Atender()
        {
            try
            {
                while (true)
                    using (TcpClient cliente = ouvinte.AcceptTcpClient())
                    using (var leitor = new StreamReader(cliente.GetStream(), Encoding.ASCII))
                    using (var escritor = new StreamWriter(cliente.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        escritor.WriteLine("220 localhost");
                        string linha;
                        while ((linha = leitor.ReadLine()) != null)
                        {
                            // Only the first word decides the reply, so MAIL, RCPT and unknown
                            // commands all get 250.
                            string comando = linha.Split(' ')[0].ToUpperInvariant();
                            if (comando == "DATA")
                            {
                                escritor.WriteLine("354 fim com .");
                                // The closing dot line is not stored, and other lines are kept as
                                // sent, including any leading dots.
                                var texto = new StringBuilder();
                                while ((linha = leitor.ReadLine()) != ".") texto.AppendLine(linha);
                                // Code on other threads that reads Mensagens must lock the same
                                // list.
                                lock (Mensagens) Mensagens.Add(texto.ToString());
                                escritor.WriteLine("250 ok");
                            }
                            else if (comando == "QUIT")
                            {
                                escritor.WriteLine("221 tchau");
                                break;
                            }
                            else escritor.WriteLine(comando == "EHLO" ? "250 localhost" : "250 ok");
                        }
                    }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            // The blocked AcceptTcpClient then throws, and the catches in Atender end the thread.
            ouvinte.Stop();
        }
    }
}
