using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("nfsec")]
[assembly: AssemblyDescription("NFS-e")]
[assembly: AssemblyProduct("nfsec")]
[assembly: ComVisible(false)]
[assembly: Guid("3f2a8c41-6d0e-4b7a-9e1c-5a04d2b7c901")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("testes")]
