// Does the billing program's part: writes the HKCU values it is given, creates a library's COM
// class by its ProgId (found by reflection, as there is no COM under Mono), calls the named
// public method with the given arguments and prints what it returns. Windows the method leaves
// open get the message loop the billing program runs, until they are closed.
//
// example.exe [chave:valor=dado ...] ProgId Metodo [argumento ...]
//   chave:valor=dado   writes HKCU\chave value "valor" (for example nfse\eMail:Porta=25)
//   an argument for a string[] is written a|b|c, one for a string[,] a|b#c|d (rows split by #)
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace example
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            int i = 0;
            for (; i < args.Length && args[i].Contains(":") && args[i].Contains("="); i++)
            {
                string chave = args[i].Substring(0, args[i].IndexOf(':'));
                string resto = args[i].Substring(chave.Length + 1);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(chave))
                    key.SetValue(resto.Substring(0, resto.IndexOf('=')), resto.Substring(resto.IndexOf('=') + 1));
            }
            if (args.Length - i < 2)
            {
                Console.Error.WriteLine("uso: example.exe [chave:valor=dado ...] ProgId Metodo [argumento ...]");
                return 2;
            }
            string progId = args[i], nomeMetodo = args[i + 1];
            string[] argumentos = args.Skip(i + 2).ToArray();

            string pasta = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Type tipo = Directory.GetFiles(pasta, "*.dll")
                .Select(arquivo => { try { return Assembly.LoadFrom(arquivo); } catch { return null; } })
                .Where(a => a != null)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.GetCustomAttribute<System.Runtime.InteropServices.ProgIdAttribute>()?.Value == progId);
            if (tipo == null)
            {
                Console.Error.WriteLine("ProgId não encontrado: " + progId);
                return 2;
            }
            MethodInfo metodo = tipo.GetMethods().FirstOrDefault(m => m.Name == nomeMetodo && m.GetParameters().Length == argumentos.Length);
            if (metodo == null)
            {
                Console.Error.WriteLine("Método não encontrado: " + nomeMetodo + " com " + argumentos.Length + " argumentos");
                return 2;
            }
            object[] valores = metodo.GetParameters()
                .Select((p, n) => Converter(argumentos[n], p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType))
                .ToArray();
            object retorno = metodo.Invoke(Activator.CreateInstance(tipo), valores);
            Console.WriteLine(retorno);
            while (Application.OpenForms.Cast<Form>().Any(f => f.Visible))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return 0;
        }

        static object Converter(string texto, Type tipo)
        {
            if (tipo == typeof(string[]))
                return texto.Split('|');
            if (tipo != typeof(string[,]))
                return Convert.ChangeType(texto, tipo, System.Globalization.CultureInfo.InvariantCulture);
            string[][] linhas = texto.Split('#').Select(l => l.Split('|')).ToArray();
            var tabela = new string[linhas.Length, linhas.Max(l => l.Length)];
            for (int l = 0; l < linhas.Length; l++)
                for (int c = 0; c < linhas[l].Length; c++)
                    tabela[l, c] = linhas[l][c];
            return tabela;
        }
    }
}
