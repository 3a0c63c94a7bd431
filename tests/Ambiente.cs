/*
 * Fixtures shared by the test classes. They start the server once per run and make it the default
 * web proxy, record proxied addresses, create fresh folders, write registry values and close the
 * windows the libraries open. The assembly attribute disables parallel runs because tests change
 * process-wide state: HKCU keys, WebRequest.DefaultWebProxy and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace testes
{
    /// <summary>
    /// The stand-in server of stubs/servidor, started once for the whole run on a free port.
    /// </summary>
    public class Servidor : IDisposable
    {
        public const string Inscricao = "123456", Hash = "HASH-TESTE";
        public readonly string Endereco;
        readonly Process processo;

        public Servidor()
        {
            // With --porta 0 the server picks a free port. The inscription, hash and CA folder it
            // is given are the values the tests check against.
            processo = Process.Start(new ProcessStartInfo("dotnet",
                "\"" + Path.Combine(Ambiente.Raiz, "stubs", "servidor", "bin", "Debug", "servidor.dll") + "\" --porta 0 --inscricao " + Inscricao + " --hash " + Hash +
                " --ca \"" + Path.Combine(Ambiente.Raiz, "stubs", "certificados", "out") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the server prints its first line. The address is taken as the
            // last space-separated word of that line.
            Endereco = processo.StandardOutput.ReadLine().Split(' ').Last();
            // The tax authorities' addresses in the code stay as they are: the stand-in is their proxy.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(Endereco, true);
        }

        public void Dispose()
        {
            processo.Kill();
        }
    }

    /// <summary>
    /// While it lives, the default proxy (the stand-in) keeps each address asked through it.
    /// </summary>
    sealed class Enderecos : System.Net.IWebProxy, IDisposable
    {
        /// <summary>
        /// Holds whichever proxy is the default at construction, normally the server's, and Dispose
        /// restores it. Nested instances must therefore be disposed in reverse order.
        /// </summary>
        readonly System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
        public readonly List<Uri> Pedidos = new List<Uri>();

        public Enderecos() { System.Net.WebRequest.DefaultWebProxy = this; }
        public System.Net.ICredentials Credentials { get => proxy.Credentials; set => proxy.Credentials = value; }
        /// <summary>
        /// Records the destination before handing it on. The lock is there because requests on
        /// several threads may ask the proxy at once.
        /// </summary>
        public Uri GetProxy(Uri destino) { lock (Pedidos) Pedidos.Add(destino); return proxy.GetProxy(destino); }
        public bool IsBypassed(Uri destino) => proxy.IsBypassed(destino);
        public void Dispose() { System.Net.WebRequest.DefaultWebProxy = proxy; }
    }

    /// <summary>
    /// Gives every class marked [Collection("servidor")] one shared Servidor, which is disposed
    /// after they have all run.
    /// </summary>
    [CollectionDefinition("servidor")]
    public class ColecaoServidor : ICollectionFixture<Servidor> { }

    static class Ambiente
    {
        public static readonly string Raiz = AcharRaiz();
        /// <summary>Série do certificado de cliente que stubs/certificados.sh instalou.</summary>
        public static readonly string Serie = File.ReadAllText(Path.Combine(Raiz, "stubs", "certificados", "out", "serial.txt")).Trim();

        /// <summary>
        /// Walks up from the binaries folder, parent by parent, until it reaches a folder that
        /// contains stubs.
        /// </summary>
        static string AcharRaiz()
        {
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(pasta, "stubs"))) pasta = Path.GetDirectoryName(pasta);
            return pasta;
        }

        /// <summary>A fresh folder for PathPrincipal, with the sub-folders given.</summary>
        public static string Pasta(params string[] subpastas)
        {
            // The "N" format writes the GUID as 32 hex digits without hyphens, so each call gets
            // an unused folder under the temp path.
            string pasta = Path.Combine(Path.GetTempPath(), "testes-" + Guid.NewGuid().ToString("N"));
            // CreateDirectory makes every missing level. Sub-paths such as
            // @"nfe\arquivos\assinado" arrive with backslashes and are turned into slashes first.
            foreach (string sub in subpastas) Directory.CreateDirectory(Path.Combine(pasta, sub.Replace('\\', '/')));
            // Needed when no sub-folders are given; otherwise the root already exists.
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        public static void Registro(string chave, params (string nome, object valor)[] valores)
        {
            // CreateSubKey opens the key or creates it. Values are overwritten but never removed,
            // so a value written by an earlier test stays until it is written again.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(chave))
                foreach (var (nome, valor) in valores) key.SetValue(nome, valor);
        }
    }

    /// <summary>
    /// Closes each window the libraries open modally (forms and message boxes) while a test runs,
    /// keeping the title and the text of its controls.
    /// </summary>
    sealed class Dialogos : IDisposable
    {
        public readonly List<string> Textos = new List<string>();
        readonly Thread vigia;
        volatile bool ativo = true;

        public Dialogos()
        {
            // Polls every 100 ms until Dispose clears ativo.
            vigia = new Thread(() =>
            {
                while (ativo)
                {
                    Form[] abertos;
                    // Application.OpenForms can change while it is being copied. When it does,
                    // this pass is skipped.
                    try { abertos = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray(); }
                    catch (InvalidOperationException) { abertos = new Form[0]; }
                    foreach (Form form in abertos)
                    {
                        try
                        {
                            // Reading controls and closing the form have to happen on the form's
                            // own thread, so the work goes through Invoke.
                            form.Invoke(new Action(() =>
                            {
                                lock (Textos) Textos.Add(form.Text + "\n" + string.Join("\n", Controles(form).Select(c => c.Text)));
                                form.Close();
                            }));
                        }
                        catch (Exception) { }
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true };
            vigia.Start();
        }

        static IEnumerable<Control> Controles(Control pai)
        {
            foreach (Control c in pai.Controls)
            {
                yield return c;
                // Depth-first: each control comes before its children.
                foreach (Control filho in Controles(c)) yield return filho;
            }
        }

        public string Todos
        {
            get { lock (Textos) return string.Join("\n", Textos); }
        }

        public void Dispose()
        {
            ativo = false;
            // Join waits for the current pass to finish, so Textos is complete once Dispose
            // returns.
            vigia.Join();
        }
    }
}
