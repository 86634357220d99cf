using System.Reflection;

[assembly: AssemblyVersion("2021.2.416.0")]
