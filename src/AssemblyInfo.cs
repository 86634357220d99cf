using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("2021.2.416.0")]
[assembly: InternalsVisibleTo("devDept.Meshing.Tests")]
