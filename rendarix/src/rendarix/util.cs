using System;
using System.Runtime.InteropServices;
using System.Text;

namespace rendarix
{
    /// <summary>
    /// Rotinas de apoio: os textos e valores do leiaute (CortaTexto, LimpaTexto, FormataValor) são
    /// os de nfec.util; aqui, a leitura dos retornos da SAT.dll em UTF-8.
    /// </summary>
    class util : nfec.util
    {
        /// <summary>Texto UTF-8, terminado em zero, devolvido pela SAT.dll.</summary>
        public string StringFromNativeUtf8(IntPtr nativeUtf8)
        {
            int tamanho = 0;
            while (Marshal.ReadByte(nativeUtf8, tamanho) != 0)
                tamanho++;
            byte[] buffer = new byte[tamanho];
            Marshal.Copy(nativeUtf8, buffer, 0, tamanho);
            return Encoding.UTF8.GetString(buffer);
        }
    }
}
