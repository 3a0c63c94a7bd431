using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("nfseAbrasf")]
[assembly: AssemblyDescription("NFS-e ABRASF")]
[assembly: AssemblyProduct("nfseAbrasf")]
[assembly: ComVisible(false)]
[assembly: Guid("c47e2a19-5b3d-4e81-9f06-2d8a7b51e3c0")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("testes")]
