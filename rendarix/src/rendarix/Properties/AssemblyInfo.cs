using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("rendarix")]
[assembly: AssemblyDescription("CF-e SAT")]
[assembly: AssemblyProduct("rendarix")]
[assembly: ComVisible(false)]
[assembly: Guid("5c2e7a19-3b8d-4f61-a0e4-92d7b1c6f803")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("testes")]
