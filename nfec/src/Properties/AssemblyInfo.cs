using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("nfec")]
[assembly: AssemblyDescription("NF-e")]
[assembly: AssemblyProduct("nfec")]
[assembly: ComVisible(false)]
[assembly: Guid("8b1d6e02-4c7a-4f3e-a2d9-71c0e5b3f624")]
[assembly: AssemblyVersion("7.0.6.0")]
[assembly: AssemblyFileVersion("7.0.6.0")]
[assembly: InternalsVisibleTo("testes")]
